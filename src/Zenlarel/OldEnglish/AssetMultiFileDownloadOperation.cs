/*
 * Downloads a list of files through ResourceDownloader, skipping any file already installed under
 * its name and hash. It limits concurrent downloads, and that limit drops to 1 while throughput
 * stays low. AddFile builds the list and the total size, Start queues the missing files as
 * AssetFileDownloadInspectOperation tasks, and each Update polls running tasks, hands pending ones
 * to the downloader and refreshes a smoothed speed. With KeepAlive set, a failed task goes back to
 * the front of the queue and resumes. Otherwise it is kept as failed, and under early stop any
 * failure stops all running downloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Zenlarel.OldEnglish{
    public class AssetMultiFileDownloadOperation : AssetLoadOperation{

        protected string m_TemporaryPath;
        protected string m_InstallPath;
        protected string m_DownloadUrl;
        protected bool m_EarlyStop;
        protected string m_Error;
        protected int m_MaxIntercurrentCount = 5;
        /// <summary>
        /// The cap actually used when tasks are started, set to MaxIntercurrentCount or 1. It stays
        /// 0 until the setter runs or the first Update reaches its end, so unless
        /// MaxIntercurrentCount was set, no task starts on the first Update.
        /// </summary>
        protected int m_IntercurrentCount;
        private float m_CalcSpeedPeriod = 0.2f;
        /// <summary>
        /// Summed sizes of files Start found already installed; they count toward DownloadSize, so
        /// progress begins from them.
        /// </summary>
        private long m_LastDownloadSize;
        private float m_LastCalcSpeedDownloadSize;
        private float m_CalcSpeedTimer;
        /// <summary>
        /// Compared with the smoothed speed, in DownloadSize units per second.
        /// </summary>
        private float m_LowSpeedThreshold = 2048f;
        private float m_DownloadSpeed;
        /// <summary>
        /// Seconds during which the smoothed speed has stayed below the threshold; any sample at or
        /// above it resets this to 0.
        /// </summary>
        private float m_LowSpeedDuration;
        protected long m_TotalFileSize;
        private bool m_ShouldStop;

        protected bool m_KeepAlive = true;
        protected int m_Timeout = 5000;

        private LinkedList<AssetFileDownloadInspectOperation> m_PendingList = new LinkedList<AssetFileDownloadInspectOperation>();
        private LinkedList<AssetFileDownloadInspectOperation> m_RunningList = new LinkedList<AssetFileDownloadInspectOperation>();
        private LinkedList<AssetFileDownloadInspectOperation> m_FinishedList = new LinkedList<AssetFileDownloadInspectOperation>();
        private LinkedList<AssetFileDownloadInspectOperation> m_FailedList = new LinkedList<AssetFileDownloadInspectOperation>();

        private List<AssetFileItem> m_FileList = new List<AssetFileItem>();

        public AssetMultiFileDownloadOperation(string temporaryPath, string installPath, string url, bool earlyStop = false){
            m_TemporaryPath = temporaryPath;
            m_InstallPath = installPath;
            m_DownloadUrl = url;
            m_EarlyStop = earlyStop;
            m_ShouldStop = false;
        }

        public string Error{
            get{
                return m_Error;
            }
        }

        public int MaxIntercurrentCount{
            get{
                return m_MaxIntercurrentCount;
            }

            set{
                m_MaxIntercurrentCount = value;
                // Also resets the cap in use at once, though the end of the next Update recomputes
                // it from the low-speed state.
                m_IntercurrentCount = m_MaxIntercurrentCount;
            }
        }

        /// <summary>
        /// Failed tasks, and tasks sent back to pending for a retry, are left out, so this total
        /// can fall when a running download fails.
        /// </summary>
        public long DownloadSize{
            get{
                long fileSize = 0;
                foreach (AssetFileDownloadInspectOperation task in m_FinishedList)
                    fileSize += task.DownloadSize;
                foreach (AssetFileDownloadInspectOperation task in m_RunningList)
                    fileSize += task.DownloadSize;

                return fileSize + m_LastDownloadSize;
            }
        }

        public float DownloadSpeed{
            get{
                return m_DownloadSpeed;
            }
        }

        public float LowSpeedThreshold{
            set{
                m_LowSpeedThreshold = value;
            }
        }

        public float LowSpeedDuration{
            get{
                return m_LowSpeedDuration;
            }
        }

        public bool KeepAlive{
            get{
                return m_KeepAlive;
            }
            set{
                m_KeepAlive = value;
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
        /// Must be called before Start, which builds its queue from this list; the size is added
        /// even when the file turns out to be installed already.
        /// </summary>
        public void AddFile(AssetFileItem fileItem){
            m_TotalFileSize += fileItem.size;
            m_FileList.Add(fileItem);
        }

        public void Start(){

            foreach (AssetFileItem file in m_FileList){
                // The installed name is the file name, a dash and the hash, so a file whose hash
                // changed counts as missing and is downloaded again.
                string finalLocalPath = m_InstallPath + "/" + file.name + "-" + file.hash;
                if (File.Exists(finalLocalPath)){
                    m_LastDownloadSize += file.size;
                }else{
                    AssetFileDownloadInspectOperation task = new AssetFileDownloadInspectOperation(file.name,file.hash);
                    task.AssetFileItem = file;
                    m_PendingList.AddLast(task);
                }
            }

            // Baseline for the first speed sample, so already-installed files do not show up as a
            // burst of speed.
            m_LastCalcSpeedDownloadSize = DownloadSize;
            m_LowSpeedDuration = 0;
        }

        public override bool Update(){
            LinkedListNode<AssetFileDownloadInspectOperation> itNode = null;
            LinkedListNode<AssetFileDownloadInspectOperation> itNext = null;
            AssetFileDownloadInspectOperation task = null;

            if (m_ShouldStop){
                RequestStopInternal();
                m_Error = "Stop";
                return false;
            }

            // 检查执行中条目
            itNode = m_RunningList.First;
            while (itNode != null){
                itNext = itNode.Next;
                task = itNode.Value;
                if (task != null){
                    task.Update();
                    if (!string.IsNullOrEmpty(task.Error)){
                        itNode.List.Remove(itNode);
                        // Under KeepAlive a failed task never reaches m_FailedList, so early stop
                        // never fires and the task is retried ahead of the others with resume
                        // turned on.
                        if (m_KeepAlive){
                            m_PendingList.AddFirst(itNode);
                        }else{
                            m_FailedList.AddLast(itNode);
                        }
                    }else if (task.IsDone()){
                        itNode.List.Remove(itNode);
                        m_FinishedList.AddLast(itNode);
                    }
                }
                itNode = itNext;
            }

            // 启动新条目
            int intercurrentCount = m_RunningList.Count;
            itNode = m_PendingList.First;
            while (intercurrentCount < m_IntercurrentCount && itNode != null){
                ++intercurrentCount;
                itNext = itNode.Next;
                task = itNode.Value;
                if (task != null){
                    // File names are appended straight to the base URL and the base paths here,
                    // with no separator added.
                    string src = m_DownloadUrl + task.AssetFileItem.name;
                    string temporaryFile = m_TemporaryPath  + task.AssetFileItem.name + "-" + task.AssetFileItem.hash;
                    string final = m_InstallPath + task.AssetFileItem.name + "-" + task.AssetFileItem.hash;
                    bool resumeFromBreakPoint = m_KeepAlive;
                    // The task object is not started itself; the downloader receives its
                    // AssetFileItem, and the task is then only polled from the running list.
                    ResourceDownloader.Instance.DownloadFileInternal(task.AssetFileItem,src, temporaryFile, final, m_Timeout,resumeFromBreakPoint);
                    itNode.List.Remove(itNode);
                    m_RunningList.AddLast(itNode);
                }
                itNode = itNext;
            }

            m_CalcSpeedTimer += Time.deltaTime;
            if (m_CalcSpeedTimer >= m_CalcSpeedPeriod){
                long curDownloadSize = DownloadSize;
                // The speed is taken over the nominal 0.2 s period rather than the measured timer,
                // and is clamped at 0 because DownloadSize can fall. Growing from 10000 to 12048
                // gives a sample of 2048 / 0.2 = 10240. A previous smoothed speed of 4096 then
                // becomes 0.5 × 4096 + 0.5 × 10240 = 7168.
                float sampleSpeed = Mathf.Max((curDownloadSize - m_LastCalcSpeedDownloadSize) / m_CalcSpeedPeriod, 0);
                m_DownloadSpeed = m_DownloadSpeed * 0.5f + sampleSpeed * 0.5f;
                m_LastCalcSpeedDownloadSize = curDownloadSize;
                if (m_DownloadSpeed < m_LowSpeedThreshold){
                    // Adds the real time since the last sample, at least 0.2 s, rather than the
                    // nominal period.
                    m_LowSpeedDuration += m_CalcSpeedTimer;
                }else{
                    m_LowSpeedDuration = 0;
                }
                m_CalcSpeedTimer = 0;
            }

            // After 6 seconds of low speed only new starts are held to one running task; tasks
            // already running above that count carry on.
            if (m_LowSpeedDuration >= 6){
                m_IntercurrentCount = 1;
            }else{
                m_IntercurrentCount = m_MaxIntercurrentCount;
            }

            if (m_EarlyStop){
                if (m_FailedList.Count > 0){
                    RequestStopInternal();
                    m_Error = FindError();
                    return false;
                }
            }

            // False means no task is pending or running; true asks the caller to call again.
            if (m_RunningList.Count <= 0 && m_PendingList.Count <= 0)
                return false;
            return true;
        }

        public override bool IsDone(){
            if (m_ShouldStop)
                return true;

            if (m_EarlyStop && m_FailedList.Count > 0)
                return true;

            if (m_RunningList.Count <= 0 && m_PendingList.Count <= 0)
                return true;

            return false;
        }

        public void RequestStop(){
            m_ShouldStop = true;
        }

        /// <summary>
        /// Asks the downloader to stop each running file by name; the tasks themselves stay in the
        /// running list.
        /// </summary>
        private void RequestStopInternal(){
            ResourceDownloader downloader = ResourceDownloader.Instance;
            LinkedListNode<AssetFileDownloadInspectOperation> itNode = m_RunningList.First;
            LinkedListNode<AssetFileDownloadInspectOperation> itNext = null;
            while (itNode != null){
                itNext = itNode.Next;
                AssetFileDownloadInspectOperation task = itNode.Value;
                if (task != null)
                    downloader.StopDownload(task.AssetFileItem.name);
                itNode = itNext;
            }
        }

        /// <summary>
        /// Builds "Fail to download" followed by each failed task's error on its own line, in the
        /// order the failures happened.
        /// </summary>
        private string FindError(){

            StringBuilder err = StringBuilderCache.Acquire();
            err.Append("Fail to download\n");

            var itNode = m_FailedList.First;
            LinkedListNode<AssetFileDownloadInspectOperation> itNext = null;
            AssetFileDownloadInspectOperation task = null;
            while (itNode != null){
                itNext = itNode.Next;
                task = itNode.Value;
                err.Append(task.Error);
                err.Append("\n");
                itNode = itNext;
            }

            return StringBuilderCache.GetStringAndRelease(err);
        }
    }

}
