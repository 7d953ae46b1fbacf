/*
 * Runs a resource upgrade as a state machine: the caller calls Start once, then calls Update
 * repeatedly until it returns false or IsDone is true. Start launches three loads of the app
 * version file (bundled, temporary and remote). Once all three finish, CompareAppVersion decides
 * whether to continue and launches three loads of the asset version list. CompareAssetVersion and
 * ExtractDiff compare the remote list by hash against the local and previously downloaded entries,
 * then start a batch download. Zips are then extracted, files and folders are moved into the
 * resource path, the version files follow, and the downloaded list is saved.
 */
using Zenlarel.Utilities;
using Zenlarel.OldEnglish;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Zenlarel.Old
{
    /// <summary>
    /// 资源升级操作类
    /// </summary>
    public class AssetUpdateOperation : Zenlarel.Modules.AssetLoadOperation
    {
        /// <summary>
        /// Values are distinct powers of two, but the code only assigns single values and compares
        /// them with ==. CompareAppVersion and CompareAssetVersion have no branch in Update,
        /// because each compare call replaces the state within the same tick.
        /// </summary>
        public enum State
        {
            Init = 0,
            LoadAppVersion = 1, // 读取程序版本
            CompareAppVersion = 2, // 比较版本
            LoadAssetVersion = 4, // 读取资源版本
            CompareAssetVersion = 8, // 资源比较
            Upgrade = 16,        // 升级
            AfterUpgrade = 32,   // 升级结束
            Unzip = 64,          // 解压
            AfterUnzip = 128,     // 解压结束
            Done = 256,           // 结束
        }

        /// <summary>
        /// Receives the current Progress, from 0 to 1, at the end of each Update tick that gets
        /// past the stop and ping checks.
        /// </summary>
        public delegate void OnChange(float progress);

        /// <summary>
        /// These strings are the only values ever assigned to Error; Message carries the detail
        /// text where one is set.
        /// </summary>
        public const string NotFound = "NotFound";
        public const string Stop = "Stop";
        public const string Fail = "Fail";
        public const string Invalid = "Invalid";
        public const string NetworkUnreachable = "NetworkUnreachable";
        public const string PingFail = "PingFail";

        protected string m_TemporaryPath;  //暂时存储本次升级下载的module/resource，升级完成后会移动到安装目录install下的对应模块及路径下
        /// <summary>
        /// Downloaded zips are unzipped here, and after unzipping the listed files and unzipped
        /// folders are moved from here into m_ResourcePath.
        /// </summary>
        protected string m_InstallPath;
        /// <summary>
        /// Final destination of the assets and of both version files. MoveFile and the unzip item
        /// paths join by string concatenation, so a non-empty value needs a trailing separator.
        /// </summary>
        protected string m_ResourcePath;

        /// <summary>
        /// Filled by ExtractDiff with remote items that are new or have a changed hash; read again
        /// in the AfterUnzip step to decide what to move.
        /// </summary>
        protected List<AssetVersionItem> m_FileListToDownload = new List<AssetVersionItem>();
        /// <summary>
        /// Holds one entry per changed .zip item, each unzipped into a folder named after the zip
        /// without its extension.
        /// </summary>
        protected List<Modules.FileMultiUnzipOperation.ZipFileItem> m_FileListToUnzip = new List<Modules.FileMultiUnzipOperation.ZipFileItem>();

        protected string m_AppVersionFileName;	//app版本列表的list文件
        protected string m_AssetVersionFileName;	//版本列表的list文件
        protected string m_DownloadUrl;				//下载地址
        protected State m_State;
        protected string m_Error;
        protected string m_Message;
        protected float m_Progress;

        public override string Error
        {
            get { return m_Error; }
        }
        public string Message
        {
            get { return m_Message; }
        }
        public float Progress
        {
            get { return m_Progress; }
        }

        /// <summary>
        /// Share of the 0 to 1 progress bar reserved for unzipping, set in ExtractDiff; it stays
        /// zero when nothing needs unzipping.
        /// </summary>
        protected float m_ProgressRatioForUnzip;
        /// <summary>
        /// Set by RequestStop and checked first in every Update call and in IsDone.
        /// </summary>
        protected bool m_ShouldStop;

        private AssetLoadFileOperation m_LoadLocalAppVersionOp;      //线程异步加载本地程序版本list
        private AssetLoadRemoteFileOperation m_LoadRemoteAppVersionOp;  //线程异步从远程服务器获取程序版本list
        private AssetLoadFileOperation m_LoadTemporaryAppVersionOp;  //线程异步加载暂存文件内的程序版本list
        protected AssetLoadFileOperation m_LoadLocalAssetVersionOp;  //线程异步加载本地资源版本list
        protected AssetLoadRemoteFileOperation m_LoadRemoteAssetVersionOp; //线程异步从远程服务器获取资源版本list
        protected AssetLoadFileOperation m_LoadLocalDownloadedAssetVersionOp;    //线程异步加载本地已下载资源版本list,注意是加载而不是获取远程的
        protected AssetMultiHttpDownloadOperation m_UpgradeOp;              //批量资源更新下载操作
        protected Modules.FileMultiUnzipOperation m_FileListUnzipOp;     //批量解压缩操作

        /// <summary>
        /// Passed to MultiDownloadFile. CompareAppVersion sets it to true when a previous temporary
        /// app version exists and differs from the remote one.
        /// </summary>
        protected bool m_IsOverwrite;	//是否升级资源文件（包含程序文件）

        /// <summary>
        /// Parsed from assetDownloadedVersions.json, and null if parsing failed;
        /// SaveDownloadedFileList updates it and writes it back.
        /// </summary>
        protected AssetVersionList m_FileListDownloaded;
        /// <summary>
        /// Remote asset list kept after validation so that SaveDownloadedFileList can merge it into
        /// the downloaded list.
        /// </summary>
        protected AssetVersionList m_FileListRemote;

        public OnChange onChange;

        /// <summary>
        /// Only stores settings; no loading starts until Start is called.
        /// </summary>
        public AssetUpdateOperation(string appVersionFileName, string assetVersionFileName, string url, string temporaryPath = "", string installPath = "", string resourcePath = "")
        {
            m_TemporaryPath = temporaryPath;
            m_InstallPath = installPath;
            m_ResourcePath = resourcePath;
            m_AppVersionFileName = appVersionFileName;
            m_AssetVersionFileName = assetVersionFileName;
            m_DownloadUrl = url;
            this.m_IsOverwrite = false;
            m_ProgressRatioForUnzip = 0f;
            m_State = State.Init;
        }

        /// <summary>
        /// 开始资源升级
        /// </summary>
        public void Start()
        {
            // With no reachability the operation ends at once as Done with NetworkUnreachable, and
            // no loads are started.
            if (!CheckNetwork())
            {
                m_Error = NetworkUnreachable;
                m_State = State.Done;
                return;
            }
            // Starts the ping whose PingState Update checks on every tick.
            NetworkManager.Instance.TestConnection();
            m_State = State.LoadAppVersion;
            // The three loads run concurrently, and Update waits for all of them before the
            // comparison runs.
            m_LoadLocalAppVersionOp = Zenlarel.FileHelper.Instance.LoadFile(m_AppVersionFileName, string.Empty);
            m_LoadTemporaryAppVersionOp = Zenlarel.FileHelper.Instance.LoadFile(m_AppVersionFileName, m_TemporaryPath);
            m_LoadRemoteAppVersionOp = Zenlarel.FileHelper.Instance.LoadRemoteFile(m_DownloadUrl + m_AppVersionFileName, 5f);
        }

        /// <summary>
        /// 资源升级，需要定期调用（更新进度）
        /// </summary>
        public override bool Update()
        {
            // A requested stop is forwarded to the download batch, but m_State is left unchanged.
            // IsDone still reports true because it checks m_ShouldStop.
            if (m_ShouldStop)
            {
                if (m_UpgradeOp != null)
                {
                    m_UpgradeOp.RequestStop();
                }

                this.m_Error = Stop;
                return false;
            }

            // A ping failure aborts from any state, including in the middle of a download.
            if (NetworkManager.Instance.PingState == PingState.CanNotConnectServer)
            {
                RequestStop();
                m_Error = PingFail;
                m_State = State.Done;
                return false;
            }

            if (m_State == State.LoadAppVersion)
            {
                // A remote failure ends the operation even while the local loads are still
                // running. Local load errors are tolerated and handled in CompareAppVersion.
                if (!String.IsNullOrEmpty(m_LoadRemoteAppVersionOp.Error))
                {
                    m_Error = NotFound;
                    m_Message = "fail to load remote app version for " + m_LoadRemoteAppVersionOp.Error;
                    m_State = State.Done;
                }
                else if (m_LoadRemoteAppVersionOp.IsDone() && m_LoadLocalAppVersionOp.IsDone() && m_LoadTemporaryAppVersionOp.IsDone())
                {
                    m_State = State.CompareAppVersion;

                    CompareAppVersion();
                }

            }
            else if (m_State == State.LoadAssetVersion)
            {
                if (!String.IsNullOrEmpty(m_LoadRemoteAssetVersionOp.Error))
                {
                    m_Error = NotFound;
                    m_Message = "fail to load remote asset version for " + m_LoadRemoteAssetVersionOp.Error;
                    m_State = State.Done;
                }
                else if (m_LoadRemoteAssetVersionOp.IsDone() && m_LoadLocalAssetVersionOp.IsDone() && m_LoadLocalDownloadedAssetVersionOp.IsDone())
                {
                    m_State = State.CompareAssetVersion;
                    CompareAssetVersion();
                }
            }
            else if (m_State == State.Upgrade)
            {
                // Mathf.Epsilon keeps the division defined when TotalFileSize is zero. The
                // download fills the first (1 - ratio) of the bar: with a ratio of 0.1 and half
                // the bytes downloaded, progress is 0.5 * 0.9 = 0.45.
                var downloadingProgress = m_UpgradeOp.DownloadSize * 1f / Mathf.Max(m_UpgradeOp.TotalFileSize, Mathf.Epsilon);
                m_Progress = downloadingProgress * (1f - m_ProgressRatioForUnzip);
                Debug.Log("AssetUpdateOperation > upgrade: progress = " + m_Progress);
                if (!String.IsNullOrEmpty(m_UpgradeOp.Error))
                {
                    m_Error = Fail;
                    m_Message = m_UpgradeOp.Error;
                    m_State = State.Done;
                }
                else if (m_UpgradeOp.IsDone())
                {
                    m_State = State.AfterUpgrade;
                }
            }
            else if (m_State == State.AfterUpgrade)
            {
                // Reached either from a finished download or straight from ExtractDiff when
                // nothing changed. In the latter case both lists are empty and the next tick goes
                // to AfterUnzip.
                if (m_FileListToUnzip.Count > 0)
                {
                    m_State = State.Unzip;
                    m_FileListUnzipOp = Zenlarel.FileHelper.Instance.MultiUnzipFile(m_FileListToUnzip.ToArray());
                }
                else
                {
                    m_State = State.AfterUnzip;
                    m_FileListUnzipOp = null;
                }

            }
            else if (m_State == State.Unzip)
            {
                float unzipProgress = m_FileListUnzipOp.Progress;
                // Unzipping fills the reserved remainder: with 0.1 reserved and the batch half
                // unzipped, progress is 0.9 + 0.1 * 0.5 = 0.95.
                m_Progress = (1f - m_ProgressRatioForUnzip) + m_ProgressRatioForUnzip * unzipProgress;
                Debug.Log("AssetUpdateOperation > unzip: progress = " + m_Progress);
                if (!String.IsNullOrEmpty(m_FileListUnzipOp.Error))
                {
                    m_Error = Fail;
                    m_Message = m_FileListUnzipOp.Error;
                    m_State = State.Done;
                }
                else if (m_FileListUnzipOp.IsDone())
                {
                    m_State = State.AfterUnzip;
                }
            }
            else if (m_State == State.AfterUnzip)
            {
                try
                {
                    for (int i = 0; i < m_FileListToDownload.Count; i++)
                    {
                        var item = m_FileListToDownload[i];
                        // For a zip, the folder unzipped next to it is moved to the resource path
                        // and the zip itself is deleted; other files are moved as they are.
                        if (item.name.EndsWith(".zip"))
                        {
                            MoveDirectory(item.name.Replace(".zip", string.Empty), m_InstallPath, m_ResourcePath);
                            var filePath = Path.Combine(m_InstallPath, item.name);
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                        }
                        else
                        {
                            MoveFile(item.name, m_InstallPath, m_ResourcePath);
                        }
                    }
                    // The version files are moved only after every asset move succeeded. Any
                    // exception skips them, sets Fail and prevents SaveDownloadedFileList.
                    MoveFile(m_AssetVersionFileName, m_TemporaryPath, m_ResourcePath);
                    MoveFile(m_AppVersionFileName, m_TemporaryPath, m_ResourcePath);
                }
                catch (Exception e)
                {
                    m_Message = e.ToString();
                    m_Error = Fail;
                }
                if (String.IsNullOrEmpty(m_Error))
                {
                    SaveDownloadedFileList();
                }
                // Done is set whether or not the moves failed.
                m_State = State.Done;
            }
            if(null!=onChange)
            {
                onChange(Progress);
            }
            // Returns true while work remains, so the caller keeps calling Update until it gets
            // false.
            return m_State != State.Done;
        }

        /// <summary>
        /// 比较APP版本
        /// </summary>
        private void CompareAppVersion()
        {
            // RequestTxt is the raw remote text, compared as a version string against the bundled
            // one.
            string strRemoteVer = m_LoadRemoteAppVersionOp.RequestTxt;
            string strLocalVer = String.IsNullOrEmpty(m_LoadLocalAppVersionOp.Error) ? m_LoadLocalAppVersionOp.WWW.text : string.Empty; //内置资源中读取程序版本，为空则说明清除了所有资源


            // A local version not lower than the remote one means there is no upgrade: the state
            // becomes Done and no Error is set.
            if (MiscUtil.CompareVersion(strLocalVer, strRemoteVer) >= 0)
            {
                m_Message = "The local module version is not lower than the version of remote module";
                m_State = State.Done;
            }
            else
            {
                string strTempVer = m_LoadTemporaryAppVersionOp.WWW.text;	//程序暂存版本（即上一次已经下载的程序版本）
                if (!String.IsNullOrEmpty(strTempVer) && strRemoteVer != strTempVer)
                {
                    //如果暂存的版本与最新版本不一致（说明有新版本上传至服务器但该版本尚未生效），则需要覆盖暂存的下载文件文件(否则不覆盖，已有的下载文件可以继续下载).
                    //之所以需要比较最新版本是为了避免暂存的文件不是最新的，否则下载的是最新版而程序认为在下载暂存的文件。
                    //暂存文件还需要与本地文件进行比较(版本更新了升级方可使用暂存文件；本地文件版本更新了则丢弃暂存文件)
                    this.m_IsOverwrite = true;
                }

                try
                {
                    // The remote app version is stored in the temporary path now, so a later run
                    // reads it back as the temporary version. A failed write ends the operation
                    // with Fail.
                    FileHelper.Instance.WriteFile(m_AppVersionFileName, m_LoadRemoteAppVersionOp.RequestTxt, m_TemporaryPath);
                }
                catch (Exception e)
                {
                    m_Message = e.ToString();
                    m_Error = Fail;
                    m_State = State.Done;
                    return;
                }
                m_State = State.LoadAssetVersion;
                //后续的流程切换到资源升级
                m_LoadLocalAssetVersionOp = FileHelper.Instance.LoadFile(m_AssetVersionFileName, string.Empty);
                m_LoadRemoteAssetVersionOp = FileHelper.Instance.LoadRemoteFile(m_DownloadUrl + m_AssetVersionFileName, 6f);
                // Previously downloaded entries are read from the same file name that
                // SaveDownloadedFileList writes.
                m_LoadLocalDownloadedAssetVersionOp = FileHelper.Instance.LoadFile("assetDownloadedVersions.json", string.Empty);
            }
        }

        /// <summary>
        /// 比较资源版本差异
        /// </summary>
        protected void CompareAssetVersion()
        {
            AssetVersionList lsLocal = null;
            try
            {
                // JsonUtility throws ArgumentException on malformed JSON, and that case is treated
                // the same as a missing list.
                m_FileListRemote = JsonUtility.FromJson<AssetVersionList>(m_LoadRemoteAssetVersionOp.RequestTxt);
            }
            catch (ArgumentException)
            {
                m_FileListRemote = null;
            }
            // The remote list must parse, carry a version and name only relative paths, because
            // its names are later joined onto local directories.
            if (m_FileListRemote == null || m_FileListRemote.version == null || !HasRelativeItemNames(m_FileListRemote))
            {
                m_Error = Invalid;
                m_Message = "Invalid format of remote asset version";
                m_State = State.Done;
            }
            else
            {
                try
                {
                    // A local or downloaded list that fails to parse becomes null and adds no
                    // entries to the diff.
                    lsLocal = JsonUtility.FromJson<AssetVersionList>(m_LoadLocalAssetVersionOp.WWW.text);
                }
                catch (ArgumentException)
                {
                    lsLocal = null;
                }
                try
                {
                    m_FileListDownloaded = JsonUtility.FromJson<AssetVersionList>(m_LoadLocalDownloadedAssetVersionOp.WWW.text);
                }
                catch (ArgumentException)
                {
                    m_FileListDownloaded = null;
                }
                ExtractDiff(lsLocal, m_FileListRemote, m_FileListDownloaded);
            }
        }

        /// <summary>
        /// Rejects the list if any item name is empty, rooted, or has a .. segment when split on
        /// either slash. For example, assets/a.png passes, while sub\..\x.png and /abs/x.png fail.
        /// </summary>
        private static bool HasRelativeItemNames(AssetVersionList list)
        {
            for (int i = 0; i < list.items.Count; i++)
            {
                string name = list.items[i].name;
                if (String.IsNullOrEmpty(name) || Path.IsPathRooted(name))
                {
                    return false;
                }
                foreach (string part in name.Split('/', '\\'))
                {
                    if (part == "..")
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a name-to-item lookup from the local entries first and the downloaded entries
        /// second, so on a duplicate name the local entry wins. Example: local hash A, downloaded
        /// hash B and remote hash B give a mismatch, so the item is downloaded again.
        /// </summary>
        protected void ExtractDiff(AssetVersionList lsLocal, AssetVersionList lsRemote, AssetVersionList lsDownloaded)
        {
            // lookup
            Dictionary<string, AssetVersionItem> dicFileOld = new Dictionary<string, AssetVersionItem>();
            if (lsLocal != null)
            {
                for (int i = 0; i < lsLocal.items.Count; i++)
                {
                    AssetVersionItem itemVerInfo = lsLocal.items[i];
                    if (!dicFileOld.ContainsKey(itemVerInfo.name))
                    {
                        dicFileOld.Add(itemVerInfo.name, itemVerInfo);
                    }
                }
            }
            if (lsDownloaded != null)
            {
                for (int i = 0; i < lsDownloaded.items.Count; i++)
                {
                    AssetVersionItem itemVerInfo = lsDownloaded.items[i];
                    if (!dicFileOld.ContainsKey(itemVerInfo.name))
                    {
                        dicFileOld.Add(itemVerInfo.name, itemVerInfo);
                    }
                }
            }

            // compare
            m_FileListToDownload.Clear();
            // A remote item is queued when its name is unknown or its hash differs; items that
            // exist only locally are ignored.
            for (int i = 0; i < lsRemote.items.Count; i++)
            {
                AssetVersionItem itemVerInfo = lsRemote.items[i];
                bool needUpdate = false;
                if (!dicFileOld.ContainsKey(itemVerInfo.name))
                {
                    needUpdate = true;
                }
                else
                {
                    AssetVersionItem localVerInfo = dicFileOld[itemVerInfo.name];
                    if (localVerInfo.hash != itemVerInfo.hash)
                    {
                        needUpdate = true;
                    }
                }
                if (needUpdate)
                {
                    m_FileListToDownload.Add(itemVerInfo);
                    if (itemVerInfo.name.EndsWith(".zip"))
                    {
                        m_FileListToUnzip.Add(new Modules.FileMultiUnzipOperation.ZipFileItem
                        {
                            fileName = m_InstallPath + itemVerInfo.name,
                            fileSize = itemVerInfo.size,
                            unzippedFolder = m_InstallPath + itemVerInfo.name.Replace(".zip", string.Empty),
                            password = string.Empty,
                            removeAfterUnzip = false
                        });
                    }
                }
            }
            if (m_FileListToDownload.Count > 0)
            {
                // Each zip reserves half of one item's share. Example: 2 zips among 10 remote
                // items give 2 * 0.5 / 10 = 0.1.
                m_ProgressRatioForUnzip = m_FileListToUnzip.Count <= 0 ? 0 : (m_FileListToUnzip.Count * 0.5f / lsRemote.items.Count);
                try
                {
                    // The remote asset list is written to the temporary path before the download
                    // starts, and the AfterUnzip step later moves it to the resource path.
                    FileHelper.Instance.WriteFile(m_AssetVersionFileName, m_LoadRemoteAssetVersionOp.RequestTxt, m_TemporaryPath);
                }
                catch (Exception e)
                {
                    m_Message = e.ToString();
                    m_Error = Fail;
                    m_State = State.Done;
                    return;
                }
                List<AssetMultiHttpDownloadOperation.FileItem> lsDownloadFileInfo = new List<AssetMultiHttpDownloadOperation.FileItem>();
                foreach (AssetVersionItem item in m_FileListToDownload)
                {
                    lsDownloadFileInfo.Add(new AssetMultiHttpDownloadOperation.FileItem
                    {
                        fileName = item.name,
                        fileSize = item.size
                    });
                }
                m_State = State.Upgrade;
                // The batch receives the temporary and install paths, the base URL and the
                // overwrite flag. Update then polls its sizes, Error and IsDone.
                m_UpgradeOp = FileHelper.Instance.MultiDownloadFile(lsDownloadFileInfo.ToArray(), m_TemporaryPath, m_InstallPath, m_DownloadUrl, m_IsOverwrite, 5000);
            }
            else
            {
                // Nothing changed, so the download is skipped and the flow goes straight to the
                // unzip check.
                m_State = State.AfterUpgrade;
            }
        }

        /// <summary>
        /// Merges the remote list into the downloaded list: changed hashes are replaced in place,
        /// new names are appended, and entries missing from the remote list are kept. Example:
        /// downloaded {a:1, b:2} with remote {a:3, c:4} becomes {a:3, b:2, c:4}.
        /// </summary>
        protected void SaveDownloadedFileList()
        {
            if (this.m_FileListRemote == null)
            {
                return;
            }
            if (this.m_FileListDownloaded == null)
            {
                this.m_FileListDownloaded = new AssetVersionList();
            }
            // Maps each name to its first index, so later duplicates in the downloaded list are
            // left untouched.
            Dictionary<string, int> dicFileDownloaded = new Dictionary<string, int>();
            for (int i = 0; i < this.m_FileListDownloaded.items.Count; i++)
            {
                AssetVersionItem itemVerDownloaded = this.m_FileListDownloaded.items[i];
                if (!dicFileDownloaded.ContainsKey(itemVerDownloaded.name))
                {
                    dicFileDownloaded.Add(itemVerDownloaded.name, i);
                }
            }
            for (int i = 0; i < this.m_FileListRemote.items.Count; i++)
            {
                AssetVersionItem itemVerRemote = this.m_FileListRemote.items[i];
                if (dicFileDownloaded.ContainsKey(itemVerRemote.name))
                {
                    int iIndex = dicFileDownloaded[itemVerRemote.name];
                    AssetVersionItem itemVerDownloaded = this.m_FileListDownloaded.items[iIndex];
                    if (itemVerDownloaded.hash != itemVerRemote.hash)
                    {
                        this.m_FileListDownloaded.items[iIndex] = itemVerRemote;
                    }
                }
                else
                {
                    this.m_FileListDownloaded.items.Add(itemVerRemote);
                }
            }
            // Write failures are caught and ignored, so they never change Error or the state.
            try
            {
                string jsonDownloadedFiles = JsonUtility.ToJson(this.m_FileListDownloaded);
                FileHelper.Instance.WriteFile("assetDownloadedVersions.json", jsonDownloadedFiles, m_ResourcePath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 资源升级是否结束
        /// </summary>
        public override bool IsDone()
        {
            // Returns true after a stop request even though m_State may still be in the middle of
            // the flow.
            return m_ShouldStop || m_State == State.Done;
        }

        /// <summary>
        /// Returns false once a stop is requested, whatever m_State holds.
        /// </summary>
        public bool IsUpgrade()
        {
            return !m_ShouldStop && m_State == State.Upgrade;
        }

        /// <summary>
        /// Returns false once a stop is requested, whatever m_State holds.
        /// </summary>
        public bool IsUnzip()
        {
            return !m_ShouldStop && m_State == State.Unzip;
        }

        /// <summary>
        /// Takes effect on the next Update call.
        /// </summary>
        public void RequestStop()
        {
            this.m_ShouldStop = true;
        }

        /// <summary>
        /// Paths are concatenated rather than combined, so fromPath and toPath must end with a
        /// separator. A missing source is skipped silently, and an existing target is overwritten
        /// before the source is deleted.
        /// </summary>
        protected void MoveFile(string fileName, string fromPath, string toPath)
        {
            string toFile = toPath + fileName;
            Zenlarel.PathUtil.CreateDirectoryIfNotExists(toFile);
            string fromFile = fromPath + fileName;
            if (File.Exists(fromFile))
            {
                File.Copy(fromFile, toFile, true);
                File.Delete(fromFile);
            }
        }

        /// <summary>
        /// Recursively moves every file from fromPath/dir to toPath/dir, overwriting existing
        /// files. Subfolders are handled by recursing with their relative name, and the emptied
        /// source folders remain. A missing source directory does nothing.
        /// </summary>
        public void MoveDirectory(string dir, string fromPath, string toPath)
        {
            var sourcePath = Path.Combine(fromPath, dir);
            var destPath = Path.Combine(toPath, dir);
            if (!Directory.Exists(sourcePath))
            {
                return;
            }

            if (!Directory.Exists(destPath))
            {
                Directory.CreateDirectory(destPath);
            }

            DirectoryInfo sourcedir = new DirectoryInfo(sourcePath);
            FileInfo[] files = sourcedir.GetFiles();

            foreach (FileInfo file in files)
            {
                file.CopyTo(Path.Combine(destPath, file.Name), true);
                file.Delete();
            }
            foreach (DirectoryInfo subdir in sourcedir.GetDirectories())
            {
                MoveDirectory(Path.Combine(dir, subdir.Name), fromPath, toPath);
            }
        }

        /// <summary>
        /// True for carrier data or local network reachability, so it is false only when the device
        /// reports no reachability.
        /// </summary>
        protected bool CheckNetwork()
        {
            return Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork
                  || Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;

        }
    }
}
