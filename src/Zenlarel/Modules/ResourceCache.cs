/*
 * Keeps a record of assets loaded from AssetBundles, keyed by bundle name and then asset name, so
 * repeat requests are answered from memory instead of loading again. A miss is forwarded to
 * ResourceManager, and only successful loads are recorded. The record also drives the bundle
 * reference counts kept by AssetBundleManager. A bundle gains one reference when its first asset
 * is recorded. It gives that reference up, or is unloaded outright, when UnloadAsset removes its
 * last recorded asset.
 */
using System.Collections.Generic;
using LuaInterface;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Zenlarel.Utilities;
using Zenlarel;

namespace Zenlarel.Modules
{
    /// <summary>
    /// 资源缓存模块
    /// 统一管理游戏资源
    /// 资源分为 AssetBundle资源 和 标准资源，标准资源直接通过Resources.Load加载, AssetBundle资源需要加载和管理，卸载
    /// 缓存通过ResourceCache来管理，其余模块不需要考虑资源，通过该模块加载需要的资源即可
    /// 缓存原理，该模块记录已加载资源，当新请求的资源不存在记录中时加载，否则直接返回缓存的
    /// </summary>
    public class ResourceCache : Module
    {
        public static ResourceCache Instance { get { return AppFacade.Instance.GetModule<ResourceCache>(); } }

        public class LoadedAsset
        {
            public Object m_Asset;
        }

        /// <summary>
        /// An inner dictionary exists only while it holds at least one asset; UnloadAsset drops it
        /// as soon as it empties.
        /// </summary>
        private Dictionary<string, Dictionary<string, LoadedAsset>> m_LoadedAssets = new Dictionary<string, Dictionary<string, LoadedAsset>>(); // assetbundle名, 文件key, 信息

        /// <summary>
        /// 异步加载资源
        /// </summary>
        public void LoadAssetAsync(string assetName, string assetBundleName, System.Type type, LuaFunction luaCallback)
        {
            // The Lua function is called with (asset, null) on success or (null, error) on
            // failure.
            LoadAssetAsync(assetName, assetBundleName, type, (obj, error) =>
            {
                luaCallback.Call(obj, error);
            });
        }

        /// <summary>
        /// 异步加载资源
        /// </summary>
        public void LoadAssetAsync(string assetName, string assetBundleName, System.Type type, System.Action<Object, string> onFinish)
        {
            LoadedAsset loadedAsset = GetLoadedAsset(assetName, assetBundleName);
            // On a hit the callback runs synchronously, before this method returns. On a miss it
            // runs later, when ResourceManager finishes.
            if (loadedAsset != null)
            {
                onFinish(loadedAsset.m_Asset, null);
                return;
            }

            ResourceManager.Instance.LoadAssetAsync(assetName, assetBundleName, type, (asset, error) =>
            {
                // Failed loads are not recorded, so the next request for the same asset tries the
                // load again.
                if (!string.IsNullOrEmpty(error))
                {
                    onFinish(null, error); return;
                }
                // If two requests for the same asset overlap, both miss the cache and load. The
                // later AddLoadedAsset finds the entry and keeps the first asset recorded, though
                // each caller still gets its own result.
                AddLoadedAsset(assetName, assetBundleName, asset);
                onFinish(asset, null);
            });
        }

        /// <summary>
        /// 卸载一个asset资源
        /// 如果assetBundleName所对应的ab包中不在需要的资源，则卸载这个ab包
        /// </summary>
        public bool UnloadAsset(string assetName, string assetBundleName, bool autoUnloadAssetBundle)
        {
            Dictionary<string, LoadedAsset> loadedAssets = null;
            if (!m_LoadedAssets.TryGetValue(assetBundleName, out loadedAssets))
                return false;

            LoadedAsset loadedAsset = null;
            if (!loadedAssets.TryGetValue(assetName, out loadedAsset))
                return false;

            loadedAssets.Remove(assetName);
            if (loadedAssets.Count <= 0)
            {
                // With autoUnloadAssetBundle the bundle is unloaded through AssetBundleManager,
                // with true passed, instead of just dropping this module's reference.
                if(autoUnloadAssetBundle)
                    AssetBundleManager.Instance.UnloadAssetBundle(assetBundleName, true);
                else
                    AssetBundleManager.Instance.DecReferenceCount(assetBundleName);
                m_LoadedAssets.Remove(assetBundleName);
            }
            loadedAsset = null;
            return true;
        }


        /// <summary>
        /// 卸载一个asset资源
        /// 如果assetBundleName所对应的ab包中不在需要的资源，则卸载这个ab包
        /// </summary>
        public bool UnloadAsset(string assetName, string assetBundleName)
        {
            return UnloadAsset(assetName, assetBundleName, false);
        }

        /// <summary>
        /// 增加记录,增加成功返回true, 已存在则返回false
        /// </summary>
        private bool AddLoadedAsset(string assetName, string assetBundleName, Object asset)
        {
            Dictionary<string, LoadedAsset> loadedAssets = null;
            if (!m_LoadedAssets.TryGetValue(assetBundleName, out loadedAssets))
            {
                loadedAssets = new Dictionary<string, LoadedAsset>();
                m_LoadedAssets.Add(assetBundleName, loadedAssets);
            }

            LoadedAsset loadedAsset = null;
            // A duplicate leaves both the existing record and the bundle's reference count
            // unchanged.
            if (loadedAssets.TryGetValue(assetName, out loadedAsset))
                return false;

            loadedAsset = new LoadedAsset();
            loadedAsset.m_Asset = asset;
            // The count is still zero only for the bundle's first recorded asset. The bundle
            // therefore gains exactly one reference from this module, however many of its assets
            // are cached.
            if (loadedAssets.Count <= 0)
                AssetBundleManager.Instance.IncReferenceCount(assetBundleName);

            loadedAssets.Add(assetName, loadedAsset);

            return true;
        }

        private LoadedAsset GetLoadedAsset(string assetName, string assetBundleName)
        {
            Dictionary<string, LoadedAsset> loadedAssets = null;
            if (!m_LoadedAssets.TryGetValue(assetBundleName, out loadedAssets))
                return null;

            LoadedAsset loadedAsset = null;
            if (!loadedAssets.TryGetValue(assetName, out loadedAsset))
                return null;

            return loadedAsset;
        }
    }
}
