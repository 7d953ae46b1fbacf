/*
 * Makes the HTTP download retry in place: Start resets the attempt count, and each Update lets the
 * base step first, then restarts the base download after an error, unless a stop was asked for or
 * the attempt limit is reached.
 */
namespace Zenlarel.Modules
{
    /// <summary>
    /// Downloads one file of a manifest: resourceUrl + name, through tmpPath + name-hash, into
    /// installPath + name-hash. A failed attempt starts again until Tries attempts have failed.
    /// </summary>
    public class AssetFileDownloadOperation : AssetHttpDownloadOperation
    {
        private AssetFileItem m_AssetFileItem;
        /// <summary>
        /// The default of one allows no restart unless Tries is set; with Tries = 3, attempts 1 and
        /// 2 can each fail and restart, and a third failure ends it.
        /// </summary>
        private int m_Tries = 1;
        private int m_Attempts;

        public AssetFileDownloadOperation(AssetFileItem fileItem)
            : base(SettingManager.Instance.resourceUrl + fileItem.name,
                  SettingManager.Instance.tmpPath + fileItem.name + "-" + fileItem.hash,
                  SettingManager.Instance.installPath + fileItem.name + "-" + fileItem.hash)
        {
            m_AssetFileItem = fileItem;
        }

        public AssetFileItem AssetFileItem
        {
            get { return m_AssetFileItem; }
        }

        public int Tries
        {
            set { m_Tries = value; }
        }

        public override void Start()
        {
            m_Attempts = 1;
            base.Start();
        }

        public override bool Update()
        {
            bool running = base.Update();
            if (!string.IsNullOrEmpty(m_Error) && !m_ShouldStop && m_Attempts < m_Tries)
            {
                m_Attempts++;
                base.Start();
                // Reports still running, so the caller keeps calling Update on the restarted
                // attempt.
                return true;
            }
            return running;
        }
    }
}
