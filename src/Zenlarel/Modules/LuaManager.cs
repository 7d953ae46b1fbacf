/*
 * Starts Lua and feeds it scripts stored in AssetBundles. Initialize adds a SimpleLuaClient and
 * waits for its init callback; in Lua bundle mode it then loads every bundle listed in
 * "manifest/main.json" and exposes the progress. Each loaded ".unity3d" bundle is registered with
 * LuaFileUtils and remembered in m_LoadedAssetBundleNames, which later on-demand loads from Lua
 * consult to skip work. Update advances the load operations each frame, and the coroutine wrappers
 * wait on them and pass an error string, or null, to a Lua callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;

namespace Zenlarel.Modules {
    /// <summary>
    /// lua脚本管理类
    /// </summary>
    public class LuaManager : Module {
        /// <summary>
        /// Created in Initialize; StartMain needs Initialize to have run first.
        /// </summary>
        protected SimpleLuaClient m_LuaClient;

        /// <summary>
        /// Set to true by OnLuaClientInited; Initialize checks it once per frame.
        /// </summary>
        protected bool m_IsLuaClientInited;

        public override string Alias {
            get{
                return "LuaManager";
            }
        }

        public static LuaManager Instance {
            get {
                // Looked up by the same alias that Alias returns, so the two strings must match.
                return AppFacade.Instance.GetModuleByAlias<LuaManager>("LuaManager");
            }
        }

        /// <summary>
        /// m_LoadedAssetBundleNames collects lowercased names from AddSearchBundle, and the load methods below skip any
        /// name found in it.
        /// </summary>
        protected HashSet<string> m_LoadedAssetBundleNames = new HashSet<string>();

        protected List<Operation> m_InProgressOperations = new List<Operation>();

        /// <summary>
        /// Copied from the manifest request while it runs, then set to 1 when Initialize ends,
        /// whether or not loading succeeded.
        /// </summary>
        public float InitializeProgress { get; set; }

        /// <summary>
        /// 初始化lua
        /// </summary>
        public IEnumerator Initialize() {
            float t = Time.realtimeSinceStartup;

            m_IsLuaClientInited = false;
            // The handler is attached right after AddComponent and detached after the wait, so
            // only this first init sets the flag.
            m_LuaClient = gameObject.AddComponent<SimpleLuaClient>();
            m_LuaClient.onInit += OnLuaClientInited;
            while (!m_IsLuaClientInited) {
                yield return null;
            }
            m_LuaClient.onInit -= OnLuaClientInited;
            if (SettingManager.Instance.debugMode) {
                Debug.LogFormat("[LuaManager] Initialize: init lua client cost time: {0}", Time.realtimeSinceStartup - t);
            }
            bool isLuaBundleMode = SettingManager.Instance.luaBundleMode;
            if (isLuaBundleMode) {
                // LuaFileUtils is switched to bundle reading only in bundle mode; otherwise its
                // setting is left alone.
                LuaFileUtils.Instance.beZip = isLuaBundleMode;

                float tStart = Time.realtimeSinceStartup;
                var request = LoadLuaBundlesWithManifest("manifest/main.json");
                while (!request.IsDone()) {
                    this.InitializeProgress = request.Progress;
                    yield return null;
                }
                // A failed manifest load is only logged. Initialize still finishes with progress
                // at 1, and no bundle from the request is registered.
                if (!string.IsNullOrEmpty(request.Error)) {
                    Debug.LogError("[LuaManager] Initialize: " + request.Error);
                }
                else if (request.IsDone()) {
                    AddSearchBundles(request.LoadedAssetBundles);
                    Debugger.Log("[LuaManager] Load lua assetbundle cost time: {0}", Time.realtimeSinceStartup - tStart);
                }
            }
            this.InitializeProgress = 1f;
        }

        /// <summary>
        /// 监听lua客户端初始化回调
        /// </summary>
        void OnLuaClientInited() {
            m_IsLuaClientInited = true;
        }

        /// <summary>
        /// 启动lua脚本
        /// </summary>
        public void StartMain() {
            // m_LuaClient is assigned only in Initialize, so this must run after it.
            m_LuaClient.OnLuaFilesLoaded();
        }

        /// <summary>
        /// 回收lua的内存
        /// </summary>
        /// <returns>The collector.</returns>
        public int Collect() {
            LuaState luaState = global::LuaClient.GetMainState();
            if (luaState != null) {
                // Returns the main state's own Collect result, or 0 when there is no main state.
                return luaState.Collect();
            }
            return 0;
        }

        /// <summary>
        /// 回收C#内存
        /// </summary>
        public void GarbageCollect() {
            GC.Collect();
        }

        /// <summary>
        /// 开始执行lua的gc方法
        /// </summary>
        public void LuaGC() {
            LuaState luaState = global::LuaClient.GetMainState();
            // Requests a full collection cycle (LUA_GCCOLLECT) on the main Lua state.
            luaState.LuaGC(LuaGCOptions.LUA_GCCOLLECT);
        }

        public void LoadLuaBundle(string abName, LuaFunction luaFunc) {
            // A name already in m_LoadedAssetBundleNames calls back at once with no argument. Otherwise the callback
            // receives the error, or null on success.
            if (m_LoadedAssetBundleNames.Contains(("lua/" + abName).ToLower())) {
                luaFunc.Call();
                return;
            }
            StartCoroutine(DoLoadLuaBundle(abName, (error)=>{
                luaFunc.Call<string>(error);
            }));
        }

        public void LoadMultiLuaBundles(string[] abNames, LuaFunction luaFunc) {
            List<string> abNamesToLoad = new List<string>();
            for (var i = 0; i < abNames.Length; i++) {
                var abName = abNames[i];
                // Names already in m_LoadedAssetBundleNames are skipped. When all of them are, luaFunc is called at once
                // with no argument.
                if (m_LoadedAssetBundleNames.Contains(abName)) {
                    continue;
                }
                abNamesToLoad.Add(abName);
            }

            if (abNamesToLoad.Count > 0) {
                // The missing names are loaded together in one operation, and the single callback
                // receives that operation's error or null.
                StartCoroutine(DoLoadMultiLuaBundles(abNamesToLoad, (error) => {
                    luaFunc.Call<string>(error);
                }));
            }
            else {
                luaFunc.Call();
            }
        }

        public void LoadLuaBundlesWithManifest(string manifestName, LuaFunction luaFunc) {
            // The Lua callback receives the operation's error, or null once its bundles are
            // registered.
            StartCoroutine(DoLoadLuaBundlesWithAssetVersions(manifestName, (error) => {
                luaFunc.Call<string>(error);
            }));
        }

        protected IEnumerator DoLoadLuaBundlesWithAssetVersions(string manifestName, Action<string> onFinish) {
            var request = LoadLuaBundlesWithManifest(manifestName);
            yield return request;
            // An error takes precedence over completion, so bundles from a failed request are not
            // registered.
            if (!string.IsNullOrEmpty(request.Error)) {
                onFinish(request.Error);
            } else if (request.IsDone()) {
                AddSearchBundles(request.LoadedAssetBundles);
                onFinish(null);
            }
        }

        protected IEnumerator DoLoadLuaBundle(string assetBundleName, Action<string> onFinish) {
            var request = LoadLuaBundle(assetBundleName);
            yield return request;
            if (!string.IsNullOrEmpty(request.Error)) {
                onFinish(request.Error);
            } else if (request.IsDone()) {
                AddSearchBundle(request.AssetBundleName, request.AssetBundle);
                onFinish(null);
            }
        }

        protected IEnumerator DoLoadMultiLuaBundles(List<string> abNames, Action<string> onFinish) {
            var request = LoadMultiLuaBundles(abNames);
            yield return request;
            if (!string.IsNullOrEmpty(request.Error)) {
                onFinish(request.Error);
            } else if (request.IsDone()) {
                AddSearchBundles(request.LoadedAssetBundles);
                onFinish(null);
            }
        }

        /// <summary>
        /// 加载lua资源包
        /// </summary>
        /// <returns>The load operation.</returns>
        /// <param name="manifestName">manifest name.</param>
        protected AssetLoadAssetBundlesWithManifestOperation LoadLuaBundlesWithManifest(string manifestName) {
            // The manifest name and "lua" go to the operation, and willLoad is set before Start so
            // it applies from the first bundle.
            AssetLoadAssetBundlesWithManifestOperation operation = new AssetLoadAssetBundlesWithManifestOperation(manifestName, "lua");
            // Lets the manifest operation skip bundles already recorded in m_LoadedAssetBundleNames.
            operation.willLoad = (abName)=>{
                return !m_LoadedAssetBundleNames.Contains(abName);
            };
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        protected AssetLoadMultiAssetBundlesOperation LoadMultiLuaBundles(List<string> abNames) {
            // luaEncryptMode is passed through. Unlike LoadLuaBundle, this adds no resource search
            // paths.
            AssetLoadMultiAssetBundlesOperation operation = new AssetLoadMultiAssetBundlesOperation(abNames, 10, SettingManager.Instance.luaEncryptMode);
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        protected AssetLoadAssetBundleOperation LoadLuaBundle(string assetBundleName) {
            // The "lua/" prefix matches the form AddSearchBundle later strips, and no manifest is
            // passed.
            AssetLoadAssetBundleOperation operation = new AssetLoadAssetBundleOperation("lua/" + assetBundleName, null, SettingManager.Instance.luaEncryptMode);
            operation.AddSearchPath(SettingManager.Instance.mainResourcePath);
            operation.AddSearchPath(SettingManager.Instance.moduleResourcePath);
            operation.Start();
            m_InProgressOperations.Add(operation);
            return operation;
        }

        private void AddSearchBundles(Dictionary<string, AssetBundle> loadedAssetBundles) {
            // A null dictionary is ignored.
            if (loadedAssetBundles != null) {
                foreach (var item in loadedAssetBundles) {
                    AddSearchBundle(item.Key, item.Value);
                }
            }
        }

        private void AddSearchBundle(string abName, AssetBundle ab) {
            // Only ".unity3d" names are registered. For example, "lua/common.unity3d" adds
            // "lua/common.unity3d" to m_LoadedAssetBundleNames and "common" to LuaFileUtils. Replace runs before
            // ToLower, so a prefix written as "Lua/" is kept.
            if (abName.EndsWith(".unity3d")) {
                m_LoadedAssetBundleNames.Add(abName.ToLower());
                abName = abName.Replace("lua/", string.Empty);
                abName = abName.Replace(".unity3d", string.Empty);
                LuaFileUtils.Instance.AddSearchBundle(abName.ToLower(), ab);
            }
        }

        /// <summary>
        /// 更新所有进行中的操作
        /// </summary>
        protected virtual void Update() {
            // update all in progress operations
            for (var i = 0; i < m_InProgressOperations.Count; ) {
                // 判定当前资源加载操作是否已自动销毁:
                if (!m_InProgressOperations[i].Update()) {
                    // 删除当前资源加载的操作队列
                    m_InProgressOperations.RemoveAt(i);
                } else {
                    // Update is virtual: an override must call base.Update, or the queued
                    // operations stop advancing.
                    i++;
                }
            }
        }
    }

}
