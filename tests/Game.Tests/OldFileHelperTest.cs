/*
 * Tests the old FileHelper module: writing, creating and checking files, unzipping a
 * password-protected archive through a FileListUnzipOperation, caching textures loaded from PNG
 * files, and loading WAV files as audio clips. Each test adds a fresh helper and works under
 * TempDir. Asynchronous operations are waited on with Settle before their results are read.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;
using Zenlarel.OldEnglish;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class OldFileHelperTest : AppTest
    {
        readonly FileHelper m_Helper;

        public OldFileHelperTest()
        {
            m_Helper = Add<FileHelper>();
        }

        [Fact]
        public void WritesCreatesAndChecksFilesAndOnlyWriteToFile2Overwrites()
        {
            string dir = TempDir + "/x/";
            m_Helper.CreateDir(dir);
            // A path with no folder argument is written under the data folder TempDir/zenlarel/,
            // creating the notes subfolder.
            m_Helper.WriteFile("notes/a.bin", Encoding.UTF8.GetBytes("one"));
            m_Helper.WriteFile("b.txt", "two", dir);
            m_Helper.CreateFile(dir + "c.txt", "three");
            // A second CreateFile on an existing file keeps the first text, and CreateFile adds a
            // newline, so c.txt holds "three\n".
            m_Helper.CreateFile(dir + "c.txt", "again");
            // WriteToFile leaves the existing b.txt as "two", while the two WriteToFile2 calls end
            // with "five", the second write.
            m_Helper.WriteToFile(dir + "b.txt", Encoding.UTF8.GetBytes("kept"));
            m_Helper.WriteToFile2(dir + "d.txt", Encoding.UTF8.GetBytes("four"));
            m_Helper.WriteToFile2(dir + "d.txt", Encoding.UTF8.GetBytes("five"));

            Assert.Equal("one", File.ReadAllText(TempDir + "/zenlarel/notes/a.bin"));
            Assert.Equal("two", File.ReadAllText(dir + "b.txt"));
            Assert.Equal("three\n", File.ReadAllText(dir + "c.txt"));
            Assert.Equal("five", File.ReadAllText(dir + "d.txt"));
            Assert.True(m_Helper.ExistsFile(dir + "c.txt"));
            Assert.False(m_Helper.ExistsFile(dir + "e.txt"));
        }

        [Fact]
        public void MultiUnzipFileUnzipsAnArchiveWithItsPasswordAndRemovesIt()
        {
            string zip = TempDir + "/locked.zip";
            // The stream's Password encrypts the entry, and the same password is given to the
            // unzip item below.
            using (var stream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zip)) { Password = "secret" })
            {
                stream.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("a.txt"));
                stream.Write(Encoding.UTF8.GetBytes("a"));
            }

            // The final true goes with the archive being removed after unzipping, as the last
            // assert checks.
            FileListUnzipOperation op = m_Helper.MultiUnzipFile(new[] { new FileListUnzipOperation.FileItem { fileName = zip, unzippedFolder = TempDir + "/locked/", password = "secret" } }, true);
            Settle(op.IsDone);

            Assert.Null(op.Error);
            Assert.Equal("a", File.ReadAllText(TempDir + "/locked/a.txt"));
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void APngLoadsIntoTheTextureCacheUntilUnloaded()
        {
            string png = TempDir + "/pic.png";
            Png(png);

            AssetLoadTextureOperation op = m_Helper.LoadTextureAsync(png);
            AssetLoadTextureOperation missing = m_Helper.LoadTextureAsync(TempDir + "/none.png");
            Settle(() => op.IsDone() && missing.IsDone());

            // The file written by Png is expected to be 2 pixels wide with opaque blue at pixel
            // (1, 0).
            Assert.Equal(new Color32(0, 0, 255, 255), (Color32)op.Texture.GetPixel(1, 0));
            Assert.StartsWith("Failed loading texture " + TempDir + "/none.png", missing.Error);
            string error;
            Assert.Same(op.Texture, m_Helper.GetLoadedTexture(png, out error));

            // A texture destroyed while cached is loaded again.
            Object.Destroy(op.Texture);
            // The frame lets the Destroy take effect, so the next load finds the cached texture
            // gone and loads the file again.
            Frames(1);
            AssetLoadTextureOperation again = m_Helper.LoadTextureAsync(png);
            Settle(again.IsDone);
            Assert.Equal(2, again.Texture.width);
            Assert.Same(again.Texture, m_Helper.GetLoadedTexture(png, out error));
            // UnloadTexture returns true for a cached texture. Afterwards the lookup gives null
            // with a "Missing texture" error.
            Assert.True(m_Helper.UnloadTexture(png));
            Assert.Null(m_Helper.GetLoadedTexture(png, out error));
            Assert.Equal("Missing texture " + png, error);
        }

        [Fact]
        public void AWavLoadsAsAClipAndAMissingFileGivesNull()
        {
            File.WriteAllBytes(TempDir + "/tone.wav", Wav(8000, 16384));

            var clips = new List<AudioClip>();
            m_Helper.LoadAudioClip(TempDir + "/tone.wav", clips.Add);
            m_Helper.LoadAudioClip(TempDir + "/none.wav", clips.Add);
            // The callback is called for the missing file as well, with null, so the wait ends
            // after two calls.
            Settle(() => clips.Count == 2);

            Assert.Contains(null, clips);
            AudioClip clip = clips.Find(c => c != null);
            // The file is read as one channel at 8000 Hz holding one sample.
            Assert.Equal(new[] { 1, 8000, 1 }, new[] { clip.channels, clip.frequency, clip.samples });
        }
    }
}
