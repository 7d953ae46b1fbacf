// Stand-in for the Unity engine's AudioClip: float samples in memory, read from a WAV file
// (16-bit PCM) or made and filled by code; nothing is played.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] m_Data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Data = new float[lengthSamples * channels], channels = channels, frequency = frequency, samples = lengthSamples };
        }

        /// <summary>Copies data into the samples from offsetSamples on, as far as the clip reaches.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, m_Data, start, Math.Min(data.Length, m_Data.Length - start));
            return true;
        }

        /// <summary>Copies the samples from offsetSamples on into data (interleaved channels).</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(m_Data, start, data, 0, Math.Min(data.Length, m_Data.Length - start));
            return true;
        }

        /// <summary>A clip from the bytes of a RIFF WAVE file with 16-bit PCM data; null for anything else.</summary>
        internal static AudioClip FromWav(byte[] bytes, string name)
        {
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE") return null;
            var reader = new BinaryReader(new MemoryStream(bytes));
            reader.BaseStream.Position = 12;
            int format = 0, channels = 0, frequency = 0, bits = 0;
            while (reader.BaseStream.Position + 8 <= bytes.Length)
            {
                string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                int size = reader.ReadInt32();
                long next = reader.BaseStream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    format = reader.ReadInt16();
                    channels = reader.ReadInt16();
                    frequency = reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt16();
                    bits = reader.ReadInt16();
                }
                else if (id == "data")
                {
                    if (format != 1 || bits != 16 || channels <= 0) return null;
                    int count = Math.Min(size, bytes.Length - (int)reader.BaseStream.Position) / 2;
                    var data = new float[count];
                    for (int i = 0; i < count; i++) data[i] = reader.ReadInt16() / 32768f;
                    return new AudioClip { name = name, m_Data = data, channels = channels, frequency = frequency, samples = count / channels };
                }
                reader.BaseStream.Position = next;
            }
            return null;
        }
    }
}

namespace UnityEngine
{
    /// <summary>Stand-in for the Unity engine's AudioSource: plays for the clip's length of frame time; nothing is heard.</summary>
    public sealed class AudioSource : Behaviour
    {
        float m_PlayingUntil = -1f;

        public AudioClip clip { get; set; }
        public bool isPlaying { get { return Time.time < m_PlayingUntil; } }

        /// <summary>Plays clip from its start, until its length has passed.</summary>
        public void Play() { m_PlayingUntil = clip == null ? -1f : Time.time + clip.length; }

        /// <summary>One-shots overlap: the source plays until the last of them ends.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) m_PlayingUntil = Mathf.Max(m_PlayingUntil, Time.time + clip.length);
        }
    }
}
