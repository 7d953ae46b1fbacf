/*
 * Exposes the CameraTransitions.CameraTransitionEffects enum to Lua through tolua's enum
 * registration. Register builds an enum table whose named entries are read-only properties, each
 * backed by a getter callback that pushes one member onto the Lua stack, plus an IntToEnum
 * function for converting plain numbers. After the table is closed, it installs CheckType and Push
 * as the generic type-check and push hooks for this enum. Register must run on a LuaState before
 * Lua scripts can read these names or pass this enum across the boundary.
 */
using System;
using LuaInterface;

public class CameraTransitions_CameraTransitionEffectsWrap
{
	public static void Register(LuaState L)
	{
		// BeginEnum and EndEnum bracket the registrations, so every RegVar and RegFunction must
		// sit between them to land in this enum's table.
		L.BeginEnum(typeof(CameraTransitions.CameraTransitionEffects));
		// Passing null as the setter makes each name read-only from Lua, so scripts can read the
		// members but cannot assign them.
		L.RegVar("Cube", get_Cube, null);
		L.RegVar("Doom", get_Doom, null);
		L.RegVar("Fade", get_Fade, null);
		L.RegVar("FadeToColor", get_FadeToColor, null);
		L.RegVar("FadeToGrayscale", get_FadeToGrayscale, null);
		L.RegVar("Flash", get_Flash, null);
		L.RegVar("Flip", get_Flip, null);
		L.RegVar("Fold", get_Fold, null);
		L.RegVar("Gate", get_Gate, null);
		L.RegVar("Glitch", get_Glitch, null);
		L.RegVar("LinearBlur", get_LinearBlur, null);
		L.RegVar("Mosaic", get_Mosaic, null);
		L.RegVar("PageCurl", get_PageCurl, null);
		L.RegVar("PageCurlAdvanced", get_PageCurlAdvanced, null);
		L.RegVar("Pixelate", get_Pixelate, null);
		L.RegVar("Radial", get_Radial, null);
		L.RegVar("RandomGrid", get_RandomGrid, null);
		L.RegVar("SmoothCircle", get_SmoothCircle, null);
		L.RegVar("SmoothLine", get_SmoothLine, null);
		L.RegVar("Swap", get_Swap, null);
		L.RegVar("Valentine", get_Valentine, null);
		L.RegVar("WarpWave", get_WarpWave, null);
		L.RegVar("PageFlip", get_PageFlip, null);
		// IntToEnum is the only entry that is a callable function rather than a property.
		L.RegFunction("IntToEnum", IntToEnum);
		L.EndEnum();
		// These hooks are assigned after the table is built; generic tolua code that checks or
		// pushes this enum type goes through them.
		TypeTraits<CameraTransitions.CameraTransitionEffects>.Check = CheckType;
		StackTraits<CameraTransitions.CameraTransitionEffects>.Push = Push;
	}

	/// <summary>
	/// Passes the value to ToLua.Push, which chooses how the enum is represented in Lua.
	/// </summary>
	static void Push(IntPtr L, CameraTransitions.CameraTransitionEffects arg)
	{
		ToLua.Push(L, arg);
	}

	/// <summary>
	/// Returns whether the Lua value at stack index pos is accepted as this enum type; tolua's enum
	/// checker makes that decision.
	/// </summary>
	static bool CheckType(IntPtr L, int pos)
	{
		return TypeChecker.CheckEnumType(typeof(CameraTransitions.CameraTransitionEffects), L, pos);
	}

	/// <summary>
	/// MonoPInvokeCallback marks the static method as callable from native Lua code, which
	/// ahead-of-time compiled Mono builds require for callbacks.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Cube(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Cube);
		// The return value is the count of results left on the Lua stack, here the single pushed
		// member.
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Doom(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Doom);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Fade(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Fade);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_FadeToColor(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.FadeToColor);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_FadeToGrayscale(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.FadeToGrayscale);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Flash(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Flash);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Flip(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Flip);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Fold(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Fold);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Gate(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Gate);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Glitch(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Glitch);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_LinearBlur(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.LinearBlur);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Mosaic(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Mosaic);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_PageCurl(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.PageCurl);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_PageCurlAdvanced(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.PageCurlAdvanced);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Pixelate(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Pixelate);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Radial(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Radial);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_RandomGrid(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.RandomGrid);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_SmoothCircle(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.SmoothCircle);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_SmoothLine(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.SmoothLine);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Swap(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Swap);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_Valentine(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.Valentine);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_WarpWave(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.WarpWave);
		return 1;
	}

	/// <summary>
	/// PageFlip is registered last even though the other names are in alphabetical order; table
	/// lookups are by name, so the order has no effect.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_PageFlip(IntPtr L)
	{
		ToLua.Push(L, CameraTransitions.CameraTransitionEffects.PageFlip);
		return 1;
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int IntToEnum(IntPtr L)
	{
		// Reads argument 1 as a Lua number and truncates it toward zero, so 3.7 becomes 3; under
		// standard Lua rules, a value that cannot be converted reads as 0.
		int arg0 = (int)LuaDLL.lua_tonumber(L, 1);
		// The cast does not check whether arg0 matches a declared member, so any int becomes an
		// enum value, including numbers that have no name.
		CameraTransitions.CameraTransitionEffects o = (CameraTransitions.CameraTransitionEffects)arg0;
		ToLua.Push(L, o);
		// One result is returned: the converted enum value.
		return 1;
	}
}
