// Stand-in for the Unity engine's Component, Behaviour, MonoBehaviour and Transform: the message
// calls (Awake, OnEnable, Start, Update, OnDisable, OnDestroy) come from EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken, m_Enabled, m_Started;

        public GameObject gameObject { get { return m_GameObject; } }

        public Transform transform { get { return m_GameObject.transform; } }

        public override string name
        {
            get { return m_GameObject.name; }
            set { m_GameObject.name = value; }
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }

        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }

        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }

        internal virtual bool WantsEnabled { get { return true; } }

        internal void Awaken()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                EngineLoop.Send(this, "Awake");
            }
            if (!m_Enabled && WantsEnabled && m_GameObject.activeInHierarchy && !m_Destroyed)
            {
                m_Enabled = true;
                EngineLoop.Send(this, "OnEnable");
            }
        }

        internal void Disable()
        {
            if (!m_Enabled) return;
            m_Enabled = false;
            EngineLoop.Send(this, "OnDisable");
            EngineLoop.StopCoroutines(this);
        }

        internal override void DestroyNow()
        {
            // Destroying a Transform is silently ignored in this stub, unlike Unity, which refuses
            // it with a logged error telling you to destroy the game object instead.
            if (m_Destroyed || this is Transform) return;
            Disable();
            if (m_Awoken) EngineLoop.Send(this, "OnDestroy");
            EngineLoop.StopCoroutines(this);
            m_GameObject.m_Components.Remove(this);
            m_Destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        bool m_WantEnabled = true;

        internal override bool WantsEnabled { get { return m_WantEnabled; } }

        public bool enabled
        {
            get { return m_WantEnabled; }
            set
            {
                if (value == m_WantEnabled) return;
                m_WantEnabled = value;
                if (!value)
                {
                    if (m_Enabled)
                    {
                        m_Enabled = false;
                        EngineLoop.Send(this, "OnDisable");
                    }
                }
                else if (m_GameObject.activeInHierarchy) Awaken();
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled; } }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield, then from the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError(string.Format("Coroutine couldn't be started because the game object '{0}' is inactive!", name));
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine) { EngineLoop.StopCoroutine(this, routine); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component, IEnumerable
    {
        Transform m_Parent;
        readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value); }
        }

        public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index) { return m_Children[index]; }

        internal Transform[] Children() { return m_Children.ToArray(); }

        public IEnumerator GetEnumerator() { return Children().GetEnumerator(); }

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.position + m_Parent.rotation * Vector3.Scale(m_Parent.lossyScale, localPosition); }
            set
            {
                if (m_Parent == null) { localPosition = value; return; }
                Vector3 s = m_Parent.lossyScale;
                Vector3 p = Quaternion.Inverse(m_Parent.rotation) * (value - m_Parent.position);
                localPosition = new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale { get { return m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale); } }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            else EngineLoop.s_Roots.Remove(gameObject);
            // Moving under a parent with a different active state sends no OnEnable or OnDisable
            // here, unlike Unity, which sends them whenever activeInHierarchy changes through
            // reparenting.
            m_Parent = parent;
            if (parent != null) parent.m_Children.Add(this);
            else if (!gameObject.m_Destroyed) EngineLoop.s_Roots.Add(gameObject);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        /// <summary>A descendant by a path of child names separated by '/'.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.m_Children)
                {
                    if (child.name == part) { next = child; break; }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        internal void CopyLocal(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }
    }
}
