/*
 * Runs an incremental asset update as a state machine that a caller drives by calling Start once
 * and then Update repeatedly. It can first compare a local and a remote manifest version. It then
 * downloads the remote manifest and compares it against download records in the SQLite database
 * and the in-app manifest. Changed files are downloaded and changed archives are unzipped. Finally
 * everything is moved from the install and temporary paths into the resource path, and the
 * installed hashes are recorded. Each phase creates child operations that Update polls, and both
 * success and failure end in State.Done, with m_Error telling them apart.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Zenlarel.Old;
using Zenlarel.Utilities;

namespace Zenlarel.Modules
{
    public class AssetUpdateOperation : AssetLoadOperation
    {
        /// <summary>
        /// Phases in the order Update walks them; CompareManifestVersion and CompareManifest are
        /// set just before synchronous calls that move the state on again in the same frame, so
        /// Update never sees them.
        /// </summary>
        public enum State
        {
            Init,
            LoadManifestVersion,
            CompareManifestVersion,
            LoadManifest,
            CompareManifest,
            Upgrade,
            AfterUpgrade,
            Unzip,
            AfterUnzip,
            Done
        }

        /// <summary>
        /// Receives overall progress at the end of every Update call that does not return early for
        /// a stop or a ping failure.
        /// </summary>
        public delegate void OnChange(float progress);

        /// <summary>
        /// The paths are joined to file names by plain concatenation, so each non-empty path must
        /// end with a directory separator for the result to land inside it.
        /// </summary>
        protected string m_TemporaryPath;
        protected string m_InstallPath;
        protected string m_ResourcePath;
        protected string m_ManifestVersionFileName;
        protected string m_ManifestFileName;
        /// <summary>
        /// Base URL; the manifest, version file and every downloaded item name are appended to it
        /// directly.
        /// </summary>
        protected string m_DownloadUrl;

        protected State m_State;

        /// <summary>
        /// Remote manifest items that ExtractDiff found missing or changed; handed to the
        /// multi-file download, then walked again at install time and when saving database records.
        /// </summary>
        protected List<AssetFileItem> m_FileListToDownload = new List<AssetFileItem>();
        /// <summary>
        /// Archive entries among the files to download, each naming the downloaded archive as
        /// name-hash under the install path and the folder it unpacks into.
        /// </summary>
        protected List<FileMultiUnzipOperation.ZipFileItem> m_FileListToUnzip = new List<FileMultiUnzipOperation.ZipFileItem>();
        /// <summary>
        /// Share of the 0..1 progress range reserved for unzipping; downloading fills the range
        /// below 1 minus this value.
        /// </summary>
        protected float m_ProgressRatioForUnzip = 0f;

        /// <summary>
        /// Set by RequestStop and acted on only at the start of the next Update.
        /// </summary>
        protected bool m_ShouldStop = false;


        /// <summary>
        /// Created only when pinging is enabled and keep-alive is off; its error is checked on
        /// every Update.
        /// </summary>
        PingOperation m_PingOp;
        AssetLoadFileOperation m_LoadLocalManifestVersionOp;
        AssetHttpDownloadOperation m_LoadRemoteManifestVersionOp;
        protected AssetHttpDownloadOperation m_LoadRemoteManifestOp;
        protected AssetLoadFileOperation m_LoadInappManifestOp;
        protected AssetMultiFileDownloadOperation m_UpgradeOp;
        protected FileMultiUnzipOperation m_FileListUnzipOp;

        protected SpeedCalculator m_DownloadSpeedCalculator;

        public OnChange onChange;

        public AssetUpdateOperation(string manifestVersionFileName, string manifestFileName, string url,
                                    string temporaryPath = "",
                                    string installPath = "",
                                    string resourcePath = "")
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

        /// <summary>
        /// IsDone treats any non-empty error as finished even when m_State has not reached Done.
        /// </summary>
        protected string m_Error;
        public override string Error
        {
            get
            {
                return m_Error;
            }
        }

        /// <summary>
        /// Set for outcomes that end or shorten the run without an error: a remote version that is
        /// not newer, or nothing to download.
        /// </summary>
        protected string m_Message;
        public string Message
        {
            get
            {
                return m_Message;
            }
        }

        protected float m_Progress = 0f;
        public override float Progress
        {
            get
            {
                return m_Progress;
            }
        }

        /// <summary>
        /// When set, Start skips the version comparison, and the version file is neither staged nor
        /// moved at install time.
        /// </summary>
        protected bool m_IgnoreCompareManifestVersion;
        public bool IgnoreCompareManifestVersion
        {
            set
            {
                m_IgnoreCompareManifestVersion = value; 
            }
        }

        /// <summary>
        /// When true, failed remote manifest loads restart instead of ending the run, no ping is
        /// started or checked, and the flag is passed on to the multi-file download.
        /// </summary>
        protected bool m_KeepAlive = false;
        public bool KeepAlive
        {
            get 
            {
                return m_KeepAlive;
            }
            set 
            { 
                this.m_KeepAlive = value; 
            }
        }

        protected bool m_EnablePing = false;
        public bool EnablePing { 
            get {
                return m_EnablePing;
            }

            set {
                m_EnablePing = value;
            }
        }

        /// <summary>
        /// Reads zero until Start creates the calculator.
        /// </summary>
        public float DownloadSpeed { 
            get {
                if (m_DownloadSpeedCalculator != null)
                    return m_DownloadSpeedCalculator.Value;
                else
                    return 0f;
            }
        }



        public override void Start()
        {
            m_Progress = 0f;
            // An unreachable network ends the run before any child operation or speed calculator
            // exists; later Update calls only return false.
            if (!NetworkManager.Instance.IsNetworkReachable())
            {
                m_Error = "NetworkUnreachable";
                m_State = State.Done;
                return;
            }

            // if necessary, start ping host
            if (m_EnablePing && !m_KeepAlive)
            {
                m_PingOp = ResourceDownloader.Instance.Ping();
            }

            // A fresh calculator per Start; each download phase resets it so the speed reflects
            // only the current phase.
            m_DownloadSpeedCalculator = new SpeedCalculator(maxSamples: 5);

            if (m_IgnoreCompareManifestVersion)
            {
                LoadManifest();
            }
            else
                LoadManifestVersion();
        }

        public override bool Update()
        {
            // A stop request cancels the child downloads and sets an error but leaves m_State
            // unchanged, so IsDone becomes true through the error and the Is* status queries read
            // false.
            if (m_ShouldStop)
            {
                RequestStopInternal();
                m_Error = "stop";
                return false;
            }
            // A failed ping ends the run only without keep-alive; RequestStop only raises the
            // flag, so the child downloads are cancelled on a later Update.
            if (!m_KeepAlive && m_PingOp != null)
            {
                if (!string.IsNullOrEmpty(m_PingOp.Error))
                {
                    RequestStop();
                    m_Error = "ping fail";
                    m_State = State.Done;
                    return false;
                }
            }
            if (m_State == State.LoadManifestVersion) // load manfest version
            {
                // Feeds the calculator the cumulative size of the current download and the frame
                // time; only the remote operation is advanced here, while the local load is just
                // polled through IsDone.
                m_DownloadSpeedCalculator.Update(m_LoadRemoteManifestVersionOp.DownloadSize, Time.deltaTime);
                m_LoadRemoteManifestVersionOp.Update();

                // With keep-alive the same operation is restarted and retried on following frames,
                // so the run never fails in this phase.
                if (!string.IsNullOrEmpty(m_LoadRemoteManifestVersionOp.Error))
                {
                    if (m_KeepAlive)
                    {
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
                    m_State = State.CompareManifestVersion;
                    CompareManifestVersion();
                }
            }
            else if (m_State == State.LoadManifest) // load manifest
            {
                m_DownloadSpeedCalculator.Update(m_LoadRemoteManifestOp.DownloadSize, Time.deltaTime);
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
                else if (m_LoadRemoteManifestOp.IsDone() && m_LoadInappManifestOp.IsDone())
                {
                    m_State = State.CompareManifest;
                    CompareManifest();
                }
            }
            else if (m_State == State.Upgrade) // upgrade
            {
                m_DownloadSpeedCalculator.Update(m_UpgradeOp.DownloadSize, Time.deltaTime);

                // The fraction downloaded is scaled into the download share, e.g. 3 MB of 4 MB
                // with an unzip ratio of 0.25 gives 0.75 * 0.75 = 0.5625; Mathf.Epsilon keeps a
                // zero total from dividing by zero.
                float subprog = m_UpgradeOp.DownloadSize * 1f / Mathf.Max(m_UpgradeOp.TotalFileSize, Mathf.Epsilon);
                m_Progress = subprog * (1f - m_ProgressRatioForUnzip);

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
                // Also reached straight from ExtractDiff when nothing needed downloading; the
                // unzip phase is skipped when no archive is queued.
                if (m_FileListToUnzip.Count > 0)
                {
                    m_State = State.Unzip;
                    m_FileListUnzipOp = FileManager.Instance.MultiUnzipFile(m_FileListToUnzip.ToArray());
                }
                else
                {
                    m_State = State.AfterUnzip;
                    m_FileListUnzipOp = null;
                }
            }
            else if (m_State == State.Unzip)
            {
                float progress = m_FileListUnzipOp.Progress;
                // Unzipping fills the remaining share, e.g. ratio 0.25 and unzip progress 0.4 give
                // 0.75 + 0.1 = 0.85.
                m_Progress = (1f - m_ProgressRatioForUnzip) + m_ProgressRatioForUnzip * progress;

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
                // installed is incremented in the for header, which runs only after the loop body
                // completes, so it counts only items fully moved; a throw at index 2 leaves
                // installed at 2 and records only items 0 and 1.
                int installed = 0;
                try
                {
                    for (int i = 0; i < m_FileListToDownload.Count; ++i, ++installed)
                    {
                        var item = m_FileListToDownload[i];
                        
                        // An archive's extracted folder (its name without .zip) moves from the
                        // install path to the resource path, and the downloaded name-hash archive
                        // is then deleted.
                        if (item.name.EndsWith(".zip"))
                        {
                            var folderName = item.name.Replace(".zip", string.Empty);
                            PathUtil.MoveDirectory(m_InstallPath + folderName, m_ResourcePath + folderName);

                            var zipFile = System.IO.Path.Combine(m_InstallPath, item.name + "-" + item.hash);
                            if (System.IO.File.Exists(zipFile))
                            {
                                System.IO.File.Delete(zipFile);
                            }
                        }
                        else
                            PathUtil.MoveFile(m_InstallPath + item.name + "-" + item.hash, m_ResourcePath + item.name);
                    }

                    // The staged manifest is moved only after every item is in place; the version
                    // file exists in the temporary path only when CompareManifestVersion wrote it.
                    PathUtil.MoveFile(m_TemporaryPath + m_ManifestFileName, m_ResourcePath + m_ManifestFileName);

                    if (!m_IgnoreCompareManifestVersion)
                    {
                        PathUtil.MoveFile(m_TemporaryPath + m_ManifestVersionFileName, m_ResourcePath + m_ManifestVersionFileName);
                    }
                }
                catch (System.Exception ex)
                {
                    // On failure the error is kept, yet the items moved before the throw are still
                    // recorded and the state still becomes Done.
                    m_Error = ex.ToString();
                }

                //Save file hash to database.
                var dbAccess = SQLiteManager.Instance.GetDbAccess("zenlarel-download");
                // Records are upserted by name, so the next ExtractDiff treats these hashes as
                // current and skips these files.
                for (int i = 0; i < installed; ++i)
                {
                    dbAccess.UpsertItem<AssetFileItem>("asset_download_files", m_FileListToDownload[i], "name");
                }

                m_State = State.Done;
            }

            if (onChange != null)
            {
                onChange(this.Progress);
            }

            // Returns true while work remains, including after an install error, because only
            // State.Done ends it here.
            return m_State != State.Done;
        }

        /// <summary>
        /// Starts the local and the remote version loads together; Update waits for both.
        /// </summary>
        private void LoadManifestVersion()
        {
            m_State = State.LoadManifestVersion;
            m_DownloadSpeedCalculator.Reset();

            m_LoadLocalManifestVersionOp = FileManager.Instance.LoadFile(m_ManifestVersionFileName, string.Empty, false);
            m_LoadRemoteManifestVersionOp = new AssetHttpDownloadOperation(m_DownloadUrl + m_ManifestVersionFileName, string.Empty, string.Empty);
            m_LoadRemoteManifestVersionOp.EnableWriteFile = false;
            m_LoadRemoteManifestVersionOp.RetainData = true;
            m_LoadRemoteManifestVersionOp.Start();
        }

        private void CompareManifestVersion()
        {
            // A failed local load compares as an empty version string.
            var remoteVersion = m_LoadRemoteManifestVersionOp.text;
            var localVersion = string.IsNullOrEmpty(m_LoadLocalManifestVersionOp.Error) ? m_LoadLocalManifestVersionOp.WWW.text : string.Empty;

            // A comparison result of zero or more ends the run with a message and no error, so
            // nothing is downloaded.
            if (MiscUtil.CompareVersion(localVersion, remoteVersion) >= 0)
            {
                m_Message = "The local manifest version is not lower than that of remote manfest";

                m_State = State.Done;
                return;
            }

            try
            {
                // The remote version is staged under the temporary path and reaches the resource
                // path only at install time; a write failure ends the run.
                PathUtil.WriteFile(m_TemporaryPath + m_ManifestVersionFileName, m_LoadRemoteManifestVersionOp.text, true);
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                m_State = State.Done;
                return;
            }

            LoadManifest();
        }

        /// <summary>
        /// Entered from Start when the version check is ignored, or after CompareManifestVersion
        /// found a newer remote version.
        /// </summary>
        private void LoadManifest()
        {
            m_State = State.LoadManifest;
            m_DownloadSpeedCalculator.Reset();

            m_LoadRemoteManifestOp = new AssetHttpDownloadOperation(m_DownloadUrl + m_ManifestFileName, string.Empty, string.Empty);
            m_LoadRemoteManifestOp.EnableWriteFile = false;
            m_LoadRemoteManifestOp.RetainData = true;
            m_LoadRemoteManifestOp.Start();

            m_LoadInappManifestOp = FileManager.Instance.LoadFile(m_ManifestFileName, string.Empty, true);
        }

        /// <summary>
        /// The remote manifest must parse and carry a version, or the run fails; if the in-app
        /// manifest throws ArgumentException while parsing it becomes null, and the diff then
        /// relies on database records alone.
        /// </summary>
        protected void CompareManifest()
        {
            AssetFileList fileListRemote = null, fileListLocal = null;
            try
            {
                fileListRemote = JsonUtility.FromJson<AssetFileList>(m_LoadRemoteManifestOp.text);
            }
            catch
            {
                fileListRemote = null;
            }
            if (fileListRemote == null || fileListRemote.version == null)
            {
                m_Error = "invalid format of remote manifest";
                m_State = State.Done;
                return;
            }
            try
            {
                fileListLocal = JsonUtility.FromJson<AssetFileList>(m_LoadInappManifestOp.WWW.text);
            }
            catch (ArgumentException)
            {
                fileListLocal = null;
            }

            ExtractDiff(fileListRemote, fileListLocal);
        }

        /// <summary>
        /// Builds the download and unzip lists by comparing each remote item against its recorded
        /// hash, then stages the remote manifest and starts the download phase.
        /// </summary>
        protected void ExtractDiff(AssetFileList lsRemote, AssetFileList lsLocal)
        {
            Dictionary<string, AssetFileItem> dictLocalList = new Dictionary<string, AssetFileItem>();
            if (lsLocal != null)
            {
                for (int i = 0; i < lsLocal.items.Count; ++i)
                {
                    AssetFileItem item = lsLocal.items[i];
                    // For duplicate names in the in-app manifest the first entry wins.
                    if (!dictLocalList.ContainsKey(item.name))
                        dictLocalList.Add(item.name, item);
                }
            }

            // read local database
            SQLiteAccess dbAccess = SQLiteManager.Instance.GetDbAccess("zenlarel-download");

            m_FileListToDownload.Clear();
            for (int i = 0; i < lsRemote.items.Count; ++i)
            {
                var itemRemote = lsRemote.items[i];
                // A database record takes precedence over the in-app manifest; e.g. remote hash h2
                // with a record holding h1 is downloaded, while no record and an in-app entry with
                // h2 is skipped.
                AssetFileItem localFile = dbAccess.GetItem<AssetFileItem>("asset_download_files", itemRemote.name, "name");
                if (localFile == null && dictLocalList.ContainsKey(itemRemote.name))
                    localFile = dictLocalList[itemRemote.name];

                bool needUpdate = false;
                if (localFile == null)
                {
                    needUpdate = true;
                }
                else if (localFile.hash != itemRemote.hash)
                {
                    needUpdate = true;
                }

                if (needUpdate)
                {
                    m_FileListToDownload.Add(itemRemote);


                    // Record file zips needing to unzip and the sum of unzip progresses.
                    if (itemRemote.name.EndsWith(".zip"))
                    {
                        m_FileListToUnzip.Add(
                            new FileMultiUnzipOperation.ZipFileItem()
                            {
                                fileName = m_InstallPath + itemRemote.name + "-" + itemRemote.hash,
                                fileSize = itemRemote.size,
                                unzippedFolder = m_InstallPath + itemRemote.name.Replace(".zip", string.Empty),
                                password = string.Empty,
                                removeAfterUnzip = false
                            });
                    }
                }
            }

            try
            {
                // The manifest is staged before any download, so a failed write ends the run with
                // nothing downloaded.
                PathUtil.WriteFile(m_TemporaryPath + m_ManifestFileName, m_LoadRemoteManifestOp.text, true);
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                m_State = State.Done;
                return;
            }

            if(m_FileListToDownload.Count > 0)
            {
                // Each archive weighs half a file, e.g. 2 archives among 8 remote items give 2 *
                // 0.5 / 8 = 0.125 for unzipping.
                m_ProgressRatioForUnzip = m_FileListToUnzip.Count <= 0 ? 0f : (m_FileListToUnzip.Count * 0.5f / lsRemote.items.Count);

                m_State = State.Upgrade;
                m_DownloadSpeedCalculator.Reset();

                // Downloads the changed items from the base URL through the temporary path into
                // the install path, where the install phase expects them as name-hash.
                m_UpgradeOp = ResourceDownloader.Instance.MultiDownloadFile(m_FileListToDownload, m_TemporaryPath, m_InstallPath, m_DownloadUrl, 5000, m_KeepAlive);
            }
            else
            {
                m_Message = "no file need update";
                // With nothing to download, the install phase still runs and moves the staged
                // manifest into the resource path.
                m_ProgressRatioForUnzip = 1f;
                m_State = State.AfterUpgrade;
            }
        }

        public override bool IsDone()
        {
            // Finished on any error or on reaching Done.
            return !string.IsNullOrEmpty(m_Error) || m_State == State.Done;
        }

        public bool IsLoadingManifestOrManifestVersion()
        {
            // Each status query reads false as soon as a stop is requested, before Update has
            // acted on it.
            return !m_ShouldStop && (m_State == State.LoadManifest || m_State == State.LoadManifestVersion);
        }

        public bool IsUpgrade()
        {
            return !m_ShouldStop && m_State == State.Upgrade;
        }

        public bool IsDownloading()
        {
            return !m_ShouldStop
                && (m_State == State.LoadManifestVersion || m_State == State.LoadManifest || m_State == State.Upgrade);

        }

        public bool IsUnzip()
        {
            return !m_ShouldStop && m_State == State.Unzip;
        }

        /// <summary>
        /// Only raises a flag; the next Update call cancels the child operations and sets the
        /// error.
        /// </summary>
        public void RequestStop()
        {
            m_ShouldStop = true;
        }

        /// <summary>
        /// Cancels whichever remote downloads have been created; operations not yet started are
        /// null and skipped.
        /// </summary>
        private void RequestStopInternal()
        {
            if(m_LoadRemoteManifestVersionOp != null)
            {
                m_LoadRemoteManifestVersionOp.RequestStop();
            }

            if(m_LoadRemoteManifestOp != null)
            {
                m_LoadRemoteManifestOp.RequestStop();
            }

            if(m_UpgradeOp != null)
            {
                m_UpgradeOp.RequestStop();
            }
        }

    }
}
