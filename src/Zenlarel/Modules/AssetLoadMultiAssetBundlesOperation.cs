/*
 * Loads a list of asset bundles, one AssetLoadAssetBundleOperation per name, queued in the lists
 * of the QueueOperation base. Start puts every child in the pending list. The base then moves
 * children between its lists and calls the two hooks here, which record bundles and errors by
 * bundle name. Progress adds the finished count to the progress of the running children and
 * divides by the total.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenlarel.Modules
{
    public class AssetLoadMultiAssetBundlesOperation : QueueOperation
    {
        protected string m_Error;
        private List<string> m_AssetBundleNames;
        private bool m_IsEncrypted;
        /// <summary>
        /// Keyed by bundle name, and Add throws on a repeated key, so the names in the input list
        /// must be distinct.
        /// </summary>
        private Dictionary<string, string> m_LoadingErrors = new Dictionary<string, string>();
        private Dictionary<string, AssetBundle> m_LoadedAssetBundles = new Dictionary<string, AssetBundle>();

        public AssetLoadMultiAssetBundlesOperation(List<string> assetBundleNames, int maxIntercurrentCount = 10, bool isEncrypted = false)
        {
            mMaxIntercurrentCount = maxIntercurrentCount;
            m_AssetBundleNames = assetBundleNames;
            m_IsEncrypted = isEncrypted;
        }

        public override string Error
        {
            get { return m_Error; }
        }

        public override float Progress
        {
            get
            {
                // With 4 names, 1 loaded and 2 running at 0 each, Progress is 1/4 = 0.25. An empty
                // name list gives 0f/0, which is NaN.
                int totalCount = m_AssetBundleNames.Count;
                int loadedCount = m_LoadedAssetBundles.Count;
                float runningProgress = 0f;

                LinkedListNode<Operation> current = mRunningList.First;
                LinkedListNode<Operation> next;
                while (current != null)
                {
                    next = current.Next;
                    // Start queues only this type, so the cast holds for every running entry.
                    AssetLoadAssetBundleOperation operation = current.Value as AssetLoadAssetBundleOperation;
                    runningProgress += operation.Progress;
                    current = next;
                }
                return (loadedCount + runningProgress) / totalCount;
            }
        }

        public Dictionary<string, AssetBundle> LoadedAssetBundles
        {
            get { return m_LoadedAssetBundles; }
        }

        public override void Start()
        {
            foreach (string assetBundleName in m_AssetBundleNames)
            {
                AssetLoadAssetBundleOperation operation = new AssetLoadAssetBundleOperation(assetBundleName, null, m_IsEncrypted);
                // Both paths are appended, so mainResourcePath is searched before
                // moduleResourcePath.
                operation.AddSearchPath(SettingManager.Instance.mainResourcePath, false);
                operation.AddSearchPath(SettingManager.Instance.moduleResourcePath, false);
                mPendingList.AddLast(operation);
            }
        }

        protected override void OnOperationFailed(Operation operation)
        {
            AssetLoadAssetBundleOperation o = operation as AssetLoadAssetBundleOperation;
            m_LoadingErrors.Add(o.AssetBundleName, o.Error);
            m_Error = FindError();
        }

        protected override void OnOperationFinished(Operation operation)
        {
            AssetLoadAssetBundleOperation o = operation as AssetLoadAssetBundleOperation;
            // Add throws if the same bundle name finishes twice.
            m_LoadedAssetBundles.Add(o.AssetBundleName, o.AssetBundle);
        }

        /// <summary>
        /// Disposes the children in all four lists, which releases their WWW requests.
        /// LoadedAssetBundles keeps its entries.
        /// </summary>
        public void Dispose()
        {
            foreach (Operation operation in mPendingList)
            {
                (operation as AssetLoadAssetBundleOperation).Dispose();
            }
            foreach (Operation operation in mRunningList)
            {
                (operation as AssetLoadAssetBundleOperation).Dispose();
            }
            foreach (Operation operation in mFailedList)
            {
                (operation as AssetLoadAssetBundleOperation).Dispose();
            }
            foreach (Operation operation in mFinishedList)
            {
                (operation as AssetLoadAssetBundleOperation).Dispose();
            }
        }
    }
}
