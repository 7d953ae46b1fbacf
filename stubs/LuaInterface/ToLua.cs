// Stand-in for tolua's LuaDLL, ToLua, TypeChecker, TypeTraits and StackTraits: reading and
// pushing values on the Lua stack, argument checks that fail with a Lua error naming the function.
using System;
using KeraLua;

namespace LuaInterface
{
    /// <summary>
    /// Every call rebuilds the KeraLua state from the pointer, so these classes keep no state of
    /// their own beyond what LuaState holds. Push chooses by runtime type: nil, strings and
    /// booleans go directly, references push themselves, and enums and other objects go to
    /// LuaState.PushObject. The integral, floating and decimal types go through lua_pushnumber.
    /// ToObject turns each table or function it reads into a new registry reference. The Check
    /// methods take nil as null, except for numbers and booleans, and otherwise throw the
    /// LuaException from ArgError, which names the position, LuaState.s_Function and the Lua type
    /// or, for userdata, the C# type found; TypeChecker.Fits tests without throwing, stricter for
    /// strings (a number does not fit), and backs TypeTraits.Check.
    /// </summary>
    public static class LuaDLL
    {
        public static int lua_gettop(IntPtr L) { return Lua.FromIntPtr(L).GetTop(); }

        public static double lua_tonumber(IntPtr L, int idx) { return Lua.FromIntPtr(L).ToNumber(idx); }

        public static bool lua_toboolean(IntPtr L, int idx) { return Lua.FromIntPtr(L).ToBoolean(idx); }

        /// <summary>A whole number goes in as a Lua integer, so it prints without ".0".</summary>
        public static void lua_pushnumber(IntPtr L, double number)
        {
            Lua l = Lua.FromIntPtr(L);
            // The Lua C API's own lua_pushnumber always pushes a float, so here a value can reach
            // Lua as an integer where the library would give a float.
            if (Math.Floor(number) == number && Math.Abs(number) < 9.0e15) l.PushInteger((long)number);
            else l.PushNumber(number);
        }

        public static void lua_pushstring(IntPtr L, string str)
        {
            Lua l = Lua.FromIntPtr(L);
            if (str == null) l.PushNil(); else l.PushString(str);
        }

        public static void lua_pushboolean(IntPtr L, bool value) { Lua.FromIntPtr(L).PushBoolean(value); }

        public static double luaL_checknumber(IntPtr L, int stackPos)
        {
            Lua l = Lua.FromIntPtr(L);
            if (!l.IsNumber(stackPos)) throw ToLua.ArgError(L, stackPos, "number");
            return l.ToNumber(stackPos);
        }

        public static bool luaL_checkboolean(IntPtr L, int stackPos)
        {
            Lua l = Lua.FromIntPtr(L);
            if (!l.IsBoolean(stackPos)) throw ToLua.ArgError(L, stackPos, "boolean");
            return l.ToBoolean(stackPos);
        }

        /// <summary>Raises a Lua error with the message; the call does not return normally.</summary>
        public static int luaL_throw(IntPtr L, string message) { throw new LuaException(message); }

        /// <summary>Turns an exception into the Lua error of the running function.</summary>
        public static int toluaL_exception(IntPtr L, Exception e)
        {
            LuaState.Get(L).PushError(Lua.FromIntPtr(L), e is LuaException ? e.Message : e.GetType().Name + ": " + e.Message);
            return 2;
        }

        /// <summary>As above; with a nil object the message says so.</summary>
        public static int toluaL_exception(IntPtr L, Exception e, object o, string msg)
        {
            return toluaL_exception(L, o == null ? new LuaException(msg) : e);
        }
    }

    public static class ToLua
    {
        internal static LuaException ArgError(IntPtr L, int pos, string expected)
        {
            Lua l = Lua.FromIntPtr(L);
            object o = LuaState.Get(L).ToObject(l, pos);
            string got = o != null && l.IsUserData(pos) ? o.GetType().FullName : l.TypeName(pos);
            return new LuaException(string.Format("bad argument #{0} to '{1}' ({2} expected, got {3})", pos, LuaState.s_Function, expected, got));
        }

        public static void CheckArgsCount(IntPtr L, int count)
        {
            int c = LuaDLL.lua_gettop(L);
            if (c != count)
                throw new LuaException(string.Format("no overload for method '{0}' takes '{1}' arguments", LuaState.s_Function, c));
        }

        public static void Push(IntPtr L, object obj)
        {
            Lua l = Lua.FromIntPtr(L);
            switch (obj)
            {
                case null: l.PushNil(); break;
                case string s: l.PushString(s); break;
                case bool b: l.PushBoolean(b); break;
                case LuaBaseRef r: r.PushTo(l); break;
                case Enum e: LuaState.Get(L).PushObject(l, e); break;
                case IConvertible c when c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal:
                    LuaDLL.lua_pushnumber(L, c.ToDouble(null));
                    break;
                default: LuaState.Get(L).PushObject(l, obj); break;
            }
        }

        public static void Push(IntPtr L, Enum e) { Push(L, (object)e); }

        public static void Push(IntPtr L, LuaBaseRef lbr) { Push(L, (object)lbr); }

        public static void PushObject(IntPtr L, object o) { Push(L, o); }

        public static void PushSealed<T>(IntPtr L, T o) { Push(L, o); }

        /// <summary>A Lua value as C#: numbers as double, tables and functions as references.</summary>
        public static object ToObject(IntPtr L, int stackPos)
        {
            Lua l = Lua.FromIntPtr(L);
            switch (l.Type(stackPos))
            {
                case LuaType.Boolean: return l.ToBoolean(stackPos);
                case LuaType.Number: return l.ToNumber(stackPos);
                case LuaType.String: return l.ToString(stackPos, false);
                case LuaType.Table: return new LuaTable(Ref(l, stackPos), LuaState.Get(L));
                case LuaType.Function: return new LuaFunction(Ref(l, stackPos), LuaState.Get(L));
                case LuaType.UserData: return LuaState.Get(L).ToObject(l, stackPos);
                default: return null;
            }
        }

        static int Ref(Lua l, int stackPos)
        {
            l.PushCopy(stackPos);
            return l.Ref(LuaRegistry.Index);
        }

        public static string ToString(IntPtr L, int stackPos)
        {
            Lua l = Lua.FromIntPtr(L);
            return l.IsStringOrNumber(stackPos) ? l.ToString(stackPos, false) : null;
        }

        public static LuaFunction ToLuaFunction(IntPtr L, int stackPos)
        {
            return Lua.FromIntPtr(L).IsFunction(stackPos) ? (LuaFunction)ToObject(L, stackPos) : null;
        }

        public static object CheckObject(IntPtr L, int stackPos, Type type)
        {
            Lua l = Lua.FromIntPtr(L);
            if (l.IsNil(stackPos)) return null;
            object o = l.IsUserData(stackPos) ? LuaState.Get(L).ToObject(l, stackPos) : null;
            if (o == null || !type.IsInstanceOfType(o)) throw ArgError(L, stackPos, type.FullName);
            return o;
        }

        public static object CheckObject<T>(IntPtr L, int stackPos) { return CheckObject(L, stackPos, typeof(T)); }

        public static string CheckString(IntPtr L, int stackPos)
        {
            Lua l = Lua.FromIntPtr(L);
            if (l.IsNil(stackPos)) return null;
            if (!l.IsStringOrNumber(stackPos)) throw ArgError(L, stackPos, "string");
            return l.ToString(stackPos, false);
        }

        public static LuaFunction CheckLuaFunction(IntPtr L, int stackPos)
        {
            Lua l = Lua.FromIntPtr(L);
            if (l.IsNil(stackPos)) return null;
            if (!l.IsFunction(stackPos)) throw ArgError(L, stackPos, "function");
            return (LuaFunction)ToObject(L, stackPos);
        }

        public static LuaTable CheckLuaTable(IntPtr L, int stackPos)
        {
            Lua l = Lua.FromIntPtr(L);
            if (l.IsNil(stackPos)) return null;
            if (!l.IsTable(stackPos)) throw ArgError(L, stackPos, "table");
            return (LuaTable)ToObject(L, stackPos);
        }

        public static Type CheckMonoType(IntPtr L, int stackPos) { return (Type)CheckObject(L, stackPos, typeof(Type)); }

        /// <summary>__tostring of a C# object.</summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int op_ToString(IntPtr L)
        {
            object o = ToObject(L, 1);
            LuaDLL.lua_pushstring(L, o == null ? "null" : o.ToString());
            return 1;
        }
    }

    public static class TypeChecker
    {
        public static bool CheckEnumType(Type type, IntPtr L, int pos)
        {
            Lua l = Lua.FromIntPtr(L);
            return l.IsUserData(pos) && type.IsInstanceOfType(LuaState.Get(L).ToObject(l, pos));
        }

        /// <summary>Whether the values from pos on can be taken as T1, T2.</summary>
        public static bool CheckTypes<T1, T2>(IntPtr L, int pos)
        {
            return Fits(typeof(T1), L, pos) && Fits(typeof(T2), L, pos + 1);
        }

        internal static bool Fits(Type t, IntPtr L, int pos)
        {
            Lua l = Lua.FromIntPtr(L);
            LuaType lt = l.Type(pos);
            if (t == typeof(bool)) return lt == LuaType.Boolean;
            if (t == typeof(string)) return lt == LuaType.String || lt == LuaType.Nil;
            if (t.IsPrimitive) return lt == LuaType.Number;
            if (t == typeof(LuaFunction)) return lt == LuaType.Function || lt == LuaType.Nil;
            if (t == typeof(LuaTable)) return lt == LuaType.Table || lt == LuaType.Nil;
            if (lt == LuaType.Nil) return !t.IsValueType;
            return lt == LuaType.UserData && t.IsInstanceOfType(LuaState.Get(L).ToObject(l, pos));
        }
    }

    public static class TypeTraits<T>
    {
        public static Func<IntPtr, int, bool> Check = (L, pos) => TypeChecker.Fits(typeof(T), L, pos);
    }

    public static class StackTraits<T>
    {
        public static Action<IntPtr, T> Push = (L, o) => ToLua.Push(L, o);
    }
}
