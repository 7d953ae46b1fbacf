/*
 * Registers modules by the full name of their type and resolves them by type or by alias.
 * AddModule adds a component to m_Root at most once per type and records its alias, the getters
 * only read, and RemoveModule destroys the component and drops its entries. The dictionaries are
 * static, so every Facade instance shares one registry while each keeps its own root.
 */
using System;
using System.Collections.Generic;
using Zenlarel.Modules;
using UnityEngine;

namespace Zenlarel
{
    public class Facade
    {
        /// <summary>
        /// Keyed by typeof(T).ToString(), e.g. "Zenlarel.Modules.SQLiteManager", which is also the
        /// string RemoveModule expects.
        /// </summary>
        protected static Dictionary<string, Module> m_Modules = new Dictionary<string, Module>();
        /// <summary>
        /// Maps an alias to an m_Modules key; a later module with the same alias takes the entry
        /// over.
        /// </summary>
        protected static Dictionary<string, string> m_Aliases = new Dictionary<string, string>();

        protected GameObject m_Root;

        public T AddModule<T>() where T : Module
        {
            string name = typeof(T).ToString();
            Module module = null;
            m_Modules.TryGetValue(name, out module);
            if (module != null)
            {
                return (T)module;
            }
            module = m_Root.AddComponent<T>();
            m_Modules.Add(name, module);
            if (!string.IsNullOrEmpty(module.Alias))
            {
                m_Aliases[module.Alias] = name;
            }
            return (T)module;
        }

        public T GetModule<T>() where T : Module
        {
            string name = typeof(T).ToString();
            if (!m_Modules.ContainsKey(name))
            {
                return null;
            }
            Module module = null;
            m_Modules.TryGetValue(name, out module);
            return (T)module;
        }

        public T GetModuleByAlias<T>(string alias) where T : Module
        {
            string name = null;
            if (!m_Aliases.TryGetValue(alias, out name))
            {
                return null;
            }
            if (!m_Modules.ContainsKey(name))
            {
                return null;
            }
            Module module = null;
            m_Modules.TryGetValue(name, out module);
            // Throws InvalidCastException when the alias belongs to a module that is not a T.
            return (T)module;
        }

        public void RemoveModule(string typeName)
        {
            if (!m_Modules.ContainsKey(typeName))
            {
                return;
            }
            Module module = null;
            m_Modules.TryGetValue(typeName, out module);
            if (module == null)
            {
                return;
            }
            // Drops the alias only while it still points at this type, so an alias taken over by
            // another module survives.
            if(!string.IsNullOrEmpty(module.Alias) && m_Aliases.ContainsKey(module.Alias) && m_Aliases[module.Alias] == typeName)
            {
                m_Aliases.Remove(module.Alias);
            }
            Type type = module.GetType();
            if (type.IsSubclassOf(typeof(MonoBehaviour)))
            {
                UnityEngine.Object.Destroy(module);
            }
            m_Modules.Remove(typeName);
        }
    }
}
