using UnityEngine;

namespace Zenlarel.Modules
{
    /// <summary>
    /// Pings a host address; Error is "fail" when no reply came within the timeout in seconds.
    /// </summary>
    public class PingOperation : Operation
    {
        private string m_Url;
        private float m_Timer;
        private float m_Timeout;
        private Ping m_Ping;
        private bool m_IsDone;
        private string m_Error;

        public PingOperation(string url, float timeout = 2f)
        {
            m_Url = url;
            m_Timeout = timeout;
        }

        public override string Error
        {
            get { return m_Error; }
        }

        public override float Progress
        {
            get { return m_IsDone ? 1f : 0f; }
        }

        public override void Start()
        {
            m_Timer = 0;
            m_Ping = new Ping(m_Url);
        }

        public override bool Update()
        {
            if (m_Ping.isDone)
            {
                m_IsDone = true;
                return false;
            }

            m_Timer += Time.deltaTime;
            if (m_Timer > m_Timeout)
            {
                m_Error = "fail";
                return false;
            }

            return true;
        }

        public override bool IsDone()
        {
            return !string.IsNullOrEmpty(m_Error) || m_IsDone;
        }
    }
}
