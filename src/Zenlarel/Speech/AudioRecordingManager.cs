using System;
using UnityEngine;
using Zenlarel.Utilities;

namespace Zenlarel.Speech
{
    /// <summary>
    /// Records from the default microphone at 16 kHz. A recording that reaches
    /// MaxRecordingLengthInSeconds stops by itself and calls the timeout given at its start; the
    /// recorded audio is at least MinRecordingLengthInSeconds long (padded with silence).
    /// </summary>
    public class AudioRecordingManager : MonoSingleton<AudioRecordingManager>
    {
        public const int Frequency = 16000;

        public int MaxRecordingLengthInSeconds = 60;
        public int MinRecordingLengthInSeconds = 0;

        AudioClip m_Recording;
        Action m_OnTimeout;

        /// <summary>The clip being recorded, then the recording itself once it stops or times out.</summary>
        public AudioClip RecordedAudio { get; set; }

        public void StartRecording(Action onTimeout)
        {
            m_OnTimeout = onTimeout;
            m_Recording = Microphone.Start(null, false, MaxRecordingLengthInSeconds, Frequency);
            RecordedAudio = m_Recording;
        }

        /// <summary>The number of samples recorded so far.</summary>
        public int RecordedSamples
        {
            get
            {
                if (m_Recording == null)
                {
                    return RecordedAudio == null ? 0 : RecordedAudio.samples;
                }
                return Microphone.IsRecording(null) ? Microphone.GetPosition(null) : m_Recording.samples;
            }
        }

        public void StopRecording()
        {
            if (m_Recording == null)
            {
                return;
            }
            int samples = RecordedSamples;
            Microphone.End(null);
            var data = new float[samples];
            m_Recording.GetData(data, 0);
            var clip = AudioClip.Create("RecordedAudio", Mathf.Max(samples, MinRecordingLengthInSeconds * Frequency), 1, Frequency, false);
            clip.SetData(data, 0);
            RecordedAudio = clip;
            m_Recording = null;
        }

        void Update()
        {
            if (m_Recording != null && !Microphone.IsRecording(null))
            {
                StopRecording();
                if (m_OnTimeout != null)
                {
                    m_OnTimeout();
                }
            }
        }

        /// <summary>Raises the samples by decibel dB (times 10^(dB/20)), clipped to [-1, 1].</summary>
        public void IncreaseDecibel(float[] data, int decibel)
        {
            float gain = (float)Math.Pow(10, decibel / 20.0);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Mathf.Clamp(data[i] * gain, -1f, 1f);
            }
        }
    }
}
