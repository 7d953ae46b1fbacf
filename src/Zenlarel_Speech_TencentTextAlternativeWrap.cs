/*
 * Exposes the speech-result type TencentTextAlternative to Lua scripts through ToLua. Register
 * declares a Lua class that inherits from the TextAlternative binding and has a no-argument
 * constructor, string conversion, and seven read/write fields; each one is backed by a static
 * callback in this class. Each callback gets the raw Lua state and reads the target object from
 * stack slot 1; setters also read the new value from slot 2. Each callback returns how many values
 * it pushed. Exceptions are caught inside every callback and passed to toluaL_exception, so they
 * surface in Lua as errors and never leave the callback.
 */
using System;
using LuaInterface;

public class Zenlarel_Speech_TencentTextAlternativeWrap
{
	public static void Register(LuaState L)
	{
		// Passing TextAlternative as the base type lets the Lua class reach members registered for
		// that binding as well as the fields listed here.
		L.BeginClass(typeof(Zenlarel.Speech.TencentTextAlternative), typeof(Zenlarel.Speech.TextAlternative));
        // New maps to a constructor callback that accepts no arguments.
        L.RegFunction("New", _CreateZenlarel_Speech_TencentTextAlternative);
        L.RegFunction("__tostring", ToLua.op_ToString);
		// Each RegVar pairs a Lua field name with a getter and a setter, so reading
		// obj.MemBeginTime in Lua calls get_MemBeginTime and assigning it calls set_MemBeginTime.
		L.RegVar("MemBeginTime", get_MemBeginTime, set_MemBeginTime);
		L.RegVar("MemEndTime", get_MemEndTime, set_MemEndTime);
		L.RegVar("PronAccuracy", get_PronAccuracy, set_PronAccuracy);
		L.RegVar("PronCompletion", get_PronCompletion, set_PronCompletion);
		L.RegVar("PronFluency", get_PronFluency, set_PronFluency);
		L.RegVar("RequestId", get_RequestId, set_RequestId);
		L.RegVar("SessionId", get_SessionId, set_SessionId);
		L.EndClass();
	}

	/// <summary>
	/// The MonoPInvokeCallback attribute lets this static method be handed to native Lua as a
	/// callback under ahead-of-time compilation; every callback below carries it for the same
	/// reason.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int _CreateZenlarel_Speech_TencentTextAlternative(IntPtr L)
	{
		try
		{
			int count = LuaDLL.lua_gettop(L);

			// Only a call with no arguments builds an object; for example, New(5) leaves a count
			// of 1 and raises the error below.
			if (count == 0)
			{
				Zenlarel.Speech.TencentTextAlternative obj = new Zenlarel.Speech.TencentTextAlternative();
				ToLua.PushObject(L, obj);
				// Returning 1 tells Lua that one value, the new object, is on the stack.
				return 1;
			}
			else
			{
				return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: Zenlarel.Speech.TencentTextAlternative.New");
			}
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_MemBeginTime(IntPtr L)
	{
		// The variable is declared before the try so the catch can hand toluaL_exception whatever
		// was read, which is null when slot 1 held nil.
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			// A value of another type makes this cast throw InvalidCastException, and a null
			// passes the cast but makes the property read throw; the catch turns both into Lua
			// errors.
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			float ret = obj.MemBeginTime;
			// The float is widened to a Lua number; for example, 0.1f reads back in Lua as about
			// 0.100000001.
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index MemBeginTime on a nil value");
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_MemEndTime(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			float ret = obj.MemEndTime;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index MemEndTime on a nil value");
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_PronAccuracy(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			float ret = obj.PronAccuracy;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index PronAccuracy on a nil value");
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_PronCompletion(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			float ret = obj.PronCompletion;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index PronCompletion on a nil value");
		}
	}

	/// <summary>
	/// Same pattern as get_MemBeginTime; only the property and the error text differ.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_PronFluency(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			float ret = obj.PronFluency;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index PronFluency on a nil value");
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_RequestId(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			string ret = obj.RequestId;
			// String fields are pushed with lua_pushstring instead of lua_pushnumber and otherwise
			// follow the numeric getters.
			LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index RequestId on a nil value");
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_SessionId(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			string ret = obj.SessionId;
			LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index SessionId on a nil value");
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_MemBeginTime(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			// luaL_checknumber raises a Lua error when slot 2 is not a number, and the cast
			// narrows the double to float, so 0.1 is stored as 0.1f.
			float arg0 = (float)LuaDLL.luaL_checknumber(L, 2);
			obj.MemBeginTime = arg0;
			// Setters return 0 because they push no result.
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index MemBeginTime on a nil value");
		}
	}

	/// <summary>
	/// Mirrors set_MemBeginTime for the end time; no check ties it to the begin time.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_MemEndTime(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			float arg0 = (float)LuaDLL.luaL_checknumber(L, 2);
			obj.MemEndTime = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index MemEndTime on a nil value");
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_PronAccuracy(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			float arg0 = (float)LuaDLL.luaL_checknumber(L, 2);
			obj.PronAccuracy = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index PronAccuracy on a nil value");
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_PronCompletion(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			float arg0 = (float)LuaDLL.luaL_checknumber(L, 2);
			obj.PronCompletion = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index PronCompletion on a nil value");
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_PronFluency(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			float arg0 = (float)LuaDLL.luaL_checknumber(L, 2);
			obj.PronFluency = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index PronFluency on a nil value");
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_RequestId(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			// CheckString reads slot 2 as a string and raises a Lua error when the value there
			// cannot be used as one.
			string arg0 = ToLua.CheckString(L, 2);
			obj.RequestId = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index RequestId on a nil value");
		}
	}

	/// <summary>
	/// Same as set_RequestId but writes SessionId.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_SessionId(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			Zenlarel.Speech.TencentTextAlternative obj = (Zenlarel.Speech.TencentTextAlternative)o;
			string arg0 = ToLua.CheckString(L, 2);
			obj.SessionId = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index SessionId on a nil value");
		}
	}
}
