namespace Zenlarel.Modules
{
    /// <summary>
    /// The ping of the older update code, as an Operation: Error is "fail" when no reply came
    /// within the timeout in seconds.
    /// </summary>
    public class PingOperation : Operation
    {
        private OldEnglish.PingOperation m_Ping;

        public PingOperation(string url, float timeout = 2f)
        {
            m_Ping = new OldEnglish.PingOperation(url, timeout);
        }

        public override string Error
        {
            get { return m_Ping.Error; }
        }

        public override float Progress
        {
            get { return m_Ping.IsDone() && string.IsNullOrEmpty(m_Ping.Error) ? 1f : 0f; }
        }

        public override void Start()
        {
            m_Ping.Start();
        }

        public override bool Update()
        {
            return m_Ping.Update();
        }

        public override bool IsDone()
        {
            return m_Ping.IsDone();
        }
    }
}
