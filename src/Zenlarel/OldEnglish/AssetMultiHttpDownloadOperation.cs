/*
 * Downloads a list of files over HTTP, at most MaxIntercurrentCount at once, each through its own
 * AssetHttpDownloadOperation that writes to a temporary path and installs to a destination path.
 * Start skips files whose destination already exists and counts their size as downloaded, then
 * queues the rest. Each Update polls the downloading tasks, files them as finished or failed, and
 * starts pending ones. A failed file is never retried: under early stop it stops every running
 * task and ends the operation with an error, and otherwise the operation simply finishes once
 * nothing is pending or downloading.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Zenlarel.OldEnglish{
    public class AssetMultiHttpDownloadOperation : AssetLoadOperation{

        protected string m_TemporaryPath;
        protected string m_TemporarySuffix;
        protected string m_InstallPath;
        protected string m_InstallSuffix;
        protected string m_DownloadUrl;
        /// <summary>
        /// Passed unchanged to each task created in Start.
        /// </summary>
        protected bool m_IsOverride;
        protected bool m_IsEarlyStop;
        protected string m_Error;
        protected int m_MaxIntercurrentCount = 5;
        protected bool m_IsDebug = true;
        /// <summary>
        /// Summed sizes of files whose destination already existed at Start.
        /// </summary>
        private long m_LastDownloadSize;
        protected long m_TotalFileSize;
        private bool m_ShouldStop;



        protected int m_Timeout = 5000;

        private LinkedList<AssetHttpDownloadOperation> m_PendingList = new LinkedList<AssetHttpDownloadOperation>();
        private LinkedList<AssetHttpDownloadOperation> m_DownloadingList = new LinkedList<AssetHttpDownloadOperation>();
        private LinkedList<AssetHttpDownloadOperation> m_FinishedList = new LinkedList<AssetHttpDownloadOperation>();
        private LinkedList<AssetHttpDownloadOperation> m_FailedList = new LinkedList<AssetHttpDownloadOperation>();

        private List<FileItem> m_FileList = new List<FileItem>();

        public AssetMultiHttpDownloadOperation(string temporaryPath, string temporarySuffix, string installPath, string installSuffix, string url = "",bool isOverride = false,bool isEarlyStop = false){
            m_TemporaryPath = temporaryPath;
            m_TemporarySuffix = temporarySuffix;
            m_InstallPath = installPath;
            m_InstallSuffix = installSuffix;
            m_DownloadUrl = url;
            m_IsOverride = isOverride;
            m_IsEarlyStop = isEarlyStop;
            m_ShouldStop = false;
        }

        public string Error{
            get{
                return m_Error;
            }
        }

        /// <summary>
        /// Read on every Update, so a change applies from the next call; lowering it does not stop
        /// tasks already downloading.
        /// </summary>
        public int MaxIntercurrentCount{
            get{
                return m_MaxIntercurrentCount;
            }

            set{
                m_MaxIntercurrentCount = value;
            }
        }

        public bool Debug
        {
            set
            {
                m_IsDebug = value;
            }
        }

        /// <summary>
        /// Finished, downloading and already-installed sizes; failed tasks drop out, so this total
        /// can fall when a download fails.
        /// </summary>
        public long DownloadSize{
            get{
                long fileSize = 0;
                foreach (AssetHttpDownloadOperation task in m_FinishedList)
                    fileSize += task.DownloadSize;
                foreach (AssetHttpDownloadOperation task in m_DownloadingList)
                    fileSize += task.DownloadSize;

                return fileSize + m_LastDownloadSize;
            }
        }


        public long TotalFileSize{
            get{
                return m_TotalFileSize;
            }
        }

        public int Timeout{
            get{
                return m_Timeout;
            }
            set{
                m_Timeout = value;
            }
        }

        /// <summary>
        /// Must come before Start, which walks this list; the int size is added into the long
        /// total.
        /// </summary>
        public void AddFile(FileItem fileItem){
            m_TotalFileSize += fileItem.fileSize;
            m_FileList.Add(fileItem);
        }

        public void Start(){

            foreach (FileItem file in m_FileList){

                // Temporary path "tmp", suffix ".part" and file "a.bin" give the download path
                // "tmp/a.bin.part", while the URL is joined to the file name with no separator.
                string url = m_DownloadUrl + file.fileName;
                string downloadPath = m_TemporaryPath + "/" + file.fileName + m_TemporarySuffix;
                string destPath = m_InstallPath + "/" + file.fileName + m_InstallSuffix;


                if (File.Exists(destPath)){
                    m_LastDownloadSize += file.fileSize;
                }else{
                    // The timeout is copied into the task here, so changing Timeout after Start
                    // does not affect tasks already created.
                    AssetHttpDownloadOperation task = new AssetHttpDownloadOperation(url, downloadPath, destPath, m_Timeout, m_IsOverride);
                    m_PendingList.AddLast(task);
                }
            }
        }

        public override bool Update()
        {
            if (m_ShouldStop)
            {
                RequestStopInternal();
                m_Error = "Stop";
                return false;
            }

            LinkedListNode<AssetHttpDownloadOperation> itNode = null;
            LinkedListNode<AssetHttpDownloadOperation> itNext = null;
            int intercurrentCount = 0;

            // Step 1:Check Downloading
            itNode = m_DownloadingList.First;
            while (itNode != null){
                intercurrentCount++;
                itNext = itNode.Next;
                AssetHttpDownloadOperation task = itNode.Value;
                if (task != null){
                    task.Update();
                    // The error is checked before IsDone, so a task that reports both is counted
                    // as failed.
                    if (!string.IsNullOrEmpty(task.Error)){
                        if (m_IsDebug) UnityEngine.Debug.Log("[AssetMultiHttpDownloadOperation] Update: Error when load " + task.DownloadUrl + " - " + task.Error);
                        itNode.List.Remove(itNode);
                        m_FailedList.AddLast(itNode);
                    }else if (task.IsDone()){
                        itNode.List.Remove(itNode);
                        m_FinishedList.AddLast(itNode);
                    }
                }
                itNode = itNext;
            }

            // Step 2:Start new task
            intercurrentCount = m_DownloadingList.Count;
            itNode = m_PendingList.First;
            while (intercurrentCount < m_MaxIntercurrentCount && itNode != null){
                intercurrentCount++;
                itNext = itNode.Next;
                AssetHttpDownloadOperation task = itNode.Value;
                if (task != null)
                {
                    task.Start();
                    itNode.List.Remove(itNode);
                    m_DownloadingList.AddLast(itNode);
                }
                itNode = itNext;
            }

            // Step 3:Check Failed
            if (m_IsEarlyStop){
                if (m_FailedList.Count > 0){
                    RequestStopInternal();
                    m_Error = "Failed download";
                    return false;
                }
            }

            // Step 4:Return if finished
            if (m_DownloadingList.Count <= 0 && m_PendingList.Count <= 0) 
                return false;

            return true;
        }
        public override bool IsDone()
        {
            if (m_ShouldStop)
                return true;

            if (m_IsEarlyStop && m_FailedList.Count > 0)
                return true;

            if (m_DownloadingList.Count <= 0 && m_PendingList.Count <= 0)
                return true;

            return false;
        }

        public void RequestStop()
        {
            m_ShouldStop = true;
        }

        /// <summary>
        /// Asks each downloading task to stop but leaves it in the downloading list; IsDone already
        /// reports true through the stop flag or the early-stop rule.
        /// </summary>
        private void RequestStopInternal()
        {
            LinkedListNode<AssetHttpDownloadOperation> itNode = m_DownloadingList.First;
            LinkedListNode<AssetHttpDownloadOperation> itNext = null;
            while (itNode != null){
                itNext = itNode.Next;
                AssetHttpDownloadOperation task = itNode.Value;
                if (task != null)
                    task.RequestStop();
                itNode = itNext;
            }
        }

        /// <summary>
        /// One file to fetch: its name is appended to the URL and to both paths, and its size feeds
        /// the progress totals.
        /// </summary>
        public struct FileItem{
            public string fileName;
            public int fileSize;
        }
    }
}
