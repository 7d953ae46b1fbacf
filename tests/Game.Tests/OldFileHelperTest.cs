using System.Collections.Generic;
using System.IO;
using System.Text;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;
using Zenlarel.OldEnglish;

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
            m_Helper.WriteFile("notes/a.bin", Encoding.UTF8.GetBytes("one"));
            m_Helper.WriteFile("b.txt", "two", dir);
            m_Helper.CreateFile(dir + "c.txt", "three");
            m_Helper.CreateFile(dir + "c.txt", "again");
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
        public void APngLoadsIntoTheTextureCacheUntilUnloaded()
        {
            string png = TempDir + "/pic.png";
            using (var stream = File.Create(png))
                new ImageWriter().WritePng(new byte[] { 255, 0, 0, 255, 0, 0, 255, 255 }, 2, 1, ColorComponents.RedGreenBlueAlpha, stream);

            AssetLoadTextureOperation op = m_Helper.LoadTextureAsync(png);
            AssetLoadTextureOperation missing = m_Helper.LoadTextureAsync(TempDir + "/none.png");
            Settle(() => op.IsDone() && missing.IsDone());

            Assert.Equal(new Color32(0, 0, 255, 255), (Color32)op.Texture.GetPixel(1, 0));
            Assert.StartsWith("Failed loading texture " + TempDir + "/none.png", missing.Error);
            string error;
            Assert.Same(op.Texture, m_Helper.GetLoadedTexture(png, out error));
            Assert.True(m_Helper.UnloadTexture(png));
            Assert.Null(m_Helper.GetLoadedTexture(png, out error));
            Assert.Equal("Missing texture " + png, error);
        }

        [Fact]
        public void AWavLoadsAsAClipAndAMissingFileGivesNull()
        {
            var wav = new MemoryStream();
            var w = new BinaryWriter(wav);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(38);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(8000);
            w.Write(16000);
            w.Write((short)2);
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(2);
            w.Write((short)16384);
            File.WriteAllBytes(TempDir + "/tone.wav", wav.ToArray());

            var clips = new List<AudioClip>();
            m_Helper.LoadAudioClip(TempDir + "/tone.wav", clips.Add);
            m_Helper.LoadAudioClip(TempDir + "/none.wav", clips.Add);
            Settle(() => clips.Count == 2);

            Assert.Contains(null, clips);
            AudioClip clip = clips.Find(c => c != null);
            Assert.Equal(new[] { 1, 8000, 1 }, new[] { clip.channels, clip.frequency, clip.samples });
        }
    }
}
