/*
 * Exposes UnityEngine.Timeline.TimelineClip to Lua. Register binds seven instance methods, a
 * __tostring handler and a set of readable or writable properties under the class. Each static
 * callback below turns one Lua call into one C# member access. Instance callbacks take the clip
 * from stack index 1 and any argument or assigned value from index 2, push the result, and return
 * how many values they pushed. Getters for the four k-prefixed constants read the type directly
 * and ignore the stack. Each callback catches its own exceptions and hands them to
 * LuaDLL.toluaL_exception instead of letting them escape into native code.
 */
using System;
using LuaInterface;

public class UnityEngine_Timeline_TimelineClipWrap
{
	/// <summary>
	/// The wrapper holds no fields and every binding is static, so this constructor does nothing.
	/// </summary>
	public UnityEngine_Timeline_TimelineClipWrap() { }

	/// <summary>
	/// Lua code can reach these members only after this has run against a LuaState. Each
	/// RegFunction and RegVar call attaches to the class opened by BeginClass, so new members must
	/// be registered before EndClass. Lua names are the C# member names verbatim, so scripts write
	/// clip.start for properties and clip:ToLocalTime(t) for methods.
	/// </summary>
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(UnityEngine.Timeline.TimelineClip), typeof(System.Object));
		// Methods are registered as plain functions that take the clip as their first argument.
		// The colon form in Lua supplies that argument; the dot form does not, and then fails the
		// argument count check.
		L.RegFunction("EvaluateMixOut", EvaluateMixOut);
		L.RegFunction("EvaluateMixIn", EvaluateMixIn);
		L.RegFunction("ToLocalTime", ToLocalTime);
		L.RegFunction("ToLocalTimeUnbound", ToLocalTimeUnbound);
		L.RegFunction("IsExtrapolatedTime", IsExtrapolatedTime);
		L.RegFunction("IsPreExtrapolatedTime", IsPreExtrapolatedTime);
		L.RegFunction("IsPostExtrapolatedTime", IsPostExtrapolatedTime);
		// __tostring is the Lua metamethod behind tostring(). Printing a clip from Lua therefore
		// goes through ToLua.op_ToString, not through a wrapper in this class.
		L.RegFunction("__tostring", ToLua.op_ToString);
		// A null setter makes the property read-only from Lua. The first four entries are static
		// members of TimelineClip, so their getters read nothing from the stack.
		L.RegVar("kDefaultClipCaps", get_kDefaultClipCaps, null);
		L.RegVar("kDefaultClipDurationInSeconds", get_kDefaultClipDurationInSeconds, null);
		L.RegVar("kTimeScaleMin", get_kTimeScaleMin, null);
		L.RegVar("kTimeScaleMax", get_kTimeScaleMax, null);
		L.RegVar("hasPreExtrapolation", get_hasPreExtrapolation, null);
		L.RegVar("hasPostExtrapolation", get_hasPostExtrapolation, null);
		// Entries with both a getter and a setter can be assigned from Lua, for example
		// clip.timeScale = 2. The setter then receives the clip at index 1 and 2 at index 2.
		L.RegVar("timeScale", get_timeScale, set_timeScale);
		L.RegVar("start", get_start, set_start);
		L.RegVar("duration", get_duration, set_duration);
		// end has no setter here, so an assignment to clip.end from Lua has no callback to run.
		L.RegVar("end", get_end, null);
		L.RegVar("clipIn", get_clipIn, set_clipIn);
		L.RegVar("displayName", get_displayName, set_displayName);
		L.RegVar("clipAssetDuration", get_clipAssetDuration, null);
		L.RegVar("curves", get_curves, null);
		L.RegVar("asset", get_asset, set_asset);
		L.RegVar("parentTrack", get_parentTrack, set_parentTrack);
		L.RegVar("easeInDuration", get_easeInDuration, set_easeInDuration);
		L.RegVar("easeOutDuration", get_easeOutDuration, set_easeOutDuration);
		// eastOutTime is registered under exactly the C# member name, so Lua scripts must use this
		// spelling to reach it.
		L.RegVar("eastOutTime", get_eastOutTime, null);
		L.RegVar("blendInDuration", get_blendInDuration, set_blendInDuration);
		L.RegVar("blendOutDuration", get_blendOutDuration, set_blendOutDuration);
		L.RegVar("blendInCurveMode", get_blendInCurveMode, set_blendInCurveMode);
		L.RegVar("blendOutCurveMode", get_blendOutCurveMode, set_blendOutCurveMode);
		L.RegVar("hasBlendIn", get_hasBlendIn, null);
		L.RegVar("hasBlendOut", get_hasBlendOut, null);
		// mixInCurve and mixOutCurve are writable, but the percentages and durations registered
		// beside them have only getters.
		L.RegVar("mixInCurve", get_mixInCurve, set_mixInCurve);
		L.RegVar("mixInPercentage", get_mixInPercentage, null);
		L.RegVar("mixInDuration", get_mixInDuration, null);
		L.RegVar("mixOutCurve", get_mixOutCurve, set_mixOutCurve);
		L.RegVar("mixOutTime", get_mixOutTime, null);
		L.RegVar("mixOutDuration", get_mixOutDuration, null);
		L.RegVar("mixOutPercentage", get_mixOutPercentage, null);
		L.RegVar("recordable", get_recordable, null);
		L.RegVar("exposedParameters", get_exposedParameters, null);
		L.RegVar("clipCaps", get_clipCaps, null);
		L.RegVar("animationClip", get_animationClip, null);
		L.RegVar("postExtrapolationMode", get_postExtrapolationMode, null);
		L.RegVar("preExtrapolationMode", get_preExtrapolationMode, null);
		L.RegVar("extrapolatedStart", get_extrapolatedStart, null);
		L.RegVar("extrapolatedDuration", get_extrapolatedDuration, null);
		L.EndClass();
	}

	/// <summary>
	/// Checks the stack holds the clip and a time, evaluates the clip's mix-out at that time and
	/// pushes the float result. The attribute, typed with the LuaCSFunction delegate, lets native
	/// Lua call this static method back in ahead-of-time builds; every callback in this class
	/// carries it. Example: clip:EvaluateMixOut(3.5) leaves the clip and 3.5 on the stack. The
	/// count check passes, time becomes 3.5, the single-precision result is pushed as a Lua number,
	/// and 1 is returned.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int EvaluateMixOut(IntPtr L)
	{
		try
		{
			// The stack must hold exactly the receiver and the time. A dot-form call or an extra
			// argument changes the count and is rejected before the clip is touched.
			ToLua.CheckArgsCount(L, 2);
			// CheckObject verifies that index 1 is a TimelineClip. The property getters further
			// down only cast whatever ToObject returns.
			UnityEngine.Timeline.TimelineClip self = (UnityEngine.Timeline.TimelineClip)ToLua.CheckObject<UnityEngine.Timeline.TimelineClip>(L, 1);
			// luaL_checknumber rejects a non-numeric value at index 2. Under the standard Lua API
			// it also accepts a string that converts to a number, such as "3.5".
			System.Double time = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			// The float result widens to double when it is pushed, so Lua sees a number such as
			// 0.25 unchanged.
			System.Single o = self.EvaluateMixOut(time);
			LuaDLL.lua_pushnumber(L, o);
			// Returning 1 tells Lua that exactly one result, the mix value, sits on top of the
			// stack.
			return 1;
		}
		catch (Exception e)
		{
			// Failures from the checks above or from TimelineClip itself end here. The value
			// toluaL_exception returns becomes this callback's result.
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	/// <summary>
	/// Same stack contract as EvaluateMixOut: clip at index 1, time at index 2, one float pushed.
	/// Only the TimelineClip method called differs.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int EvaluateMixIn(IntPtr L)
	{
		try
		{
			// Two values are required here as well, so clip:EvaluateMixIn() with no time fails the
			// count check.
			ToLua.CheckArgsCount(L, 2);
			UnityEngine.Timeline.TimelineClip self = (UnityEngine.Timeline.TimelineClip)ToLua.CheckObject<UnityEngine.Timeline.TimelineClip>(L, 1);
			System.Double time = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			System.Single o = self.EvaluateMixIn(time);
			// Like the mix-out result, this float is widened to a Lua number before returning.
			LuaDLL.lua_pushnumber(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	/// <summary>
	/// Converts a time passed from Lua with the clip's ToLocalTime. The result is already a double,
	/// so it is pushed without widening. Example: clip:ToLocalTime(10) puts 10.0 at index 2 and
	/// returns one number to Lua.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int ToLocalTime(IntPtr L)
	{
		try
		{
			// The receiver-plus-time count is the same as for the mix functions. Any new overload
			// taking more arguments would need a different check here.
			ToLua.CheckArgsCount(L, 2);
			UnityEngine.Timeline.TimelineClip self = (UnityEngine.Timeline.TimelineClip)ToLua.CheckObject<UnityEngine.Timeline.TimelineClip>(L, 1);
			System.Double time = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			System.Double o = self.ToLocalTime(time);
			LuaDLL.lua_pushnumber(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	/// <summary>
	/// Same contract as ToLocalTime; the two differ only in which TimelineClip method computes the
	/// returned double.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int ToLocalTimeUnbound(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			UnityEngine.Timeline.TimelineClip self = (UnityEngine.Timeline.TimelineClip)ToLua.CheckObject<UnityEngine.Timeline.TimelineClip>(L, 1);
			System.Double time = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			// Any difference from ToLocalTime's value comes from TimelineClip. This callback only
			// forwards time and pushes the result.
			System.Double o = self.ToLocalTimeUnbound(time);
			LuaDLL.lua_pushnumber(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	/// <summary>
	/// Returns a Lua boolean rather than a number, so scripts can test clip:IsExtrapolatedTime(t)
	/// directly in an if.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int IsExtrapolatedTime(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			UnityEngine.Timeline.TimelineClip self = (UnityEngine.Timeline.TimelineClip)ToLua.CheckObject<UnityEngine.Timeline.TimelineClip>(L, 1);
			System.Double time = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			System.Boolean o = self.IsExtrapolatedTime(time);
			// lua_pushboolean maps the C# bool to Lua true or false, never to 0 or 1.
			LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	/// <summary>
	/// Same two-argument check and boolean result as IsExtrapolatedTime. It calls the
	/// pre-extrapolation test instead.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int IsPreExtrapolatedTime(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			UnityEngine.Timeline.TimelineClip self = (UnityEngine.Timeline.TimelineClip)ToLua.CheckObject<UnityEngine.Timeline.TimelineClip>(L, 1);
			System.Double time = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			System.Boolean o = self.IsPreExtrapolatedTime(time);
			LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	/// <summary>
	/// Mirrors IsPreExtrapolatedTime for the post side, with the same argument count and one
	/// boolean result.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int IsPostExtrapolatedTime(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			UnityEngine.Timeline.TimelineClip self = (UnityEngine.Timeline.TimelineClip)ToLua.CheckObject<UnityEngine.Timeline.TimelineClip>(L, 1);
			System.Double time = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			System.Boolean o = self.IsPostExtrapolatedTime(time);
			LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	/// <summary>
	/// Reads the static kDefaultClipCaps and ignores any values on the stack, so
	/// clip.kDefaultClipCaps works whatever receiver Lua passes. The value goes through the generic
	/// ToLua.Push instead of lua_pushnumber.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_kDefaultClipCaps(IntPtr L)
	{
		try
		{
			ToLua.Push(L, UnityEngine.Timeline.TimelineClip.kDefaultClipCaps);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	/// <summary>
	/// Static constant pushed as a Lua number. There is no receiver check, so the lookup cannot
	/// fail on a nil clip.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_kDefaultClipDurationInSeconds(IntPtr L)
	{
		try
		{
			LuaDLL.lua_pushnumber(L, UnityEngine.Timeline.TimelineClip.kDefaultClipDurationInSeconds);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	/// <summary>
	/// Reads the static lower time-scale constant. set_timeScale does not consult it, so a script
	/// that wants the bound must read this value itself.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_kTimeScaleMin(IntPtr L)
	{
		try
		{
			LuaDLL.lua_pushnumber(L, UnityEngine.Timeline.TimelineClip.kTimeScaleMin);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	/// <summary>
	/// Reads the static upper time-scale constant and pushes it as a number, like the lower bound.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_kTimeScaleMax(IntPtr L)
	{
		try
		{
			LuaDLL.lua_pushnumber(L, UnityEngine.Timeline.TimelineClip.kTimeScaleMax);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	/// <summary>
	/// ToObject reads index 1 without checking its type, so a wrong receiver only shows up as an
	/// exception from the cast or the property read. o is declared before the try so the catch can
	/// pass toluaL_exception whatever was read, along with a message naming this property. Every
	/// instance getter and setter below follows this same shape.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_hasPreExtrapolation(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Boolean ret = obj.hasPreExtrapolation;
			LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			// The message text is fixed per property. A getter copied for a new member needs both
			// the member access and this string changed.
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index hasPreExtrapolation on a nil value");
		}
	}

	/// <summary>
	/// Same unchecked receiver read as hasPreExtrapolation; pushes a boolean for the post side.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_hasPostExtrapolation(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Boolean ret = obj.hasPostExtrapolation;
			LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index hasPostExtrapolation on a nil value");
		}
	}

	/// <summary>
	/// Pushes the clip's current timeScale as a double. Neither this getter nor set_timeScale
	/// applies the kTimeScaleMin or kTimeScaleMax constants.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_timeScale(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.timeScale;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index timeScale on a nil value");
		}
	}

	/// <summary>
	/// Pushes start as a double. The setter of the same name writes it back through the same
	/// property.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_start(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.start;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index start on a nil value");
		}
	}

	/// <summary>
	/// Pushes duration unchanged as a Lua number.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_duration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.duration;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index duration on a nil value");
		}
	}

	/// <summary>
	/// end has only this getter, so Lua can observe it but never assign it directly.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_end(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.end;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index end on a nil value");
		}
	}

	/// <summary>
	/// Pushes clipIn as a double. set_clipIn assigns it with the same numeric check the other
	/// double setters use.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_clipIn(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.clipIn;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index clipIn on a nil value");
		}
	}

	/// <summary>
	/// The only getter here that pushes a string; lua_pushstring receives the name exactly as the
	/// property returns it.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_displayName(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.String ret = obj.displayName;
			LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index displayName on a nil value");
		}
	}

	/// <summary>
	/// Read-only from Lua; pushes clipAssetDuration as a number.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_clipAssetDuration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.clipAssetDuration;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index clipAssetDuration on a nil value");
		}
	}

	/// <summary>
	/// curves is an AnimationClip and is pushed with PushSealed, as are animationClip, the two mix
	/// curves and exposedParameters.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_curves(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.AnimationClip ret = obj.curves;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index curves on a nil value");
		}
	}

	/// <summary>
	/// asset is typed UnityEngine.Object and goes through the general ToLua.Push overload rather
	/// than PushSealed. set_asset accepts any UnityEngine.Object in return.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_asset(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.Object ret = obj.asset;
			ToLua.Push(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index asset on a nil value");
		}
	}

	/// <summary>
	/// parentTrack is pushed with ToLua.Push. The setter requires a TrackAsset, so the two ends of
	/// this property check types differently.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_parentTrack(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.Timeline.TrackAsset ret = obj.parentTrack;
			ToLua.Push(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index parentTrack on a nil value");
		}
	}

	/// <summary>
	/// Pushes easeInDuration as a double. Its setter is set_easeInDuration.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_easeInDuration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.easeInDuration;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index easeInDuration on a nil value");
		}
	}

	/// <summary>
	/// Pushes easeOutDuration as a double, mirroring the ease-in getter.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_easeOutDuration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.easeOutDuration;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index easeOutDuration on a nil value");
		}
	}

	/// <summary>
	/// Read-only from Lua and exposed only under the eastOutTime name used in Register.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_eastOutTime(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.eastOutTime;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index eastOutTime on a nil value");
		}
	}

	/// <summary>
	/// Pushes blendInDuration. Writes go through set_blendInDuration with a numeric check.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_blendInDuration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.blendInDuration;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index blendInDuration on a nil value");
		}
	}

	/// <summary>
	/// Pushes blendOutDuration, mirroring the blend-in getter.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_blendOutDuration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.blendOutDuration;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index blendOutDuration on a nil value");
		}
	}

	/// <summary>
	/// The enum value is pushed with ToLua.Push. set_blendInCurveMode reads it back with
	/// CheckObject and the enum's Type, so the value Lua gets here can be assigned back as is.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_blendInCurveMode(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.Timeline.TimelineClip.BlendCurveMode ret = obj.blendInCurveMode;
			ToLua.Push(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index blendInCurveMode on a nil value");
		}
	}

	/// <summary>
	/// Same enum round trip as blendInCurveMode, for the blend-out side.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_blendOutCurveMode(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.Timeline.TimelineClip.BlendCurveMode ret = obj.blendOutCurveMode;
			ToLua.Push(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index blendOutCurveMode on a nil value");
		}
	}

	/// <summary>
	/// Read-only boolean; Lua has no setter for hasBlendIn and gets only true or false here.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_hasBlendIn(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Boolean ret = obj.hasBlendIn;
			LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index hasBlendIn on a nil value");
		}
	}

	/// <summary>
	/// Read-only boolean for the blend-out side, pushed with lua_pushboolean.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_hasBlendOut(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Boolean ret = obj.hasBlendOut;
			LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index hasBlendOut on a nil value");
		}
	}

	/// <summary>
	/// Pushes the AnimationCurve with PushSealed. The matching setter accepts the same type through
	/// CheckObject.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_mixInCurve(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.AnimationCurve ret = obj.mixInCurve;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index mixInCurve on a nil value");
		}
	}

	/// <summary>
	/// mixInPercentage is a float and is widened to a Lua number when pushed.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_mixInPercentage(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Single ret = obj.mixInPercentage;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index mixInPercentage on a nil value");
		}
	}

	/// <summary>
	/// Read-only double; only mixInCurve among the mix-in members can be assigned from Lua.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_mixInDuration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.mixInDuration;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index mixInDuration on a nil value");
		}
	}

	/// <summary>
	/// Counterpart of get_mixInCurve, using the same PushSealed call for the AnimationCurve.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_mixOutCurve(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.AnimationCurve ret = obj.mixOutCurve;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index mixOutCurve on a nil value");
		}
	}

	/// <summary>
	/// Read-only double with no setter registered.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_mixOutTime(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.mixOutTime;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index mixOutTime on a nil value");
		}
	}

	/// <summary>
	/// Read-only double pushed as a Lua number.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_mixOutDuration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.mixOutDuration;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index mixOutDuration on a nil value");
		}
	}

	/// <summary>
	/// Float widened to a Lua number, like mixInPercentage.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_mixOutPercentage(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Single ret = obj.mixOutPercentage;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index mixOutPercentage on a nil value");
		}
	}

	/// <summary>
	/// Read-only boolean. recordable has no setter, so Lua can only test it.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_recordable(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Boolean ret = obj.recordable;
			LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index recordable on a nil value");
		}
	}

	/// <summary>
	/// Pushes the List&lt;string&gt; with PushSealed. With no setter registered, Lua cannot replace
	/// the list through this binding.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_exposedParameters(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Collections.Generic.List<System.String> ret = obj.exposedParameters;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index exposedParameters on a nil value");
		}
	}

	/// <summary>
	/// ClipCaps is pushed with ToLua.Push, the same route get_kDefaultClipCaps uses for the static
	/// default.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_clipCaps(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.Timeline.ClipCaps ret = obj.clipCaps;
			ToLua.Push(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index clipCaps on a nil value");
		}
	}

	/// <summary>
	/// Pushes animationClip with PushSealed and has no setter.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_animationClip(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.AnimationClip ret = obj.animationClip;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index animationClip on a nil value");
		}
	}

	/// <summary>
	/// The extrapolation mode is pushed with ToLua.Push. Lua can read it but has no setter for it
	/// here.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_postExtrapolationMode(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.Timeline.TimelineClip.ClipExtrapolation ret = obj.postExtrapolationMode;
			ToLua.Push(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index postExtrapolationMode on a nil value");
		}
	}

	/// <summary>
	/// Pre-side counterpart of postExtrapolationMode, also read-only from Lua.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_preExtrapolationMode(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.Timeline.TimelineClip.ClipExtrapolation ret = obj.preExtrapolationMode;
			ToLua.Push(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index preExtrapolationMode on a nil value");
		}
	}

	/// <summary>
	/// Read-only double; pushes extrapolatedStart unchanged.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_extrapolatedStart(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.extrapolatedStart;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index extrapolatedStart on a nil value");
		}
	}

	/// <summary>
	/// Read-only double; pushes extrapolatedDuration unchanged.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_extrapolatedDuration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double ret = obj.extrapolatedDuration;
			LuaDLL.lua_pushnumber(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index extrapolatedDuration on a nil value");
		}
	}

	/// <summary>
	/// Handles clip.timeScale = v, with the clip at index 1 and v at index 2. The receiver is read
	/// unchecked, as in the getters. The value goes through luaL_checknumber, so a non-numeric
	/// value fails before the property is assigned. Returns 0 because an assignment yields no Lua
	/// values.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_timeScale(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double arg0 = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			// The double is assigned as passed. With v = 0.5 the property receives 0.5, with no
			// clamping in this callback.
			obj.timeScale = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index timeScale on a nil value");
		}
	}

	/// <summary>
	/// Same pattern as set_timeScale. clip.start = 2 assigns 2.0 and writes no other property.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_start(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double arg0 = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			obj.start = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index start on a nil value");
		}
	}

	/// <summary>
	/// Assigns duration with the same numeric check. The value is passed through as given.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_duration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double arg0 = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			obj.duration = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index duration on a nil value");
		}
	}

	/// <summary>
	/// Assigns clipIn after the numeric check at index 2.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_clipIn(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double arg0 = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			obj.clipIn = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index clipIn on a nil value");
		}
	}

	/// <summary>
	/// The only setter that takes a string. Its receiver handling and return of 0 match the numeric
	/// setters.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_displayName(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			// CheckString validates index 2 as a string before displayName is assigned.
			System.String arg0 = ToLua.CheckString(L, 2);
			obj.displayName = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index displayName on a nil value");
		}
	}

	/// <summary>
	/// Accepts any UnityEngine.Object subtype for asset. A plain Lua number or table fails the
	/// check at index 2.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_asset(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			// The generic CheckObject both checks and returns the value, so the explicit cast only
			// restates the type.
			UnityEngine.Object arg0 = (UnityEngine.Object)ToLua.CheckObject<UnityEngine.Object>(L, 2);
			obj.asset = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index asset on a nil value");
		}
	}

	/// <summary>
	/// Requires index 2 to be a TrackAsset. The clip is assigned that track and nothing else is
	/// updated by this callback.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_parentTrack(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.Timeline.TrackAsset arg0 = (UnityEngine.Timeline.TrackAsset)ToLua.CheckObject<UnityEngine.Timeline.TrackAsset>(L, 2);
			obj.parentTrack = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index parentTrack on a nil value");
		}
	}

	/// <summary>
	/// Assigns easeInDuration after luaL_checknumber validates index 2.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_easeInDuration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double arg0 = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			obj.easeInDuration = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index easeInDuration on a nil value");
		}
	}

	/// <summary>
	/// Assigns easeOutDuration with the same check and a return of 0.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_easeOutDuration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double arg0 = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			obj.easeOutDuration = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index easeOutDuration on a nil value");
		}
	}

	/// <summary>
	/// Assigns blendInDuration after the numeric check; the value is not altered on the way.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_blendInDuration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double arg0 = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			obj.blendInDuration = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index blendInDuration on a nil value");
		}
	}

	/// <summary>
	/// Assigns blendOutDuration, mirroring set_blendInDuration.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_blendOutDuration(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			System.Double arg0 = (System.Double)LuaDLL.luaL_checknumber(L, 2);
			obj.blendOutDuration = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index blendOutDuration on a nil value");
		}
	}

	/// <summary>
	/// Accepts the enum value that get_blendInCurveMode pushes.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_blendInCurveMode(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			// The non-generic CheckObject takes the enum Type, and the cast then unboxes the
			// returned object. A value of another type fails the check before any assignment.
			UnityEngine.Timeline.TimelineClip.BlendCurveMode arg0 = (UnityEngine.Timeline.TimelineClip.BlendCurveMode)ToLua.CheckObject(L, 2, typeof(UnityEngine.Timeline.TimelineClip.BlendCurveMode));
			obj.blendInCurveMode = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index blendInCurveMode on a nil value");
		}
	}

	/// <summary>
	/// Blend-out counterpart with the same enum check and cast.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_blendOutCurveMode(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.Timeline.TimelineClip.BlendCurveMode arg0 = (UnityEngine.Timeline.TimelineClip.BlendCurveMode)ToLua.CheckObject(L, 2, typeof(UnityEngine.Timeline.TimelineClip.BlendCurveMode));
			obj.blendOutCurveMode = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index blendOutCurveMode on a nil value");
		}
	}

	/// <summary>
	/// Accepts the AnimationCurve type that get_mixInCurve pushes, checked by Type at index 2.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_mixInCurve(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			// The curve object returned by the check is assigned to mixInCurve as it stands.
			UnityEngine.AnimationCurve arg0 = (UnityEngine.AnimationCurve)ToLua.CheckObject(L, 2, typeof(UnityEngine.AnimationCurve));
			obj.mixInCurve = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index mixInCurve on a nil value");
		}
	}

	/// <summary>
	/// Mix-out counterpart of set_mixInCurve, with the same AnimationCurve check at index 2 and a
	/// return of 0.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_mixOutCurve(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			UnityEngine.Timeline.TimelineClip obj = (UnityEngine.Timeline.TimelineClip)o;
			UnityEngine.AnimationCurve arg0 = (UnityEngine.AnimationCurve)ToLua.CheckObject(L, 2, typeof(UnityEngine.AnimationCurve));
			obj.mixOutCurve = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index mixOutCurve on a nil value");
		}
	}
}
