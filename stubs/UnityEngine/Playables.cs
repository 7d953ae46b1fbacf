// Stand-in for the Unity engine's Playables (UnityEngine.Playables): a PlayableGraph of script
// playables that its caller evaluates by a time step. Each evaluation starts the graph (OnGraphStart),
// plays the playables whose time window holds the graph time (OnBehaviourPlay, then PrepareFrame and
// ProcessFrame with their local time) and pauses those that leave it (OnBehaviourPause).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct PropertyName
    {
        readonly string m_Name;
        public PropertyName(string name) { m_Name = name; }
        public static implicit operator PropertyName(string name) { return new PropertyName(name); }
        public override string ToString() { return m_Name ?? string.Empty; }
    }

    public interface IExposedPropertyTable
    {
        Object GetReferenceValue(PropertyName id, out bool idValid);
    }

    /// <summary>A scene object named by exposedName in the resolver, or defaultValue.</summary>
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                bool valid;
                Object value = resolver.GetReferenceValue(exposedName, out valid);
                if (valid) return value as T;
            }
            return defaultValue as T;
        }
    }
}

namespace UnityEngine.Playables
{
    public struct FrameData { }

    public interface IPlayableAsset
    {
        double duration { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public abstract class PlayableAsset : Object, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        /// <summary>Infinite unless the asset says otherwise, as in Unity.</summary>
        public virtual double duration { get { return double.PositiveInfinity; } }
    }

    public abstract class PlayableBehaviour : ICloneable
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual object Clone() { return MemberwiseClone(); }
    }

    public struct Playable
    {
        internal readonly PlayableGraph.Node m_Node;
        internal Playable(PlayableGraph.Node node) { m_Node = node; }

        public double GetTime() { return m_Node.m_Time; }
        public double GetDuration() { return m_Node.m_Duration; }
        public void SetDuration(double value) { m_Node.m_Duration = value; }
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        readonly Playable m_Playable;
        ScriptPlayable(Playable playable) { m_Playable = playable; }

        /// <summary>A playable with a copy of template (a new T without one), as in Unity.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template)
        {
            var behaviour = template == null ? new T() : (T)template.Clone();
            return new ScriptPlayable<T>(graph.Add(behaviour));
        }

        public static implicit operator Playable(ScriptPlayable<T> playable) { return playable.m_Playable; }
    }

    public class PlayableGraph
    {
        internal class Node
        {
            internal PlayableBehaviour m_Behaviour;
            internal double m_Time, m_Duration = double.MaxValue;
            internal bool m_Playing;
            /// <summary>Global time to local time inside the window, or null outside it; null for always.</summary>
            internal Func<double, double?> m_Window;
        }

        readonly List<Node> m_Nodes = new List<Node>();
        IExposedPropertyTable m_Resolver;
        bool m_Started;

        /// <summary>The graph's time, advanced by Evaluate.</summary>
        public double time { get; set; }

        public static PlayableGraph Create() { return new PlayableGraph(); }

        public IExposedPropertyTable GetResolver() { return m_Resolver; }

        public void SetResolver(IExposedPropertyTable resolver) { m_Resolver = resolver; }

        internal Playable Add(PlayableBehaviour behaviour)
        {
            var node = new Node { m_Behaviour = behaviour };
            m_Nodes.Add(node);
            return new Playable(node);
        }

        /// <summary>Plays the playable only while window gives a local time for the graph time.</summary>
        internal static void SetWindow(Playable playable, Func<double, double?> window) { playable.m_Node.m_Window = window; }

        /// <summary>Advances the graph time by deltaTime and evaluates every playable at it.</summary>
        public void Evaluate(float deltaTime)
        {
            time += deltaTime;
            var info = new FrameData();
            Node[] nodes = m_Nodes.ToArray();
            if (!m_Started)
            {
                m_Started = true;
                foreach (Node n in nodes) n.m_Behaviour?.OnGraphStart(new Playable(n));
            }
            foreach (Node n in nodes)
            {
                var playable = new Playable(n);
                double? local = n.m_Window == null ? n.m_Time + (n.m_Playing ? deltaTime : 0) : n.m_Window(time);
                if (local == null)
                {
                    if (n.m_Playing) Pause(n, info);
                    continue;
                }
                n.m_Time = local.Value;
                if (!n.m_Playing)
                {
                    n.m_Playing = true;
                    n.m_Behaviour?.OnBehaviourPlay(playable, info);
                }
                n.m_Behaviour?.PrepareFrame(playable, info);
                n.m_Behaviour?.ProcessFrame(playable, info, null);
            }
        }

        /// <summary>Pauses the playing playables, then stops the graph.</summary>
        public void Stop()
        {
            foreach (Node n in m_Nodes.ToArray())
            {
                if (n.m_Playing) Pause(n, new FrameData());
                if (m_Started) n.m_Behaviour?.OnGraphStop(new Playable(n));
            }
            m_Started = false;
        }

        static void Pause(Node n, FrameData info)
        {
            n.m_Playing = false;
            n.m_Behaviour?.OnBehaviourPause(new Playable(n), info);
        }
    }
}
