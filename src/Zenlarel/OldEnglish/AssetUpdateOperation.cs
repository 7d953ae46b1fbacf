/*
 * Runs an asset update as a per-frame state machine. AssetUpdateOperation compares local and
 * remote manifest versions, downloads the remote manifest, and diffs its items against a SQLite
 * table and the resource folder. It then downloads the changed files, unzips the archives, moves
 * everything into the resource path and records what it installed. FileListUnzipOperation runs
 * many FileUnzipOperation instances under a concurrency cap, and each of those extracts one
 * archive a few entries per Update call. Every operation is started once with Start and then
 * polled with Update until it returns false, with IsDone and Error reporting the outcome.
 */
namespace Zenlarel.OldEnglish
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    public class AssetUpdateOperation : AssetLoadOperation
    {
        /// <summary>
        /// Path fields are joined to file names by plain concatenation, so each must end with a
        /// separator unless empty: the temporary path holds manifest files until install, the
        /// install path receives downloads and unzipped folders, and the resource path is the final
        /// location.
        /// </summary>
        protected string m_TemporaryPath;
        protected string m_InstallPath;
        protected string m_ResourcePath;
        protected string m_ManifestVersionFileName;
        protected string m_ManifestFileName;
        /// <summary>
        /// Base URL prefixed to both manifest names and handed to the multi-file download, again by
        /// plain concatenation.
        /// </summary>
        protected string m_DownloadUrl;
        protected State m_State;
        /// <summary>
        /// Filled by ExtractDiff and walked in order during install, where only the prefix that
        /// moved without an exception is written to the database.
        /// </summary>
        protected List<AssetFileItem> m_FileListToDownload = new List<AssetFileItem>();
        /// <summary>
        /// Archives among the items to download, each pointing at the downloaded name + '-' + hash
        /// in the install path and at a folder of the same name without .zip.
        /// </summary>
        protected List<FileListUnzipOperation.FileItem> m_FileListToUnzip = new List<FileListUnzipOperation.FileItem>();
        /// <summary>
        /// Share of the 0..1 progress reserved for unzipping; downloading fills the rest.
        /// </summary>
        protected float m_ProgressRatioForUnzip;
        /// <summary>
        /// Set by RequestStop and checked first in every Update.
        /// </summary>
        protected bool m_ShouldStop = false;
        private PingOperation m_PingOp;
        private AssetLoadFileOperation m_LoadLocalManifestVersionOp;
        private AssetHttpDownloadOperation m_LoadRemoteManifestVersionOp;
        protected AssetHttpDownloadOperation m_LoadRemoteManifestOp;
        protected AssetMultiFileDownloadOperation m_UpgradeOp;
        protected FileListUnzipOperation m_FileListUnzipOp;
        /// <summary>
        /// Invoked at the end of every Update that is not stopping, with the current progress.
        /// </summary>
        public AssetUpdateOperation.OnChange onChange;
        protected string m_Error;
        protected string m_Message;
        protected float m_Progress;

        // 读取的时候每秒读取的判断速度是否小于某个值
        private float m_LowSpeedThreshold = 2048;

        /// <summary>
        /// Only stores settings and sets Init; nothing runs until Start.
        /// </summary>
        public AssetUpdateOperation(string manifestVersionFileName, string manifestFileName, string url, string temporaryPath = "", string installPath = "", string resourcePath = "")
        {
            m_TemporaryPath = temporaryPath;
            m_InstallPath = installPath;
            m_ResourcePath = resourcePath;
            m_ManifestVersionFileName = manifestVersionFileName;
            m_ManifestFileName = manifestFileName;
            m_DownloadUrl = url;
            m_ProgressRatioForUnzip = 0f;
            m_State = State.Init;
        }

        public string Error => m_Error;

        public string Message => m_Message;

        public float Progress => m_Progress;

        protected bool m_IgnoreCompareManifestVersion;

        /// <summary>
        /// Write-only. When set before Start, the version file is neither fetched, compared nor
        /// installed, and the full manifest is fetched directly.
        /// </summary>
        public bool IgnoreCompareManifestVersion {
            set { m_IgnoreCompareManifestVersion = value; }
        }

        protected bool m_KeepAlive;

        /// <summary>
        /// When true, a failed version or manifest download is restarted on the next Update instead
        /// of ending the update, and the flag is also passed to the multi-file download.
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

        protected bool m_EnablePing;

        /// <summary>
        /// Read only in Start, and only when KeepAlive is off.
        /// </summary>
        public bool EnablePing
        {
            get
            {
                return m_EnablePing;
            }
            set
            {
                m_EnablePing = value;
            }
        }

        public float LowSpeedThreshold
        {
            get
            {
                return m_LowSpeedThreshold;
            }

            set
            {
                m_LowSpeedThreshold = value;
            }
        }

        /// <summary>
        /// Reports the low-speed time of whichever download stage is active. In every other state,
        /// including Unzip and Done, it is 0.
        /// </summary>
        public float LowSpeedDuration
        {
            get
            {
                if (m_State == State.LoadManifestVersion)
                {
                    return m_LoadRemoteManifestVersionOp.LowSpeedDuration;
                }
                else if (m_State == State.LoadManifest)
                {
                    return m_LoadRemoteManifestOp.LowSpeedDuration;
                }
                else if (m_State == State.Upgrade)
                {
                    return m_UpgradeOp.LowSpeedDuration;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Uses the same stage dispatch as LowSpeedDuration and returns 0 outside the three
        /// download states.
        /// </summary>
        public float DownloadSpeed
        {
            get
            {
                if (m_State == State.LoadManifestVersion)
                {
                    return m_LoadRemoteManifestVersionOp.DownloadSpeed;
                }
                else if (m_State == State.LoadManifest)
                {
                    return m_LoadRemoteManifestOp.DownloadSpeed;
                }
                else if (m_State == State.Upgrade)
                {
                    return m_UpgradeOp.DownloadSpeed;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Call once before polling Update. Without network, the operation ends at once with an
        /// error, and the first Update returns false.
        /// </summary>
        public void Start()
        {
            m_Progress = 0f;
            if (!Zenlarel.Old.NetworkManager.Instance.IsNetworkReachable())
            {
                m_Error = "network unreachable";
                m_State = State.Done;
                return;
            }

            if (m_EnablePing && !m_KeepAlive)
            {
                m_PingOp = ResourceDownloader.Instance.Ping(null, 2f);
            }

            if (m_IgnoreCompareManifestVersion)
            {
                LoadManifest();
            }
            else
            {
                LoadManifestVersion();
            }
        }

        /// <summary>
        /// Each call handles only the branch for the current state, so transit states such as
        /// AfterUpgrade take an extra call. Returns true while work remains and false once Done or
        /// stopped.
        /// </summary>
        public override bool Update()
        {
            // 如果退出了，这里需要全部杀掉
            if (m_ShouldStop)
            {
                // Sub-operations are stopped here rather than in RequestStop, so stopping takes
                // effect on the next poll; the state is left as it was, but IsDone reports true
                // through the flag.
                RequestStopInternal();
                m_Error = "stop";
                return false;
            }

            if (m_State == State.LoadManifestVersion)
            {
                m_LoadRemoteManifestVersionOp.Update();
                // The error is checked before completion, so a download that ends with an error
                // never proceeds to the comparison.
                if (!string.IsNullOrEmpty(m_LoadRemoteManifestVersionOp.Error))
                {
                    if (m_KeepAlive)
                    {
                        // Restarts the same request object, and the stage continues on later
                        // calls.
                        m_LoadRemoteManifestVersionOp.Start();
                    }
                    else
                    {
                        m_Error = "fail to load remote manifest version - " + m_LoadRemoteManifestVersionOp.Error;
                        m_State = State.Done;
                    }
                }
                else if (m_LoadRemoteManifestVersionOp.IsDone() && m_LoadLocalManifestVersionOp.IsDone())
                {
                    // Reached only when both the remote and the local version loads are done. A
                    // local load that ended with an error still counts as done.
                    m_State = State.CompareManifestVersion;
                    CompareManifestVersion();
                }
            }
            else if (m_State == State.LoadManifest)
            {
                m_LoadRemoteManifestOp.Update();
                if (!string.IsNullOrEmpty(m_LoadRemoteManifestOp.Error))
                {
                    if (m_KeepAlive)
                    {
                        m_LoadRemoteManifestOp.Start();
                    }
                    else
                    {
                        m_Error = "fail to load remote manifest - " + m_LoadRemoteManifestOp.Error;
                        m_State = State.Done;
                    }
                }
                else if (m_LoadRemoteManifestOp.IsDone())
                {
                    // CompareManifest parses and diffs immediately, leaving the state as Done on
                    // bad input or moving it to Upgrade or AfterUpgrade.
                    m_State = State.CompareManifest;
                    CompareManifest();
                }
            }
            else if (m_State == State.Upgrade)
            {
                // Downloaded bytes over total bytes, guarded against a zero total, scaled into the
                // download share. Example: with a ratio of 0.1 and 40 of 80 MB downloaded,
                // progress is 0.5 × 0.9 = 0.45.
                float percent = m_UpgradeOp.DownloadSize * 1.0f / Mathf.Max(m_UpgradeOp.TotalFileSize, Mathf.Epsilon);
                m_Progress = percent * (1 - m_ProgressRatioForUnzip);
                Debug.Log("[AssetUpdateOperation] upgrade: progress = " + m_Progress + ", speed = " + m_UpgradeOp.DownloadSpeed);
                if (!string.IsNullOrEmpty(m_UpgradeOp.Error))
                {
                    m_Error = m_UpgradeOp.Error;
                    m_State = State.Done;
                }
                else if (m_UpgradeOp.IsDone())
                {
                    m_State = State.AfterUpgrade;
                }
            }
            else if (m_State == State.AfterUpgrade)
            {
                // With no archives queued, the unzip stage is skipped and install runs on the next
                // call.
                if (m_FileListToUnzip.Count > 0)
                {
                    m_State = State.Unzip;
                    m_FileListUnzipOp = FileHelper.Instance.MultiUnzipFile(m_FileListToUnzip.ToArray(), false);
                }
                else
                {
                    m_State = State.AfterUnzip;
                    m_FileListUnzipOp = null;
                }
            }
            else if (m_State == State.Unzip)
            {
                // Unzip progress fills the share left after downloading. Example: with a ratio of
                // 0.1 and half the archive bytes unzipped, progress is 0.9 + 0.1 × 0.5 = 0.95.
                float percent = m_FileListUnzipOp.UnzippedSize * 1.0f / Mathf.Max(m_FileListUnzipOp.TotalFileSize, Mathf.Epsilon);
                m_Progress = (1 - m_ProgressRatioForUnzip) + m_ProgressRatioForUnzip * percent;
                Debug.Log("[AssetUpdateOperation] unzip: progress = " + m_Progress);
                if (!string.IsNullOrEmpty(m_FileListUnzipOp.Error))
                {
                    m_Error = m_FileListUnzipOp.Error;
                    m_State = State.Done;
                }
                else if (m_FileListUnzipOp.IsDone())
                {
                    m_State = State.AfterUnzip;
                }
            }
            else if (m_State == State.AfterUnzip)
            {
                // The for increment runs only after an iteration completes, so if item k throws,
                // installed stays k and only items 0..k-1 are recorded below.
                int installed = 0;
                try
                {
                    for (int fileIndex = 0; fileIndex < m_FileListToDownload.Count; fileIndex++, installed++)
                    {
                        AssetFileItem fileItem = m_FileListToDownload[fileIndex];
                        if (fileItem.name.EndsWith(".zip"))
                        {
                            // The archive was unzipped into a folder named like it without .zip,
                            // and that folder is moved whole. Example: pack.zip with hash h was
                            // saved as pack.zip-h and unzipped into pack, so pack moves and
                            // pack.zip-h is deleted.
                            string unzippedFolder = fileItem.name.Replace(".zip", string.Empty);

                            PathUtil.MoveDirectory(m_InstallPath + unzippedFolder, m_ResourcePath + unzippedFolder);

                            // remove zip file
                            string zipFile = Path.Combine(m_InstallPath, fileItem.name + '-' + fileItem.hash);
                            if (File.Exists(zipFile))
                            {
                                File.Delete(zipFile);
                            }
                        }
                        else
                        {
                            // Plain files were downloaded as name-hash and lose the hash suffix
                            // when moved into the resource path.
                            PathUtil.MoveFile(m_InstallPath + fileItem.name + "-" + fileItem.hash, m_ResourcePath + fileItem.name);
                        }
                    }

                    // move manifest file
                    PathUtil.MoveFile(m_TemporaryPath + m_ManifestFileName, m_ResourcePath + m_ManifestFileName);
                    // The manifest files move only after all items, so an exception in the loop
                    // leaves them in the temporary path. The version file exists there only when
                    // the version comparison ran.
                    if (!m_IgnoreCompareManifestVersion)
                    {
                        PathUtil.MoveFile(m_TemporaryPath + m_ManifestVersionFileName, m_ResourcePath + m_ManifestVersionFileName);
                    }
                }
                catch (Exception ex)
                {
                    // The error is kept, but the database step below still runs and the state
                    // still becomes Done.
                    m_Error = ex.ToString();
                }

                // update database
                var dbSQLite = Zenlarel.Modules.SQLiteManager.Instance.GetDbAccess("zenlarel-download");
                // Rows are upserted by name, so the next ExtractDiff finds the new hashes and
                // skips these items.
                for (int fileIndex = 0; fileIndex < installed; fileIndex++)
                {
                    dbSQLite.UpsertItem<AssetFileItem>("asset_download_files", m_FileListToDownload[fileIndex], "name");
                }

                // complete
                m_State = State.Done;
            }

            // notify progress
            if (onChange != null)
            {
                onChange.Invoke(this.Progress);
            }

            return m_State != State.Done;
        }

        private void LoadManifestVersion()
        {
            // The state is set first so that Update polls both loads from its next call.
            m_State = State.LoadManifestVersion;

            // load local manifest version file
            m_LoadLocalManifestVersionOp = FileHelper.Instance.LoadFile(m_ManifestVersionFileName);

            // load remote manifest version file
            m_LoadRemoteManifestVersionOp = new AssetHttpDownloadOperation(m_DownloadUrl + m_ManifestVersionFileName);
            m_LoadRemoteManifestVersionOp.IgnoreWrite = true;
            m_LoadRemoteManifestVersionOp.EvaluateSpeed = true;
            m_LoadRemoteManifestVersionOp.RetainData = true;
            m_LoadRemoteManifestVersionOp.Start();
        }

        private void CompareManifestVersion()
        {
            string remoteManifestVersionContent = m_LoadRemoteManifestVersionOp.text;
            // A failed local load is compared as an empty version string.
            string localManifestVersionContent = string.IsNullOrEmpty(m_LoadLocalManifestVersionOp.Error) ? m_LoadLocalManifestVersionOp.WWW.text : string.Empty;

            // A result of zero or more ends the update with only m_Message set, leaving Error
            // empty.
            if (MiscUtil.CompareVersion(localManifestVersionContent, remoteManifestVersionContent) >= 0)
            {
                m_Message = "The local manifest version is not lower than that of remote manfest";
                m_State = State.Done;
                return;
            }

            // save
            try
            {
                // The remote version is staged in the temporary path and reaches the resource path
                // only at the end of a successful install.
                PathUtil.WriteToFile(m_TemporaryPath + m_ManifestVersionFileName, m_LoadRemoteManifestVersionOp.text, true);
            }
            catch (Exception e)
            {
                m_Error = e.ToString();
                m_State = State.Done;
                return;
            }

            LoadManifest();
        }

        private void LoadManifest()
        {
            // Reached from Start when version comparison is ignored, or from
            // CompareManifestVersion when the remote version is newer.
            m_State = State.LoadManifest;

            m_LoadRemoteManifestOp = new AssetHttpDownloadOperation(m_DownloadUrl + m_ManifestFileName);
            m_LoadRemoteManifestOp.IgnoreWrite = true;
            m_LoadRemoteManifestOp.EvaluateSpeed = true;
            m_LoadRemoteManifestOp.RetainData = true;
            m_LoadRemoteManifestOp.Start();
        }

        protected void CompareManifest()
        {
            AssetFileList lsRemote = null;
            try
            {
                lsRemote = JsonUtility.FromJson<AssetFileList>(m_LoadRemoteManifestOp.text);
            }
            catch
            {
                lsRemote = null;
            }

            // JSON that fails to parse and JSON without a version both end the update with an
            // error.
            if (lsRemote == null || lsRemote.version == null)
            {
                m_Error = "invalid format of remote manifest";
                m_State = State.Done;
                return;
            }

            ExtractDiff(lsRemote);
        }

        /// <summary>
        /// An item is downloaded when the database has no row for its name, when neither the file
        /// nor its unzipped folder exists in the resource path, or when the stored hash differs.
        /// Example: an archive whose row hash matches but whose folder was deleted is fetched
        /// again.
        /// </summary>
        protected void ExtractDiff(AssetFileList lsRemote)
        {
            var dbSQLite = Zenlarel.Modules.SQLiteManager.Instance.GetDbAccess("zenlarel-download");

            // extract diff
            m_FileListToDownload.Clear();
            for (int itemIndex = 0; itemIndex < lsRemote.items.Count; itemIndex++)
            {
                AssetFileItem fileItemRemote = lsRemote.items[itemIndex];

                // check if client already store this item
                AssetFileItem fileItemClient = dbSQLite.GetItem<AssetFileItem>("asset_download_files", fileItemRemote.name, "name");
                bool isDiff = false;
                if (fileItemClient == null)
                {
                    isDiff = true;
                }
                else if (!File.Exists(m_ResourcePath + fileItemRemote.name) && !Directory.Exists(m_ResourcePath + fileItemRemote.name.Replace(".zip", string.Empty)))
                {
                    isDiff = true;
                }
                else if (fileItemClient.hash != fileItemRemote.hash)
                {
                    isDiff = true;
                }

                if (isDiff)
                {
                    m_FileListToDownload.Add(fileItemRemote);
                    // Archives are also queued for unzipping, pointing at where the download
                    // places them in the install path.
                    if (fileItemRemote.name.EndsWith(".zip"))
                    {
                        m_FileListToUnzip.Add(new FileListUnzipOperation.FileItem
                        {
                            fileName = m_InstallPath + fileItemRemote.name + "-" + fileItemRemote.hash,
                            fileSize = fileItemRemote.size,
                            unzippedFolder = m_InstallPath + fileItemRemote.name.Replace(".zip", string.Empty),
                            password = string.Empty
                        });
                    }
                }
            }

            // save
            try
            {
                // The manifest is saved before any download starts, so a write failure ends the
                // update without downloading anything.
                PathUtil.WriteToFile(m_TemporaryPath + m_ManifestFileName, m_LoadRemoteManifestOp.text, true);
            }
            catch (Exception e)
            {
                m_Error = e.ToString();
                m_State = State.Done;
                return;
            }

            if (m_FileListToDownload.Count > 0)
            {
                if (m_FileListToUnzip.Count > 0)
                {
                    // 50% for unzip, 50% for download
                    m_ProgressRatioForUnzip = m_FileListToUnzip.Count * 1f * 0.5f / lsRemote.items.Count;
                }
                else
                {
                    m_ProgressRatioForUnzip = 0f;
                }
                m_State = State.Upgrade;
                m_UpgradeOp = ResourceDownloader.Instance.MultiDownloadFile(m_FileListToDownload, m_TemporaryPath, m_InstallPath, m_DownloadUrl, 5000, m_KeepAlive);
                // Copied once, so later changes to LowSpeedThreshold don't reach this download.
                m_UpgradeOp.LowSpeedThreshold = m_LowSpeedThreshold;
            }
            else
            {
                m_Message = "no file need update";
                // With nothing to download, the install step still runs via AfterUpgrade and moves
                // the saved manifest files.
                m_ProgressRatioForUnzip = 1f;
                m_State = State.AfterUpgrade;
            }
        }

        public override bool IsDone()
        {
            // A stop request counts as done even before Update has stopped the sub-operations.
            return m_ShouldStop || m_State == State.Done;
        }

        /// <summary>
        /// This and the stage queries below return false once a stop is requested.
        /// </summary>
        public bool IsUpgrade()
        {
            return !m_ShouldStop && m_State == State.Upgrade;
        }

        public bool IsDownloading()
        {
            // The manifest version and manifest loads count as downloading too, not only the file
            // upgrade.
            return !m_ShouldStop && (m_State == State.LoadManifestVersion || m_State == State.LoadManifest || m_State == State.Upgrade);
        }

        public bool IsUnzip()
        {
            return !m_ShouldStop && m_State == State.Unzip;
        }

        /// <summary>
        /// 请求停止
        /// </summary>
        public void RequestStop()
        {
            // Only sets the flag; the actual stop happens in the next Update.
            m_ShouldStop = true;
        }

        /// <summary>
        /// 内部处理
        /// </summary>
        private void RequestStopInternal()
        {
            // Each download is stopped only if it was created, which depends on how far the stages
            // got.
            if (m_LoadRemoteManifestVersionOp != null)
            {
                m_LoadRemoteManifestVersionOp.RequestStop();
            }

            if (m_LoadRemoteManifestOp != null)
            {
                m_LoadRemoteManifestOp.RequestStop();
            }

            if (m_UpgradeOp != null)
            {
                m_UpgradeOp.RequestStop();
            }
        }

        /// <summary>
        /// Stages in the order Update walks them. CompareManifestVersion and CompareManifest last
        /// only within a single call, because their helpers move on immediately.
        /// </summary>
        public enum State
        {
            Init,

            /// <summary>
            /// 下载 Manifest Version
            /// </summary>
            LoadManifestVersion,

            /// <summary>
            /// 比较 Manifest Version 文件
            /// </summary>
            CompareManifestVersion,

            /// <summary>
            /// 下载 Manifest 文件
            /// </summary>
            LoadManifest,
            /// <summary>
            /// 比较 Manifest 文件
            /// </summary>
            CompareManifest,

            /// <summary>
            /// 更新文件
            /// </summary>
            Upgrade,
            /// <summary>
            /// Transit state that picks Unzip or AfterUnzip on the next Update.
            /// </summary>
            AfterUpgrade,

            /// <summary>
            /// 解压
            /// </summary>
            Unzip,
            /// <summary>
            /// Install step: moves files into the resource path, records them and always ends in
            /// Done.
            /// </summary>
            AfterUnzip,
            Done
        }

        public delegate void OnChange(float progress);
    }

    /// <summary>
    /// Files are added with AddFile, Start turns those on disk into pending extractions, and Update
    /// is polled until it returns false while at most MaxIntercurrentCount run at once.
    /// </summary>
    public class FileListUnzipOperation : AssetLoadOperation
    {
        public struct FileItem
        {
            public string fileName;
            /// <summary>
            /// Archive size, used only to weight progress.
            /// </summary>
            public int fileSize;
            public string unzippedFolder;
            public string password;
        }

        protected bool m_RemoveAfterUnzip;
        /// <summary>
        /// Each extraction node moves from pending to m_DownloadingList, which holds the running
        /// extractions, and then to finished or failed.
        /// </summary>
        protected LinkedList<FileUnzipOperation> m_PendingList = new LinkedList<FileUnzipOperation>();
        protected LinkedList<FileUnzipOperation> m_DownloadingList = new LinkedList<FileUnzipOperation>();
        protected LinkedList<FileUnzipOperation> m_FinishedList = new LinkedList<FileUnzipOperation>();
        protected LinkedList<FileUnzipOperation> m_FailedList = new LinkedList<FileUnzipOperation>();
        protected string m_Error;
        protected int m_MaxIntercurrentCount = 5;
        protected bool m_IsDebug = true;
        protected List<FileItem> m_FileList = new List<FileItem>();
        protected long m_TotalFileSize;

        public FileListUnzipOperation(bool removeAfterUnzip)
        {
            m_RemoveAfterUnzip = removeAfterUnzip;
        }

        public string Error => m_Error;

        public int MaxIntercurrentCount
        {
            get { return m_MaxIntercurrentCount; }
            set { m_MaxIntercurrentCount = value; }
        }

        public bool Debug { set { m_IsDebug = value; } }

        /// <summary>
        /// Only finished extractions count, each adding its archive size scaled by entries read
        /// over entry count. Example: a 1000-byte archive whose 4 entries were all read adds 1000,
        /// while running archives add nothing yet.
        /// </summary>
        public long UnzippedSize
        {
            get
            {
                long ret = 0;
                foreach (var item in m_FinishedList)
                {
                    ret += (int)(item.FileToUnzipSize * item.EntryIndex / Mathf.Max(item.EntryCount, Mathf.Epsilon));
                }
                return ret;
            }
        }

        public long TotalFileSize
        {
            get
            {
                return m_TotalFileSize;
            }
        }

        public void AddFile(FileItem fileItem)
        {
            m_FileList.Add(fileItem);
        }

        /// <summary>
        /// Call once after all AddFile calls. Missing files are left out of both the queue and
        /// TotalFileSize, so an all-missing list finishes on the first Update without error.
        /// </summary>
        public void Start()
        {
            foreach (FileItem fileItem in m_FileList)
            {
                if (File.Exists(fileItem.fileName))
                {
                    var item = new FileUnzipOperation(fileItem.fileName, fileItem.unzippedFolder, fileItem.password, m_RemoveAfterUnzip);
                    item.FileToUnzipSize = fileItem.fileSize;
                    m_TotalFileSize += fileItem.fileSize;
                    m_PendingList.AddLast(item);
                }
            }
        }

        public override bool Update()
        {
            // 现在开始启动下载的队列
            LinkedListNode<FileUnzipOperation> currentNode = null;
            int totalCount = 0;

            // 更新已经下载过了的文件句柄状态
            currentNode = m_DownloadingList.First;
            while (currentNode != null)
            {
                totalCount++;
                var nextNode = currentNode.Next;
                var current = currentNode.Value;
                if (current != null)
                {
                    current.Update();
                    if (!string.IsNullOrEmpty(current.Error))
                    {
                        if (m_IsDebug)
                        {
                            UnityEngine.Debug.Log("[FileListUnzipOperation] Update: Error when unzip " + current.FileToUnzip + " - " + current.Error);
                        }
                        // A LinkedListNode can belong to only one list, so it is removed before
                        // being appended; nextNode was read first because removal clears the
                        // node's links.
                        currentNode.List.Remove(currentNode);
                        m_FailedList.AddLast(currentNode);
                    }
                    else if (current.IsDone())
                    {
                        currentNode.List.Remove(currentNode);
                        m_FinishedList.AddLast(currentNode);
                    }
                }
                currentNode = nextNode;
            }

            // 检查一下有没有扩充到最大并发线程
            totalCount = m_DownloadingList.Count;
            currentNode = m_PendingList.First;
            // Slots are counted after completed work has left the running list, so freed capacity
            // is used in the same call. Example: with a cap of 5 and 3 still running, at most 2
            // pending extractions start.
            while (totalCount < m_MaxIntercurrentCount && currentNode != null)
            {
                totalCount++;
                var nextNode = currentNode.Next;
                var current = currentNode.Value;
                if (current != null)
                {
                    // If Start fails, the operation already carries an error, and the next Update
                    // moves it to the failed list.
                    current.Start();
                    currentNode.List.Remove(currentNode);
                    m_DownloadingList.AddLast(currentNode);
                }
                currentNode = nextNode;
            }

            if (m_DownloadingList.Count <= 0 && m_PendingList.Count <= 0)
            {
                // The batch fails if any single archive failed, but only after every archive has
                // run.
                if (m_FailedList.Count > 0)
                {
                    m_Error = "Failed unzip";
                }
                return false;
            }
            return true;
        }

        public override bool IsDone()
        {
            return m_DownloadingList.Count <= 0 && m_PendingList.Count <= 0;
        }
    }

    /// <summary>
    /// Extracts one archive into a folder, a bounded number of entries per Update call, so the work
    /// spreads over frames.
    /// </summary>
    public class FileUnzipOperation : AssetLoadOperation
    {
        // 是否完成的标记
        private bool m_IsDone;
        protected string m_Error;
        protected string m_FileToUnzip;
        protected string m_UnzippedFolder;
        protected string m_Password;
        protected bool m_RemoveAfterUnzip;
        /// <summary>
        /// Opened in Start and closed once done; entries are read from it one after another.
        /// </summary>
        protected ICSharpCode.SharpZipLib.Zip.ZipInputStream m_ZipInputStream;
        protected long m_FileToUnzipSize;
        /// <summary>
        /// EntryIndex counts entries read from the stream, out of EntryCount taken from a separate
        /// ZipFile in Start; the pair drives progress in FileListUnzipOperation.
        /// </summary>
        protected int m_EntryCount;
        protected int m_EntryIndex;

        /// <summary>
        /// 最大并发数
        /// </summary>
        protected int m_MaxIntercurrentCount = 1;

        public FileUnzipOperation(string fileToUnzip, string unzippedFolder, string password, bool removeAfterUnzip = false)
        {
            m_FileToUnzip = fileToUnzip;
            m_UnzippedFolder = unzippedFolder;
            m_Password = password;
            m_RemoveAfterUnzip = removeAfterUnzip;
        }

        public string Error => m_Error;

        public string FileToUnzip => m_FileToUnzip;

        // 读取值和设置值都是同一个
        public long FileToUnzipSize
        {
            set
            {
                m_FileToUnzipSize = value;
            }
            get
            {
                return m_FileToUnzipSize;
            }
        }

        public int EntryCount => m_EntryCount;

        public int EntryIndex => m_EntryIndex;

        public void Start()
        {
            // A missing or unreadable archive marks the operation done with an error, so Update
            // returns false without touching the stream.
            if (!File.Exists(m_FileToUnzip))
            {
                m_Error = "missing file to unzip";
                m_IsDone = true;
                return;
            }

            if (!Directory.Exists(m_UnzippedFolder))
            {
                Directory.CreateDirectory(m_UnzippedFolder);
            }
            try
            {
                // The archive is opened as a ZipFile only to count its entries, and it is closed
                // before the streaming reader opens the file.
                var zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(m_FileToUnzip);
                m_EntryCount = (int)zipFile.Count;
                zipFile.Close();
                m_EntryIndex = 0;

                m_ZipInputStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(m_FileToUnzip));
                m_ZipInputStream.Password = m_Password;
            }
            catch (Exception e)
            {
                m_Error = e.ToString();
                m_IsDone = true;
            }
        }

        public override bool Update()
        {
            if (m_IsDone) return false;
            // 解决三星机器很奇怪会紫屏的问题
            for (int mi = 0; mi < m_MaxIntercurrentCount; mi++)
            {
                // A null entry means the stream is exhausted, which is normal completion.
                var zipEntry = m_ZipInputStream.GetNextEntry();
                if (zipEntry == null)
                {
                    m_IsDone = true;
                    break;
                }
                m_EntryIndex++;

                bool isSucceed = UnZip(zipEntry, m_ZipInputStream, m_UnzippedFolder);
                // A failed entry stops the whole archive, and its message is already in Error.
                if (!isSucceed)
                {
                    m_IsDone = true;
                    break;
                }
            }

            if (m_IsDone)
            {
                // Errors while closing or deleting are ignored, so they never replace the recorded
                // outcome.
                try
                {
                    m_ZipInputStream.Close();

                    // remove
                    if (m_RemoveAfterUnzip && File.Exists(m_FileToUnzip))
                    {
                        File.Delete(m_FileToUnzip);
                    }
                }
                catch
                {
                }
                return false;
            }
            return true;
        }

        public override bool IsDone()
        {
            return m_IsDone;
        }

        /// <summary>
        /// The stream must be positioned at this entry, which GetNextEntry in Update ensures.
        /// Returns false with Error set on any exception.
        /// </summary>
        private bool UnZip(ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry, ICSharpCode.SharpZipLib.Zip.ZipInputStream zipInputStream, string unzippedFolder)
        {
            bool isSucceed = true;
            FileStream fileUnzip = null;
            try
            {
                // An entry with an empty name writes nothing and counts as success.
                if (!string.IsNullOrEmpty(zipEntry.Name))
                {
                    string unzipFile = Path.Combine(unzippedFolder, zipEntry.Name);
                    // Entries that would resolve outside the target folder are rejected before
                    // anything is written.
                    if (!IsInsideFolder(unzippedFolder, unzipFile))
                    {
                        throw new IOException("zip entry outside of target folder: " + zipEntry.Name);
                    }
                    // A name ending in '/' is a directory entry, so only the folder is created;
                    // the finally still runs, with no file open.
                    if (unzipFile[unzipFile.Length - 1] == '/')
                    {
                        if (!Directory.Exists(unzipFile))
                        {
                            Directory.CreateDirectory(unzipFile);
                        }
                        return isSucceed;
                    }
                    PathUtil.CheckDirectory(unzipFile);
                    // An existing file is deleted so File.Create starts from empty.
                    if (File.Exists(unzipFile))
                    {
                        File.Delete(unzipFile);
                    }
                    fileUnzip = File.Create(unzipFile);
                    int bufferSize = 2048;
                    byte[] bytes = new byte[bufferSize];
                    // Copies in 2048-byte chunks until Read returns 0, which marks the end of this
                    // entry's data.
                    while (true)
                    {
                        bufferSize = zipInputStream.Read(bytes, 0, bytes.Length);
                        if (bufferSize > 0)
                        {
                            fileUnzip.Write(bytes, 0, bufferSize);
                        }
                        else
                        {
                            break;
                        }
                    }
                    fileUnzip.Close();
                }
            }
            catch (Exception e)
            {
                isSucceed = false;
                m_Error = e.ToString();
            }
            finally
            {
                // Covers exceptions in the middle of a copy, when the earlier Close was never
                // reached.
                if (fileUnzip != null)
                {
                    fileUnzip.Close();
                    fileUnzip.Dispose();
                }
            }
            return isSucceed;
        }

        /// <summary>
        /// Compares fully resolved paths, appending a separator to the base so that a sibling such
        /// as pack2 isn't taken as inside pack. Example: base /data/pack and entry ../x resolve to
        /// /data/x, which doesn't start with /data/pack/ and is rejected. An empty folder means the
        /// current directory, and the ordinal match is case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (baseFull[baseFull.Length - 1] != Path.DirectorySeparatorChar && baseFull[baseFull.Length - 1] != Path.AltDirectorySeparatorChar)
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string targetFull = Path.GetFullPath(path);
            return targetFull.StartsWith(baseFull, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Waits for a Unity Ping to finish or for its timeout to pass, with time measured from frame
    /// deltas.
    /// </summary>
    public class PingOperation : AssetLoadOperation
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
            m_Timer = 0;
            m_Timeout = timeout;
        }

        public string Error => m_Error;

        /// <summary>
        /// Must run before Update, which reads m_Ping.
        /// </summary>
        public void Start()
        {
            m_Ping = new Ping(m_Url);
        }

        public override bool Update()
        {
            if (m_Ping.isDone)
            {
                m_IsDone = true;
                return false;
            }

            // The timer advances only when Update is called. Example: a 2-second timeout at 60
            // frames per second fails after about 120 calls.
            m_Timer += Time.deltaTime;
            if (m_Timer > m_Timeout)
            {
                // Timing out leaves m_IsDone false, but IsDone also accepts a set Error.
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
