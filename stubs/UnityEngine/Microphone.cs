// Stand-in for the Unity engine's Microphone: one device that "hears" a WAV file (16-bit PCM), named
// by Microphone.file (a test, or the player's --microphone option). A recording fills its clip with
// the file's first channel, resampled to the asked frequency, as game time passes (Time.time); past
// the end of the file it hears silence. Without a file there is no device.
using System;

namespace UnityEngine
{
    public static class Microphone
    {
        /// <summary>The WAV file the device hears.</summary>
        public static string file;

        static AudioClip s_Clip;
        static float[] s_Source;
        static float s_StartTime;
        static bool s_Loop;
        static int s_Written;

        /// <summary>Starts a recording into a new clip of lengthSec seconds; null without a device.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            AudioClip wav = file == null ? null : AudioClip.FromWav(System.IO.File.ReadAllBytes(file), "Microphone");
            if (wav == null)
            {
                Debug.LogError("Microphone: no device");
                return null;
            }
            var data = new float[wav.samples * wav.channels];
            wav.GetData(data, 0);
            s_Source = new float[(int)((long)wav.samples * frequency / wav.frequency)];
            for (int i = 0; i < s_Source.Length; i++)
            {
                double at = (double)i * wav.frequency / frequency;
                int j = (int)at;
                float a = data[j * wav.channels], b = j + 1 < wav.samples ? data[(j + 1) * wav.channels] : a;
                s_Source[i] = a + (b - a) * (float)(at - j);
            }
            s_Clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            s_StartTime = Time.time;
            s_Loop = loop;
            s_Written = 0;
            return s_Clip;
        }

        /// <summary>The sample the recording writes next.</summary>
        public static int GetPosition(string deviceName)
        {
            Fill();
            return s_Clip == null ? 0 : s_Written % s_Clip.samples;
        }

        /// <summary>False once ended, or once a recording without loop has filled its clip.</summary>
        public static bool IsRecording(string deviceName)
        {
            Fill();
            return s_Clip != null && (s_Loop || s_Written < s_Clip.samples);
        }

        public static void End(string deviceName)
        {
            Fill();
            s_Clip = null;
        }

        /// <summary>Writes what the device heard since the last call.</summary>
        static void Fill()
        {
            if (s_Clip == null) return;
            int heard = (int)((Time.time - s_StartTime) * s_Clip.frequency);
            if (!s_Loop) heard = Math.Min(heard, s_Clip.samples);
            while (s_Written < heard)
            {
                int at = s_Written % s_Clip.samples;
                var part = new float[Math.Min(heard - s_Written, s_Clip.samples - at)];
                for (int i = 0; i < part.Length; i++)
                    part[i] = s_Written + i < s_Source.Length ? s_Source[s_Written + i] : 0f;
                s_Clip.SetData(part, at);
                s_Written += part.Length;
            }
        }
    }
}
