/*
 * Loads a list of asset bundles, with a cap on how many load at once, and gathers the results into
 * a dictionary from bundle name to bundle. Start creates one AssetLoadAssetBundleOperation per
 * name, gives it the main and the module resource paths as search paths, and queues it as pending.
 * Each Update then advances the loading children, files each one as finished or failed, and starts
 * pending ones until the cap is reached. The first child failure ends the whole operation: Update
 * returns false with Error taken from that child, and IsDone reports true.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.OldEnglish{
    public class AssetLoadMultipleAssetBundlesOperation : AssetLoadOperation{

        protected string m_Error;
        protected bool m_IsDebug = true;
        /// <summary>
        /// Cap on children loading at the same time, 10 unless the constructor is given another
        /// value.
        /// </summary>
        private int m_MaxIntercurrentCount;
        private List<string> m_AssetBundleNames;
        private bool m_IsEncrypted;

        /// <summary>
        /// Every child sits in one of these four lists at a time, and Update moves its
        /// LinkedListNode from list to list instead of making a new node.
        /// </summary>
        private LinkedList<AssetLoadAssetBundleOperation> m_PendingList = new LinkedList<AssetLoadAssetBundleOperation>();
        private LinkedList<AssetLoadAssetBundleOperation> m_LoadingList = new LinkedList<AssetLoadAssetBundleOperation>();
        private LinkedList<AssetLoadAssetBundleOperation> m_FinishedList = new LinkedList<AssetLoadAssetBundleOperation>();
        private LinkedList<AssetLoadAssetBundleOperation> m_FailedList = new LinkedList<AssetLoadAssetBundleOperation>();

        /// <summary>
        /// Filled with Dictionary.Add keyed by bundle name, so a name listed twice in the input
        /// throws here or in m_LoadedAssetBundles.Add when its second child ends.
        /// </summary>
        private Dictionary<string, string> m_LoadingErrors = new Dictionary<string, string>();
        private Dictionary<string, AssetBundle> m_LoadedAssetBundles = new Dictionary<string, AssetBundle>();

        public AssetLoadMultipleAssetBundlesOperation(List<string> assetBundleNames, int maxIntercurrentCount = 10, bool isEncrypted = false){

            m_MaxIntercurrentCount = maxIntercurrentCount;
            m_AssetBundleNames = assetBundleNames;
            m_IsEncrypted = isEncrypted;
        }

        public string Error{
            get{
                return m_Error;
            }
        }

        public bool Debug{
            set{
                m_IsDebug = value;
            }
        }

        /// <summary>
        /// Each loaded bundle counts as 1 and each loading one as its own fraction, divided by the
        /// number of names. With 4 names, 1 loaded and two loading at 0.5 and 0.25, the result is
        /// (1 + 0.75) / 4 = 0.4375. An empty name list gives NaN, because the division is done in
        /// float.
        /// </summary>
        public float Progress{
            get{

                int totalCount = m_AssetBundleNames.Count;

                int checkedCount = m_LoadedAssetBundles.Count;
                float loadingProgress = 0;

                var itUpdating = m_LoadingList.First;
                while (itUpdating != null){
                    var itNext = itUpdating.Next;
                    var item = itUpdating.Value;
                    loadingProgress += item.Progress;
                    itUpdating = itNext;
                }

                return (checkedCount + loadingProgress) / totalCount;
            }
        }

        public Dictionary<string,AssetBundle> LoadedAssetBundles{
            get{
                return m_LoadedAssetBundles;
            }
        }

        public void Start(){

            foreach (string assetBundleName in m_AssetBundleNames){
                var entry = new AssetLoadAssetBundleOperation(assetBundleName, null, m_IsEncrypted);
                entry.AddSearchPath(GameSettings.MainResourcePath, false);
                entry.AddSearchPath(GameSettings.ModuleResourcePath, false);
                m_PendingList.AddLast(entry);
            }
        }

        public override bool Update(){
            // Step 1. Check loading
            int loadingCount = 0;
            var itLoading = m_LoadingList.First;
            // The next node is read first because removing the current node detaches it and clears
            // its Next.
            while (itLoading != null){
                ++loadingCount;
                var itNext = itLoading.Next;
                var item = itLoading.Value;
                if (item != null){
                    item.Update();
                    // The error is checked before IsDone, so a child that reports both is counted
                    // as failed.
                    if (!string.IsNullOrEmpty(item.Error)){
                        itLoading.List.Remove(itLoading);
                        m_FailedList.AddLast(itLoading);
                        if (m_IsDebug)
                            UnityEngine.Debug.LogError("[AssetLoadMultipleAssetBundlesOperation] Update: " + item.AssetBundleName + " - " + item.Error);
                        m_LoadingErrors.Add(item.AssetBundleName, item.Error);
                    }else if (item.IsDone()){
                        itLoading.List.Remove(itLoading);
                        m_FinishedList.AddLast(itLoading);
                        m_LoadedAssetBundles.Add(item.AssetBundleName,item.AssetBundle);
                    }
                }
                
                itLoading = itNext;
            }

            // Step 2. Start pending
            loadingCount = m_LoadingList.Count;
            var itPending = m_PendingList.First;
            // The cap includes children already loading: with a cap of 10 and 7 still loading, at
            // most 3 pending children start in this call.
            while (loadingCount < m_MaxIntercurrentCount && itPending != null){
                ++loadingCount;
                var itNext = itPending.Next;
                var item = itPending.Value;
                if (item != null){
                    item.Start();
                    itPending.List.Remove(itPending);
                    m_LoadingList.AddLast(itPending);
                }
                itPending = itNext;
            }

            // Only the first failure's message goes into Error, and children still loading are not
            // stopped here.
            if (m_FailedList.Count > 0){
                var first = m_FailedList.First;
                m_Error = "Failed loading with error " + first.Value.Error;
                return false;
            }

            if (m_LoadingList.Count <= 0 && m_PendingList.Count <= 0) return false;

            return true;
        }

        public override bool IsDone(){
            // One failure makes the operation done even while other bundles are still loading.
            if (m_FailedList.Count > 0) return true;
            if (m_LoadingList.Count <= 0 && m_PendingList.Count <= 0) return true;
            return false;
        }

        /// <summary>
        /// Disposes every child, whichever list it ended in.
        /// </summary>
        public void Dispose(){

            foreach (AssetLoadAssetBundleOperation item in m_PendingList)
                item.Dispose();
            foreach (AssetLoadAssetBundleOperation item in m_LoadingList)
                item.Dispose();
            foreach (AssetLoadAssetBundleOperation item in m_FailedList)
                item.Dispose();
            foreach (AssetLoadAssetBundleOperation item in m_FinishedList)
                item.Dispose();
        }
    }
}
