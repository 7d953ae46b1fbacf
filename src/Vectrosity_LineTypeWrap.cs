/*
 * Gives Lua scripts access to the Vectrosity LineType enum. Register opens an enum table, adds
 * read-only Continuous, Discrete and Points entries and IntToEnum, closes the table, then sets the
 * TypeTraits and StackTraits delegates.
 */
using System;
using UnityEngine;
using LuaInterface;
using Vectrosity;

public class Vectrosity_LineTypeWrap
{
	public static void Register(LuaState L)
	{
		L.BeginEnum(typeof(LineType));
		L.RegVar("Continuous", get_Continuous, null);
		L.RegVar("Discrete", get_Discrete, null);
		L.RegVar("Points", get_Points, null);
		L.RegFunction("IntToEnum", IntToEnum);
		// All the entries are added between BeginEnum and EndEnum, which bracket the table being
		// built.
		L.EndEnum();
		TypeTraits<Vectrosity.LineType>.Check = CheckType;
		StackTraits<Vectrosity.LineType>.Push = Push;
	}

	static void Push(IntPtr L, Vectrosity.LineType arg)
	{
		ToLua.Push(L, arg);
	}

	static bool CheckType(IntPtr L, int pos)
	{
		return TypeChecker.CheckEnumType(typeof(LineType), L, pos);
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Continuous(IntPtr L)
	{
		ToLua.Push(L, Vectrosity.LineType.Continuous);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Discrete(IntPtr L)
	{
		ToLua.Push(L, Vectrosity.LineType.Discrete);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Points(IntPtr L)
	{
		ToLua.Push(L, Vectrosity.LineType.Points);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int IntToEnum(IntPtr L)
	{
		int arg0 = (int)LuaDLL.lua_tonumber(L, 1);
		// C# accepts any int in this cast, so a number matching none of the three names still
		// yields a LineType.
		Vectrosity.LineType o = (Vectrosity.LineType)arg0;
		ToLua.Push(L, o);
		return 1;
	}
}
