/*
 * Front end for asset, scene and texture loading. Each async method starts a coroutine that waits
 * on Resources, AssetBundleManager, SceneManager or ResourceLoader and then calls the caller's
 * callback once. Bundle asset loads report (asset, error), and ResourceCache builds its cache on
 * them. Scene loads report only an error string, where null or empty means success. Synchronous
 * loading goes through ResourcesWrapper, and failures are logged here and still passed to the
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenlarel.Modules
{
    /// <summary>
    /// 资源管理模块，作为AssetBundle的资源加载方式供resourceCache调用，
    /// 统一管理所有对外的Load方法. 支持从安装目录加载资源
    /// </summary>
    public class ResourceManager : Module
    {
        public static ResourceManager Instance { get { return AppFacade.Instance.GetModule<ResourceManager>(); } }

        private List<AssetLoadOperation> m_InProgressOperations = new List<AssetLoadOperation>();

        #region Public Methods

        /// <summary>
        /// 通过ResourcesWrapper同步加载资源
        /// </summary>
        /// <returns></returns>
        public UnityEngine.Object LoadAsset(string assetName)
        {
            UnityEngine.Object asset = ResourcesWrapper.Load(assetName);
            // Returns null when ResourcesWrapper finds nothing, with no warning logged on this
            // path.
            if (asset == null)
            {
                return null;
            }
            return asset;
        }

        /// <summary>
        /// 暂时从resource文件夹读取资源,等价于Resource.LoadAsync
        /// </summary>
        public void LoadAssetAsync(string assetName, Action<UnityEngine.Object> onFinish)
        {
            // A missing asset is logged as a warning and still passed to onFinish as null, so the
            // callback runs in both cases.
            StartCoroutine(DoLoadAssetAsync(assetName, (obj) =>
            {
                if (obj == null)
                {
                    UnityEngine.Debug.LogWarning("[ResourceManager] LoadAssetAsync : missing asset " + assetName);
                }
                onFinish(obj);
            }));
        }

        public void LoadAssetAsync(string assetName, string assetBundleName, System.Type type, System.Action<UnityEngine.Object, string> onFinish)
        {
            StartCoroutine(DoLoadAssetAsync(assetName, assetBundleName, type, onFinish));
        }

        /// <summary>
        /// 异步加载关卡, 从assetBundleName对应的ab包读取
        /// </summary>
        public void LoadLevelAsync(string levelName, string assetBundleName, bool isAdditive, System.Action<string> onFinish)
        {
            StartCoroutine(DoLoadLevelAsync(levelName, assetBundleName, isAdditive, onFinish));
        }

        /// <summary>
        /// Loads the scene by name through SceneManager instead of from a bundle.
        /// </summary>
        public void LoadLevelAsync(string levelName, bool isAdditive, System.Action<string> onFinish)
        {
            StartCoroutine(DoLoadLevelAsync(levelName, isAdditive, onFinish));
        }

        public void UnloadUnusedAssetsAsync(System.Action onFinish = null)
        {
            StartCoroutine(DoUnloadUnusedAssetsAsync(onFinish));
        }

        public void LoadTextureAsync(string path, System.Action<Texture2D> onFinish)
        {
            StartCoroutine(DoLoadTextureAsync(path, onFinish));
        }
        #endregion

        #region Internal Methods

        IEnumerator DoLoadTextureAsync(string path, System.Action<Texture2D> onFinish)
        {
            AssetLoadTextureOperation request = ResourceLoader.Instance.LoadTextureAsync(path);
            // Waits on the ResourceLoader operation, which ResourceLoader advances in its own
            // Update.
            yield return request;
            // A failed load is logged and reported as a null texture; the callback receives no
            // error text.
            if (!string.IsNullOrEmpty(request.Error))
            {
                Debug.Log("[ResourceManager] DoLoadTextureAsync: an error encountered - " + request.Error);
                onFinish(null);
                yield break;
            }
            onFinish(request.Texture);
        }

        IEnumerator DoLoadAssetAsync(string assetName, System.Action<UnityEngine.Object> onFinish)
        {
            ResourceRequest loadRequest = Resources.LoadAsync(assetName);
            yield return loadRequest;
            onFinish(loadRequest.asset);
        }

        IEnumerator DoLoadAssetAsync(string assetName, string bundleName, System.Type type, System.Action<UnityEngine.Object, string> onFinish)
        {
            AssetBundleLoadAssetOperation request = AssetBundleManager.Instance.LoadAssetAsync(bundleName, assetName, type);
            yield return request;

            UnityEngine.Object prefab = null;
            string error = null;

            // A null operation from AssetBundleManager is reported as the error NotFound.
            if (request == null)
            {
                error = "NotFound";
            }
            else
            {
                if (!string.IsNullOrEmpty(request.Error))
                {
                    Debug.LogError("[ResourceManager] DoLoadAssetAsync: error - " + request.Error + assetName + "," + bundleName);
                    error = request.Error;
                }
                else if (request.IsDone())
                {
                    // If the bundle loaded but holds no such asset, only a warning is logged and
                    // the callback still receives a null asset.
                    prefab = request.GetAsset<UnityEngine.Object>();
                    error = request.Error;
                    if (prefab == null)
                    {
                        Debug.LogWarning("[ResourceManager] DoLoadAssetAsync: no asset " + assetName + " in bundle " + bundleName);
                    }
                }
            }

            onFinish(prefab, error);
        }

        IEnumerator DoLoadLevelAsync(string levelName, string bundleName, bool isAdditive, System.Action<string> onFinish)
        {
            AssetBundleLoadOperation request = AssetBundleManager.Instance.LoadLevelAsync(bundleName, levelName, isAdditive);
            yield return request;
            string error = request.Error;
            // The error is logged, but onFinish receives it either way, with null or empty meaning
            // success.
            if (!string.IsNullOrEmpty(error))
            {
                Debug.LogError("[ResourceManager] DoLoadAssetAsync: fail to load level " + levelName + ", error - " + error);
            }

            onFinish(error);
        }

        IEnumerator DoLoadLevelAsync(string levelName, bool isAdditive, System.Action<string> onFinish)
        {
            AsyncOperation request = null;
            // Additive keeps the scenes already loaded; otherwise the default single mode replaces
            // them.
            if (isAdditive)
            {
                request = SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Additive);
            }
            else
            {
                request = SceneManager.LoadSceneAsync(levelName);
            }

            yield return request;
            // This path never reports an error; onFinish gets null once the scene operation
            // completes.
            onFinish(null);
        }

        IEnumerator DoUnloadUnusedAssetsAsync(System.Action onFinish)
        {
            // onFinish is optional and runs after Unity finishes unloading assets that are no
            // longer referenced.
            yield return Resources.UnloadUnusedAssets();
            if (onFinish != null)
                onFinish();
        }
        #endregion
    }
}
