// Stand-in for the Unity engine's Animator, AnimatorStateInfo, StateMachineBehaviour and
// RuntimeAnimatorController: a controller is built in code (no controller files) of layers of
// states, each with a length and StateMachineBehaviours, and transitions on a trigger or bool
// parameter or at the end of the state. Each frame an enabled Animator enters each layer's first
// state, runs OnStateUpdate of the current state with its normalized time, then takes the first
// transition that holds (OnStateExit, then OnStateEnter of the next state). Each Animator runs its
// own copies of the controller's behaviours, as Unity's does for classes not marked
// [SharedBetweenAnimators]. Nothing is animated.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        /// <summary>Time in the state over its length; past 1 once the state has run through.</summary>
        public float normalizedTime { get; internal set; }
    }

    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class RuntimeAnimatorController : Object
    {
        internal class State
        {
            internal string m_Name;
            internal float m_Length;
            internal StateMachineBehaviour[] m_Behaviours;
            /// <summary>Target state and condition parameter (null: at the end of the state).</summary>
            internal readonly List<KeyValuePair<string, string>> m_Transitions = new List<KeyValuePair<string, string>>();
        }

        internal readonly List<List<State>> m_Layers = new List<List<State>>();

        /// <summary>Adds a state to a layer; a layer's first state is its default state.</summary>
        public void AddState(int layer, string name, float length, params StateMachineBehaviour[] behaviours)
        {
            while (m_Layers.Count <= layer) m_Layers.Add(new List<State>());
            m_Layers[layer].Add(new State { m_Name = name, m_Length = length, m_Behaviours = behaviours });
        }

        /// <summary>
        /// From one state of a layer to another when the trigger or bool parameter condition is set
        /// (a trigger is used up), or with a null condition when the state has run through.
        /// </summary>
        public void AddTransition(int layer, string from, string to, string condition)
        {
            m_Layers[layer].Find(s => s.m_Name == from).m_Transitions.Add(new KeyValuePair<string, string>(to, condition));
        }
    }

    public class Animator : Behaviour
    {
        class Updater : MonoBehaviour
        {
            internal static Updater s_Instance;
            internal static readonly List<Animator> s_Animators = new List<Animator>();

            void Update()
            {
                foreach (Animator a in s_Animators.ToArray())
                {
                    if (a == null) s_Animators.Remove(a);
                    else if (a.isActiveAndEnabled) a.Update(Time.deltaTime);
                }
            }
        }

        RuntimeAnimatorController m_Controller;
        readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
        readonly HashSet<string> m_Triggers = new HashSet<string>();
        RuntimeAnimatorController.State[] m_Current;
        float[] m_Times;
        readonly Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]> m_Behaviours = new Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]>();

        /// <summary>Setting a controller starts its layers at their default states on the next update.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                m_Behaviours.Clear();
                m_Current = new RuntimeAnimatorController.State[value == null ? 0 : value.m_Layers.Count];
                m_Times = new float[m_Current.Length];
                if (Updater.s_Instance == null) Updater.s_Instance = new GameObject("~Animator").AddComponent<Updater>();
                if (!Updater.s_Animators.Contains(this)) Updater.s_Animators.Add(this);
            }
        }

        /// <summary>The CRC-32 of the name, as Unity hashes state and parameter names.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (0u - (crc & 1)));
            }
            return (int)~crc;
        }

        T Get<T>(string name) { return m_Parameters.TryGetValue(name, out object v) && v is T t ? t : default(T); }

        public int GetInteger(string name) { return Get<int>(name); }
        public void SetInteger(string name, int value) { m_Parameters[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetFloat(string name, float value) { m_Parameters[name] = value; }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetBool(string name, bool value) { m_Parameters[name] = value; }

        /// <summary>Set until a transition uses it or ResetTrigger.</summary>
        public void SetTrigger(string name)
        {
            m_Triggers.Add(name);
            m_Parameters[name] = true;
        }

        public void ResetTrigger(string name)
        {
            m_Triggers.Add(name);
            m_Parameters[name] = false;
        }

        /// <summary>Evaluates the states by deltaTime seconds (the frame loop calls it each frame).</summary>
        public void Update(float deltaTime)
        {
            for (int layer = 0; m_Controller != null && layer < m_Current.Length; layer++)
            {
                RuntimeAnimatorController.State state = m_Current[layer];
                if (state == null)
                {
                    Enter(layer, m_Controller.m_Layers[layer][0]);
                    continue;
                }
                m_Times[layer] += deltaTime;
                foreach (StateMachineBehaviour b in Behaviours(state)) b.OnStateUpdate(this, Info(layer), layer);
                foreach (KeyValuePair<string, string> t in state.m_Transitions)
                {
                    if (t.Value == null ? Info(layer).normalizedTime < 1 : !GetBool(t.Value)) continue;
                    if (t.Value != null && m_Triggers.Contains(t.Value)) m_Parameters[t.Value] = false;
                    foreach (StateMachineBehaviour b in Behaviours(state)) b.OnStateExit(this, Info(layer), layer);
                    Enter(layer, m_Controller.m_Layers[layer].Find(s => s.m_Name == t.Key));
                    break;
                }
            }
        }

        void Enter(int layer, RuntimeAnimatorController.State state)
        {
            m_Current[layer] = state;
            m_Times[layer] = 0;
            foreach (StateMachineBehaviour b in Behaviours(state)) b.OnStateEnter(this, Info(layer), layer);
        }

        /// <summary>This animator's copies of the state's behaviours, made on first use.</summary>
        StateMachineBehaviour[] Behaviours(RuntimeAnimatorController.State state)
        {
            StateMachineBehaviour[] copies;
            if (!m_Behaviours.TryGetValue(state, out copies))
                m_Behaviours[state] = copies = System.Array.ConvertAll(state.m_Behaviours, b => Instantiate(b));
            return copies;
        }

        AnimatorStateInfo Info(int layer)
        {
            RuntimeAnimatorController.State s = m_Current[layer];
            return new AnimatorStateInfo { shortNameHash = StringToHash(s.m_Name), normalizedTime = s.m_Length > 0 ? m_Times[layer] / s.m_Length : 1 };
        }
    }
}
