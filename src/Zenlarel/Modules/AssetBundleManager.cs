/*
 * Loads AssetBundles by name on top of a manifest. Initialize loads the manifest bundle first.
 * After that, LoadAssetBundle starts a download for each requested bundle that is not already
 * loaded or downloading, and does the same for its dependencies, whose names are remapped to the
 * active variant. Update runs each frame: it moves finished downloads into m_LoadedAssetBundles
 * and failures into m_DownloadingErrors, credits dependencies with a reference once a top-level
 * bundle is ready, and advances the asset, level and manifest operations handed to callers.
 * GetLoadedAssetBundle is the shared readiness check. Unloading lowers reference counts, and at
 * zero it unloads a bundle and then releases its dependencies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.Modules {

    /// <summary>
    /// AssetBundleManager管理类，负责加载AssetBundle资源
    /// </summary>
    public class AssetBundleManager : Module {

        /// <summary>
        /// AssetBundleManifest对象(保存有所有AssetBundle资源信息的数据结构)
        /// </summary>
        AssetBundleManifest m_AssetBundleManifest = null;

        /// <summary>
        /// 是否正在初始化
        /// </summary>
        bool m_WaitingForInitialize = true;

        /// <summary>
        /// Resolved through AppFacade on every access rather than cached.
        /// </summary>
        public static AssetBundleManager Instance {
            get {
                return AppFacade.Instance.GetModule<AssetBundleManager>();
            }
        }

        public bool WaitingForInitialize {
            get {
                return m_WaitingForInitialize;
            }
        }

        /// <summary>
        /// 获取AssetBundleManifest对象(用来获取资源的依赖文件列表)
        /// </summary>
        /// <value>The asset bundle manifest object.</value>
        public AssetBundleManifest AssetBundleManifestObject {
            // Stays null until assigned here. While it is null, LoadAssetBundle rejects every
            // non-manifest load and RemapVariantName returns names unchanged.
            get => m_AssetBundleManifest;
            set => m_AssetBundleManifest = value;
        }

        /// <summary>
        /// 激活的变体列表
        /// </summary>
        string[] m_ActiveVariants = new string[0];
        /// <summary>
        /// The order sets priority: RemapVariantName prefers the variant that appears earliest in
        /// this array.
        /// </summary>
        public string[] ActiveVariants {
            get => m_ActiveVariants;
            set => m_ActiveVariants = value;
        }

        /// <summary>
        /// 已加载(存储)的AssetBundle字典列表
        /// </summary>
        Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();

        /// <summary>
        /// 正在下载中的AssetBundle操作对列表
        /// </summary>
        Dictionary<string, AssetLoadAssetBundleOperation> m_DownloadingOperations = new Dictionary<string, AssetLoadAssetBundleOperation>();

        /// <summary>
        /// 下载的错误字典列表
        /// </summary>
        Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();

        /// <summary>
        /// AssetBundle正在进行中的操作列表
        /// </summary>
        List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation>();

        /// <summary>
        /// 依赖的AssetBundle文件字典列表
        /// </summary>
        Dictionary<string, string[]> m_Dependencies = new Dictionary<string, string[]>();

        /// <summary>
        /// 初始化
        /// </summary>
        public IEnumerator Initialize() {
            // 获取激活的AssetBundle变体列表
            m_ActiveVariants = SettingManager.Instance.activeVariants;
            /// 加载AssetBundleManifest对象
            AssetBundleLoadManifestOperation request = LoadAssetBundleManifest("assetbundle");
            // Yielding the manifest operation suspends the calling coroutine until it finishes.
            // The manifest bundle itself is fetched through m_DownloadingOperations and moved to
            // m_LoadedAssetBundles by Update.
            yield return request;
        }

        /// <summary>
        /// 加载AssetBundleManifest文件
        /// </summary>
        /// <returns>The asset bundle manifest.</returns>
        /// <param name="manifestAssetBundleName">Manifest asset bundle name.</param>
        public AssetBundleLoadManifestOperation LoadAssetBundleManifest(string manifestAssetBundleName) {
            // 加载AssetBundle(主要是加载依赖关系文件，因为该方法主要用来加载manifest文件，所以此处不会从服务器下载资源。)
            LoadAssetBundle(manifestAssetBundleName, true);
            // 创建AssetBundleManifest文件加载操作对象
            AssetBundleLoadManifestOperation operation = new AssetBundleLoadManifestOperation(manifestAssetBundleName, "AssetBundleManifest", typeof(AssetBundleManifest));
            // 把AssetBundleManifest文件加载操作对象保存到进度中的操作列表中(每迭代一帧调用一次update方法)
            m_InProgressOperations.Add(operation);
            // 返回
            return operation;
        }

        /// <summary>
        /// 加载AssetBundle文件
        /// </summary>
        /// <param name="assetBundleName">Asset bundle name.</param>
        /// <param name="isLoadingAssetBundleManifest">加载AssetBundleManifest文件时为：True</param>
        public void LoadAssetBundle(string assetBundleName, bool isLoadingAssetBundleManifest = false) {
            // 检测AssetBundleManifest文件是否加载，如果没有加载则不再加载依赖文件列表了。
            if (!isLoadingAssetBundleManifest && m_AssetBundleManifest == null) {
                // Ordinary bundles must wait for the manifest, because their dependencies and
                // variants come from it.
                Debug.LogError("[AssetBundleManager] LoadAssetBundle: Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()");
                return;
            }
            // 加载实际的AssetBundle
            bool isAlreadyProcessed = LoadAssetBundleInternal(assetBundleName, isLoadingAssetBundleManifest);
            // 如果存在就已经处理，则不需要录入已加载的AssetBundle列表
            if (!isAlreadyProcessed && !isLoadingAssetBundleManifest) {
                // Dependencies are registered only when this call started a fresh download. A
                // bundle that is already loaded or downloading keeps its existing m_Dependencies
                // entry, and the manifest bundle never gets one.
                LoadDependencies(assetBundleName);
            }
        }

        /// <summary>
        /// 加载实际的AssetBundle文件
        /// </summary>
        /// <returns><c>true</c>, if asset bundle internal was loaded, <c>false</c> otherwise.</returns>
        /// <param name="assetBundleName">Asset bundle name.</param>
        /// <param name="isLoadingAssetBundleManifest">Is loading asset bundle manifest.</param>
        protected bool LoadAssetBundleInternal(
            string assetBundleName, 
            bool isLoadingAssetBundleManifest, 
            bool isLoadingDependency = false
        ) {
            // Returns true when the name is already loaded or downloading, and false after
            // starting a new download. The caller uses false to decide whether to load
            // dependencies.
            LoadedAssetBundle bundle = null;
            // 判断是否已存加载的AssetBundle
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            // 如果已经加载
            if (bundle != null) {
                return true;
            }

            // 判断是否已加载下载中的AssetBundle
            if (m_DownloadingOperations.ContainsKey(assetBundleName)) {
                return true;
            }

            // 创建一个加载的AssetBundle操作对象
            AssetLoadAssetBundleOperation operation = null;
            if (isLoadingAssetBundleManifest) {
                // The manifest bundle is loaded before any manifest exists, so null is passed in
                // place of one.
                operation = new AssetLoadAssetBundleOperation("assetbundle/" + assetBundleName, null, SettingManager.Instance.assetBundleEncryptMode);
            } else {
                operation = new AssetLoadAssetBundleOperation("assetbundle/" + assetBundleName, m_AssetBundleManifest, SettingManager.Instance.assetBundleEncryptMode);
            }
            // Both resource roots are added before Start. The path is prefixed with
            // "assetbundle/", while the dictionaries use the bare name as key.
            operation.AddSearchPath(SettingManager.Instance.mainResourcePath);
            operation.AddSearchPath(SettingManager.Instance.moduleResourcePath);
            operation.Start();
            // Only top-level requests are queued for reference recording. Dependencies gain
            // references through RecordReferenceCounts instead, and the manifest gains them
            // through neither.
            if (!isLoadingDependency && !isLoadingAssetBundleManifest) {
                m_ToRecordReferenceCountsBundleNames.Add(assetBundleName);
            }
            // From here the name stays in m_DownloadingOperations until Update moves it to the
            // loaded dictionary or the error dictionary.
            m_DownloadingOperations.Add(assetBundleName, operation);
            return false;
        }

        /// <summary>
        /// 加载依赖文件
        /// </summary>
        /// <param name="assetBundleName">Asset bundle name.</param>
        private void LoadDependencies(string assetBundleName) {
            // The guard is repeated here because GetAllDependencies needs the manifest.
            if (m_AssetBundleManifest == null) {
                Debug.LogError("[AssetBundleManager] LoadAssetBundle: Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()");
                return;
            }

            // 获取该包的依赖文件列表
            string[] dependencies = m_AssetBundleManifest.GetAllDependencies(assetBundleName);
            // A bundle with no dependencies gets no m_Dependencies entry, so GetLoadedAssetBundle
            // returns it as soon as the bundle alone is loaded.
            if (dependencies.Length <= 0) {
                return;
            }

            for (var i = 0; i < dependencies.Length; i++) {
                // Names are remapped in place, so the stored list, the downloads and later unloads
                // all use the same variant name.
                dependencies[i] = RemapVariantName(dependencies[i]);
            }

            // 保存依赖关系数据
            if (!m_Dependencies.ContainsKey(assetBundleName)) {
                m_Dependencies.Add(assetBundleName, dependencies);
            }
            else {
                // A second entry for the same bundle only logs an error, and the first dependency
                // list is kept.
                Debug.LogError("[AssetBundleManager] LoadDependencies: an element with the same key already exists for " + assetBundleName);
            }

            // 迭代加载依赖的AssetBundle
            for (var i = 0; i < dependencies.Length; i++) {
                // Unity's GetAllDependencies already includes indirect dependencies, so one flat
                // pass loads them all. The third argument keeps them out of the
                // reference-recording queue.
                LoadAssetBundleInternal(dependencies[i], false, true);
            }
        }

        /// <summary>
        /// 获取已加载的AssetBundle文件
        /// </summary>
        /// <returns>The loaded asset bundle.</returns>
        /// <param name="assetBundleName">Asset bundle name.</param>
        /// <param name="error">Error.</param>
        public LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error) {
            // 如果存在错误，则直接报异常：
            if (m_DownloadingErrors.TryGetValue(assetBundleName, out error)) {
                // A recorded failure is reported before anything else, even while a download with
                // the same name is in progress.
                return null;
            }

            // 如果正在加载，则返回null，反之则可能已经加载
            if (m_DownloadingOperations.ContainsKey(assetBundleName)) {
                // The bundle is still downloading. TryGetValue above left error null, so callers
                // see a null bundle with a null error, which means not ready yet.
                return null;
            }

            // 从已经加载的字典中获取资源
            LoadedAssetBundle bundle = null;
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            // 如果不存在资源，则判定为该文件不存在。
            if (bundle == null) {
                // The bundle is neither loaded nor downloading, for example because it was never
                // requested or was already unloaded.
                error = string.Format("Missing bundle {0}", assetBundleName);
                return null;
            }

            // 获取当前资源的依赖文件，如果不存在依赖文件，则直接返回当前资源
            string[] dependencies;
            if (!m_Dependencies.TryGetValue(assetBundleName, out dependencies)) {
                return bundle;
            }
            // 如果存在依赖文件，则需要逐一获取依赖的AssetBundle，因为加载依赖的AssetBundle可能存在错误，所以需要获取一遍依赖的Bundle列表
            foreach (var dependency in dependencies) {
                if (m_DownloadingErrors.TryGetValue(dependency, out error)) {
                    // A failed dependency returns the bundle together with that dependency's error
                    // message.
                    return bundle;
                }

                // 如果依赖文件正在下载，则直接返回null
                if (m_DownloadingOperations.ContainsKey(dependency)) {
                    // Waiting on a dependency is reported the same way as waiting on the bundle:
                    // null with no error.
                    return null;
                }

                // 从已经加载的字典中获取依赖的AssetBundle
                LoadedAssetBundle dependentBundle;
                m_LoadedAssetBundles.TryGetValue(dependency, out dependentBundle);
                // 如果不存在，则判定依赖文件不存在
                if (dependentBundle == null) {
                    error = string.Format("Missing dependent bundle {0}", dependency);
                    return null;
                }
            }

            // 在依赖文件存在的情况下，返回当前AssetBundle对象
            return bundle;
        }

        /// <summary>
        /// 递加已加载的AssetBundle文件的引用数
        /// </summary>
        /// <param name="assetBundleName">Asset bundle name.</param>
        public bool IncReferenceCount(string assetBundleName) {
            // Returns false and changes nothing while the bundle is still downloading or after it
            // has been unloaded.
            LoadedAssetBundle bundle = null;
            if (m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle)) {
                ++bundle.m_ReferencedCount;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 递减已加载的AssetBundle文件的引用数
        /// </summary>
        /// <param name="assetBundleName">Asset bundle name.</param>
        public bool DecReferenceCount(string assetBundleName) {
            // Reaching zero here unloads nothing. Unloading happens in UnloadAssetBundleInternal
            // and UnloadAll.
            LoadedAssetBundle bundle = null;
            if (m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle)) {
                --bundle.m_ReferencedCount;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Names of top-level bundles waiting for Update to credit their dependencies with a
        /// reference once GetLoadedAssetBundle returns them.
        /// </summary>
        private List<string> m_ToRecordReferenceCountsBundleNames = new List<string>();
        
        /// <summary>
        /// Adds one reference to each dependency that is loaded and skips the rest. For example, if
        /// "ui" and "hud" both depend on "common", loading both adds two to common's count, and
        /// UnloadDependencies later takes one off per parent.
        /// </summary>
        private void RecordReferenceCounts(string bundleName) {
            string[] dependencies;
            if (!m_Dependencies.TryGetValue(bundleName, out dependencies)) {
                return;
            }
            
            // 迭代获取依赖的AssetBundle文件
            for (int i = 0; i < dependencies.Length; i++) {
                LoadedAssetBundle bundle = null;
                m_LoadedAssetBundles.TryGetValue(dependencies[i], out bundle);
                // 如果存在则递增引用数量
                if (bundle != null) {
                    ++bundle.m_ReferencedCount;
                }
            }
        }

        /// <summary>
        /// 激活变体资源名
        /// </summary>
        /// <returns>The variant asset bundle.</returns>
        /// <param name="assetBundleName">Asset bundle name.</param>
        protected string RemapVariantName(string assetBundleName) {
            // This early return also covers the manifest load itself, which runs before the
            // manifest exists.
            if (m_AssetBundleManifest == null) {
                return assetBundleName;
            }
            // 获取变体名
            string[] variantAssetBundles = m_AssetBundleManifest.GetAllAssetBundlesWithVariant();

            // 获取激活变体的AssetBundle名
            string[] bundleWithVariant = assetBundleName.Split('.');

            // bestFit holds the lowest index into m_ActiveVariants seen so far. Example: with
            // variant bundles "ui.hd" and "ui.sd" and active variants ["sd", "hd"], "ui.hd" scores
            // 1 and "ui.sd" scores 0, so a request for "ui.hd" maps to "ui.sd".
            int bestFit = int.MaxValue;
            int bestFitIndex = -1;
            // 迭代激活变体列表
            for (int i = 0; i < variantAssetBundles.Length; i++) {
                var splitArr = variantAssetBundles[i].Split('.');
                // 如果不是当前资源，则忽略
                if (splitArr[0] != bundleWithVariant[0]) {
                    // Only entries with the same base name, the part before the first dot,
                    // compete.
                    continue;
                }

                // 获取当前的变体ID
                int found = Array.IndexOf(m_ActiveVariants, splitArr[1]);

                // If there is no active variant found. We still want to use the first
                if (found == -1) {
                    // A variant not in the active list scores just below int.MaxValue. It still
                    // beats the starting value, so the first such entry is kept.
                    found = int.MaxValue - 1;
                }

                // The strict comparison keeps the earlier entry when two scores tie.
                if (found < bestFit) {
                    bestFit = found;
                    bestFitIndex = i;
                }
            }

            // Reached only when no candidate's variant appears in m_ActiveVariants.
            if (bestFit == int.MaxValue - 1) {
                Debug.LogWarning("Ambigious asset bundle variant chosen because there was no matching active variant: " + variantAssetBundles[bestFitIndex]);
            }

            if (bestFitIndex != -1) {
                return variantAssetBundles[bestFitIndex];
            } else {
                // A name with no variant entries, such as a plain "common", comes back unchanged.
                return assetBundleName;
            }
        }
        
        /// <summary>
        /// 从内存中卸载AssetBundle文件(确保加载的文件都会被释放)
        /// </summary>
        /// <param name="bundleName">AssetBundle名.</param>
        /// <param name="unloadAllLoadedObjects">If set to <c>true</c> unload all loaded objects.</param>
        public void UnloadAssetBundle(string bundleName, bool unloadAllLoadedObjects) {
            // The counts logged before and after show whether any bundle left memory.
            Debug.Log("[AssetBundleManager] UnloadAssetBundle : " + m_LoadedAssetBundles.Count + " assetbundle(s) in memory before unloading " + bundleName);
            // 首先判定当前资源是否已经加载，如果未加载，则不需要删除
            var isUnload = UnloadAssetBundleInternal(bundleName, unloadAllLoadedObjects);
            // 如果已加载，则需要卸载依赖的资源
            if (isUnload) {
                // A parent releases its dependencies only once its own count reaches zero.
                // Otherwise the dependencies keep their references and the m_Dependencies entry
                // stays.
                UnloadDependencies(bundleName, unloadAllLoadedObjects);
            }
            Debug.Log("[AssetBundleManager] UnloadAssetBundle : " + m_LoadedAssetBundles.Count + " assetbundle(s) in memory after unloading " + bundleName);
        }

        /// <summary>
        /// 从内存中卸载依赖的AssetBundle文件
        /// </summary>
        /// <param name="bundleName">Bundle name.</param>
        /// <param name="unloadAllLoadedObjects">If set to <c>true</c> unload all loaded objects.</param>
        void UnloadDependencies(string bundleName, bool unloadAllLoadedObjects) {
            string[] dependencies = null;
            // No entry means the bundle had no dependencies, or they were already released.
            if (!m_Dependencies.TryGetValue(bundleName, out dependencies)) {
                return;
            }

            foreach (var dependency in dependencies) {
                // Each dependency loses one reference, the counterpart of the one
                // RecordReferenceCounts added for this parent.
                UnloadAssetBundleInternal(dependency, unloadAllLoadedObjects);
            }

            // Removing the entry lets a later load of the same bundle register its dependencies
            // again without the duplicate-key log.
            m_Dependencies.Remove(bundleName);
        }

        /// <summary>
        /// 从内存中卸载实际的AssetBundle文件
        /// </summary>
        /// <returns><c>true</c>, if asset bundle internal was unloaded, <c>false</c> otherwise.</returns>
        /// <param name="bundleName">Bundle name.</param>
        /// <param name="unloadAllLoadedObjects">If set to <c>true</c> unload all loaded objects.</param>
        bool UnloadAssetBundleInternal(string bundleName, bool unloadAllLoadedObjects) {
            string dummyError;
            // Because this goes through GetLoadedAssetBundle, a bundle with an error, or one whose
            // dependency is still downloading or missing, is not decremented and reports false.
            LoadedAssetBundle bundle = GetLoadedAssetBundle(bundleName, out dummyError);
            if (bundle == null) {
                return false;
            }

            // 如果已不存在引用对象，则销毁AssetBundle
            if (--bundle.m_ReferencedCount <= 0) {
                // Example: a count of 2 drops to 1 and returns false. A count of 1 drops to 0, the
                // AssetBundle is unloaded and removed from the dictionary, and true is returned.
                bundle.m_AssetBundle.Unload(unloadAllLoadedObjects);
                m_LoadedAssetBundles.Remove(bundleName);
                Debug.Log("[AssetBundleManager] UnloadAssetBundleInternal : " + bundleName + " has been unloaded successfully");
                return true;
            }
            return false;
        }

        /// <summary>
        /// 卸载所有文件
        /// </summary>
        public void UnloadAll() {
            foreach (var item in m_LoadedAssetBundles) {
                // Every bundle is unloaded with false whatever its count, so assets already loaded
                // from it stay in memory. Downloads, queued operations and errors are left
                // untouched.
                item.Value.m_AssetBundle.Unload(false);
            }
            m_LoadedAssetBundles.Clear();
            m_Dependencies.Clear();
        }

        /// <summary>
        /// 异步读取指定AssetBundle中的资源
        /// </summary>
        /// <returns>The load asset.</returns>
        /// <param name="assetBundleName">Asset bundle name.</param>
        /// <param name="assetName">Asset name.</param>
        /// <param name="type">Type.</param>
        public AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type) {
            AssetBundleLoadAssetOperation operation = null;
            // Remapping first makes the download and the returned operation refer to the same
            // variant name.
            assetBundleName = RemapVariantName(assetBundleName);
            // 加载AssetBundle
            LoadAssetBundle(assetBundleName);

            // The operation is queued for Update even when LoadAssetBundle refused the request
            // because no manifest was set.
            operation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type);
            m_InProgressOperations.Add(operation);
            return operation;
        }

        /// <summary>
        /// 异步加载AssetBundle
        /// </summary>
        /// <returns>The load level async.</returns>
        /// <param name="assetBundleName">Asset bundle name.</param>
        /// <param name="levelName">Level name.</param>
        /// <param name="isAdditive">If set to <c>true</c> is additive.</param>
        public AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive) {
            AssetBundleLoadOperation operation = null;
            assetBundleName = RemapVariantName(assetBundleName);
            // 加载AssetBundle
            LoadAssetBundle(assetBundleName);

            // Follows the same sequence as LoadAssetAsync, handing the level name and additive
            // flag to the operation.
            operation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive);
            m_InProgressOperations.Add(operation);
            return operation;
        }

        public void LoadAssetBundleAsync(string assetBundleName, Action<AssetBundle, string> onFinish) {
            // Returns at once; onFinish runs later from the coroutine.
            StartCoroutine(DoLoadAssetBundleAsync(assetBundleName, onFinish));
        }

        /// <summary>
        /// Polls once per frame. Example: with no manifest set, LoadAssetBundle logs and starts
        /// nothing, so the first check finds "Missing bundle" and onFinish receives null and that
        /// message in the same frame.
        /// </summary>
        IEnumerator DoLoadAssetBundleAsync(string assetBundleName, Action<AssetBundle, string> onFinish) {
            string error = null;
            LoadedAssetBundle bundle = null;
            LoadAssetBundle(assetBundleName);
            while(true) {
                bundle = GetLoadedAssetBundle(assetBundleName, out error);
                // The error is checked first, so a failed dependency ends the wait with both the
                // bundle and the message.
                if (!string.IsNullOrEmpty(error)) {
                    break;
                }
                if (bundle != null) {
                    break;
                }
                yield return null;
            }

            onFinish(bundle != null ? bundle.m_AssetBundle : null, error);
        }

        /// <summary>
        /// 更新AssetBundle下载进度
        /// </summary>
        void Update() {
            // 从下载列表中创建一个已加载的AssetBundle容器
            var loadedKeys = new List<string>();
            // 迭代下载中队列
            foreach (var pair in m_DownloadingOperations) {
                // 获取下载的操作对象
                var operation = pair.Value;
                // 请求下载到指定目录中
                operation.Update();

                // 判定是否存在错误
                if (!string.IsNullOrEmpty(operation.Error)) {
                    // A failure is recorded once. A later failure for the same name keeps the
                    // first message and only logs.
                    if (!m_DownloadingErrors.ContainsKey(pair.Key)) {
                        m_DownloadingErrors.Add(pair.Key, string.Format("Failed loading bundle {0}: {1}", pair.Key, operation.Error));
                    }
                    else {
                        Debug.LogError("[AssetBundleManager] Update: @1 an element with the same key already exists for " + pair.Key);
                    }
                    // Failed names also leave m_DownloadingOperations, so GetLoadedAssetBundle
                    // reports the error instead of waiting.
                    loadedKeys.Add(pair.Key);
                    continue;
                }

                // 如果下载完成
                if (operation.IsDone())
                {
                    // 获取加载的AssetBundle对象
                    var bundle = operation.AssetBundle;
                    // 判定当前AssetBundle是否为空
                    if (bundle == null)
                    {
                        // A finished operation that yields no AssetBundle counts as a failure.
                        if (!m_DownloadingErrors.ContainsKey(pair.Key))
                        {
                            m_DownloadingErrors.Add(pair.Key, string.Format("{0} is not a valid asset bundle.", pair.Key));
                        }
                        else {
                            Debug.LogError("[AssetBundleManager] Update: @2 an element with the same key already exists for " + pair.Key);
                        }
                        loadedKeys.Add(pair.Key);
                        continue;
                    }
                    // 将下载的AssetBundle容器存储到已加载的AssetBundle列表中(用来管理所有已经加载的AssetBundle)
                    if (!m_LoadedAssetBundles.ContainsKey(pair.Key))
                    {
                        // From this point the wrapped bundle is visible to GetLoadedAssetBundle.
                        m_LoadedAssetBundles.Add(pair.Key, new LoadedAssetBundle(bundle));
                    }
                    else {
                        Debug.LogError("[AssetBundleManager] Update: @3 an element with the same key already exists for " + pair.Key);
                    }
                    // 当前已被加载的AssetBundle存储临时列表中，准备移除当前已经加载的AssetBundle操作对象
                    loadedKeys.Add(pair.Key);
                }
            }

            // 迭代已加载的临时字典列表
            foreach (var key in loadedKeys) {
                // 获取已加载的字典中的操作对象，并将其从中将移除，然后释放该操作对象
                var operation = m_DownloadingOperations[key];
                // Removal waits until after the foreach, because changing a Dictionary while
                // enumerating it throws.
                m_DownloadingOperations.Remove(key);
                operation.Dispose();
            }

            // 录入已被加载的AssetBundle依赖包列表
            for (int i = 0; i < m_ToRecordReferenceCountsBundleNames.Count;) {
                // 获取依赖的AssetBundle包
                var bundleName = m_ToRecordReferenceCountsBundleNames[i];
                // The index advances only when the name stays queued, because RemoveAt shifts the
                // next name into slot i.
                string error = null;
                var bundle = GetLoadedAssetBundle(bundleName, out error);
                // 如果出错则忽略
                if (!string.IsNullOrEmpty(error)) {
                    // A failed load is dropped without crediting any dependency.
                    m_ToRecordReferenceCountsBundleNames.RemoveAt(i);
                }
                // 如果已经加载，则准备录入引用资源的引用计数，然后移除依赖包列表
                else if (bundle != null) {
                    // The bundle and all its dependencies are available here, so each dependency
                    // is credited once.
                    RecordReferenceCounts(bundleName);
                    m_ToRecordReferenceCountsBundleNames.RemoveAt(i);
                }
                // 如果依赖资源未被加载与下载，则继续迭代
                else {
                    // Still loading, so the name is checked again next frame.
                    i++;
                }
            }

            // update all in progress operations
            for (int i = 0; i < m_InProgressOperations.Count; ) {
                // 判定当前资源加载操作是否已自动销毁:
                if (!m_InProgressOperations[i].Update()) {
                    // 删除当前资源加载的操作队列
                    m_InProgressOperations.RemoveAt(i);
                }
                else {
                    // These operations run after this frame's finished downloads have been moved
                    // into m_LoadedAssetBundles.
                    i++;
                }
            }
        }

        /// <summary>
        /// 销毁当前对象时卸载所有已加载的AssetBundle
        /// </summary>
        void OnDestroy() {
            // Goes through UnloadAll, so assets already loaded from the bundles are not unloaded
            // with them.
            UnloadAll();
        }

        public string PrintLoadedAssetBundles() {
            // Produces text such as "(ui,2),(common,1),\n(ui,[common,]), ": loaded bundles with
            // their counts, then each parent's dependency list.
            string bundlesWithRefCount = string.Empty;
            foreach (var keyValuePair in m_LoadedAssetBundles) {
                bundlesWithRefCount += "(" + keyValuePair.Key + "," + keyValuePair.Value.m_ReferencedCount + "),";
            }
            bundlesWithRefCount += "\n";
            foreach (var keyValuePair in m_Dependencies) {
                string bundleNames = string.Empty;
                var bundleNameArr = keyValuePair.Value;
                foreach (var bundleName in bundleNameArr) {
                    bundleNames += bundleName + ",";
                }
                bundlesWithRefCount += "("+ keyValuePair.Key + ",[" + bundleNames + "]), ";
            }

            return bundlesWithRefCount;
        }
    }
}
