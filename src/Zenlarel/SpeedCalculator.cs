using System.Collections.Generic;

namespace Zenlarel
{
    /// <summary>
    /// A download speed in bytes per second over the last samples. Each Update gives the bytes
    /// downloaded so far and the seconds since the previous Update; the first Update after
    /// construction or Reset only sets the starting count.
    /// </summary>
    public class SpeedCalculator
    {
        private int m_MaxSamples;
        private long m_LastBytes = -1;
        private Queue<KeyValuePair<long, float>> m_Samples = new Queue<KeyValuePair<long, float>>();

        public SpeedCalculator(int maxSamples)
        {
            m_MaxSamples = maxSamples;
        }

        public float Value
        {
            get
            {
                long bytes = 0;
                float seconds = 0f;
                foreach (KeyValuePair<long, float> sample in m_Samples)
                {
                    bytes += sample.Key;
                    seconds += sample.Value;
                }
                return seconds > 0f ? bytes / seconds : 0f;
            }
        }

        public void Update(long bytes, float deltaTime)
        {
            if (m_LastBytes >= 0)
            {
                m_Samples.Enqueue(new KeyValuePair<long, float>(System.Math.Max(bytes - m_LastBytes, 0), deltaTime));
                if (m_Samples.Count > m_MaxSamples)
                {
                    m_Samples.Dequeue();
                }
            }
            m_LastBytes = bytes;
        }

        public void Reset()
        {
            m_Samples.Clear();
            m_LastBytes = -1;
        }
    }
}
