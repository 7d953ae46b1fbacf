/*
 * Base component for modules: supplies an optional alias for the facade and a Lua event emitter
 * created on first use. Of these methods only AddListener goes through Emitter and creates it;
 * removal, clearing and Notify do nothing while it is still null. OnDestroy clears the listeners
 * when the component is destroyed.
 */
using UnityEngine;
using LuaInterface;

namespace Zenlarel
{
    public interface IModule
    {
        void Initialize();
        void Notify(string key, params object[] args);
    }

    public class Module : MonoBehaviour, IModule
    {
        /// <summary>
        /// Null by default; a subclass returning a non-empty string is also registered for
        /// GetModuleByAlias.
        /// </summary>
        public virtual string Alias
        {
            get
            {
                return null;
            }
        }

        public virtual void Initialize()
        {

        }

        /// <summary>
        /// Unity calls this on destruction, including from Facade.RemoveModule; an override that
        /// skips base keeps its listeners.
        /// </summary>
        public virtual void OnDestroy()
        {
            ClearListeners();
        }

        protected ILuaEventEmitter m_Emitter;
        public virtual ILuaEventEmitter Emitter
        {
            get
            {
                if (m_Emitter == null)
                {
                    m_Emitter = new LuaEventEmitter<LuaEventListener>();
                }
                return m_Emitter;
            }
        }

        public virtual void AddListener(string key, LuaFunction luaFunc, LuaTable luaTable)
        {
            Emitter.AddListener(key, luaFunc, luaTable);
        }

        public virtual void RemoveListener(string key, LuaFunction luaFunc, LuaTable luaTable)
        {
            if (m_Emitter != null)
            {
                m_Emitter.RemoveListener(key, luaFunc, luaTable);
            }
        }

        public virtual void RemoveAllListeners(LuaTable luaTable)
        {
            if (m_Emitter != null)
            {
                m_Emitter.RemoveAllListeners(luaTable);
            }
        }

        public virtual void RemoveAllListeners(string key)
        {
            if (m_Emitter != null)
            {
                m_Emitter.RemoveAllListeners(key);
            }
        }

        public virtual void ClearListeners()
        {
            if (m_Emitter != null)
            {
                m_Emitter.Clear();
            }
        }

        /// <summary>
        /// Notifying before any listener was added neither creates an emitter nor fails.
        /// </summary>
        public virtual void Notify(string key, params object[] args)
        {
            if (m_Emitter != null)
            {
                m_Emitter.Notify(key, args);
            }
        }
    }

}
