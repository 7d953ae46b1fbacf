/*
 * Helpers for Lua: GetSplineVector returns the spline points of an object's LeanTweenPath, or null
 * when it has none, and SetOnUpdate forwards each tween update value to a Lua function.
 */
using UnityEngine;
using LuaInterface;
public class LeanTweenUtil
{
	//共有函数//
	public static Vector3[] GetSplineVector(GameObject pathObject){
		LeanTweenPath path = pathObject.GetComponent<LeanTweenPath> ();
		if (path != null) {
			return path.splineVector ();
		}
		return null;
	}

	public static void SetOnUpdate(LTDescr ltDescr, LuaFunction func){
		ltDescr.setOnUpdate (delegate(float value) {
			func.Call(value);
		});
	}
}
