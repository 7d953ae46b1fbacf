/*
 * Exposes AssetUpdateModuleOperation to Lua through ToLua. Register declares the class in the Lua
 * state with AssetUpdateOperation as its base and binds New and __tostring. The New callback picks
 * a C# constructor overload from the number of Lua arguments.
 */
using System;
using LuaInterface;

public class Zenlarel_OldEnglish_AssetUpdateModuleOperationWrap
{
	public static void Register(LuaState L)
	{
		// Naming AssetUpdateOperation as the base lets Lua lookups fall through to that class's
		// registered members.
		L.BeginClass(typeof(Zenlarel.OldEnglish.AssetUpdateModuleOperation), typeof(Zenlarel.OldEnglish.AssetUpdateOperation));
		L.RegFunction("New", _CreateZenlarel_OldEnglish_AssetUpdateModuleOperation);
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.EndClass();
	}

	/// <summary>
	/// Marks the method as a native callback so Lua can invoke it under ahead-of-time compilation.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int _CreateZenlarel_OldEnglish_AssetUpdateModuleOperation(IntPtr L)
	{
		try
		{
			// The number of values on the Lua stack picks the overload: New("a", "b") gives 2, so
			// the two-string constructor runs.
			int count = LuaDLL.lua_gettop(L);

			if (count == 2)
			{
				// CheckString raises a Lua error if the argument is not a string.
				System.String arg0 = ToLua.CheckString(L, 1);
				System.String arg1 = ToLua.CheckString(L, 2);
				Zenlarel.OldEnglish.AssetUpdateModuleOperation obj = new Zenlarel.OldEnglish.AssetUpdateModuleOperation(arg0, arg1);
				ToLua.PushObject(L, obj);
				// Returning 1 tells Lua that one value, the new object, was pushed.
				return 1;
			}
			else if (count == 3)
			{
				System.String arg0 = ToLua.CheckString(L, 1);
				System.String arg1 = ToLua.CheckString(L, 2);
				System.String arg2 = ToLua.CheckString(L, 3);
				Zenlarel.OldEnglish.AssetUpdateModuleOperation obj = new Zenlarel.OldEnglish.AssetUpdateModuleOperation(arg0, arg1, arg2);
				ToLua.PushObject(L, obj);
				return 1;
			}
			else if (count == 4)
			{
				System.String arg0 = ToLua.CheckString(L, 1);
				System.String arg1 = ToLua.CheckString(L, 2);
				System.String arg2 = ToLua.CheckString(L, 3);
				System.String arg3 = ToLua.CheckString(L, 4);
				Zenlarel.OldEnglish.AssetUpdateModuleOperation obj = new Zenlarel.OldEnglish.AssetUpdateModuleOperation(arg0, arg1, arg2, arg3);
				ToLua.PushObject(L, obj);
				return 1;
			}
			else if (count == 5)
			{
				System.String arg0 = ToLua.CheckString(L, 1);
				System.String arg1 = ToLua.CheckString(L, 2);
				System.String arg2 = ToLua.CheckString(L, 3);
				System.String arg3 = ToLua.CheckString(L, 4);
				System.String arg4 = ToLua.CheckString(L, 5);
				Zenlarel.OldEnglish.AssetUpdateModuleOperation obj = new Zenlarel.OldEnglish.AssetUpdateModuleOperation(arg0, arg1, arg2, arg3, arg4);
				ToLua.PushObject(L, obj);
				return 1;
			}
			else if (count == 6)
			{
				System.String arg0 = ToLua.CheckString(L, 1);
				System.String arg1 = ToLua.CheckString(L, 2);
				System.String arg2 = ToLua.CheckString(L, 3);
				System.String arg3 = ToLua.CheckString(L, 4);
				System.String arg4 = ToLua.CheckString(L, 5);
				// Only the six-argument form takes a non-string: its last argument must be a
				// boolean.
				System.Boolean arg5 = LuaDLL.luaL_checkboolean(L, 6);
				Zenlarel.OldEnglish.AssetUpdateModuleOperation obj = new Zenlarel.OldEnglish.AssetUpdateModuleOperation(arg0, arg1, arg2, arg3, arg4, arg5);
				ToLua.PushObject(L, obj);
				return 1;
			}
			// Counts of 0, 1 or more than 6 fall through to here and raise a Lua error.
			return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: Zenlarel.OldEnglish.AssetUpdateModuleOperation.New");
		}
		catch (Exception e)
		{
			// Any C# exception is turned into a Lua error instead of crossing the native boundary.
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
