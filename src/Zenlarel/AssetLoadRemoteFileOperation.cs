namespace Zenlarel
{
    /// <summary>
    /// A remote file load that also gives the body as text, as the update operations read it.
    /// </summary>
    public class AssetLoadRemoteFileOperation : OldEnglish.AssetLoadRemoteFileOperation
    {
        public AssetLoadRemoteFileOperation(string url, float timeout = -1f) : base(url, timeout)
        {
        }

        /// <summary>
        /// The body text; empty until the load is done.
        /// </summary>
        public string RequestTxt
        {
            get { return m_WWW == null ? string.Empty : m_WWW.text; }
        }
    }
}
