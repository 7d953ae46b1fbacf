/*
 * Loads the asset bundle manifest like any full asset load, then publishes it to
 * AssetBundleManager.AssetBundleManifestObject when the request completes.
 */
using UnityEngine;
using System;
using Zenlarel.Modules;

namespace Zenlarel {
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull {
        public AssetBundleLoadManifestOperation(string bundleName, string assetName, Type type) : base(bundleName, assetName, type) { }

        public override bool Update() {
            // The base step drives the underlying request and sets m_Error, so the manifest is
            // read only after it has run.
            base.Update();
            if (!string.IsNullOrEmpty(m_Error))
                return false;

            if (m_Request != null && m_Request.isDone) {
                AssetBundleManager.Instance.AssetBundleManifestObject = this.GetAsset<AssetBundleManifest>();
                return false;
            }
            return true;
        }
    }
}
