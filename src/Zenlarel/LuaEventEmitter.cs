/*
 * Keeps Lua callbacks grouped by string key and calls every callback registered under a key when
 * Notify is given that key. Each listener pairs a Lua function with an optional Lua table, and
 * that table is pushed as the first argument, so the function runs like a method of the table.
 * When a listener has no table, the removal methods and Clear dispose its function; functions
 * bound to a table are only dereferenced. The bulk removers also null each listener's fields, so a
 * Notify that is already walking a snapshot skips those listeners.
 */
using System.Collections.Generic;
using LuaInterface;
using UnityEngine;

namespace Zenlarel {
    /// <summary>
    /// lua事件发射器：用于派发监听lua事件
    /// </summary>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
	public class LuaEventEmitter<T> : ILuaEventEmitter where T : LuaEventListener, new() { 
		/// <summary>
		/// Maps each key to its listeners in the order they were added. AddListener creates an
		/// entry on first use, and the removers delete an entry once its list is empty.
		/// </summary>
		protected Dictionary<string, List<T>> m_Listeners = new Dictionary<string, List<T>>();

        /// <summary>
        /// Adds the listener.
        /// </summary>
        /// <returns><c>true</c>, if listener was added, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="luaFunc">Lua func.</param>
        /// <param name="luaTable">Lua table.</param>
		public bool AddListener(string key, LuaFunction luaFunc, LuaTable luaTable) {
            // An empty key is rejected before anything is stored, so no empty-string entry can
            // appear in m_Listeners.
            if (string.IsNullOrEmpty(key)) {
                return false;
            }
            if (luaFunc == null) {
                string luaTableName = "null";
                // The table's "__name__" value only labels the error log. A value that is not a
                // string leaves the label null.
                if (luaTable != null && luaTable["__name__"] != null) {
                    luaTableName = luaTable["__name__"] as string;
                }
                Debug.LogError("[LuaEventEmitter] AddListener: add null listener in lua table " + luaTableName);
                return false;
            }
            // 判断当前监听字典中是否已经存在监听对象，如果不存在则新建一个队列，如果存在则什么都不做。
            List<T> _list;
            if (!m_Listeners.TryGetValue(key, out _list)) {
            	_list = new List<T>();
				m_Listeners.Add(key, _list);
			}

            // 将监听对象添加到当前监听队列中
        	T existingRef = _list.Find(x => { return x.luaTable == luaTable && x.luaFunc == luaFunc; });
        	// A pair counts as a duplicate only when both the table and the function match by ==.
        	// The same function can therefore be registered once per table, and once more with no
        	// table.
        	if(existingRef != null) {
        		return false;
        	}
        	T newRef = new T();
        	newRef.luaFunc = luaFunc;
        	newRef.luaTable = luaTable;
        	_list.Add(newRef);

            return true;
        }

        /// <summary>
        /// 移除监听对象
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="luaFunc">Lua func.</param>
        /// <param name="luaTable">Lua table.</param>
        public void RemoveListener(string key, LuaFunction luaFunc, LuaTable luaTable) {
            // Only the first listener that matches both the function and the table is removed,
            // because the loop breaks after it.
            if (string.IsNullOrEmpty(key)) {
                return;
            }
            List<T> _list;
            if (!m_Listeners.TryGetValue(key, out _list)) {
                return;
            }

            for (var i = 0; i < _list.Count; i++) {
                if (_list[i].luaFunc == luaFunc && _list[i].luaTable == luaTable) {
                    // With no table, the luaFunc argument is disposed before the entry is dropped;
                    // the removed listener's own fields are left as they were.
                    if (_list[i].luaTable == null) {
                        SafeRelease(ref luaFunc);
                    }
                    _list.RemoveAt(i);
                    break;
                }
            }
            if (_list.Count <= 0) {
                m_Listeners.Remove(key);
            }
        }

        /// <summary>
        /// 移除lua表格所有的监听对象
        /// </summary>
        /// <param name="luaTable">Lua table.</param>
        public void RemoveAllListeners(LuaTable luaTable) {
            // Keys are copied first because calling m_Listeners.Remove while enumerating its own
            // Keys would throw.
            List<string> keys = new List<string>(m_Listeners.Keys);
            for (var k = keys.Count - 1; k >= 0; k--) {
                var key = keys[k];
                var _list = m_Listeners[key];
                // Walking backwards means RemoveAt only shifts entries already visited. Passing
                // null as luaTable removes every table-less listener and disposes its function.
                for (var i = _list.Count - 1; i >= 0; i--) {
                    if (_list[i].luaTable == luaTable) {
                        if (_list[i].luaTable == null) {
                            // Passing the field by ref lets SafeRelease set the listener's luaFunc
                            // to null after disposing it.
                            SafeRelease(ref _list[i].luaFunc);
                        }
                        _list.RemoveAt(i);
                    }
                }
                if (_list.Count <= 0) {
                    m_Listeners.Remove(key);
                }
            }
        }

        /// <summary>
        /// 移除某key的所有监听对象
        /// </summary>
        /// <param name="key">Key.</param>
        public void RemoveAllListeners(string key) {
            List<T> _list;
            if (!m_Listeners.TryGetValue(key, out _list)) {
                return;
            }

            // The fields are nulled instead of editing the list, so a snapshot held by a running
            // Notify still holds these objects but skips them.
            for (var i = 0; i < _list.Count; i++) {
                if (_list[i].luaTable == null) {
                    SafeRelease(ref _list[i].luaFunc);
                }
                _list[i].luaTable = null;
                _list[i].luaFunc = null;
            }
            m_Listeners.Remove(key);
        }
			
        /// <summary>
        /// 清空所有监听对象
        /// </summary>
        public void Clear() {
            List<string> keys = new List<string>(m_Listeners.Keys);
            for (var k = 0; k < keys.Count; k++) {
                var key = keys[k];
                // 当表格不存在，则释放对应的函数引用
                var _list = m_Listeners[key];
                // Applies the same release rule as RemoveAllListeners(string) to every key, and
                // the dictionary is emptied afterwards.
                for (var i = 0; i < _list.Count; i++) {
                    if (_list[i].luaTable == null) {
                        SafeRelease(ref _list[i].luaFunc);
                    }
                    _list[i].luaTable = null;
                    _list[i].luaFunc = null;
                }
            }
            m_Listeners.Clear();
        }
			
        /// <summary>
        /// 派发事件
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="args">Arguments.</param>
		public void Notify(string key, params object[] args) {
            if (string.IsNullOrEmpty(key)) {
                return;
            }
            List<T> _list;
            if (!m_Listeners.TryGetValue(key, out _list)) {
                return;
            }
            // Iterating a copy leaves callbacks free to add or remove listeners for the same key.
            // A listener added during this call is first reached by the next Notify.
            List<T> _snapshot = new List<T>();
            for (var i = 0; i < _list.Count; i++) {
                _snapshot.Add(_list[i]);
            }
            for (var i = 0; i < _snapshot.Count; i++) {
                var luaFunc = _snapshot[i].luaFunc;
                var luaTable = _snapshot[i].luaTable;
                // A listener removed by key or cleared during this dispatch has its fields nulled.
                if (luaFunc == null) {
                    continue;
                }
                // The push order gives the Lua side (table, args...). For example, Notify("hp",
                // 10, "x") on a listener with table t calls f(t, 10, "x"); without a table the
                // call is f(10, "x").
                luaFunc.BeginPCall();
                // 如果存在表格，则将表格压栈
                if (luaTable != null) {
                    luaFunc.Push(luaTable);
                }
                // 将参数列表逐一压栈
                for (int j = 0; j < args.Length; j++) {
                    luaFunc.Push(args[j]);
                }
                luaFunc.PCall();
                luaFunc.EndPCall();
            }
        }

        /// <summary>
        /// 安全删除函数回调对象
        /// </summary>
        /// <param name="func">Func.</param>
        protected void SafeRelease(ref LuaFunction func) {
            // Disposes the function and clears the caller's variable through ref. A null reference
            // is left untouched.
            if (func != null) {
                func.Dispose();
                func = null;
            }
        }
	}
}
