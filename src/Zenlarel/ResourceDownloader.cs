/*
 * Module that starts download and asset-update operations and drives them each frame from Update.
 * Single-file downloads are tracked by file name in m_DownloadingOperations; when one finishes its
 * item moves to m_DownloadedFiles, and when one fails its message goes to m_DownloadingErrors.
 * Every other operation (manifest updates, multi-file downloads, pings, inspections) goes into
 * m_InProgressOperations and is dropped once its Update returns false. Callers either poll the
 * returned operation or call GetDownloadedFile with a name and hash.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenlarel.OldEnglish;

namespace Zenlarel
{
    public class ResourceDownloader : Module
    {
        public static ResourceDownloader Instance { get { return AppFacade.Instance.GetModule<ResourceDownloader>(); } }
        /// <summary>
        /// Finished single-file downloads by name; an entry counts as a hit only while its hash
        /// matches the one requested.
        /// </summary>
        private Dictionary<string, AssetFileItem> m_DownloadedFiles = new Dictionary<string, AssetFileItem>();
        /// <summary>
        /// Single-file downloads still running, one per file name.
        /// </summary>
        private Dictionary<string, AssetFileDownloadOperation> m_DownloadingOperations = new Dictionary<string, AssetFileDownloadOperation>();
        /// <summary>
        /// Failure messages by file name; UpdateAssets clears all of them, and DownloadFileInternal
        /// clears one when asked to.
        /// </summary>
        private Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
        private List<AssetLoadOperation> m_InProgressOperations = new List<AssetLoadOperation>();

        /// <summary>
        /// Null url and resourcePath fall back to the settings; for manifest "main" the operation
        /// reads "manifest_version/main" and "manifest/main" from the url.
        /// </summary>
        public AssetUpdateOperation UpdateAssets(string manifestName, string url = null, bool keepAlive = false, bool ignoreCompareManifestVersion = false, bool enablePing = false, string resourcePath = null)
        {
            SettingManager setting = SettingManager.Instance;
            url = url != null ? url : setting.resourceUrl;
            m_DownloadingErrors.Clear();
            resourcePath = resourcePath != null ? resourcePath : setting.mainResourcePath;
            AssetUpdateOperation operation = new AssetUpdateOperation($"manifest_version/{manifestName}",
                $"manifest/{manifestName}", url, setting.tmpPath, setting.installPath, resourcePath);
            operation.IgnoreCompareManifestVersion = ignoreCompareManifestVersion;
            operation.KeepAlive = keepAlive;
            operation.EnablePing = enablePing;
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        public AssetMultiUpdateOperation MultiUpdateAssets(string[] manifestNames, string url = null, bool keepAlive = false, List<string> resourcePaths = null)
        {
            SettingManager setting = SettingManager.Instance;
            url = url != null ? url : setting.resourceUrl;
            // Missing resource paths are padded with setting.resourcePath so there is one per
            // manifest: 3 names and 1 path gives 2 defaults appended, to the caller's own list
            // when one is passed.
            if(resourcePaths == null)
            {
                resourcePaths = new List<string>(manifestNames.Length);
            }
            if (resourcePaths.Count < manifestNames.Length)
            {
                var missingCount = manifestNames.Length - resourcePaths.Count;
                for(var i = 0; i < missingCount; ++i)
                {
                    resourcePaths.Add(setting.resourcePath);
                }
            }
            AssetMultiUpdateOperation multiOperation = new AssetMultiUpdateOperation(manifestNames, url, setting.tmpPath,
                setting.installPath, resourcePaths, true);
            multiOperation.KeepAlive = keepAlive;
            multiOperation.Start();
            m_InProgressOperations.Add(multiOperation);
            return multiOperation;
        }

        public AssetFileDownloadInspectOperation DownloadFile(AssetFileItem fileItem, int timeout = 5000)
        {
            SettingManager setting = SettingManager.Instance;
            // The URL uses the bare name, but both local paths end in "-hash"; name "a.unity3d"
            // with hash "abc" gives tmpPath + "a.unity3d-abc".
            string url = setting.resourceUrl + fileItem.name;
            string tmpFilePath = setting.tmpPath + fileItem.name + "-" + fileItem.hash;
            string installFilePath = setting.installPath + fileItem.name + "-" + fileItem.hash;
            // The inspect operation is returned whether this call started a download, found one
            // running or found the file already downloaded.
            DownloadFileInternal(fileItem, url, tmpFilePath, installFilePath, timeout);
            AssetFileDownloadInspectOperation operation = new AssetFileDownloadInspectOperation(fileItem.name, fileItem.hash);
            m_InProgressOperations.Add(operation);
            return operation;
        }

        /// <summary>
        /// Returns true when no new download was needed (already downloaded with the same hash, or
        /// any download of that name running) and false when it started one.
        /// </summary>
        public bool DownloadFileInternal(AssetFileItem fileItem, string url, string tmpFilePath, string installFilePath, int timeout = 5000, bool clearError = false)
        {
            if (clearError && m_DownloadingErrors.ContainsKey(fileItem.name))
            {  
                m_DownloadingErrors.Remove(fileItem.name);
            }
            //Check whether file already donwloaded
            AssetFileItem downloadedFile = null;
            // A downloaded entry with a different hash doesn't match, so a new download starts and
            // its item replaces the old one when done.
            if (m_DownloadedFiles.TryGetValue(fileItem.name, out downloadedFile) && downloadedFile.hash.CompareTo(fileItem.hash) == 0)
            {
                return true;
            }
            //Check whether file is downloading
            if (m_DownloadingOperations.ContainsKey(fileItem.name))
            {
                return true;
            }
            AssetFileDownloadOperation operation = new AssetFileDownloadOperation(url, tmpFilePath, installFilePath, timeout, false);
            operation.AssetFileItem = fileItem;
            operation.Start();
            m_DownloadingOperations.Add(fileItem.name, operation);
            return false;
        }

        public PingOperation Ping(string url = null, float timeout = 2f)
        {
            // Without a url, the "pingHost" setting is used, or an empty string if it is unset.
            url = url != null ? url : SettingManager.Instance.GetValue<string>("pingHost", string.Empty);
            PingOperation operation = new PingOperation(url, timeout);
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        public void StopDownload(string fileName)
        {
            AssetFileDownloadOperation fileOperation = null;
            if (m_DownloadingOperations.TryGetValue(fileName, out fileOperation))
            {
                // Only asks the operation to stop; its entry stays until Update sees an error or
                // completion.
                fileOperation.RequestStop();
            }
        }

        /// <summary>
        /// Checked in order: a recorded error returns null with that message; a running download
        /// returns null with error left null; a downloaded file with matching hash is returned;
        /// anything else returns null with a "not downloaded" message.
        /// </summary>
        public AssetFileItem GetDownloadedFile(string fileName, string fileHash, out string error)
        {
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
            {
                return fileItem;
            }
            error = $"file {fileName} not downloaded or downloading";
            return null;
        }

        public AssetFileDownloadOperation GetDownloadOperation(string fileName)
        {
            AssetFileDownloadOperation downloadOperation = null;
            if (m_DownloadingOperations.TryGetValue(fileName, out downloadOperation))
            {
                return downloadOperation;
            }
            return null;
        }

        /// <summary>
        /// 多文件下载
        /// </summary>
        /// <param name="installPath">Install path.</param>
        /// <param name="url">Url.</param>
        /// <param name="fileList">file name list</param>
        public AssetMultiFileDownloadOperation MultiDownloadFile(List<AssetFileItem> fileList, string temporaryPath, string installPath, string url, int timeout = 5000, bool keepAlive = false)
        {
            // All files go into one operation tracked only in m_InProgressOperations, so
            // GetDownloadedFile and GetDownloadOperation never see these files.
            AssetMultiFileDownloadOperation operation = new AssetMultiFileDownloadOperation(temporaryPath, installPath, url, true);
            operation.Timeout = timeout;
            operation.KeepAlive = keepAlive;

            foreach (AssetFileItem fileItem in fileList)
            {
                operation.AddFile(fileItem);
            }

            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        void Update()
        {
            //Check downloading operations
            List<string> removeKeys = new List<string>();
            // Errors are checked before completion, so a failed download is never recorded as
            // downloaded.
            foreach (KeyValuePair<string, AssetFileDownloadOperation> item in m_DownloadingOperations)
            {
                AssetFileDownloadOperation fileOperation = item.Value;
                fileOperation.Update();
                if (!string.IsNullOrEmpty(fileOperation.Error))
                {
                    m_DownloadingErrors[item.Key] = string.Format("Failed downloading file {0}: {1}", item.Key, fileOperation.Error);
                    removeKeys.Add(item.Key);
                }
                else if (fileOperation.IsDone())
                {
                    // The measured file size is written back onto the item, cast to int.
                    fileOperation.AssetFileItem.size = (int)fileOperation.FileSize;
                    m_DownloadedFiles[fileOperation.AssetFileItem.name] = fileOperation.AssetFileItem;
                    removeKeys.Add(item.Key);
                }
            }
            // Keys are removed after the loop because a dictionary can't be changed while it is
            // being enumerated.
            foreach (var key in removeKeys)
            {
                m_DownloadingOperations.Remove(key);
            }
            //Check in progress operation
            for (int i = 0; i < m_InProgressOperations.Count;)
            {
                if (!m_InProgressOperations[i].Update())
                {
                    m_InProgressOperations.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
        }
    }
}
