/*
 * Exposes the static path and file helpers of Zenlarel.PathUtil to Lua scripts through the tolua
 * binding layer. Register builds one PathUtil table on a LuaState, adding eleven functions and
 * eleven path variables between BeginStaticLibs and EndStaticLibs. Each callback reads its
 * arguments from the Lua stack, checks their count and type, forwards them to the matching
 * PathUtil member, pushes any result and returns how many values it pushed. CopyDir and
 * WriteToFile pick their forwarding call by argument count, and pass true when the script leaves
 * out the third argument.
 */
using System;
using System.Collections.Generic;
using LuaInterface;

/// <summary>
/// Binds the static members of Zenlarel.PathUtil into Lua as the table "PathUtil". Every bound
/// function catches any .NET exception and rethrows it as a Lua error through toluaL_exception, so
/// a failing file operation surfaces to the script as a Lua error instead of escaping across the
/// native boundary.
/// </summary>
public class Zenlarel_PathUtilWrap
{
    /// <summary>
    /// Must run on a LuaState before any script can reach PathUtil, since the table and its entries
    /// only exist once this has run.
    /// </summary>
    public static void Register(LuaState L)
    {
        // Every RegFunction and RegVar after this call lands in the PathUtil table until
        // EndStaticLibs closes it, so new entries have to go between these two calls.
        L.BeginStaticLibs("PathUtil");
        L.RegFunction("WrapWWWPath", WrapWWWPath);
        L.RegFunction("CheckDirectory", CheckDirectory);
        L.RegFunction("TraverseR", TraverseR);
        L.RegFunction("GetParentPath", GetParentPath);
        L.RegFunction("GetPathLeaf", GetPathLeaf);
        L.RegFunction("CopyDir", CopyDir);
        L.RegFunction("CreateDirectoryIfNotExists", CreateDirectoryIfNotExists);
        L.RegFunction("MoveDirectory", MoveDirectory);
        L.RegFunction("MoveFile", MoveFile);
        L.RegFunction("WriteToFile", WriteToFile);
        L.RegFunction("ReadFile", ReadFile);
        // Each variable gets a getter and a null setter, so no setter is bound and scripts can
        // only read these paths.
        L.RegVar("osAppContentPath", get_osAppContentPath, null);
        L.RegVar("appContentPath", get_appContentPath, null);
        L.RegVar("buildAssetBundlesPath", get_buildAssetBundlesPath, null);
        L.RegVar("tmpLuaPath", get_tmpLuaPath, null);
        L.RegVar("luaPath", get_luaPath, null);
        L.RegVar("toLuaLuaPath", get_toLuaLuaPath, null);
        L.RegVar("extraLuaPath", get_extraLuaPath, null);
        L.RegVar("toolsPath", get_toolsPath, null);
        L.RegVar("extraAssetsPath", get_extraAssetsPath, null);
        L.RegVar("videoSimulationPath", get_videoSimulationPath, null);
        L.RegVar("pocketsphinxSimulationPath", get_pocketsphinxSimulationPath, null);
        L.EndStaticLibs();
    }

    /// <summary>
    /// The attribute marks the method as a callback that native Lua code invokes, which
    /// ahead-of-time compiled Mono builds need for delegates handed to native code; the int
    /// returned is the number of values left on the Lua stack for the caller.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int WrapWWWPath(IntPtr L)
    {
        try
        {
            // Exactly one argument is required; any other count raises a Lua error before PathUtil
            // is called.
            ToLua.CheckArgsCount(L, 1);
            System.String arg0 = ToLua.CheckString(L, 1);
            System.String o = Zenlarel.PathUtil.WrapWWWPath(arg0);
            LuaDLL.lua_pushstring(L, o);
            // One string was pushed, so the script receives one return value.
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int CheckDirectory(IntPtr L)
    {
        try
        {
            ToLua.CheckArgsCount(L, 1);
            System.String arg0 = ToLua.CheckString(L, 1);
            Zenlarel.PathUtil.CheckDirectory(arg0);
            // Nothing is pushed, so a Lua caller gets no return values.
            return 0;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TraverseR(IntPtr L)
    {
        try
        {
            // Unlike CopyDir, this has no default form: the script must pass a path and both lists
            // every time.
            ToLua.CheckArgsCount(L, 3);
            System.String arg0 = ToLua.CheckString(L, 1);
            // Slot 2 must hold a List<string> object; any other value raises a Lua error.
            System.Collections.Generic.List<System.String> arg1 = (System.Collections.Generic.List<System.String>)ToLua.CheckObject(L, 2, typeof(System.Collections.Generic.List<System.String>));
            System.Collections.Generic.List<System.String> arg2 = (System.Collections.Generic.List<System.String>)ToLua.CheckObject(L, 3, typeof(System.Collections.Generic.List<System.String>));
            // Both lists go in by ref, so PathUtil may fill them or swap in new ones; pushing arg1
            // and arg2 afterwards hands the script whatever lists the variables hold after the
            // call.
            Zenlarel.PathUtil.TraverseR(arg0, ref arg1, ref arg2);
            ToLua.PushSealed(L, arg1);
            ToLua.PushSealed(L, arg2);
            // Two values are returned, so a script writes local a, b = PathUtil.TraverseR(dir, l1,
            // l2).
            return 2;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GetParentPath(IntPtr L)
    {
        try
        {
            ToLua.CheckArgsCount(L, 1);
            System.String arg0 = ToLua.CheckString(L, 1);
            System.String o = Zenlarel.PathUtil.GetParentPath(arg0);
            LuaDLL.lua_pushstring(L, o);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GetPathLeaf(IntPtr L)
    {
        try
        {
            ToLua.CheckArgsCount(L, 1);
            System.String arg0 = ToLua.CheckString(L, 1);
            System.String o = Zenlarel.PathUtil.GetPathLeaf(arg0);
            LuaDLL.lua_pushstring(L, o);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int CopyDir(IntPtr L)
    {
        try
        {
            // The stack top is the argument count; it chooses the forwarding call here instead of
            // a fixed CheckArgsCount.
            int count = LuaDLL.lua_gettop(L);

            if (count == 2)
            {
                System.String arg0 = ToLua.CheckString(L, 1);
                System.String arg1 = ToLua.CheckString(L, 2);
                // The two-argument form supplies true, so CopyDir("a", "b") behaves like
                // CopyDir("a", "b", true).
                Zenlarel.PathUtil.CopyDir(arg0, arg1, true);
                return 0;
            }
            else if (count == 3)
            {
                System.String arg0 = ToLua.CheckString(L, 1);
                System.String arg1 = ToLua.CheckString(L, 2);
                // Slot 3 must be a Lua boolean; any other value raises a Lua error.
                System.Boolean arg2 = LuaDLL.luaL_checkboolean(L, 3);
                Zenlarel.PathUtil.CopyDir(arg0, arg1, arg2);
                return 0;
            }
            // Only counts of 2 or 3 reach PathUtil; any other count ends here with a Lua error
            // naming the method.
            return LuaDLL.luaL_throw(L, "invalid arguments to method: Zenlarel.PathUtil.CopyDir");
        }
        catch (Exception e)
        {
            // Exceptions from either branch, including failures inside PathUtil.CopyDir, are
            // turned into a Lua error here.
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int CreateDirectoryIfNotExists(IntPtr L)
    {
        try
        {
            // A single path argument is required; nothing is pushed back, so the script gets no
            // result.
            ToLua.CheckArgsCount(L, 1);
            System.String arg0 = ToLua.CheckString(L, 1);
            Zenlarel.PathUtil.CreateDirectoryIfNotExists(arg0);
            return 0;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int MoveDirectory(IntPtr L)
    {
        try
        {
            // Both arguments must be strings; a nil or a table in either slot raises a Lua error.
            ToLua.CheckArgsCount(L, 2);
            System.String arg0 = ToLua.CheckString(L, 1);
            System.String arg1 = ToLua.CheckString(L, 2);
            Zenlarel.PathUtil.MoveDirectory(arg0, arg1);
            return 0;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int MoveFile(IntPtr L)
    {
        try
        {
            // Takes exactly two string arguments and returns nothing to Lua.
            ToLua.CheckArgsCount(L, 2);
            System.String arg0 = ToLua.CheckString(L, 1);
            System.String arg1 = ToLua.CheckString(L, 2);
            Zenlarel.PathUtil.MoveFile(arg0, arg1);
            return 0;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int WriteToFile(IntPtr L)
    {
        try
        {
            // Same count-based dispatch as CopyDir: 2 arguments or 3, and nothing else.
            int count = LuaDLL.lua_gettop(L);

            if (count == 2)
            {
                System.String arg0 = ToLua.CheckString(L, 1);
                System.String arg1 = ToLua.CheckString(L, 2);
                // The short form passes true, so WriteToFile(path, text) matches WriteToFile(path,
                // text, true).
                Zenlarel.PathUtil.WriteToFile(arg0, arg1, true);
                return 0;
            }
            else if (count == 3)
            {
                System.String arg0 = ToLua.CheckString(L, 1);
                System.String arg1 = ToLua.CheckString(L, 2);
                System.Boolean arg2 = LuaDLL.luaL_checkboolean(L, 3);
                Zenlarel.PathUtil.WriteToFile(arg0, arg1, arg2);
                return 0;
            }
            // Calls with 0, 1 or 4 or more arguments fall through to this Lua error.
            return LuaDLL.luaL_throw(L, "invalid arguments to method: Zenlarel.PathUtil.WriteToFile");
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int ReadFile(IntPtr L)
    {
        try
        {
            ToLua.CheckArgsCount(L, 1);
            System.String arg0 = ToLua.CheckString(L, 1);
            // The string that PathUtil.ReadFile returns is pushed as the only result; an exception
            // it throws becomes a Lua error in the catch below.
            System.String o = Zenlarel.PathUtil.ReadFile(arg0);
            LuaDLL.lua_pushstring(L, o);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_osAppContentPath(IntPtr L)
    {
        try
        {
            // The static member is read at each access from Lua, so scripts see its current value
            // and not a copy taken when Register ran.
            LuaDLL.lua_pushstring(L, Zenlarel.PathUtil.osAppContentPath);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_appContentPath(IntPtr L)
    {
        try
        {
            // Same getter pattern: read the member, push it as a string, return one value.
            LuaDLL.lua_pushstring(L, Zenlarel.PathUtil.appContentPath);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_buildAssetBundlesPath(IntPtr L)
    {
        try
        {
            // A failure while reading this member becomes a Lua error instead of a return value.
            LuaDLL.lua_pushstring(L, Zenlarel.PathUtil.buildAssetBundlesPath);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_tmpLuaPath(IntPtr L)
    {
        try
        {
            // Pushes the current value of tmpLuaPath as a single string result.
            LuaDLL.lua_pushstring(L, Zenlarel.PathUtil.tmpLuaPath);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_luaPath(IntPtr L)
    {
        try
        {
            // Getter bound to the luaPath variable; returns one value.
            LuaDLL.lua_pushstring(L, Zenlarel.PathUtil.luaPath);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_toLuaLuaPath(IntPtr L)
    {
        try
        {
            // Getter bound to toLuaLuaPath; it takes no arguments and ignores any on the stack.
            LuaDLL.lua_pushstring(L, Zenlarel.PathUtil.toLuaLuaPath);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_extraLuaPath(IntPtr L)
    {
        try
        {
            // Pushes extraLuaPath as read at the time of this access.
            LuaDLL.lua_pushstring(L, Zenlarel.PathUtil.extraLuaPath);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_toolsPath(IntPtr L)
    {
        try
        {
            // Getter bound to toolsPath; returns one value.
            LuaDLL.lua_pushstring(L, Zenlarel.PathUtil.toolsPath);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_extraAssetsPath(IntPtr L)
    {
        try
        {
            // Pushes extraAssetsPath as read at the time of this access.
            LuaDLL.lua_pushstring(L, Zenlarel.PathUtil.extraAssetsPath);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_videoSimulationPath(IntPtr L)
    {
        try
        {
            // Getter bound to videoSimulationPath; returns one value.
            LuaDLL.lua_pushstring(L, Zenlarel.PathUtil.videoSimulationPath);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_pocketsphinxSimulationPath(IntPtr L)
    {
        try
        {
            // Last of the getters; like the others it pushes one string and returns 1.
            LuaDLL.lua_pushstring(L, Zenlarel.PathUtil.pocketsphinxSimulationPath);
            return 1;
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
    }
}
