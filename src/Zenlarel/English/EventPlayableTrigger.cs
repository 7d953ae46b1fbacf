/*
 * Routes named Timeline actions to two kinds of receivers: UnityEvents configured in m_ActionList,
 * and Lua listeners registered through a lazily created emitter. OnBehaviourPlay and
 * OnBehaviourPause each run TriggerEvent and then Notify with the same event key and action name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Zenlarel.English
{
    public class EventPlayableTrigger : MonoBehaviour
    {
        public const string kOnBehaviourPlay = "OnBehaviourPlay";
        public const string kOnBehaviourPause = "OnBehaviourPause";

        [Serializable]
        public class PlayableAction : UnityEvent
        {
        }

        [Serializable]
        public class PlayableActionItem
        {
            public string actionName;
            public string eventName;
            [SerializeField]
            public PlayableAction action;
        }

        /// <summary>
        /// Only items whose eventName equals one of the two key constants can ever be invoked from
        /// this class.
        /// </summary>
        public List<PlayableActionItem> m_ActionList = new List<PlayableActionItem>();
        protected ILuaEventEmitter m_Emitter;

        public void OnBehaviourPlay(string actionName)
        {
            TriggerEvent(kOnBehaviourPlay, actionName);
            Notify(kOnBehaviourPlay, actionName);
        }

        public void OnBehaviourPause(string actionName)
        {
            TriggerEvent(kOnBehaviourPause, actionName);
            Notify(kOnBehaviourPause, actionName);
        }

        protected void TriggerEvent(string eventName, string actionName)
        {
            // Only the first item matching both event name and action name is invoked. Later
            // duplicates are ignored, and no match does nothing.
            var action = m_ActionList.Find((x) => {
                return x.eventName == eventName && x.actionName == actionName;
            });

            if (action != null && action.action != null) {
                action.action.Invoke();
            }
        }

        /// <summary>
        /// The emitter is created on first access, and only AddListener makes that access, so
        /// removals and Notify before any listener is added do nothing.
        /// </summary>
        public virtual ILuaEventEmitter Emitter
        {
            get
            {
                if (m_Emitter == null) {
                    m_Emitter = new LuaEventEmitter<LuaEventListener>();
                }
                return m_Emitter;
            }
        }

        public virtual void AddListener(string key, LuaInterface.LuaFunction luaFunc, LuaInterface.LuaTable luaTable)
        {
            Emitter.AddListener(key, luaFunc, luaTable);
        }

        public virtual void RemoveListener(string key, LuaInterface.LuaFunction luaFunc, LuaInterface.LuaTable luaTable)
        {
            if (m_Emitter != null) {
                m_Emitter.RemoveListener(key, luaFunc, luaTable);
            }
        }

        public virtual void RemoveAllListeners(LuaInterface.LuaTable luaTable)
        {
            if (m_Emitter != null) {
                m_Emitter.RemoveAllListeners(luaTable);
            }
        }

        public virtual void RemoveAllListeners(string key)
        {
            if (m_Emitter != null) {
                m_Emitter.RemoveAllListeners(key);
            }
        }

        public virtual void ClearListeners()
        {
            if (m_Emitter != null) {
                m_Emitter.Clear();
            }
        }

        /// <summary>
        /// When called from this class, the key is kOnBehaviourPlay or kOnBehaviourPause and the
        /// action name is the only argument.
        /// </summary>
        public virtual void Notify(string key, params object[] args)
        {
            if (m_Emitter != null) {
                m_Emitter.Notify(key, args);
            }
        }
    }
}
