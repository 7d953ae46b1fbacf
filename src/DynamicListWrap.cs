/*
 * Exposes DynamicList to Lua as a class under System.Object. New wraps an existing C# IList, Get
 * reads by index, Add appends, and Count is a property. The callbacks follow the same pattern as
 * the other wraps: read and check the stack, call the object, then push the results and return
 * their count.
 */
using System;
using LuaInterface;

public class DynamicListWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(DynamicList), typeof(System.Object));
		L.RegFunction("Get", Get);
		L.RegFunction("Add", Add);
		L.RegFunction("New", _CreateDynamicList);
		L.RegFunction("__tostring", ToLua.op_ToString);
		// Count is given a getter and a null setter, so it can be read from Lua but not assigned.
		L.RegVar("Count", get_Count, null);
		L.EndClass();
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int _CreateDynamicList(IntPtr L)
	{
		try
		{
			int count = LuaDLL.lua_gettop(L);

			// New needs exactly one argument, which CheckObject must accept as a C# IList; any
			// other argument count raises the ctor error.
			if (count == 1)
			{
				System.Collections.IList arg0 = (System.Collections.IList)ToLua.CheckObject<System.Collections.IList>(L, 1);
				DynamicList obj = new DynamicList(arg0);
				ToLua.PushObject(L, obj);
				return 1;
			}
			else
			{
				return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: DynamicList.New");
			}
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int Get(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			DynamicList obj = (DynamicList)ToLua.CheckObject<DynamicList>(L, 1);
			// The Lua number is truncated toward zero by the int cast, so Get(2.7) passes 2. The
			// index goes to DynamicList.Get unchanged, with no 1-based shift.
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			object o = obj.Get(arg0);
			ToLua.Push(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int Add(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			DynamicList obj = (DynamicList)ToLua.CheckObject<DynamicList>(L, 1);
			object arg0 = ToLua.ToObject(L, 2);
			obj.Add(arg0);
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Count(IntPtr L)
	{
		// o is declared outside the try so the catch can pass it to toluaL_exception together with
		// the nil-value message.
		object o = null;

		try
		{
			// The receiver is read with ToObject and a cast, not CheckObject. On a nil receiver o
			// stays null, obj.Count throws, and the catch reports it.
			o = ToLua.ToObject(L, 1);
			DynamicList obj = (DynamicList)o;
			int ret = obj.Count;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index Count on a nil value");
		}
	}
}
