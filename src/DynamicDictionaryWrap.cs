/*
 * Exposes DynamicDictionary to Lua through tolua's class registration. Each callback reads its
 * arguments from the Lua stack, with slot 1 holding the dictionary, and calls the C# object. It
 * then returns the number of values it pushed back. A C# exception thrown inside a callback is
 * handed to toluaL_exception instead of escaping into Lua.
 */
using System;
using LuaInterface;

public class DynamicDictionaryWrap
{
	public static void Register(LuaState L)
	{
		// The class is registered with System.Object as its base, so Lua looks up a member it
		// cannot find here on the object class.
		L.BeginClass(typeof(DynamicDictionary), typeof(System.Object));
		L.RegFunction("set", set);
		L.RegFunction("get", get);
		L.RegFunction("New", _CreateDynamicDictionary);
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.EndClass();
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int _CreateDynamicDictionary(IntPtr L)
	{
		try
		{
			int count = LuaDLL.lua_gettop(L);

			// Only a call with no arguments builds a dictionary; DynamicDictionary.New(x) raises
			// the error below instead.
			if (count == 0)
			{
				DynamicDictionary obj = new DynamicDictionary();
				ToLua.PushObject(L, obj);
				return 1;
			}
			else
			{
				return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: DynamicDictionary.New");
			}
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 3);
			DynamicDictionary obj = (DynamicDictionary)ToLua.CheckObject<DynamicDictionary>(L, 1);
			string arg0 = ToLua.CheckString(L, 2);
			// The value is read with ToObject rather than a Check call, so set takes a value of
			// any Lua type without a type check, while the key must be a string.
			object arg1 = ToLua.ToObject(L, 3);
			obj.set(arg0, arg1);
			// Returns 0 because set pushes no result back to Lua.
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			DynamicDictionary obj = (DynamicDictionary)ToLua.CheckObject<DynamicDictionary>(L, 1);
			string arg0 = ToLua.CheckString(L, 2);
			object o = obj.get(arg0);
			ToLua.Push(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
