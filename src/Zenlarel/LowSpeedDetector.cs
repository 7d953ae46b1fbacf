using System;

namespace Zenlarel
{
    /// <summary>
    /// Fires onDetected when the speed given to Update stays below the minimum speed for the set
    /// seconds; a speed at or above the minimum starts the count again, and so does firing.
    /// </summary>
    public class LowSpeedDetector
    {
        private float m_MinSpeed;
        private float m_Seconds;
        private float m_LowSeconds;

        public event Action onDetected;

        public LowSpeedDetector(float minSpeed, float seconds)
        {
            m_MinSpeed = minSpeed;
            m_Seconds = seconds;
        }

        public void Update(float speed, float deltaTime)
        {
            if (speed >= m_MinSpeed)
            {
                m_LowSeconds = 0f;
                return;
            }
            m_LowSeconds += deltaTime;
            if (m_LowSeconds >= m_Seconds)
            {
                m_LowSeconds = 0f;
                if (onDetected != null)
                {
                    onDetected();
                }
            }
        }
    }
}
