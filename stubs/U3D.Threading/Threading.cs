// Stand-in for the U3D Threading library (Task on worker threads, Dispatcher to the main thread):
// Task.Run queues work to a pool of real worker threads with at most maxThreads running at once;
// ContinueInMainThreadWith and Dispatcher.TaskToMainThread hand an action to the Dispatcher, a
// hidden component that runs them in its Update on the frame loop.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace U3D.Threading
{
    public class Dispatcher : MonoBehaviour
    {
        static Dispatcher s_Instance;
        static readonly Queue<Action> s_Actions = new Queue<Action>();

        public static Dispatcher instance { get { return s_Instance; } }

        /// <summary>Makes the dispatcher's object on the main thread, once.</summary>
        public static void Initialize()
        {
            if (s_Instance != null) return;
            var go = new GameObject("Dispatcher");
            DontDestroyOnLoad(go);
            s_Instance = go.AddComponent<Dispatcher>();
        }

        /// <summary>Runs the action on the main thread in the dispatcher's next Update.</summary>
        public void TaskToMainThread(Action action)
        {
            lock (s_Actions) s_Actions.Enqueue(action);
        }

        void Update()
        {
            while (true)
            {
                Action action;
                lock (s_Actions)
                {
                    if (s_Actions.Count == 0) return;
                    action = s_Actions.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace U3D.Threading.Tasks
{
    /// <summary>Runs queued work on its own threads, at most maxThreads at once.</summary>
    public class ThreadPool
    {
        readonly Queue<Task> m_Queue = new Queue<Task>();
        int m_Running;

        public int maxThreads = 8;

        internal void Queue(Task task)
        {
            lock (m_Queue)
            {
                m_Queue.Enqueue(task);
                if (m_Running >= Math.Max(1, maxThreads)) return;
                m_Running++;
            }
            new Thread(Work) { IsBackground = true, Name = "U3D.Threading worker" }.Start();
        }

        void Work()
        {
            while (true)
            {
                Task task;
                lock (m_Queue)
                {
                    if (m_Queue.Count == 0)
                    {
                        m_Running--;
                        return;
                    }
                    task = m_Queue.Dequeue();
                }
                task.Execute();
            }
        }
    }

    public class Task
    {
        public static ThreadPool defaultThreadPool = new ThreadPool();

        readonly Action m_Action;
        readonly List<Action<Task>> m_MainThreadContinuations = new List<Action<Task>>();
        bool m_IsCompleted;

        Task(Action action) { m_Action = action; }

        public static Task Run(Action action, ThreadPool tp = null)
        {
            var task = new Task(action);
            (tp ?? defaultThreadPool).Queue(task);
            return task;
        }

        /// <summary>
        /// The action runs on the main thread through the Dispatcher once the task has ended;
        /// Dispatcher.Initialize must have been called.
        /// </summary>
        public Task ContinueInMainThreadWith(Action<Task> action)
        {
            lock (m_MainThreadContinuations)
            {
                if (!m_IsCompleted)
                {
                    m_MainThreadContinuations.Add(action);
                    return this;
                }
            }
            Dispatcher.instance.TaskToMainThread(() => action(this));
            return this;
        }

        internal void Execute()
        {
            try
            {
                m_Action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            Action<Task>[] continuations;
            lock (m_MainThreadContinuations)
            {
                m_IsCompleted = true;
                continuations = m_MainThreadContinuations.ToArray();
            }
            foreach (Action<Task> action in continuations) Dispatcher.instance.TaskToMainThread(() => action(this));
        }
    }
}
