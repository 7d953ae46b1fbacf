using LuaInterface;

namespace Zenlarel {
    /// <summary>
    /// A registry of Lua listeners by event key; LuaEventEmitter is the implementation.
    /// </summary>
    public interface ILuaEventEmitter {
        bool AddListener(string key, LuaFunction luaFunc, LuaTable luaTable);
        void RemoveListener(string key, LuaFunction luaFunc, LuaTable luaTable);
        void RemoveAllListeners(LuaTable luaTable);
        void RemoveAllListeners(string key);
        void Clear();
        void Notify(string key, params object[] args);
    }
}
