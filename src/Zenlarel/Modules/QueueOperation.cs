using System.Collections.Generic;
using System.Text;

namespace Zenlarel.Modules
{
    /// <summary>
    /// Runs a queue of operations, at most mMaxIntercurrentCount at a time: pending ones are
    /// started, running ones are updated until they fail (Error set) or are done. With mEarlyStop
    /// the first failure ends the queue with FindError's message in Error.
    /// </summary>
    public abstract class QueueOperation : Operation
    {
        public enum State
        {
            Pending,
            Running,
            Failed,
            Finished,
        }

        protected int mMaxIntercurrentCount = 5;
        protected bool mEarlyStop;
        protected string mError;

        protected LinkedList<Operation> mPendingList = new LinkedList<Operation>();
        protected LinkedList<Operation> mRunningList = new LinkedList<Operation>();
        protected LinkedList<Operation> mFailedList = new LinkedList<Operation>();
        protected LinkedList<Operation> mFinishedList = new LinkedList<Operation>();

        public override string Error
        {
            get { return mError; }
        }

        /// <summary>
        /// The share of operations that have failed or finished.
        /// </summary>
        public override float Progress
        {
            get
            {
                int total = mPendingList.Count + mRunningList.Count + mFailedList.Count + mFinishedList.Count;
                return total == 0 ? 1f : (mFailedList.Count + mFinishedList.Count) / (float)total;
            }
        }

        /// <summary>
        /// The operations that have finished without an error.
        /// </summary>
        protected ICollection<Operation> completedOperations
        {
            get { return mFinishedList; }
        }

        /// <summary>
        /// The operations still to finish: the pending ones, then the running ones.
        /// </summary>
        protected IEnumerable<Operation> pendingOperations
        {
            get
            {
                foreach (Operation operation in mPendingList)
                {
                    yield return operation;
                }
                foreach (Operation operation in mRunningList)
                {
                    yield return operation;
                }
            }
        }

        /// <summary>
        /// Queues an operation in the list of the given state.
        /// </summary>
        protected void addOperation(Operation operation, State state)
        {
            switch (state)
            {
                case State.Pending:
                    mPendingList.AddLast(operation);
                    break;
                case State.Running:
                    mRunningList.AddLast(operation);
                    break;
                case State.Failed:
                    mFailedList.AddLast(operation);
                    break;
                case State.Finished:
                    mFinishedList.AddLast(operation);
                    break;
            }
        }

        public override bool Update()
        {
            return QueueLooper();
        }

        public override bool IsDone()
        {
            if (mEarlyStop && mFailedList.Count > 0)
            {
                return true;
            }
            return mPendingList.Count <= 0 && mRunningList.Count <= 0;
        }

        protected virtual void OnOperationFailed(Operation operation)
        {
        }

        protected virtual void OnOperationFinished(Operation operation)
        {
        }

        /// <summary>
        /// One pass: collects the results of the running operations, then starts pending ones up
        /// to the limit. Returns false once the queue has ended.
        /// </summary>
        protected virtual bool QueueLooper()
        {
            LinkedListNode<Operation> current = mRunningList.First;
            LinkedListNode<Operation> next;
            while (current != null)
            {
                next = current.Next;
                Operation operation = current.Value;
                operation.Update();
                if (!string.IsNullOrEmpty(operation.Error))
                {
                    mRunningList.Remove(current);
                    mFailedList.AddLast(current);
                    OnOperationFailed(operation);
                }
                else if (operation.IsDone())
                {
                    mRunningList.Remove(current);
                    mFinishedList.AddLast(current);
                    OnOperationFinished(operation);
                }
                current = next;
            }

            current = mPendingList.First;
            while (mRunningList.Count < mMaxIntercurrentCount && current != null)
            {
                next = current.Next;
                current.Value.Start();
                mPendingList.Remove(current);
                mRunningList.AddLast(current);
                current = next;
            }

            if (mEarlyStop && mFailedList.Count > 0)
            {
                mError = FindError();
                return false;
            }
            return mPendingList.Count > 0 || mRunningList.Count > 0;
        }

        /// <summary>
        /// The errors of the failed operations, one per line.
        /// </summary>
        protected string FindError()
        {
            StringBuilder builder = StringBuilderCache.Acquire();
            foreach (Operation operation in mFailedList)
            {
                builder.Append(operation.Error);
                builder.Append("\n");
            }
            return StringBuilderCache.GetStringAndRelease(builder);
        }
    }
}
