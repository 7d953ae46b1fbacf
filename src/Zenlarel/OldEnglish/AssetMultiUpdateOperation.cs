/*
 * Runs one AssetUpdateOperation per manifest name, each built from that name's manifest-version
 * and version JSON paths and its own resource path, one at a time by default. Start queues the
 * operations, and each Update polls the running ones, files them as finished or failed, and starts
 * pending ones up to MaxIntercurrentCount. Early stop is on by default, so the first failure stops
 * the running operations and sets Error to every failure message recorded so far. RequestStop
 * takes effect on the next Update.
 */
using System.Collections.Generic;
using System.Text;

namespace Zenlarel.OldEnglish{
    public class AssetMultiUpdateOperation : AssetLoadOperation{

        private string m_Error;
        /// <summary>
        /// Copied onto each operation in Start, so it must be set before Start to reach them.
        /// </summary>
        protected bool m_KeepAlive;

        protected string m_TemporaryPath;
        protected string m_InstallPath;
        /// <summary>
        /// Indexed by manifest position in Start, so it needs at least as many entries as there are
        /// manifest names, or Start throws ArgumentOutOfRangeException.
        /// </summary>
        protected List<string> m_ResourcePaths;

       
        private bool m_EarlyStop;



        private List<string> m_ManifestNames = new List<string>();

        private string m_Url;


        private bool m_ShouldStop;

        private LinkedList<AssetUpdateOperation> m_PendingList = new LinkedList<AssetUpdateOperation>();
        private LinkedList<AssetUpdateOperation> m_RunningList = new LinkedList<AssetUpdateOperation>();
        private LinkedList<AssetUpdateOperation> m_FinishedList = new LinkedList<AssetUpdateOperation>();
        private LinkedList<AssetUpdateOperation> m_FailedList = new LinkedList<AssetUpdateOperation>();

        /// <summary>
        /// The default of 1 runs the updates one after another, in the order the names were given.
        /// </summary>
        protected int m_MaxIntercurrentCount = 1;



        public AssetMultiUpdateOperation(string[] manifestNames,string url, string temporaryPath, string installPath,List<string> resourcePaths,bool earlyStop = true){
            for (int i = 0; i < manifestNames.Length; i++)
                m_ManifestNames.Add(manifestNames[i]);
            m_EarlyStop = earlyStop;
            m_Url = url;
            m_TemporaryPath = temporaryPath;
            m_InstallPath = installPath;
            m_ResourcePaths = resourcePaths;
        }

        public string Error{
            get{
                return m_Error;
            }
        }

        public int MaxIntercurrentCount{
            get{
                return m_MaxIntercurrentCount;
            }
            set{
                m_MaxIntercurrentCount = value;
            }
        }

        public bool KeepAlive{
            get{
                return m_KeepAlive;
            }
            set{
                m_KeepAlive = value;
            }
        }

        public void Start(){

            string manifestName = null;
            for (int i = 0; i < m_ManifestNames.Count;i ++)
            {
                manifestName = m_ManifestNames[i];
                // For a manifest name "core" this passes "manifest_version/core.json" and
                // "version/core.json", with the resource path at the same index.
                AssetUpdateOperation entry = new AssetUpdateOperation(string.Format("manifest_version/{0}.json", manifestName), string.Format("version/{0}.json", manifestName), m_Url, m_TemporaryPath, m_InstallPath, m_ResourcePaths[i]);
                entry.KeepAlive = m_KeepAlive;
                m_PendingList.AddLast(entry);

            }
        }

        public override bool Update(){
            LinkedListNode<AssetUpdateOperation> itNode = null;
            LinkedListNode<AssetUpdateOperation> itNext = null;
            AssetUpdateOperation task = null;

            if (m_ShouldStop){
                RequestStopInternal();
                m_Error = "Stop";
                return false;
            }

            // 检查执行中条目
            itNode = m_RunningList.First;
            while (itNode != null){
                itNext = itNode.Next;
                task = itNode.Value;
                if (task != null){
                    task.Update();
                    // The error is checked before IsDone, so an operation that reports both is
                    // counted as failed.
                    if (!string.IsNullOrEmpty(task.Error)){
                        itNode.List.Remove(itNode);
                        m_FailedList.AddLast(itNode);
                    }else if (task.IsDone()){
                        itNode.List.Remove(itNode);
                        m_FinishedList.AddLast(itNode);
                    }
                }
                itNode = itNext;
            }

            // 启动新条目
            int intercurrentCount = m_RunningList.Count;
            itNode = m_PendingList.First;
            while (intercurrentCount < m_MaxIntercurrentCount && itNode != null){
                ++intercurrentCount;
                itNext = itNode.Next;
                task = itNode.Value;
                if (task != null){
                    task.Start();

                    itNode.List.Remove(itNode);
                    m_RunningList.AddLast(itNode);
                }
                itNode = itNext;
            }


            // Without early stop, failures stay in m_FailedList, Error stays unset, and the
            // operation ends once nothing is pending or running.
            if (m_EarlyStop){
                if (m_FailedList.Count > 0){
                    RequestStopInternal();
                    m_Error = FindError();
                    return false;
                }
            }

    
            if (m_PendingList.Count <= 0 && m_RunningList.Count <= 0)
                return false;

            return true;
        }

        public override bool IsDone(){
            if (m_ShouldStop)
                return true;

            if (m_EarlyStop && m_FailedList.Count > 0)
                return true;

            if (m_PendingList.Count <= 0 && m_RunningList.Count <= 0)
                return true;

            return false;
        }

        public void RequestStop(){
            m_ShouldStop = true;
        }

        /// <summary>
        /// Forwards a stop request to each running operation; once RequestStop is set, Update
        /// returns before its start step, so no pending operation starts afterwards.
        /// </summary>
        private void RequestStopInternal(){
            AssetUpdateOperation task = null;
            LinkedListNode<AssetUpdateOperation> itNode = m_RunningList.First;
            LinkedListNode<AssetUpdateOperation> itNext = null;
            while (itNode != null){
                itNext = itNode.Next;
                task = itNode.Value;
                if (task != null)
                    task.RequestStop();
                itNode = itNext;
            }
        }

        /// <summary>
        /// Builds "Fail to update assets" followed by each failed operation's error on its own
        /// line, in the order the failures happened.
        /// </summary>
        private string FindError(){

            StringBuilder err = StringBuilderCache.Acquire();
            err.Append("Fail to update assets\n");

            AssetUpdateOperation task = null;
            var itNode = m_FailedList.First;
            LinkedListNode<AssetUpdateOperation> itNext = null;
            while (itNode != null){
                itNext = itNode.Next;
                task = itNode.Value;
                err.Append(task.Error);
                err.Append("\n");
                itNode = itNext;
            }

            return StringBuilderCache.GetStringAndRelease(err);
        }
    }
}
