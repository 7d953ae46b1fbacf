/*
 * Exercises the file layer against real files under a temporary folder: FileManager's lookup order
 * and batch unzipping, the load-file operations, FileHelper's writing and wav loading,
 * ResourceLoader's texture cache, and ZipUtil and PathUtil called from Lua. Work that finishes
 * over several frames is started first. The test then waits by polling IsDone, a callback count or
 * a Lua global, and afterwards checks the files on disk and the reported errors. Write and Zip
 * prepare the inputs, creating folders as needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Xunit;
using Zenlarel;
using Zenlarel.Modules;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class FilesTest : AppTest
    {
        [Fact]
        public void LoadFileLooksInMainThenModuleThenAppContentAndAMissingFileGivesAnError()
        {
            // a.txt exists in both the main and module folders, b.txt only in the module folder,
            // and c.txt only in the Win folder under streaming assets.
            var settings = InitSettings();
            var files = Add<FileManager>();
            Write(settings.mainResourcePath + "a.txt", "main a");
            Write(settings.moduleResourcePath + "a.txt", "module a");
            Write(settings.moduleResourcePath + "b.txt", "module b");
            Write(Application.streamingAssetsPath + "/Win/c.txt", "content c");

            // All four loads start before any is awaited. The first folder holding a name wins, so
            // a.txt reads main a, and a name found nowhere gives an error that names it.
            var ops = new[] { files.LoadFile("a.txt"), files.LoadFile("b.txt"), files.LoadFile("c.txt"), files.LoadFile("none.txt") };
            Settle(() => Array.TrueForAll(ops, op => op.IsDone()));

            Assert.Equal(new[] { "main a", "module b", "content c" }, new[] { ops[0].WWW.text, ops[1].WWW.text, ops[2].WWW.text });
            Assert.Null(ops[0].Error);
            Assert.Contains("none.txt", ops[3].Error);
        }

        [Fact]
        public void AFileOperationStartedAsAnOperationLoadsItsFile()
        {
            Write(TempDir + "/a.txt", "a");
            // Two operation types with the same name in different namespaces, both started through
            // the base Operation.
            Operation[] ops = { new Zenlarel.Modules.AssetLoadFileOperation("a.txt", TempDir + "/"), new global::AssetLoadFileOperation("a.txt", TempDir + "/") };
            foreach (Operation op in ops) op.Start();
            Settle(() => Array.TrueForAll(ops, op => op.IsDone()));

            Assert.Equal("a", ((Zenlarel.Modules.AssetLoadFileOperation)ops[0]).WWW.text);
            Assert.Equal("a", ((global::AssetLoadFileOperation)ops[1]).WWW.text);
        }

        [Fact]
        public void FileHelperWritesFilesAndLoadsAWavAsAClipOrNull()
        {
            var helper = Add<Zenlarel.FileHelper>();
            // Without a folder the file lands under TempDir/zenlarel/, as the read below shows.
            // The second write's file is then overwritten by WriteToFile2.
            helper.WriteFile("notes/a.txt", "one");
            helper.WriteFile("b.txt", "two", TempDir + "/x/");
            helper.WriteToFile2(TempDir + "/x/b.txt", Encoding.UTF8.GetBytes("three"));
            Assert.Equal("one", File.ReadAllText(TempDir + "/zenlarel/notes/a.txt"));
            Assert.Equal("three", File.ReadAllText(TempDir + "/x/b.txt"));

            // Three 16-bit mono samples at 8000 Hz. 16384, -32768 and 0 read back as 0.5, -1 and
            // 0, each divided by 32768.
            File.WriteAllBytes(TempDir + "/tone.wav", Wav(8000, 16384, -32768, 0));
            var clips = new List<AudioClip>();
            // Both loads report through the callback, a missing file with null, so waiting for two
            // entries covers both success and failure.
            helper.LoadAudioClip(TempDir + "/tone.wav", clips.Add);
            helper.LoadAudioClip(TempDir + "/none.wav", clips.Add);
            Settle(() => clips.Count == 2);

            AudioClip clip = clips.Find(c => c != null);
            Assert.Contains(null, clips);
            Assert.Equal(new[] { 1, 8000, 3 }, new[] { clip.channels, clip.frequency, clip.samples });
            var data = new float[3];
            clip.GetData(data, 0);
            Assert.Equal(new[] { 0.5f, -1f, 0f }, data);
        }

        [Fact]
        public void APngLoadsIntoTheTextureCacheUntilUnloadedAndOtherDataIsNoTexture()
        {
            InitSettings();
            var loader = Add<ResourceLoader>();
            string png = TempDir + "/pic.png", bad = TempDir + "/bad.png";
            Png(png);
            File.WriteAllText(bad, "not an image");

            // Bytes that do not decode give an error naming the path instead of a texture.
            var ok = loader.LoadTextureAsync(png);
            var wrong = loader.LoadTextureAsync(bad);
            Settle(() => ok.IsDone() && wrong.IsDone());

            Assert.Equal(2, ok.Texture.width);
            Assert.Equal(new Color32(0, 0, 255, 255), (Color32)ok.Texture.GetPixel(1, 0));
            Assert.Equal(bad + " is not a valid texture.", wrong.Error);
            string error;
            Assert.Same(ok.Texture, loader.GetLoadedTexture(png, out error));

            // A texture destroyed while cached is loaded again.
            Object.Destroy(ok.Texture);
            // Destroy takes effect at the end of the frame, so a frame runs before the cache is
            // asked again.
            Frames(1);
            var again = loader.LoadTextureAsync(png);
            Settle(again.IsDone);
            Assert.Equal(2, again.Texture.width);
            Assert.Same(again.Texture, loader.GetLoadedTexture(png, out error));
            // UnloadTexture returns true for a cached path. Afterwards the lookup returns null and
            // the error names the path.
            Assert.True(loader.UnloadTexture(png));
            Assert.Null(loader.GetLoadedTexture(png, out error));
            Assert.Equal("Missing texture " + png, error);
        }

        [Fact]
        public void ZipUtilUnzipsBesideTheArchiveSkipsEntriesClimbingOutThenDeletesItAndCallsBack()
        {
            var zip = Add<ZipUtil>();
            StartLua();
            State.DoString("done = false function finish() done = true end");
            string dir = TempDir + "/pack";
            // The third entry points above the archive's folder; the test checks that nothing is
            // written there.
            Zip(dir + "/pack.zip", "a.txt", "sub/b.txt", "../evil.txt");

            // The Lua function is called once the work is done, so the test waits on the global
            // that function sets.
            zip.UnzipFile(dir + "/pack.zip", State.GetFunction("finish"));
            Settle(() => (bool)Global("done"));

            Assert.Equal("a.txt", File.ReadAllText(dir + "/a.txt"));
            Assert.Equal("sub/b.txt", File.ReadAllText(dir + "/sub/b.txt"));
            Assert.False(File.Exists(TempDir + "/evil.txt"));
            Assert.False(File.Exists(dir + "/pack.zip"));
        }

        [Fact]
        public void MultiUnzipFileUnzipsABatchWithProgressUpToOne()
        {
            Add<Zenlarel.SettingManager>();
            var files = Add<FileManager>();
            // zeros.bin holds 4 MB, so unpacking spans several frames and progress can be read
            // partway through an entry.
            Zip(TempDir + "/one.zip", "a.txt", "b.txt", "zeros.bin");
            Zip(TempDir + "/two.zip", "c/d.txt");
            var items = new[]
            {
                new FileMultiUnzipOperation.ZipFileItem { fileName = TempDir + "/one.zip", unzippedFolder = TempDir + "/one/", removeAfterUnzip = true },
                new FileMultiUnzipOperation.ZipFileItem { fileName = TempDir + "/two.zip", unzippedFolder = TempDir + "/two/" },
            };

            FileMultiUnzipOperation op = files.MultiUnzipFile(items);
            // Frames without a pause, so that progress is also read while an entry is written.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // The ten-second cap ends the loop if the operation never finishes, and the assertions
            // after it then fail.
            while (!op.IsDone() && clock.Elapsed.TotalSeconds < 10)
            {
                Assert.InRange(op.Progress, 0f, 1f);
                Frames(1);
            }

            Assert.Equal(1f, op.Progress);
            Assert.Null(op.Error);
            Assert.Equal("b.txt", File.ReadAllText(TempDir + "/one/b.txt"));
            Assert.Equal("c/d.txt", File.ReadAllText(TempDir + "/two/c/d.txt"));
            Assert.False(File.Exists(TempDir + "/one.zip"));
            Assert.True(File.Exists(TempDir + "/two.zip"));
        }

        [Fact]
        public void MultiUnzipFileUnzipsAnArchiveWithItsPasswordAndReportsOneThatFails()
        {
            Add<Zenlarel.SettingManager>();
            var files = Add<FileManager>();
            // SharpZipLib writes this archive because it needs a password, which the ZipArchive
            // writer in Zip does not set.
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(TempDir + "/locked.zip")) { Password = "secret" })
            {
                zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("a.txt"));
                zip.Write(Encoding.UTF8.GetBytes("a.txt"));
            }
            File.WriteAllText(TempDir + "/broken.zip", "not a zip");

            // Two separate operations, so the broken archive's failure is reported on its own
            // while the locked one succeeds.
            FileMultiUnzipOperation locked = files.MultiUnzipFile(new[] { new FileMultiUnzipOperation.ZipFileItem { fileName = TempDir + "/locked.zip", unzippedFolder = TempDir + "/locked/", password = "secret" } });
            FileMultiUnzipOperation broken = files.MultiUnzipFile(new[] { new FileMultiUnzipOperation.ZipFileItem { fileName = TempDir + "/broken.zip", unzippedFolder = TempDir + "/broken/" } });
            Settle(() => locked.IsDone() && broken.IsDone());

            Assert.Null(locked.Error);
            Assert.Equal("a.txt", File.ReadAllText(TempDir + "/locked/a.txt"));
            Assert.Contains("ZipException", broken.Error);
        }

        [Fact]
        public void LuaWritesReadsAndListsFilesThroughPathUtil()
        {
            StartLua();
            string root = TempDir + "/lua/";
            // DoString passes no arguments to the chunk, so Replace writes root into it as a
            // literal.
            State.DoString(@"
                local P = Zenlarel.PathUtil
                local root = ...
                P.WriteToFile(root .. 'ui/main.lua', 'first')
                P.WriteToFile(root .. 'ui/main.lua', 'second', false)
                P.WriteToFile(root .. 'boot.lua', 'boot')
                text = P.ReadFile(root .. 'ui/main.lua')
                files, folders = P.TraverseR(root, nil, nil)
                luaPath = P.luaPath".Replace("local root = ...", "local root = '" + root + "'"));

            Assert.Equal("first", Global("text"));
            Assert.Equal(new[] { root + "boot.lua", root + "ui/main.lua" }, (List<string>)Global("files"));
            Assert.Equal(new[] { root + "ui" }, (List<string>)Global("folders"));
            Assert.Equal(Path.Combine(Application.dataPath, "Lua") + "/", Global("luaPath"));
        }

        static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>A zip whose entries hold their own names; a .bin entry holds 4 MB of zeros.</summary>
        static void Zip(string path, params string[] entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (string name in entries)
                {
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        writer.Write(name.EndsWith(".bin") ? new string('\0', 4 << 20) : name);
                }
            }
        }
    }
}
