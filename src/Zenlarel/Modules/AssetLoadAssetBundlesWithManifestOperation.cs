/*
 * Reads a version file that lists asset bundles, chooses which bundles to load and loads them
 * together. Start requests the file from FileManager. Update waits for it and then calls
 * ProcessAssetVersionFile, which parses the JSON, filters the items by group and by willLoad, and
 * hands the chosen names to an AssetLoadMultiAssetBundlesOperation. From then on, Update drives
 * that inner operation each tick. An error in either stage ends the operation with Error set.
 * Progress reads 0 and LoadedAssetBundles reads null until the inner operation exists.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Zenlarel.Modules
{
    public class AssetLoadAssetBundlesWithManifestOperation : AssetLoadOperation
    {
        enum State
        {
            None,
            LoadingAssetVersionFile,
            ProcessingAssetVersionFile,
            LoadingAssetBundles,
            Done
        }
        private AssetLoadMultiAssetBundlesOperation m_loadAssetBundlesOperation;

        private AssetLoadFileOperation m_loadAssetVersionFileOperation;

        private string m_assetVersionFileName;
        /// <summary>
        /// A null or empty value keeps items from every group.
        /// </summary>
        private string m_assetGroupNameToLoad;




        /// <summary>
        /// Called with each candidate bundle name; returning false leaves that bundle out.
        /// </summary>
        public delegate bool WillLoadDelegate(string assetBundleName);



        /// <summary>
        /// Optional, and null keeps every item that passes the group filter. It is read only while
        /// the version file is processed, so it must be set before that file finishes loading.
        /// </summary>
        public WillLoadDelegate willLoad;

        private State m_state;
        private float m_Progress;
        private string m_Error;

        public AssetLoadAssetBundlesWithManifestOperation(string assetVersionFileName, string assetGroupNameToLoad)
        {
            m_assetVersionFileName = assetVersionFileName;
            m_assetGroupNameToLoad = assetGroupNameToLoad;
            m_state = State.None;
        }

        public override string Error
        {
            get
            {
                return m_Error;
            }
        }

        public override float Progress
        {
            get
            {
                if (null == m_loadAssetBundlesOperation)
                    return 0;
                return m_loadAssetBundlesOperation.Progress;
            }
        }

        public Dictionary<string, AssetBundle> LoadedAssetBundles
        {
            get
            {
                if (null != m_loadAssetBundlesOperation)
                    return m_loadAssetBundlesOperation.LoadedAssetBundles;
                return null;
            }
        }

        public override void Start()
        {
            m_loadAssetVersionFileOperation = FileManager.Instance.LoadFile(m_assetVersionFileName, string.Empty, false);
            m_state = State.LoadingAssetVersionFile;
        }

        public override bool Update()
        {

            // The None and ProcessingAssetVersionFile states match no branch and return true.
            if (m_state == State.LoadingAssetVersionFile)
            {
                if (!string.IsNullOrEmpty(m_loadAssetVersionFileOperation.Error))
                {
                    m_Error = m_loadAssetVersionFileOperation.Error;
                    m_state = State.Done;
                    return false;
                }

                if (m_loadAssetVersionFileOperation.IsDone())
                {
                    // ProcessAssetVersionFile runs at once and sets the state to
                    // LoadingAssetBundles or Done. This call still returns true, so when nothing
                    // is loaded the false comes on the next Update.
                    m_state = State.ProcessingAssetVersionFile;
                    ProcessAssetVersionFile();
                }
            }
            else if (m_state == State.LoadingAssetBundles)
            {
                // The inner operation is updated only here, so the caller needs to poll only this
                // operation.
                m_loadAssetBundlesOperation.Update();

                if (!string.IsNullOrEmpty(m_loadAssetBundlesOperation.Error))
                {
                    m_Error = m_loadAssetBundlesOperation.Error;
                    m_state = State.Done;
                    return false;
                }

                // On success the state becomes Done but this call returns true; the next call
                // returns false.
                if (m_loadAssetBundlesOperation.IsDone())
                {
                    m_state = State.Done;
                }
            }
            else if (m_state == State.Done)
            {
                return false;
            }

            return true;
        }




        private void ProcessAssetVersionFile()
        {
            AssetFileList versionFile;
            try
            {
                // A version file that is not valid JSON gives null here, and the operation ends
                // with nothing loaded and the parse error in Error.
                versionFile = JsonUtility.FromJson<AssetFileList>(m_loadAssetVersionFileOperation.WWW.text);
            }
            catch (System.Exception e)
            {
                m_Error = e.Message;
                versionFile = null;
            }

            
            List<string> assetBundlesToLoad = new List<string>();
            if (null != versionFile)
            {
                for (int i = 0; i < versionFile.items.Count; i++)
                {
                    AssetFileItem item = versionFile.items[i];

                    // With group "ui", items in groups "ui" and "core" keep only the "ui" item.
                    if (!string.IsNullOrEmpty(m_assetGroupNameToLoad) && item.group_ != m_assetGroupNameToLoad)
                        continue;
                    if (willLoad != null && !willLoad(item.name))
                        continue;

                    assetBundlesToLoad.Add(item.name);
                }
                
            }
            // When no name is chosen, because parsing failed, the file had no items or every item
            // was filtered out, the operation finishes without an inner operation and
            // LoadedAssetBundles stays null.
            if (assetBundlesToLoad.Count > 0)
            {
                // Passes 10 as maxIntercurrentCount and takes the encryption flag from the
                // luaEncryptMode setting.
                m_loadAssetBundlesOperation = new AssetLoadMultiAssetBundlesOperation(assetBundlesToLoad, 10, SettingManager.Instance.luaEncryptMode);
                m_loadAssetBundlesOperation.Start();
                m_state = State.LoadingAssetBundles;
            }
            else
            {
                m_state = State.Done;
            }
        }

        public override bool IsDone()
        {
            return m_state == State.Done;
        }
    }
}
