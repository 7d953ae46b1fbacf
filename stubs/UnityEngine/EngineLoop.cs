// Stand-in for the Unity player's frame loop (no such class in Unity): each frame runs Start,
// Update, the coroutines, LateUpdate, OnGUI, the end-of-frame coroutines, then the pending
// destroys and scene loads, and after Application.Quit OnApplicationQuit. The host part
// (stubs/UnityPlayer) and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_Messages = new Dictionary<string, MethodInfo>();
        internal static readonly List<Action> s_EndOfFrame = new List<Action>();

        /// <summary>Set by Application.Quit; the host stops at the end of the frame.</summary>
        public static bool QuitRequested { get; internal set; }
        static bool s_QuitSent;

        /// <summary>Runs one frame that lasts deltaTime seconds.</summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Transfer.Poll();
            Input.BeginFrame();
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.m_Started || !b.isActiveAndEnabled) continue;
                b.m_Started = true;
                if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            Broadcast("Update");
            Resume(false);
            Broadcast("LateUpdate");
            GUI.BeginFrame();
            // OnGUI runs once per frame here, unlike Unity, which calls it at least twice a frame
            // (a layout event and a repaint event) and again for each input event.
            Broadcast("OnGUI");
            Gizmos.BeginFrame();
            if (Application.isEditor) Broadcast("OnDrawGizmos");
            Resume(true);
            foreach (KeyValuePair<Object, float> d in s_Destroys.ToArray())
            {
                if (d.Value > Time.time) continue;
                s_Destroys.Remove(d);
                d.Key.DestroyNow();
            }
            foreach (Action a in s_EndOfFrame.ToArray())
            {
                s_EndOfFrame.Remove(a);
                a();
            }
            if (QuitRequested && !s_QuitSent)
            {
                s_QuitSent = true;
                Broadcast("OnApplicationQuit");
            }
        }

        /// <summary>The system pausing (true) or resuming (false) the app: OnApplicationPause to every script.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in Behaviours()) Send(b, "OnApplicationPause", paused);
        }

        /// <summary>
        /// Runs frames in real time, paced by Application.targetFrameRate (60 when unset), until
        /// Application.Quit or a limit (0 for none); beforeFrame runs ahead of each frame. Returns the
        /// number of frames run.
        /// </summary>
        public static int Run(int maxFrames, float maxSeconds, Action beforeFrame)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            int frames = 0;
            while (!QuitRequested && (maxFrames <= 0 || frames < maxFrames) && (maxSeconds <= 0 || clock.Elapsed.TotalSeconds < maxSeconds))
            {
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double now = clock.Elapsed.TotalSeconds;
                double wait = last + 1.0 / rate - now;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                now = clock.Elapsed.TotalSeconds;
                beforeFrame?.Invoke();
                Frame(frames == 0 ? 1f / rate : (float)(now - last));
                last = now;
                frames++;
            }
            return frames;
        }

        /// <summary>Destroys every object and sets time, input and the scene back to the start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Roots.ToArray()) go.DestroyNow();
            s_Roots.Clear();
            s_Coroutines.Clear();
            s_Destroys.Clear();
            s_EndOfFrame.Clear();
            QuitRequested = s_QuitSent = false;
            Time.Reset();
            Input.Reset();
            GUI.Reset();
            Application.userGrantsAuthorization = true;
            SceneManagement.SceneManager.Reset();
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject root in s_Roots.ToArray()) Collect(root, list);
            return list;
        }

        static void Collect(GameObject go, List<MonoBehaviour> list)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_Components)
                if (c is MonoBehaviour b) list.Add(b);
            foreach (Transform child in go.transform.Children()) Collect(child.gameObject, list);
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.m_Started && b.isActiveAndEnabled && !b.m_Destroyed) Send(b, message);
        }

        /// <summary>
        /// Calls a message method (public or not, declared on the script or a base script) that takes
        /// these arguments; an exception in it is logged, as the player does.
        /// </summary>
        internal static object Send(Component c, string message, params object[] args)
        {
            if (!(c is MonoBehaviour)) return null;
            Type type = c.GetType();
            Type[] types = Type.GetTypeArray(args);
            string key = type.FullName + ":" + message + string.Join<Type>(",", types);
            if (!s_Messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
                s_Messages[key] = method;
            }
            if (method == null) return null;
            try
            {
                return method.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void ScheduleDestroy(Object obj, float at)
        {
            s_Destroys.Add(new KeyValuePair<Object, float>(obj, at));
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            s_Coroutines.Add(co);
            co.Step();
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
                if (co.m_Owner == owner && co.m_Root == routine) co.Stop();
        }

        internal static void StopCoroutines(Component owner)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
                if (co.m_Owner == (object)owner) co.Stop();
        }

        static void Resume(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) { s_Coroutines.Remove(co); continue; }
                if (co.Ready(endOfFrame)) co.Step();
                if (co.m_Done) s_Coroutines.Remove(co);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>
    /// A running routine: a stack of nested enumerators and what the top one waits for (null for
    /// the next frame, WaitForSeconds, WaitForEndOfFrame, another Coroutine, an AsyncOperation).
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        float m_ResumeAt;
        int m_Frame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_Stack.Push(routine);
        }

        internal void Stop() { m_Done = true; }

        internal bool Ready(bool endOfFrame)
        {
            if (m_Done) return false;
            if (m_Wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || m_Frame == Time.frameCount) return false;
            if (m_Wait is WaitForSeconds) return Time.time >= m_ResumeAt;
            if (m_Wait is Coroutine co) return co.m_Done;
            if (m_Wait is AsyncOperation op) return op.isDone;
            return true;
        }

        internal void Step()
        {
            while (!m_Done)
            {
                if (m_Stack.Count == 0) { m_Done = true; return; }
                IEnumerator top = m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_Done = true;
                    return;
                }
                if (!more)
                {
                    m_Stack.Pop();
                    continue;
                }
                object current = top.Current;
                m_Frame = Time.frameCount;
                m_Wait = current;
                if (current is IEnumerator nested)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds w) m_ResumeAt = Time.time + w.m_Seconds;
                return;
            }
        }
    }
}
