/*
 * Loads a scene once its asset bundle is available. Each Update asks AssetBundleManager for the
 * loaded bundle and, when it appears, starts SceneManager.LoadSceneAsync in additive or single
 * mode. IsDone becomes true when that scene load finishes or when the manager reports an error.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenlarel.Modules;

namespace Zenlarel {
    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation {
        protected string m_AssetBundleName;
        protected string m_LevelName;
        protected bool m_IsAdditive;
        protected string m_Error;
        protected AsyncOperation m_Request;

        public AssetBundleLoadLevelOperation(string assetbundleName, string levelName, bool isAdditive) {
            m_AssetBundleName = assetbundleName;
            m_LevelName = levelName;
            m_IsAdditive = isAdditive;
        }

        public override string Error {
            get {
                return m_Error;
            }
        }

        public override bool Update() {
            if (m_Request != null && m_Request.isDone)
                return false;

            // The manager writes its error straight into m_Error. Any non-empty error ends the
            // operation, and IsDone then reports true.
            LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_Error);
            if (!string.IsNullOrEmpty(m_Error))
                return false;

            if (bundle != null) {
                if (m_IsAdditive)
                    m_Request = SceneManager.LoadSceneAsync(m_LevelName, LoadSceneMode.Additive);
                else
                    m_Request = SceneManager.LoadSceneAsync(m_LevelName);
                return false;
            }
            else {
                // The bundle is not loaded yet and there is no error, so polling continues.
                return true;
            }
        }

        public override bool IsDone() {
            if (!string.IsNullOrEmpty(m_Error))
                return true;
            return m_Request != null && m_Request.isDone;
        }
    }
}
