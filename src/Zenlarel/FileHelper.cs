using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenlarel.Modules;

namespace Zenlarel
{
    /// <summary>
    /// Module for file loads and writes, remote text files, downloads, unzipping and audio clips, the twin of
    /// OldEnglish.FileHelper with the operation types the newer code reads. Every operation it
    /// starts is ticked from Update until its Update returns false.
    /// </summary>
    public class FileHelper : Module
    {
        private List<Func<bool>> m_InProgressOperations = new List<Func<bool>>();

        public static FileHelper Instance
        {
            get { return AppFacade.Instance.GetModule<FileHelper>(); }
        }

        /// <summary>
        /// Without a prefix folder the file is searched in the main, then the module resource
        /// folder, then the app content; with one it is read from prefix + name.
        /// </summary>
        public AssetLoadFileOperation LoadFile(string fileName, string filePrefixDir = "")
        {
            AssetLoadFileOperation operation = new AssetLoadFileOperation(fileName, filePrefixDir);
            operation.AddSearchPath(GameSettings.MainResourcePath, false);
            operation.AddSearchPath(GameSettings.ModuleResourcePath, false);
            operation.Start();
            m_InProgressOperations.Add(operation.Update);
            return operation;
        }

        /// <summary>
        /// A timeout of zero or less waits as long as the request takes.
        /// </summary>
        public AssetLoadRemoteFileOperation LoadRemoteFile(string url, float timeout = -1)
        {
            AssetLoadRemoteFileOperation operation = new AssetLoadRemoteFileOperation(url, timeout);
            operation.Start();
            m_InProgressOperations.Add(operation.Update);
            return operation;
        }

        /// <summary>
        /// Downloads the files from url into the temporary folder, then into the install folder.
        /// </summary>
        public OldEnglish.AssetMultiHttpDownloadOperation MultiDownloadFile(OldEnglish.AssetMultiHttpDownloadOperation.FileItem[] fileList, string temporaryPath, string installPath, string url, bool isOverride, int timeout = 5000)
        {
            OldEnglish.AssetMultiHttpDownloadOperation operation = new OldEnglish.AssetMultiHttpDownloadOperation(temporaryPath, string.Empty, installPath, string.Empty, url, isOverride, true);
            operation.Timeout = timeout;
            for (int i = 0; i < fileList.Length; i++)
            {
                operation.AddFile(fileList[i]);
            }
            operation.Start();
            m_InProgressOperations.Add(operation.Update);
            return operation;
        }

        /// <summary>
        /// The unzipping is FileManager's.
        /// </summary>
        public FileMultiUnzipOperation MultiUnzipFile(FileMultiUnzipOperation.ZipFileItem[] fileList)
        {
            return FileManager.Instance.MultiUnzipFile(fileList);
        }

        /// <summary>
        /// Writes the text to prefix + name, or under the data folder without a prefix, making the
        /// folder; a failure throws.
        /// </summary>
        public void WriteFile(string fileName, string data, string filePrefixDir = "")
        {
            string file = string.IsNullOrEmpty(filePrefixDir) ? GameSettings.DataPathV2 + fileName : filePrefixDir + fileName;
            PathUtil.CheckDirectory(file);
            File.WriteAllText(file, data);
        }

        /// <summary>
        /// Writes the bytes, replacing an existing file.
        /// </summary>
        public void WriteToFile2(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// onFinish gets the clip, or null when the file cannot be read.
        /// </summary>
        public void LoadAudioClip(string filePath, Action<AudioClip> onFinish)
        {
            StartCoroutine(LoadAudioClipInternal(filePath, onFinish));
        }

        private IEnumerator LoadAudioClipInternal(string filePath, Action<AudioClip> onFinish)
        {
            WWW www = new WWW(PathUtil.WrapWWWPath(filePath));
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                onFinish(null);
                yield break;
            }
            onFinish(www.GetAudioClip());
        }

        void Update()
        {
            for (int i = 0; i < m_InProgressOperations.Count;)
            {
                if (!m_InProgressOperations[i]())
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
