/*
 * Holds one Lua callback: the function and the optional table passed as self.
 */
using LuaInterface;

namespace Zenlarel {
    public class LuaEventListener {
        public LuaFunction luaFunc;
        public LuaTable luaTable;
    }
}
