/*
 * Registers the Vectrosity Joins enum with Lua. Register builds an enum table whose Fill, Weld and
 * None entries call getters that push the matching value, then publishes Check and Push delegates
 * for generic marshalling.
 */
using System;
using UnityEngine;
using LuaInterface;
using Vectrosity;

public class Vectrosity_JoinsWrap
{
	public static void Register(LuaState L)
	{
		L.BeginEnum(typeof(Joins));
		L.RegVar("Fill", get_Fill, null);
		L.RegVar("Weld", get_Weld, null);
		L.RegVar("None", get_None, null);
		L.RegFunction("IntToEnum", IntToEnum);
		L.EndEnum();
		TypeTraits<Vectrosity.Joins>.Check = CheckType;
		StackTraits<Vectrosity.Joins>.Push = Push;
	}

	static void Push(IntPtr L, Vectrosity.Joins arg)
	{
		ToLua.Push(L, arg);
	}

	static bool CheckType(IntPtr L, int pos)
	{
		return TypeChecker.CheckEnumType(typeof(Joins), L, pos);
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Fill(IntPtr L)
	{
		ToLua.Push(L, Vectrosity.Joins.Fill);
		// The return value tells Lua how many results were pushed, here the single enum value.
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Weld(IntPtr L)
	{
		ToLua.Push(L, Vectrosity.Joins.Weld);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_None(IntPtr L)
	{
		ToLua.Push(L, Vectrosity.Joins.None);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int IntToEnum(IntPtr L)
	{
		// The Lua number is read as a double and the int cast truncates toward zero, so 1.9
		// becomes 1.
		int arg0 = (int)LuaDLL.lua_tonumber(L, 1);
		Vectrosity.Joins o = (Vectrosity.Joins)arg0;
		ToLua.Push(L, o);
		return 1;
	}
}
