/*
 * Exposes the Vectrosity EndCap enum to Lua as a table of named values plus an IntToEnum
 * converter. Register must run on the LuaState before scripts use the enum. It also installs the
 * CheckType and Push delegates that generic tolua marshalling uses to check and push EndCap
 * values.
 */
using System;
using UnityEngine;
using LuaInterface;
using Vectrosity;

public class Vectrosity_EndCapWrap
{
	public static void Register(LuaState L)
	{
		L.BeginEnum(typeof(EndCap));
		// Passing null as the setter makes each name read-only from Lua.
		L.RegVar("Front", get_Front, null);
		L.RegVar("Both", get_Both, null);
		L.RegVar("Mirror", get_Mirror, null);
		L.RegVar("Back", get_Back, null);
		L.RegVar("None", get_None, null);
		L.RegFunction("IntToEnum", IntToEnum);
		L.EndEnum();
		// Filling these generic trait slots lets code outside this class type-check and push
		// EndCap without knowing about this wrapper.
		TypeTraits<Vectrosity.EndCap>.Check = CheckType;
		StackTraits<Vectrosity.EndCap>.Push = Push;
	}

	static void Push(IntPtr L, Vectrosity.EndCap arg)
	{
		ToLua.Push(L, arg);
	}

	static bool CheckType(IntPtr L, int pos)
	{
		return TypeChecker.CheckEnumType(typeof(EndCap), L, pos);
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Front(IntPtr L)
	{
		ToLua.Push(L, Vectrosity.EndCap.Front);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Both(IntPtr L)
	{
		ToLua.Push(L, Vectrosity.EndCap.Both);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Mirror(IntPtr L)
	{
		ToLua.Push(L, Vectrosity.EndCap.Mirror);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Back(IntPtr L)
	{
		ToLua.Push(L, Vectrosity.EndCap.Back);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_None(IntPtr L)
	{
		ToLua.Push(L, Vectrosity.EndCap.None);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int IntToEnum(IntPtr L)
	{
		int arg0 = (int)LuaDLL.lua_tonumber(L, 1);
		Vectrosity.EndCap o = (Vectrosity.EndCap)arg0;
		ToLua.Push(L, o);
		return 1;
	}
}
