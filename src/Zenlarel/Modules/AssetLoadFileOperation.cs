using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Zenlarel.Modules
{
    public class AssetLoadFileOperation : AssetLoadOperation
    {
        protected WWW m_WWW;
        protected string m_FileName;
        protected string m_FilePath;
        protected string m_Error;
        protected string m_FilePrefixDir;
        protected bool m_Deepin;
        protected List<string> m_SearchPaths = new List<string>();

        public AssetLoadFileOperation(string fileName, string filePrefixDir = "")
        {
            m_FileName = fileName;
            m_FilePrefixDir = filePrefixDir;
            // An empty prefix turns on the search-path lookup, and a nonempty prefix loads prefix
            // plus name directly.
            m_Deepin = string.IsNullOrEmpty(m_FilePrefixDir);
        }

        /// <summary>
        /// With deepin false this constructor leaves the prefix null, so Start loads the bare file
        /// name.
        /// </summary>
        public AssetLoadFileOperation(string fileName, bool deepin)
        {
            m_FileName = fileName;
            m_Deepin = deepin;
        }

        public override string Error
        {
            get { return m_Error; }
        }

        public override float Progress
        {
            get { return 0; }
        }

        public WWW WWW
        {
            get { return m_WWW; }
        }

        public string FileName
        {
            get { return m_FileName; }
        }
        public override void Start()
        {
            string urlPrefix = "file://";
            if (m_Deepin)
            {
                m_FilePath = SearchFile(m_FileName);
                if (string.IsNullOrEmpty(m_FilePath))
                {
                    m_FilePath = SettingManager.Instance.osAppContentPath + m_FileName;
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        urlPrefix = string.Empty;
                    }
                }
            }
            else
            {
                m_FilePath = m_FilePrefixDir + m_FileName;
            }
            // A path that already starts with the prefix is not prefixed again. On Android's
            // content-path fallback the prefix is empty, so the path is used unchanged.
            string loadPath = m_FilePath.StartsWith(urlPrefix) ? m_FilePath : urlPrefix + m_FilePath;
            m_WWW = new WWW(loadPath);
        }

        public override bool Update()
        {
            // No state is stored here; IsDone reads the WWW directly, so both Update and IsDone
            // need Start to have run first.
            if (!string.IsNullOrEmpty(m_WWW.error))
            {
                m_Error = m_WWW.error;
                return false;
            }

            if (m_WWW.isDone)
            {
                return false;
            }
            return true;
        }

        public override bool IsDone()
        {
            return m_WWW.isDone;
        }
        public void Dispose()
        {
            if (null != m_WWW)
                m_WWW.Dispose();
        }
        /// <summary>
        /// Returns the first prefix plus name that exists on disk, in list order, or null when none
        /// exists.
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
        /// Rejects duplicates with false. With front true, the path is searched before the others.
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
        /// Returns true only when the exact path was found and removed.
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
