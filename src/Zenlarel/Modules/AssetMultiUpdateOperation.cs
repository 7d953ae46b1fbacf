/*
 * Start creates one update per manifest name, using "manifest_version/<name>.json",
 * "version/<name>.json" and the resource path at the same index. Update hands the work to the base
 * QueueLooper. RequestStop sets a flag: the next Update asks the running updates to stop, and
 * IsDone returns true as soon as the flag is set. Error returns the local "Stop" message when
 * there is one and the base error otherwise.
 */
using LuaInterface;
using System;
using System.Collections.Generic;

namespace Zenlarel.Modules
{
    /// <summary>
    /// Runs one content update for each manifest name, by default one at a time, in the queues of
    /// the base class.
    /// </summary>
    public class AssetMultiUpdateOperation : QueueOperation
    {

        private string m_Error;
        protected bool m_KeepAlive;
        private List<string> m_ManifestNames = new List<string>();

        protected string m_TemporaryPath;
        protected string m_InstallPath;
        protected List<string> m_ResourcePaths;
        private LinkedList<AssetUpdateOperation> m_PendingList = new LinkedList<AssetUpdateOperation>();
        private LinkedList<AssetUpdateOperation> m_RunningList = new LinkedList<AssetUpdateOperation>();
        private LinkedList<AssetUpdateOperation> m_FinishedList = new LinkedList<AssetUpdateOperation>();
        private LinkedList<AssetUpdateOperation> m_FailedList = new LinkedList<AssetUpdateOperation>();
        private bool m_EarlyStop;//way quit while loading
        private string m_Url;
        /// <summary>
        /// The constructor copies this default of 1 into the base limit, so updates run one after
        /// another unless MaxIntercurrentCount is changed.
        /// </summary>
        protected int m_MaxIntercurrentCount = 1;
        bool m_ShouldStop;

        public AssetMultiUpdateOperation(string[] manifestNames, string url, string temporaryPath, string installPath, List<string> resourcePaths, bool earlyStop = true)
        {
            foreach (string manifestName in manifestNames)
            {
                m_ManifestNames.Add(manifestName);
            }
            // Sets both this class's flag and the base field mEarlyStop to the same value.
            m_EarlyStop = mEarlyStop = earlyStop;
            MaxIntercurrentCount = m_MaxIntercurrentCount;
            m_Url = url;
            m_TemporaryPath = temporaryPath;
            m_InstallPath = installPath;
            m_ResourcePaths = resourcePaths;
        }
        /// <summary>
        /// m_Error is set only by a stop request, so in every other case this returns the base
        /// error.
        /// </summary>
        public override string Error
        {
            get { return m_Error ?? mError; }
        }
        public int MaxIntercurrentCount
        {
            get
            {
                return mMaxIntercurrentCount;
            }
            set
            {
                mMaxIntercurrentCount = value;
            }
        }

        /// <summary>
        /// Start copies this value into each update it creates, so it must be set before Start;
        /// later changes do not reach updates already created.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return m_KeepAlive;
            }
            set
            {
                m_KeepAlive = value;
            }
        }

        /// <summary>
        /// m_ResourcePaths needs at least as many entries as there are manifest names, or the index
        /// throws ArgumentOutOfRangeException. For names "a" and "b", the first update uses
        /// "manifest_version/a.json", "version/a.json" and resource path 0.
        /// </summary>
        public void Start()
        {         
            string manifestName;
            
            for (int i = 0; i < m_ManifestNames.Count; i++)
            {
                manifestName = m_ManifestNames[i];
                AssetUpdateOperation operation = new AssetUpdateOperation(
                     string.Format("manifest_version/{0}.json", manifestName),
                     string.Format("version/{0}.json", manifestName),
                     m_Url,
                     m_TemporaryPath,
                     m_InstallPath,
                     m_ResourcePaths[i]
                     );
                operation.KeepAlive=m_KeepAlive;
                mPendingList.AddLast(operation);
            }
        }

        public override bool Update()
        {
            // The flag is never cleared, so once it is set every Update returns false without
            // running the queue.
            if (m_ShouldStop)
            {
                RequestStopInternal();
                m_Error = "Stop";
                return false;
            }
            return QueueLooper();
        }

        /// <summary>
        /// Returns true as soon as RequestStop is called, even before the next Update has stopped
        /// anything.
        /// </summary>
        public override bool IsDone()
        {
            return (m_ShouldStop) || base.IsDone();
        }

        public void RequestStop()
        {
            m_ShouldStop = true;
        }

        /// <summary>
        /// Only running updates are asked to stop. Pending ones never start, because Update no
        /// longer reaches QueueLooper.
        /// </summary>
        void RequestStopInternal()
        {
            AssetUpdateOperation operation = null;
            LinkedListNode<Operation> current = mRunningList.First;
            LinkedListNode<Operation> next;
            while (current != null)
            {
                next = current.Next;
                operation = current.Value as AssetUpdateOperation;
                if (operation != null)
                {
                    operation.RequestStop();
                }
                current = next;
            }
        }
    }
}
