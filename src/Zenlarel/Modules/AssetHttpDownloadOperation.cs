/*
 * Drives one UnityWebRequest GET through the Operation cycle. Start resets the state and either
 * finds the install file already present or sends the request. Update is then called repeatedly
 * until it returns false, after which IsDone, Error, Progress, DownloadSize and text give the
 * outcome. While the download runs, Progress is the number of bytes received over the
 * Content-Length header. A stall with no new bytes for longer than the timeout ends it with an
 * error. A successful body goes through Install, which keeps it in memory and/or writes it to
 * disk, depending on the two flags.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Zenlarel.Modules
{
    /// <summary>
    /// Downloads one URL. With EnableWriteFile (the default) the data goes to the temporary file,
    /// then is moved to the install file, and a file already installed is not fetched again; with
    /// RetainData it is kept for text. Start again to retry.
    /// </summary>
    public class AssetHttpDownloadOperation : Operation
    {
        protected string m_DownloadUrl;
        protected string m_TmpFilePath;
        protected string m_InstallFilePath;
        protected string m_Error;
        /// <summary>
        /// Defaults to 5000 ms; a value of 0 or less turns the stall check off altogether.
        /// </summary>
        protected int m_Timeout = 5000;
        protected long m_DownloadSize;
        /// <summary>
        /// Stays 0 until a Content-Length header arrives, so Progress reads 0 until then. After an
        /// install, or when the file was already present, it holds the real byte length.
        /// </summary>
        protected long m_TotalFileSize;
        protected bool m_EnableWriteFile = true;
        protected bool m_RetainData;
        protected bool m_ShouldStop;
        private bool m_IsDone;
        private byte[] m_Data;
        private UnityWebRequest m_Request;
        private float m_LastDataTime;

        public AssetHttpDownloadOperation(string url, string tmpFilePath, string installFilePath)
        {
            m_DownloadUrl = url;
            m_TmpFilePath = tmpFilePath;
            m_InstallFilePath = installFilePath;
        }

        public override string Error
        {
            get { return m_Error; }
        }

        public override float Progress
        {
            // For example, 512 of 2048 bytes gives 0.25. A missing or zero length gives 0 instead
            // of dividing by zero.
            get { return m_TotalFileSize <= 0 ? 0f : (float)m_DownloadSize / m_TotalFileSize; }
        }

        public bool EnableWriteFile
        {
            set { m_EnableWriteFile = value; }
        }

        public bool RetainData
        {
            set { m_RetainData = value; }
        }

        /// <summary>
        /// Milliseconds without data after which the download fails.
        /// </summary>
        public int Timeout
        {
            set { m_Timeout = value; }
        }

        public long DownloadSize
        {
            get { return m_DownloadSize; }
        }

        public long FileSize
        {
            get { return m_TotalFileSize; }
        }

        public string text
        {
            get { return m_Data != null ? Encoding.UTF8.GetString(m_Data) : string.Empty; }
        }

        public override void Start()
        {
            m_Error = null;
            m_IsDone = false;
            m_ShouldStop = false;
            m_Data = null;
            m_DownloadSize = 0;
            // With writing turned off, an existing install file is ignored and the URL is always
            // fetched.
            if (m_EnableWriteFile && File.Exists(m_InstallFilePath))
            {
                // An installed file counts as fully downloaded: both sizes equal its length, so
                // Progress is 1 for a non-empty file and the next Update returns false at once.
                m_DownloadSize = m_TotalFileSize = new FileInfo(m_InstallFilePath).Length;
                m_IsDone = true;
                return;
            }

            m_Request = UnityWebRequest.Get(m_DownloadUrl);
            m_Request.SendWebRequest();
            // The stall timer starts when the request is sent.
            m_LastDataTime = Time.realtimeSinceStartup;
        }

        public override bool Update()
        {
            if (m_IsDone)
            {
                return false;
            }

            // A stop request is checked before anything else, so it wins even over a request that
            // has already completed; the request is still disposed below.
            if (m_ShouldStop)
            {
                m_Error = "stop";
            }
            else if (!m_Request.isDone)
            {
                // Re-read on every poll. TryParse leaves 0 in the total when the header is absent
                // or not a number.
                long.TryParse(m_Request.GetResponseHeader("Content-Length"), out m_TotalFileSize);
                // Only growth in the number of received bytes resets the stall timer.
                if ((long)m_Request.downloadedBytes > m_DownloadSize)
                {
                    m_DownloadSize = (long)m_Request.downloadedBytes;
                    m_LastDataTime = Time.realtimeSinceStartup;
                }
                // Example: Timeout 5000 becomes 5 s. If the last new bytes arrived 5.2 s ago, the
                // check fails and the download ends as "Request timeout".
                if (m_Timeout <= 0 || Time.realtimeSinceStartup - m_LastDataTime < m_Timeout / 1000f)
                {
                    return true;
                }
                m_Error = "Request timeout";
            }
            else if (!string.IsNullOrEmpty(m_Request.error))
            {
                m_Error = m_Request.error;
            }
            else
            {
                Install(m_Request.downloadHandler.data);
            }

            // Every ending after the request was sent passes through here: stop, timeout, HTTP
            // error or install. Each one disposes the request and marks the operation done.
            m_Request.Dispose();
            m_IsDone = true;
            return false;
        }

        public override bool IsDone()
        {
            return m_IsDone;
        }

        public void RequestStop()
        {
            m_ShouldStop = true;
        }

        private void Install(byte[] data)
        {
            // On success both sizes become the body length, replacing the header value.
            m_DownloadSize = m_TotalFileSize = data.Length;
            if (m_RetainData)
            {
                m_Data = data;
            }
            if (!m_EnableWriteFile)
            {
                return;
            }

            try
            {
                // The data is written to the temporary path first and moved afterwards, so a
                // failed write stops before the move and leaves the install path untouched. Any
                // exception becomes the error text, and Update still marks the operation done.
                PathUtil.CreateDirectoryIfNotExists(m_TmpFilePath);
                File.WriteAllBytes(m_TmpFilePath, data);
                PathUtil.MoveFile(m_TmpFilePath, m_InstallFilePath);
            }
            catch (Exception e)
            {
                m_Error = e.ToString();
            }
        }
    }
}
