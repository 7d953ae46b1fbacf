/*
 * Runs resource downloads: manifest-driven updates, multi-file batches, pings, and single-file
 * downloads tracked by file name. Every operation it starts is advanced from this module's Update
 * each frame. Batch operations drop out once their Update returns false, while single downloads
 * move into either the downloaded-file table or the error table. Callers of DownloadFileInternal
 * poll GetDownloadedFile for the outcome; a null result with a null error means the file is still
 * downloading. The error table is cleared whole by UpdateAssets and per file by
 * DownloadFileInternal when asked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.Modules
{
    /// <summary>
    /// 资源下载模块：下载资源，更新资源
    /// </summary>
    public class ResourceDownloader : Module
    {

        public static ResourceDownloader Instance { get { return AppFacade.Instance.GetModule<ResourceDownloader>(); } }

        /// <summary>
        /// Finished single downloads, keyed by file name. A later download of the same name
        /// replaces the entry, so a hash comparison tells whether the stored one is current.
        /// </summary>
        private Dictionary<string, AssetFileItem> m_DownloadedFiles = new Dictionary<string, AssetFileItem>();
        private Dictionary<string, AssetFileDownloadOperation> m_DownloadingOperations = new Dictionary<string, AssetFileDownloadOperation>();
        /// <summary>
        /// Failure message per file name. An entry stays until UpdateAssets clears all of them or
        /// DownloadFileInternal is called with clearError for that file.
        /// </summary>
        private Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
        private List<Operation> m_InProgressOperations = new List<Operation>();

        #region Public Methods
        public AssetUpdateOperation UpdateAssets(string manifestName, string url = null, bool keepAlive = false, bool ignoreCompareManifestVersion = false, bool enablePing = false, string resourcePath = null)
        {
            // Forgets every earlier single-file error, including errors from downloads started
            // through DownloadFileInternal.
            m_DownloadingErrors.Clear();

            SettingManager settingMgr = SettingManager.Instance;
            url = url != null ? url : settingMgr.resourceUrl;
            resourcePath = resourcePath != null ? resourcePath : settingMgr.mainResourcePath;

            // The manifest version path and the manifest path share the manifest name, under
            // manifest_version/ and manifest/ respectively.
            var operation = new AssetUpdateOperation(string.Format("manifest_version/{0}", manifestName),
                    string.Format("manifest/{0}", manifestName),
                    url,
                    settingMgr.tmpPath,
                    settingMgr.installPath,
                    resourcePath
                );
            operation.IgnoreCompareManifestVersion = ignoreCompareManifestVersion;
            operation.KeepAlive = keepAlive;
            operation.EnablePing = enablePing;
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        public AssetMultiUpdateOperation MultiUpdateAssets(string[] manifestNames, string url = null, bool keepAlive = false, List<string> resourcePaths = null)
        {
            SettingManager settingMgr = SettingManager.Instance;
            url = url != null ? url : settingMgr.resourceUrl;

            if (resourcePaths == null)
            {
                resourcePaths = new List<string>(manifestNames.Length);
            }

            // Each manifest needs a resource path, and missing ones are filled with
            // settingMgr.resourcePath rather than mainResourcePath as in UpdateAssets. With three
            // manifests and one path, two are appended. A list passed in by the caller is extended
            // in place.
            if (resourcePaths.Count < manifestNames.Length)
            {
                int n = manifestNames.Length - resourcePaths.Count;
                for (int i = 0; i < n; i++)
                {
                    resourcePaths.Add(settingMgr.resourcePath);
                }
            }
            
            var operation = new AssetMultiUpdateOperation(manifestNames, 
                    url, 
                    settingMgr.tmpPath, 
                    settingMgr.installPath, 
                    resourcePaths,
                    true);
            operation.KeepAlive = keepAlive;
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        public PingOperation Ping(string url = null, float timeout = 2) {
            // Without an explicit url the pingHost setting is used, or an empty string if that
            // setting is absent.
            url = url != null ? url : SettingManager.Instance.GetValue<string>("pingHost", string.Empty);
            var operation = new PingOperation(url, timeout);
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        #region public for test

        public void StopDownload(string fileName)
        {
            AssetFileDownloadOperation request = null;
            if (m_DownloadingOperations.TryGetValue(fileName, out request))
            {
                // Only asks the operation to stop. It stays in m_DownloadingOperations until
                // Update sees it report an error or finish.
                request.RequestStop();
            }
        }

        /// <summary>
        /// 获取指定文件是否都已下载，返回NULL表示文件未下载，时有错误存入errro字段
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public AssetFileItem GetDownloadedFile(string fileName, string fileHash, out string error)
        {
            // Checks in a fixed order. A recorded error comes first. An in-flight download then
            // returns null with error left null. A finished file is returned only if its hash
            // matches fileHash, so a stored file with another hash counts as not downloaded.
            if (m_DownloadingErrors.TryGetValue(fileName, out error))
            {
                return null;
            }

            if (m_DownloadingOperations.ContainsKey(fileName))
            {
                return null;
            }

            AssetFileItem fileItem = null;
            if (m_DownloadedFiles.TryGetValue(fileName, out fileItem) && fileItem.hash.CompareTo(fileHash) == 0)
                return fileItem;

            error = string.Format("file {0} not downloaded or downloading", fileName);
            return null;
        }

        public AssetFileDownloadOperation GetDownloadOperation(string fileName)
        {
            AssetFileDownloadOperation request = null;
            if (m_DownloadingOperations.TryGetValue(fileName, out request))
            {
                return request;
            }
            return null;
        }

        /// <summary>
        /// 下载指定文件，返回true表示文件已下载或在下载中，false表示开始新的下载
        /// </summary>
        /// <param name="fileItem">文件</param>
        /// <param name="timeout">域名超时时间</param>
        /// <param name="tries">最大重试次数</param>
        /// <param name="clearError">是否清理掉上次的错误</param>
        /// <returns></returns>
        public bool DownloadFileInternal(AssetFileItem fileItem, int timeout = 5000, int tries = 3, bool clearError = false)
        {
            // Without clearError an old error survives this call, and GetDownloadedFile keeps
            // returning it even while the new download runs.
            if (clearError && m_DownloadingErrors.ContainsKey(fileItem.name))
            {
                m_DownloadingErrors.Remove(fileItem.name);
            }

            AssetFileItem oldItem = null;
            if (m_DownloadedFiles.TryGetValue(fileItem.name, out oldItem) && oldItem.hash.CompareTo(fileItem.hash) == 0)
            {
                return true;
            }

            // An in-flight download of the same name counts as already underway here, whatever
            // hash it carries.
            if (m_DownloadingOperations.ContainsKey(fileItem.name))
            {
                return true;
            }

            var operation = new AssetFileDownloadOperation(fileItem);
            operation.Timeout = timeout;
            operation.Tries = tries;
            operation.RetainData = false;
            operation.Start();
            // Registered under the file name so that Update can later move it into
            // m_DownloadedFiles or m_DownloadingErrors.
            m_DownloadingOperations.Add(fileItem.name, operation);
            return false;
        }

        /// <summary>
        /// 下载文件列表
        /// </summary>
        /// <param name="fileList">下载文件列表</param>
        /// <param name="temporaryPath">临时目录，即本地storagePath在这之后的目录</param>
        /// <param name="installPath">安装目录，即本地storagePath在这之后的目录</param>
        /// <param name="url">下载服务器url</param>
        /// <param name="timeout">域名超时时间</param>
        /// <param name="keepAlive">是否常驻下载器中，默认：否</param>
        /// <returns></returns>
        public AssetMultiFileDownloadOperation MultiDownloadFile(List<AssetFileItem> fileList,
                                                                    string temporaryPath,
                                                                    string installPath,
                                                                    string url,
                                                                    int timeout = 5000,
                                                                    bool keepAlive = false)
        {
            AssetMultiFileDownloadOperation operation = new AssetMultiFileDownloadOperation(temporaryPath, installPath, url, true);
            operation.Timeout = timeout;
            operation.KeepAlive = keepAlive;

            // Files are added in list order before Start; Update then advances the batch like the
            // other in-progress operations.
            for (int idx = 0; idx < fileList.Count; idx++)
            {
                operation.AddFile(fileList[idx]);
            }

            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        #endregion

        #endregion

        #region Internal Methods
        /// <summary>
        /// Advances every single-file download and batch operation once per frame, since Unity
        /// calls this as the component's Update message.
        /// </summary>
        void Update()
        {
            List<string> finishedRequests = new List<string>();
            foreach (var item in m_DownloadingOperations)
            {
                string key = item.Key;
                AssetFileDownloadOperation downloadOperation = item.Value;

                downloadOperation.Update();
                // Errors are checked before completion, so an operation that reports both is
                // recorded as failed and never as downloaded.
                if (!string.IsNullOrEmpty(downloadOperation.Error))
                {
                    m_DownloadingErrors[key] = string.Format("Failed downloading file {0}: {1}", key, downloadOperation.Error);
                    finishedRequests.Add(key);
                }
                else if (downloadOperation.IsDone())
                {
                    // The stored item takes its size from the operation's FileSize, cast to int,
                    // and replaces any earlier entry of the same name.
                    downloadOperation.AssetFileItem.size = (int)downloadOperation.FileSize;
                    m_DownloadedFiles[downloadOperation.AssetFileItem.name] = downloadOperation.AssetFileItem;
                    finishedRequests.Add(key);
                }
            }

            // Keys are removed only after the loop because a Dictionary cannot change while it is
            // being enumerated.
            foreach (var key in finishedRequests)
            {
                AssetFileDownloadOperation downloadOperation = m_DownloadingOperations[key];
                m_DownloadingOperations.Remove(key);
            }

            int i = 0;
            // The index advances only when an operation is kept, so removing one does not skip the
            // next. An Update returning false ends tracking.
            while (i < m_InProgressOperations.Count)
            {
                if (!m_InProgressOperations[i].Update())
                {
                    m_InProgressOperations.RemoveAt(i);
                }
                else
                    i++;
            }
        }
        #endregion
    }
}
