// Stand-in for the Unity engine's GameObject: a named object with a Transform and components,
// found by name or "/path", activated and deactivated with the Awake/OnEnable/OnDisable messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_DontDestroyOnLoad;
        internal bool m_ActiveSelf = true;
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool root)
        {
            this.name = name;
            m_Transform = new Transform();
            Attach(m_Transform);
            if (root) EngineLoop.s_Roots.Add(this);
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf) return;
            bool parentActive = m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy;
            if (!value && parentActive) Deactivate();
            m_ActiveSelf = value;
            if (value && parentActive) Activate();
        }

        void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            if (c is Transform t)
            {
                // A RectTransform takes the place of a new object's Transform.
                t.m_GameObject = this;
                m_Components[0] = m_Transform = t;
                return t;
            }
            Attach(c);
            if (activeInHierarchy) c.Awaken();
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components)
                if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in m_Transform)
            {
                found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }

        /// <summary>Calls the method of that name taking value on each script of this object, as native code's UnitySendMessage does.</summary>
        public void SendMessage(string methodName, object value)
        {
            // When no script has a matching method, nothing happens here, unlike Unity, whose
            // default RequireReceiver option logs an error.
            foreach (Component c in m_Components.ToArray()) EngineLoop.Send(c, methodName, value);
        }

        /// <summary>An active object by name, or by a path of names; a leading '/' starts at a root.</summary>
        public static GameObject Find(string name)
        {
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject root in EngineLoop.s_Roots.ToArray())
            {
                if (!root.activeInHierarchy) continue;
                if (root.name == first)
                {
                    Transform t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                if (name.StartsWith("/")) continue;
                GameObject inner = FindBelow(root.transform, path);
                if (inner != null) return inner;
            }
            return null;
        }

        static GameObject FindBelow(Transform parent, string path)
        {
            foreach (Transform child in parent)
            {
                if (!child.gameObject.activeSelf) continue;
                Transform t = child.name == path ? child : path.StartsWith(child.name + "/") ? child.Find(path.Substring(child.name.Length + 1)) : null;
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                GameObject inner = FindBelow(child, path);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>Awake for components not yet awake, then OnEnable, down the active hierarchy.</summary>
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in m_Components.ToArray()) c.Awaken();
            foreach (Transform child in m_Transform.Children()) child.gameObject.Activate();
        }

        void Deactivate()
        {
            foreach (Component c in m_Components.ToArray()) c.Disable();
            foreach (Transform child in m_Transform.Children())
                if (child.gameObject.m_ActiveSelf) child.gameObject.Deactivate();
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            foreach (Transform child in m_Transform.Children()) child.gameObject.DestroyNow();
            if (activeInHierarchy) Deactivate();
            foreach (Component c in m_Components.ToArray()) c.DestroyNow();
            m_Transform.SetParent(null, false);
            EngineLoop.s_Roots.Remove(this);
            m_Destroyed = true;
        }

        /// <summary>A copy of this object, its components and children, not yet awake.</summary>
        internal GameObject CloneInto(Dictionary<Object, Object> map, Transform parent)
        {
            var copy = new GameObject(name, parent == null);
            copy.m_ActiveSelf = false;
            copy.tag = tag;
            map[this] = copy;
            map[m_Transform] = copy.m_Transform;
            copy.m_Transform.CopyLocal(m_Transform);
            if (parent != null) copy.m_Transform.SetParent(parent, false);
            foreach (Component c in m_Components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                // Every instance field is copied as it stands, serialized or not, unlike Unity's
                // Instantiate, which copies only serialized fields and leaves the rest at their
                // initial values.
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(cc, f.GetValue(c));
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (Transform child in m_Transform) child.gameObject.CloneInto(map, copy.m_Transform);
            copy.m_ActiveSelf = m_ActiveSelf;
            return copy;
        }
    }
}
