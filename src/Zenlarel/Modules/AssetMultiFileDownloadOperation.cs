/*
 * Downloads a set of files through ResourceDownloader and skips files already installed. AddFile
 * collects the items and their total size. Start puts one AssetFileDownloadInspectOperation for
 * each missing file into the pending queue. Update runs QueueLooper, which updates the running
 * entries, sorts them into finished, failed or back into pending, and then starts pending entries
 * up to the concurrency limit. RequestStop takes effect on the next Update.
 */
using System.Collections.Generic;
using System.IO;
using System;

namespace Zenlarel.Modules
{
    public class AssetMultiFileDownloadOperation : QueueOperation
    {
        protected string m_TemporaryPath;
        protected string m_InstallPath;
        protected string m_DownloadUrl;
        /// <summary>
        /// Bytes of files found already installed at Start; DownloadSize includes them so progress
        /// counts them as done.
        /// </summary>
        long m_LastDownloadSize;
        protected long m_TotalFileSize;
        bool m_ShouldStop;
        private List<AssetFileItem> m_FileList = new List<AssetFileItem>();
        protected bool m_KeepAlive = true;

        //超时时长
        protected int m_Timeout = 5000;

        public AssetMultiFileDownloadOperation(string temporaryPath, string installPath, string url, bool earlyStop = false)
        {
            m_TemporaryPath = temporaryPath;
            m_InstallPath = installPath;
            m_DownloadUrl = url;
            mEarlyStop = earlyStop;
            m_ShouldStop = false;
        }

        public long DownloadSize
        {
            get
            {
                long size = 0;
                // With 100 bytes installed, one finished file of 50 and one running file reporting
                // 20, DownloadSize is 170; pending and failed entries add nothing.
                foreach (AssetFileDownloadInspectOperation operation in mFinishedList)
                {
                    size += operation.DownloadSize;
                }
                foreach (AssetFileDownloadInspectOperation operation in mRunningList)
                {
                    size += operation.DownloadSize;
                }
                return size + m_LastDownloadSize;
            }
        }

        /// <summary>
        /// When true, failed entries go back to the front of the pending queue and are retried. The
        /// value is also passed to every download call.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return m_KeepAlive;
            }
            set
            {
                m_KeepAlive = value;
            }
        }
        /// <summary>
        /// Includes files that were already installed, so DownloadSize divided by TotalFileSize
        /// gives the overall fraction.
        /// </summary>
        public long TotalFileSize { get { return m_TotalFileSize; } }

        //超时时长
        public int Timeout
        {
            get { return m_Timeout; }
            set { m_Timeout = value; }
        }

        /// <summary>
        /// Must be called before Start. The size is counted even for files that turn out to be
        /// installed already.
        /// </summary>
        public void AddFile(AssetFileItem fileItem)
        {
            m_TotalFileSize += fileItem.size;
            m_FileList.Add(fileItem);
        }

        public void Start()
        {
            foreach (AssetFileItem assetFileItem in m_FileList)
            {
                // An installed copy is named name-hash under the install path: name "a" and hash
                // "h1" give installPath + "/a-h1".
                string savedPath = m_InstallPath + "/" + assetFileItem.name + "-" + assetFileItem.hash;
                if (File.Exists(savedPath))
                {
                    m_LastDownloadSize += assetFileItem.size;
                }
                else
                {
                    AssetFileDownloadInspectOperation operation = new AssetFileDownloadInspectOperation(assetFileItem.name, assetFileItem.hash);
                    operation.AssetFileItem = assetFileItem;
                    mPendingList.AddLast(operation);
                }
            }
        }

        /// <summary>
        /// The stop flag is checked only here and is never cleared, so from then on every Update
        /// returns false and QueueLooper no longer runs.
        /// </summary>
        public override bool Update()
        {
            if (m_ShouldStop)
            {
                RequestStopInternal();
                mError = "Stop";
                return false;
            }
            return QueueLooper();
        }

        public bool QueueLooper()
        {
            LinkedListNode<Operation> current = null;
            //First checking is there any running operation raise a error(or done)?   eg. mRunningList
            current = mRunningList.First;
            LinkedListNode<Operation> next;
            while (current != null)
            {
                // The next node is saved first, because the current node may be moved to another
                // list below.
                next = current.Next;
                Operation operation = current.Value;
                if (operation != null)
                {
                    operation.Update();

                    if (!string.IsNullOrEmpty(operation.Error))
                    {
                        current.List.Remove(current);

                        // The requeued entry sits at the head of the pending queue, so the start
                        // loop below can restart it in this same call. With KeepAlive on, the
                        // failed list stays empty and the early stop below never fires.
                        if (m_KeepAlive)
                            mPendingList.AddFirst(current);
                        else
                            mFailedList.AddLast(current);
                        OnOperationFailed(operation);
                    }
                    else if (operation.IsDone())
                    {
                        current.List.Remove(current);
                        mFinishedList.AddLast(current);
                        OnOperationFinished(operation);
                    }
                }
                current = next;
            }

            //Then check running queue, and start more new operation if there are. eg. mPendingList
            int runningCount = mRunningList.Count;
            current = mPendingList.First;
            // runningCount goes up with each start in this pass. With a limit of 3, 1 running and
            // 5 pending, 2 are started.
            while (runningCount < mMaxIntercurrentCount && current != null)
            {
                runningCount++;
                next = current.Next;
                Operation operation = current.Value;
                if (operation != null)
                {
                    AssetFileDownloadInspectOperation o = operation as AssetFileDownloadInspectOperation;
                    // Starts the actual transfer for this file with the configured timeout and 3
                    // tries, passing on the KeepAlive setting as clearError.
                    ResourceDownloader.Instance.DownloadFileInternal(o.AssetFileItem, m_Timeout, 3, m_KeepAlive);

                    current.List.Remove(current);
                    mRunningList.AddLast(current);
                }
                current = next;
            }

            // Early stop
            if (mEarlyStop && mFailedList.Count > 0)
            {
                mError = FindError();
                return false;
            }

            // Returns false once both queues are empty, meaning every file has finished or failed.
            // When no file was missing at Start, this happens on the first Update.
            if (mPendingList.Count <= 0 && mRunningList.Count <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only sets a flag; the stop itself happens on the next Update.
        /// </summary>
        public void RequestStop()
        {
            m_ShouldStop = true;
        }

        /// <summary>
        /// Stops the running downloads by file name. Pending entries stay queued and never start,
        /// because Update no longer reaches QueueLooper.
        /// </summary>
        void RequestStopInternal()
        {
            ResourceDownloader downloader = ResourceDownloader.Instance;
            LinkedListNode<Operation> current = mRunningList.First;
            LinkedListNode<Operation> next;
            while (current != null)
            {
                Operation operation = current.Value;
                next = current.Next;

                AssetFileDownloadInspectOperation o = operation as AssetFileDownloadInspectOperation;
                if (o != null)
                {
                    downloader.StopDownload(o.AssetFileItem.name);
                }
                current = next;
            }
        }
    }
}
