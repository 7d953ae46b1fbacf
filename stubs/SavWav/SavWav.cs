// Stand-in for SavWav, a published helper that saves an AudioClip as a WAV file: written here from
// its callers. The file is 16-bit PCM with the clip's channels and frequency; its folder must exist.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class SavWav
{
    /// <summary>Writes the clip to filepath; false (and an error logged) when the file cannot be written.</summary>
    public static bool Save(string filepath, AudioClip clip)
    {
        var data = new float[clip.samples * clip.channels];
        clip.GetData(data, 0);
        try
        {
            using (var w = new BinaryWriter(File.Create(filepath)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(36 + data.Length * 2);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)clip.channels);
                w.Write(clip.frequency);
                w.Write(clip.frequency * clip.channels * 2);
                w.Write((short)(clip.channels * 2));
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(data.Length * 2);
                foreach (float f in data) w.Write((short)Math.Round(Mathf.Clamp(f, -1f, 1f) * 32767));
            }
            return true;
        }
        catch (IOException e)
        {
            Debug.LogError("SavWav: " + e.Message);
            return false;
        }
    }
}
