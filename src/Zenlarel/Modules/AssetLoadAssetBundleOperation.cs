using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;


namespace Zenlarel.Modules
{
    public class AssetLoadAssetBundleOperation : AssetLoadOperation
    {
        /// <summary>
        /// Update moves from None straight to Done in a single call, and Done is the state that
        /// makes IsDone true.
        /// </summary>
        public enum State
        {
            None,
            Downloaded,
            Done
        }

        protected string m_AssetBundleName;
        protected AssetBundle m_AssetBundle;
        protected bool m_IsEncrypted;
        protected WWW m_WWW;
        protected AssetBundleCreateRequest m_Request;
        protected AssetBundleManifest m_AssetBundleManifest;
        protected State m_State;
        protected string m_Error;
        /// <summary>
        /// Ordered directory prefixes, joined to the bundle name by plain concatenation, so each
        /// one needs its trailing separator: prefix "a/" and name "b" give "a/b".
        /// </summary>
        protected List<string> m_SearchPaths = new List<string>();

        public AssetLoadAssetBundleOperation(string assetBundleName, AssetBundleManifest assetBundleManifest = null, bool isEncrypted = false)
        {
            m_AssetBundleName = assetBundleName;
            m_AssetBundleManifest = assetBundleManifest;
            m_IsEncrypted = isEncrypted;
            m_State = State.None;
        }

        public override string Error
        {
            get { return m_Error; }
        }

        public override float Progress
        {
            get { return 0f; }
        }
        public AssetBundle AssetBundle
        {
            get { return m_AssetBundle; }
        }

        public string AssetBundleName
        {
            get { return m_AssetBundleName; }
        }



        public override void Start()
        {
            string urlPrefix = "file://";

            string path = SearchFile(m_AssetBundleName);
            if (string.IsNullOrEmpty(path))
            {
                path = string.Format("{0}{1}", SettingManager.Instance.osAppContentPath, m_AssetBundleName);
                if (Application.platform == RuntimePlatform.Android)
                {
                    urlPrefix = string.Empty;
                }
            }

            m_WWW = new WWW(urlPrefix + path);
        }

        public override bool Update()
        {
            if (m_State == State.None)
            {
                // The error check runs before isDone, so a failed load ends with Error set and
                // AssetBundle left null.
                if (!string.IsNullOrEmpty(m_WWW.error))
                {
                    m_Error = m_WWW.error;
                    m_State = State.Done;
                    return false;
                }

                if (m_WWW.isDone)
                {
                    m_State = State.Downloaded;
                    // The bundle is taken from the finished request in the same call that marks
                    // the operation Done.
                    m_AssetBundle = m_WWW.assetBundle;

                    m_State = State.Done;
                    return false;
                }
            }
            else if (m_State == State.Downloaded)
            {
                if (m_Request.isDone)
                {
                    m_AssetBundle = m_Request.assetBundle;
                    m_State = State.Done;
                    return false;
                }
            }
            // True means the load is still in progress and the caller should poll again.
            return true;
        }

        public override bool IsDone()
        {
            return m_State == State.Done;
        }
        /// <summary>
        /// Releases the WWW request if Start created one, and does nothing otherwise.
        /// </summary>
        public void Dispose()
        {
            if (null != m_WWW)
                m_WWW.Dispose();
        }
        /// <summary>
        /// Returns the first prefix plus name that exists on disk, in list order. Returns null when
        /// none exists, including when the list is empty.
        /// </summary>
        public string SearchFile(string fileName)
        {
            string resFilePath = null;
            for (int i = 0; i < m_SearchPaths.Count; ++i)
            {
                resFilePath = string.Format("{0}{1}", m_SearchPaths[i], fileName);
                if (File.Exists(resFilePath))
                    return resFilePath;
            }
            return null;
        }
        /// <summary>
        /// Rejects a path already in the list by returning false. With front true, the new path is
        /// searched before all the others.
        /// </summary>
        public bool AddSearchPath(string path, bool front = false)
        {
            int index = m_SearchPaths.IndexOf(path);
            if (index >= 0)
                return false;

            if (front)
                m_SearchPaths.Insert(0, path);
            else
                m_SearchPaths.Add(path);
            return true;
        }
        /// <summary>
        /// Removes an exact match and returns true, or returns false if the path is absent.
        /// </summary>
        public bool RemoveSearchPath(string path)
        {
            int index = m_SearchPaths.IndexOf(path);
            if (index >= 0)
            {
                m_SearchPaths.RemoveAt(index);
                return true;
            }
            return false;
        }
    }
}
