/*
 * Base for load operations that yield a single asset, fetched by type through GetAsset.
 */
using UnityEngine;

namespace Zenlarel {
    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }
}
