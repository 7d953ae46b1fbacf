/*
 * Exposes the LuaBehaviour component to Lua through tolua, as a class that derives from
 * MonoBehaviour. Register is called once with a LuaState and binds each Lua name to a static
 * callback. Each callback reads its arguments from the Lua stack and forwards them to the
 * LuaBehaviour instance. It returns how many values it pushed back, or turns a thrown exception
 * into a Lua error through toluaL_exception.
 */
using System;
using LuaInterface;
using UnityEngine;

public class LuaBehaviourWrap
{
	public LuaBehaviourWrap()
	{
	}

	/// <summary>
	/// Every RegFunction and RegVar call must sit between BeginClass and EndClass, so they attach
	/// to the LuaBehaviour class table rather than to whatever class is open.
	/// </summary>
	public static void Register(LuaInterface.LuaState L)
	{
		// Passing MonoBehaviour as the base type lets Lua look up members of the base class that
		// this wrapper does not register.
		L.BeginClass(typeof(LuaBehaviour), typeof(MonoBehaviour), null);
		L.RegFunction("Initialize", new LuaInterface.LuaCSFunction(Initialize));
		L.RegFunction("Subscribe", new LuaInterface.LuaCSFunction(Subscribe));
		L.RegFunction("Unsubscribe", new LuaInterface.LuaCSFunction(Unsubscribe));
		L.RegFunction("Notify", new LuaInterface.LuaCSFunction(Notify));
		L.RegFunction("getLuaTable", new LuaInterface.LuaCSFunction(getLuaTable));
		// Binding op_Equality to the __eq metamethod makes Lua's == compare two wrapped objects
		// with Unity's equality rather than by userdata identity.
		L.RegFunction("__eq", new LuaInterface.LuaCSFunction(op_Equality));
		L.RegFunction("__tostring", new LuaInterface.LuaCSFunction(ToLua.op_ToString));
		
		L.RegVar("behaviourName", new LuaInterface.LuaCSFunction(get_behaviourName), new LuaInterface.LuaCSFunction(set_behaviourName));
		// The null setter makes LuaTable read-only from Lua.
		L.RegVar("LuaTable", new LuaInterface.LuaCSFunction(get_LuaTable), null);
		L.RegVar("UsingOnEnable", new LuaInterface.LuaCSFunction(get_UsingOnEnable), new LuaInterface.LuaCSFunction(set_UsingOnEnable));
		L.RegVar("UsingOnDisable", new LuaInterface.LuaCSFunction(get_UsingOnDisable), new LuaInterface.LuaCSFunction(set_UsingOnDisable));
		L.EndClass();
	}

	/// <summary>
	/// This attribute marks the static method as callable from native code, which ahead-of-time
	/// compiled Unity builds need for Lua callbacks.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Initialize(IntPtr l)
	{
		try
		{
			// Slot 1 holds the instance, because Lua's colon call obj:Initialize(t) passes obj
			// first, so two slots means one real argument.
			ToLua.CheckArgsCount(l, 2);
			LuaBehaviour self = (LuaBehaviour)ToLua.CheckObject<LuaBehaviour>(l, 1);
			LuaInterface.LuaTable arg0 = ToLua.CheckLuaTable(l, 2);
			self.Initialize(arg0);
			// Returning 0 tells Lua that no results were pushed.
			return 0;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Subscribe(IntPtr l)
	{
		try
		{
			// The four slots are self, a string, a GameObject and a Lua function. Any other count
			// raises a Lua error before anything is read.
			ToLua.CheckArgsCount(l, 4);
			LuaBehaviour self = (LuaBehaviour)ToLua.CheckObject<LuaBehaviour>(l, 1);
			System.String arg0 = ToLua.CheckString(l, 2);
			// The non-generic CheckObject checks the value in slot 3 against the GameObject type.
			UnityEngine.GameObject arg1 = (UnityEngine.GameObject)ToLua.CheckObject(l, 3, typeof(UnityEngine.GameObject));
			LuaInterface.LuaFunction arg2 = ToLua.CheckLuaFunction(l, 4);
			self.Subscribe(arg0, arg1, arg2);
			return 0;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Unsubscribe(IntPtr l)
	{
		try
		{
			// Same slots as Subscribe without the function, so the count is 3.
			ToLua.CheckArgsCount(l, 3);
			LuaBehaviour self = (LuaBehaviour)ToLua.CheckObject<LuaBehaviour>(l, 1);
			System.String arg0 = ToLua.CheckString(l, 2);
			UnityEngine.GameObject arg1 = (UnityEngine.GameObject)ToLua.CheckObject(l, 3, typeof(UnityEngine.GameObject));
			self.Unsubscribe(arg0, arg1);
			return 0;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Notify(IntPtr l)
	{
		try
		{
			ToLua.CheckArgsCount(l, 3);
			LuaBehaviour self = (LuaBehaviour)ToLua.CheckObject<LuaBehaviour>(l, 1);
			System.String arg0 = ToLua.CheckString(l, 2);
			// Slot 3 must hold a DynamicDictionary; the string in slot 2 is the first argument to
			// self.Notify.
			DynamicDictionary arg1 = (DynamicDictionary)ToLua.CheckObject<DynamicDictionary>(l, 3);
			self.Notify(arg0, arg1);
			return 0;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int getLuaTable(IntPtr l)
	{
		try
		{
			ToLua.CheckArgsCount(l, 1);
			LuaBehaviour self = (LuaBehaviour)ToLua.CheckObject<LuaBehaviour>(l, 1);
			LuaInterface.LuaTable o = self.getLuaTable();
			// The cast to LuaBaseRef picks the Push overload that pushes the table reference
			// itself.
			ToLua.Push(l, (LuaInterface.LuaBaseRef)o);
			// Returning 1 tells Lua to take the pushed table as the single result.
			return 1;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int op_Equality(IntPtr l)
	{
		try
		{
			ToLua.CheckArgsCount(l, 2);
			// ToObject does no type check, unlike the Check calls elsewhere. Nil gives null, and
			// Unity's == overload treats a destroyed object as equal to null, so obj == nil can be
			// true in Lua for a destroyed component.
			UnityEngine.Object arg0 = (UnityEngine.Object)ToLua.ToObject(l, 1);
			UnityEngine.Object arg1 = (UnityEngine.Object)ToLua.ToObject(l, 2);
			bool o = arg0 == arg1;
			LuaInterface.LuaDLL.lua_pushboolean(l, o);
			return 1;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_behaviourName(IntPtr l)
	{
		// o is declared outside the try so the catch can pass the instance, possibly null, to
		// toluaL_exception along with the nil-index message.
		object o = null;
		try
		{
			// Property accessors skip the argument count check and read slot 1 directly.
			o = ToLua.ToObject(l, 1);
			LuaBehaviour obj = (LuaBehaviour)o;
			System.String ret = obj.behaviourName;
			LuaInterface.LuaDLL.lua_pushstring(l, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e, o, "attempt to index behaviourName on a nil value");
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_LuaTable(IntPtr l)
	{
		object o = null;
		try
		{
			o = ToLua.ToObject(l, 1);
			LuaBehaviour obj = (LuaBehaviour)o;
			LuaInterface.LuaTable ret = obj.LuaTable;
			ToLua.Push(l, (LuaInterface.LuaBaseRef)ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e, o, "attempt to index LuaTable on a nil value");
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_UsingOnEnable(IntPtr l)
	{
		object o = null;
		try
		{
			o = ToLua.ToObject(l, 1);
			LuaBehaviour obj = (LuaBehaviour)o;
			bool ret = obj.UsingOnEnable;
			LuaInterface.LuaDLL.lua_pushboolean(l, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e, o, "attempt to index UsingOnEnable on a nil value");
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_UsingOnDisable(IntPtr l)
	{
		object o = null;
		try
		{
			o = ToLua.ToObject(l, 1);
			LuaBehaviour obj = (LuaBehaviour)o;
			bool ret = obj.UsingOnDisable;
			LuaInterface.LuaDLL.lua_pushboolean(l, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e, o, "attempt to index UsingOnDisable on a nil value");
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_behaviourName(IntPtr l)
	{
		object o = null;
		try
		{
			o = ToLua.ToObject(l, 1);
			LuaBehaviour obj = (LuaBehaviour)o;
			// The value is checked only after the instance is read. A bad value still reports
			// through the same catch, with o already set.
			string arg0 = ToLua.CheckString(l, 2);
			obj.behaviourName = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e, o, "attempt to index behaviourName on a nil value");
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_UsingOnEnable(IntPtr l)
	{
		object o = null;
		try
		{
			o = ToLua.ToObject(l, 1);
			LuaBehaviour obj = (LuaBehaviour)o;
			// luaL_checkboolean raises a Lua error when slot 2 is not a boolean.
			bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(l, 2);
			obj.UsingOnEnable = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e, o, "attempt to index UsingOnEnable on a nil value");
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_UsingOnDisable(IntPtr l)
	{
		object o = null;
		try
		{
			o = ToLua.ToObject(l, 1);
			LuaBehaviour obj = (LuaBehaviour)o;
			bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(l, 2);
			obj.UsingOnDisable = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(l, e, o, "attempt to index UsingOnDisable on a nil value");
		}
	}
}
