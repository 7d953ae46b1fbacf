/*
 * Provides file I/O and asynchronous loading as a module. The write helpers act on files and
 * directories at once. Each Load, Download, Unzip and Update method builds an operation, starts
 * it, adds it to m_InProgressOperations and returns it. Update advances all of these once per
 * frame and drops each one whose Update returns false. Textures take a separate path:
 * LoadTextureInternal starts one file load per name, Update moves each result into
 * m_LoadedTextures or m_LoadingTextureErrors, and GetLoadedTexture reads those dictionaries.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.OldEnglish
{
	public class FileHelper : Module
	{
        /// <summary>
        /// Holds every operation returned by the factory methods below. Update advances them and
        /// removes them without disposing them.
        /// </summary>
        private List<AssetLoadOperation> m_InProgressOperations = new List<AssetLoadOperation>();
        /// <summary>
        /// Texture cache keyed by the file name given to LoadTextureInternal. Only Update fills it,
        /// and UnloadTexture empties it one key at a time.
        /// </summary>
        private Dictionary<string, Texture2D> m_LoadedTextures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Holds at most one pending load per file name. Update disposes and removes each entry
        /// once it fails or finishes.
        /// </summary>
        private Dictionary<string, AssetLoadFileOperation> m_LoadingTextureOps = new Dictionary<string, AssetLoadFileOperation>();
        /// <summary>
        /// Load errors per file name. Update adds one only if none exists, and only UnloadTexture
        /// clears it, so GetLoadedTexture keeps reporting the error even after a later load of that
        /// name succeeds.
        /// </summary>
        private Dictionary<string, string> m_LoadingTextureErrors = new Dictionary<string, string>();

        public static FileHelper Instance
		{
			get { return AppFacade.Instance.GetModule<FileHelper>(); }
		}

		void Awake()
		{
			// 设置最大承载连接数为512
			ServicePointManager.DefaultConnectionLimit = 512;
        }
        public void CreateFile(string path, string info)
        {
            StreamWriter sw;
            FileInfo fileInfo = new FileInfo(path);
            // Writes only when the file is absent and leaves an existing file untouched. WriteLine
            // adds a line break after info.
            if (!fileInfo.Exists)
            {
                sw = fileInfo.CreateText();
                sw.WriteLine(info);
                sw.Close();
                sw.Dispose();
            }
        }

        public void WriteToFile(string path, byte[] bytes)
        {
            FileInfo fileInfo = new FileInfo(path);
            // Same rule as CreateFile: an existing file is never overwritten. WriteToFile2 below
            // drops the check, and its FileMode.Create truncates any existing file.
            if (!fileInfo.Exists)
            {
                FileStream stream = new FileStream(path, FileMode.Create);
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
                stream.Close();
                stream.Dispose();
            }
        }

        public void WriteToFile2(string path, byte[] bytes)
        {
            FileStream stream = new FileStream(path, FileMode.Create);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
            stream.Close();
            stream.Dispose();
        }

        public void CreateDir(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        // 该方法　可下载主包中的资源  也可以下载热更新包中的资源
        public AssetLoadFileOperation LoadFile(string fileName, string filePrefixDir = "")
        {
            AssetLoadFileOperation operation = new AssetLoadFileOperation(fileName, filePrefixDir);
            // Both resource roots are registered before Start, so the operation can look in the
            // main and the module resource paths.
            operation.AddSearchPath(GameSettings.MainResourcePath, false);
            operation.AddSearchPath(GameSettings.ModuleResourcePath, false);
            Debug.Log(fileName);
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        /// <summary>
        /// Passes deepin to the operation instead of a prefix directory. It is otherwise the same
        /// as the overload above, but without the log line.
        /// </summary>
        public AssetLoadFileOperation LoadFile(string fileName, bool deepin)
        {
            AssetLoadFileOperation operation = new AssetLoadFileOperation(fileName, deepin);
            operation.AddSearchPath(GameSettings.MainResourcePath, false);
            operation.AddSearchPath(GameSettings.ModuleResourcePath, false);
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

		// 远程资源下载
		public AssetLoadRemoteFileOperation LoadRemoteFile(string url, float timeout = -1)
		{
            AssetLoadRemoteFileOperation operation = new AssetLoadRemoteFileOperation(url, timeout);
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        // 可通过断点续传方式下载文件
        public AssetHttpDownloadOperation DownloadFile(string url, string fileName)
        {
            // The download goes to a temporary file and is installed into the main resource root.
            // For fileName "a.zip" those paths are DataPathV2 + "tmp/a.zip" and MainResourcePath +
            // "a.zip".
            AssetHttpDownloadOperation operation = new AssetHttpDownloadOperation(url,
                string.Concat(GameSettings.DataPathV2, "tmp/", fileName), GameSettings.MainResourcePath + fileName, 5000, false);
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        // 可通过断点续传方式下载文件
        public AssetHttpDownloadOperation DownloadFile(string url, string tmpFilePath, string installFilePath)
        {
            AssetHttpDownloadOperation operation = new AssetHttpDownloadOperation(url, tmpFilePath, installFilePath, 5000, false);
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        /**
         * @param timeout - 对大文件的下载超时，最好是设置成服务器接受相应的时间60s
        */ 
        public AssetMultiHttpDownloadOperation MultiDownloadFile(AssetMultiHttpDownloadOperation.FileItem[] fileList, string temporaryPath, string installPath, string url, bool isOverride, int timeout = 5000)
        {
            // Timeout and the files are set before Start. A null fileList throws at
            // fileList.Length before anything starts, while an empty one starts with no files.
            AssetMultiHttpDownloadOperation operation = new AssetMultiHttpDownloadOperation(temporaryPath, string.Empty, installPath, string.Empty, url, isOverride, true);
            operation.Timeout = timeout;
            for (int i = 0; i < fileList.Length; i++)
            {
                operation.AddFile(fileList[i]);
            }
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        public FileListUnzipOperation MultiUnzipFile(FileListUnzipOperation.FileItem[] fileList, bool removeAfterUnzip)
        {
            FileListUnzipOperation operation = new FileListUnzipOperation(removeAfterUnzip);
            for (int i = 0; i < fileList.Length; i++)
            {
                operation.AddFile(fileList[i]);
            }
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        public AssetUpdateOperation UpdateAsset(string appVersionFileName, string assetVersionFileName, string url)
        {
            // App and module updates share the tmp/ and install/ folders under DataPathV2. They
            // differ only in the target root: MainResourcePath here, ModuleResourcePath in
            // UpdateModuleAsset.
            AssetUpdateOperation operation = new AssetUpdateOperation(appVersionFileName, assetVersionFileName, url, GameSettings.DataPathV2 + "tmp/", GameSettings.DataPathV2 + "install/", GameSettings.MainResourcePath);
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        public AssetUpdateModuleOperation UpdateModuleAsset(string assetVersionFileName, string url, bool skipVersionCompare)
        {
            AssetUpdateModuleOperation operation = new AssetUpdateModuleOperation(assetVersionFileName, url, GameSettings.DataPathV2 + "tmp/", GameSettings.DataPathV2 + "install/", GameSettings.ModuleResourcePath, skipVersionCompare);
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        public void WriteFile(string fileName, byte[] data)
        {
            // fileName is relative to DataPathV2. CheckDirectory runs on the full path before the
            // stream opens.
            string file = GameSettings.DataPathV2 + fileName;
            PathUtil.CheckDirectory(file);
            // Failures are logged and rethrown, so the caller learns that the file was not
            // written.
            try
            {
                using (FileStream stream = new FileStream(file, FileMode.Create))
                {
                    stream.Write(data, 0, data.Length);
                    stream.Flush();
                    stream.Close();
                    stream.Dispose();
                }
            }
            catch (Exception e)
            {
                Debug.Log("[FileHelper] WriteFile: error - " + e);
                throw;
            }
        }

        public void WriteFile(string fileName, string data, string filePrefixDir = "")
        {
            // An empty or null prefix falls back to DataPathV2. The prefix is joined with no
            // separator, so "cfg.txt" with prefix "/x/" gives "/x/cfg.txt".
            string file = string.IsNullOrEmpty(filePrefixDir) ? GameSettings.DataPathV2 + fileName : filePrefixDir + fileName;
            PathUtil.CheckDirectory(file);
            // On iOS a StreamWriter writes the data with WriteLine, which appends a line break.
            // Elsewhere File.WriteAllText writes it as is, and its exceptions propagate without
            // the log line.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {

                try
                {
                    FileInfo fileInfo = new FileInfo(file);
                    using (StreamWriter sw = fileInfo.CreateText())
                    {
                        sw.WriteLine(data);
                        sw.Close();
                        sw.Dispose();
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("[FileHelper] WriteFile: error - " + e);
                    throw;
                }
            }
            else
                File.WriteAllText(file, data);
        }

        public bool ExistsFile(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// A stored error gives null with that error. A pending load gives null with error null,
        /// left so by the failed TryGetValue. A cached texture is returned. Otherwise the result is
        /// null with a Missing texture message.
        /// </summary>
        public Texture2D GetLoadedTexture(string fileName, out string error)
        {
            if (m_LoadingTextureErrors.TryGetValue(fileName, out error))
            {
                return null;
            }

            if (m_LoadingTextureOps.ContainsKey(fileName))
            {
                return null;
            }

            Texture2D texture = null;
            m_LoadedTextures.TryGetValue(fileName, out texture);

            if (texture == null)
            {
                error = string.Format("Missing texture {0}", fileName);
                return null;
            }

            return texture;
        }

        public AssetLoadTextureOperation LoadTextureAsync(string fileName)
        {
            AssetLoadTextureOperation operation = null;

            // Starts the underlying file load or reuses one. The returned operation is a separate
            // object, which Update advances with the others.
            LoadTextureInternal(fileName);
            operation = new AssetLoadTextureOperation(fileName);
            m_InProgressOperations.Add(operation);

            return operation;
        }

        public bool UnloadTexture(string fileName)
        {
            // Clears only the cache and error entries. A load still pending for this name goes on,
            // and it refills the cache when Update sees it finish.
            bool removed = m_LoadedTextures.Remove(fileName);
            m_LoadingTextureErrors.Remove(fileName);
            return removed;
        }

        public bool LoadTextureInternal(string fileName)
        {
            Texture2D texture = null;
            // Returns true when nothing new was started, because the texture is cached or a load
            // is pending, and false after starting a load. Unity treats a destroyed texture as
            // equal to null, so such a texture is loaded again.
            m_LoadedTextures.TryGetValue(fileName, out texture);

            if (texture != null)
            {
                return true;
            }

            if (m_LoadingTextureOps.ContainsKey(fileName))
            {
                return true;
            }

            AssetLoadFileOperation operation = new AssetLoadFileOperation(fileName, false);
            operation.AddSearchPath(GameSettings.MainResourcePath, false);
            operation.AddSearchPath(GameSettings.ModuleResourcePath, false);
            operation.Start();
            m_LoadingTextureOps.Add(fileName, operation);
            return false;
        }

        public void LoadAudioClip(string filePath, System.Action<AudioClip> onFinish)
        {
            StartCoroutine(LoadAudioClipInternal(filePath, onFinish));
        }

        private IEnumerator LoadAudioClipInternal(string filePath, System.Action<AudioClip> onFinish)
        {
            filePath = PathUtil.WrapWWWPath(filePath);
            WWW www = new WWW(filePath);
            yield return www;
            // On an error the callback gets null. If the request is not done, it is disposed and
            // onFinish is never called.
            if (!string.IsNullOrEmpty(www.error))
            {
                www.Dispose();
                onFinish(null);
                yield break;
            }
            if (!www.isDone)
            {
                www.Dispose();
                yield break;
            }
            AudioClip clip = www.GetAudioClip();
            www.Dispose();
            onFinish(clip);
        }

        void Update()
        {
            // Names are collected first because removing from m_LoadingTextureOps inside the
            // foreach would throw InvalidOperationException.
            List<string> finishedFileNames = new List<string>();
            foreach (KeyValuePair<string, AssetLoadFileOperation> kvp in m_LoadingTextureOps)
            {
                AssetLoadFileOperation operation = kvp.Value;
                operation.Update();
                if (!string.IsNullOrEmpty(operation.Error))
                {
                    if (!m_LoadingTextureErrors.ContainsKey(kvp.Key))
                    {
                        m_LoadingTextureErrors.Add(kvp.Key, string.Format("Failed loading texture {0}: {1}", kvp.Key, operation.Error));
                    }
                    finishedFileNames.Add(kvp.Key);
                }
                else if (operation.IsDone())
                {
                    Texture2D texture = operation.WWW.texture;
                    if (texture == null)
                    {
                        if (!m_LoadingTextureErrors.ContainsKey(kvp.Key))
                        {
                            m_LoadingTextureErrors.Add(kvp.Key, string.Format("{0} is not a valid texture.", kvp.Key));
                        }
                        finishedFileNames.Add(kvp.Key);
                        continue;
                    }
                    // The indexer, because a cached texture that was destroyed stays under its key
                    // while LoadTextureInternal starts a new load for it.
                    m_LoadedTextures[kvp.Key] = texture;
                    finishedFileNames.Add(kvp.Key);
                }
            }

            foreach (var fileName in finishedFileNames)
            {
                // Each finished load is disposed after it leaves the dictionary. This is the only
                // place these operations are disposed.
                var operation = m_LoadingTextureOps[fileName];
                m_LoadingTextureOps.Remove(fileName);
                operation.Dispose();
            }
            // i advances only when an operation is kept, so RemoveAt skips nothing. With [a, b, c]
            // and a finished, b moves to index 0 and is checked next with i still 0.
            for (int i = 0; i < m_InProgressOperations.Count;)
            {
                if (!m_InProgressOperations[i].Update())
                {
                    m_InProgressOperations.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
    }
}
