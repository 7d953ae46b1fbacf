/*
 * Polls ResourceDownloader.Instance once per Update for one file. It copies progress and size
 * either from the finished file or from the running download operation into its own fields, which
 * the getters then return.
 */
namespace Zenlarel.Modules
{
    /// <summary>
    /// Waits until ResourceDownloader has downloaded the file with this name and hash, following
    /// the progress and size of its download meanwhile; the downloader's error for the file ends
    /// it with that error.
    /// </summary>
    public class AssetFileDownloadInspectOperation : Operation
    {
        private bool m_IsDone;
        private string m_Error;
        private float m_Progress;
        private long m_DownloadSize;
        private string m_FileName;
        private string m_FileHash;

        public AssetFileDownloadInspectOperation(string fileName, string fileHash)
        {
            m_FileName = fileName;
            m_FileHash = fileHash;
        }

        public override string Error
        {
            get { return m_Error; }
        }

        public override float Progress
        {
            get { return m_Progress; }
        }

        public long DownloadSize
        {
            get { return m_DownloadSize; }
        }

        public AssetFileItem AssetFileItem { get; set; }

        public override bool Update()
        {
            ResourceDownloader downloader = ResourceDownloader.Instance;
            // Through the out argument, every call overwrites m_Error with the downloader's
            // current answer, so an earlier value never lingers.
            AssetFileItem downloadedFile = downloader.GetDownloadedFile(m_FileName, m_FileHash, out m_Error);
            if (downloadedFile != null)
            {
                m_Progress = 1f;
                m_DownloadSize = downloadedFile.size;
            }
            else if (string.IsNullOrEmpty(m_Error))
            {
                // Reached only when the file is not ready and no error was given. If no download
                // operation is found, progress and size keep their last values, which are 0 before
                // any data.
                AssetFileDownloadOperation operation = downloader.GetDownloadOperation(m_FileName);
                if (operation != null)
                {
                    m_Progress = operation.Progress;
                    m_DownloadSize = operation.DownloadSize;
                }
            }

            // Either outcome ends the operation, and Update returns true only while it should be
            // called again. A finished file sets Progress to 1 even if its download operation was
            // never seen.
            m_IsDone = downloadedFile != null || !string.IsNullOrEmpty(m_Error);
            return !m_IsDone;
        }

        public override bool IsDone()
        {
            return m_IsDone;
        }
    }
}
