using System;
using UnityEngine;
using Zenlarel.Modules;

namespace Zenlarel {
    /// <summary>
    /// Loads one asset from a bundle: waits until AssetBundleManager has the bundle and its
    /// dependencies loaded, then asks the bundle for the asset. A bundle error, or a finished
    /// request without the asset ("NotFound"), ends it with Error set.
    /// </summary>
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation {
        protected string m_AssetBundleName;
        protected string m_AssetName;
        protected string m_Error;
        protected Type m_Type;
        protected AssetBundleRequest m_Request = null;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, Type type) {
            m_AssetBundleName = bundleName;
            m_AssetName = assetName;
            m_Type = type;
        }

        public override string Error {
            get {
                if (string.IsNullOrEmpty(m_Error) && m_Request != null && m_Request.isDone && m_Request.asset == null)
                    m_Error = "NotFound";
                return m_Error;
            }
        }

        /// <summary>
        /// Returns true while the bundle is still loading; false once the asset is requested or the
        /// bundle failed.
        /// </summary>
        public override bool Update() {
            if (m_Request != null)
                return false;

            LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_AssetBundleName, out m_Error);
            if (bundle != null) {
                m_Request = bundle.m_AssetBundle.LoadAssetAsync(m_AssetName, m_Type);
                return false;
            }
            return string.IsNullOrEmpty(m_Error);
        }

        public override bool IsDone() {
            if (m_Request == null && !string.IsNullOrEmpty(m_Error)) {
                Debug.LogError(m_Error);
                return true;
            }
            return m_Request != null && m_Request.isDone;
        }

        public override T GetAsset<T>() {
            if (m_Request != null && m_Request.isDone)
                return m_Request.asset as T;
            return null;
        }
    }
}
