/// <summary>
/// Exposes Zenlarel.GameResFactory to Lua; each binding checks the Lua stack, calls the factory and
/// returns how many values it pushed.
/// </summary>
public class Zenlarel_GameResFactoryWrap
{
    /// <summary>
    /// Builds the Lua class for GameResFactory. Every RegFunction and RegVar call lands in the
    /// class table that BeginClass opens and EndClass closes, so new bindings must be added between
    /// those two calls.
    /// </summary>
    public static void Register(LuaInterface.LuaState L)
    {
        // The second argument makes object the Lua-side base type of GameResFactory.
        L.BeginClass(typeof(Zenlarel.GameResFactory), typeof(object), null);
        L.RegFunction("LoadAsset", LoadAsset);
        L.RegFunction("LoadAssetAsync", LoadAssetAsync);
        L.RegFunction("LoadLevelAsync", LoadLevelAsync);
        L.RegFunction("UnloadUnusedAssets", UnloadUnusedAssets);
        L.RegFunction("GarbageCollect", GarbageCollect);
        L.RegFunction("LoadAssetBundleAsync", LoadAssetBundleAsync);
        L.RegFunction("UnloadAssetBundle", UnloadAssetBundle);
        L.RegFunction("UnloadAllAssetBundles", UnloadAllAssetBundles);
        L.RegFunction("PrintLoadedAssetBundles", PrintLoadedAssetBundles);
        L.RegFunction("LoadTextureAsync", LoadTextureAsync);
        L.RegFunction("UnloadTexture", UnloadTexture);
        L.RegFunction("LoadAudioClip", LoadAudioClip);
        // New is the Lua-side constructor. It maps to _CreateZenlarel_GameResFactory, which
        // accepts no arguments.
        L.RegFunction("New", _CreateZenlarel_GameResFactory);
        // __tostring uses ToLua's shared op_ToString, so tostring(factory) in Lua goes through the
        // generic handler.
        L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
        // Instance has a getter and a null setter, so Lua can read it but has no assignment
        // binding.
        L.RegVar("Instance", get_Instance, null);
        L.EndClass();
    }

    /// <summary>
    /// The MonoPInvokeCallback attribute marks these static methods as callable from native Lua
    /// code, which ahead-of-time compiled builds need. Each method follows the Lua C-function rule
    /// of returning the number of values it left on the stack.
    /// </summary>
    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int _CreateZenlarel_GameResFactory(System.IntPtr L)
    {
        try
        {
            // The ctor takes no Lua arguments. GameResFactory.New() leaves an empty stack, so
            // count is 0. Any argument at all, such as New(1) with count 1, falls through to the
            // Lua error below.
            int count = LuaInterface.LuaDLL.lua_gettop(L);
            if (count == 0)
            {
                Zenlarel.GameResFactory obj = new Zenlarel.GameResFactory();
                LuaInterface.ToLua.PushObject(L, obj);
                return 1;
            }

            // luaL_throw raises a Lua error with this message, and its result is returned so the
            // method still yields an int.
            return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: Zenlarel.GameResFactory.New");
        }
        catch (System.Exception e)
        {
            // toluaL_exception turns any C# exception from the checks or the constructor into a
            // Lua error instead of letting it cross the native boundary. Every binding below ends
            // with the same handler.
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int LoadAsset(System.IntPtr L)
    {
        try
        {
            // Exactly two stack values are required: the factory as self at index 1, from the
            // colon call factory:LoadAsset(name), and the asset name at index 2. Any other count
            // fails here before the factory is touched.
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
            string assetName = LuaInterface.ToLua.CheckString(L, 2);
            // Loading here is synchronous: the asset comes back directly and is pushed as the
            // single return value.
            UnityEngine.Object result = obj.LoadAsset(assetName);
            LuaInterface.ToLua.Push(L, result);
            return 1;
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int LoadAssetAsync(System.IntPtr L)
    {
        try
        {
            // The number of stack values, self included, selects the overload. 3 means name plus
            // callback, 4 adds a bundle name and 5 adds a type. For example,
            // factory:LoadAssetAsync("a", "b", fn) leaves 4 values and takes the bundle branch.
            int count = LuaInterface.LuaDLL.lua_gettop(L);

            if (count == 3)
            {
                Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
                string assetName = LuaInterface.ToLua.CheckString(L, 2);
                LuaInterface.LuaFunction callback = LuaInterface.ToLua.CheckLuaFunction(L, 3);
                obj.LoadAssetAsync(assetName, callback);
                // Nothing is pushed, because the result reaches Lua only through the callback, so
                // the binding returns 0.
                return 0;
            }
            else if (count == 4)
            {
                Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
                string assetName = LuaInterface.ToLua.CheckString(L, 2);
                string bundleName = LuaInterface.ToLua.CheckString(L, 3);
                LuaInterface.LuaFunction callback = LuaInterface.ToLua.CheckLuaFunction(L, 4);
                obj.LoadAssetAsync(assetName, bundleName, callback);
                return 0;
            }
            else if (count == 5)
            {
                Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
                string assetName = LuaInterface.ToLua.CheckString(L, 2);
                string bundleName = LuaInterface.ToLua.CheckString(L, 3);
                // CheckMonoType reads a type value from Lua, which is passed to the four-argument
                // overload as assetType.
                System.Type assetType = LuaInterface.ToLua.CheckMonoType(L, 4);
                LuaInterface.LuaFunction callback = LuaInterface.ToLua.CheckLuaFunction(L, 5);
                obj.LoadAssetAsync(assetName, bundleName, assetType, callback);
                return 0;
            }
            else
            {
                // Counts other than 3, 4 or 5, such as a call with only self and a name, end in
                // this Lua error.
                return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: Zenlarel.GameResFactory.LoadAssetAsync");
            }
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int LoadLevelAsync(System.IntPtr L)
    {
        try
        {
            int count = LuaInterface.LuaDLL.lua_gettop(L);

            // A count of 3 (self, name, additive flag) calls the overload with a null callback, so
            // Lua gets no completion call.
            if (count == 3)
            {
                Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
                string levelName = LuaInterface.ToLua.CheckString(L, 2);
                bool isAdditive = LuaInterface.LuaDLL.luaL_checkboolean(L, 3);
                obj.LoadLevelAsync(levelName, isAdditive, (LuaInterface.LuaFunction) null);
                return 0;
            }
            else if (count == 4 && LuaInterface.TypeChecker.CheckTypes<bool, LuaInterface.LuaFunction>(L, 3))
            {
                Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
                string levelName = LuaInterface.ToLua.CheckString(L, 2);
                // With count 4, CheckTypes inspects indexes 3 and 4 to tell (additive, callback)
                // apart from (bundle, additive). This test already matched bool then function, so
                // the unchecked lua_toboolean and ToLuaFunction reads are used. If indexes 3 and 4
                // match neither pair, neither branch runs and the call ends in the error below.
                bool isAdditive = LuaInterface.LuaDLL.lua_toboolean(L, 3);
                LuaInterface.LuaFunction callback = LuaInterface.ToLua.ToLuaFunction(L, 4);
                obj.LoadLevelAsync(levelName, isAdditive, callback);
                return 0;
            }
            else if (count == 4 && LuaInterface.TypeChecker.CheckTypes<string, bool>(L, 3))
            {
                Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
                string levelName = LuaInterface.ToLua.CheckString(L, 2);
                // This branch runs because index 3 is a string and index 4 a bool, so ToString
                // reads the bundle name without another check. The callback is again null.
                string bundleName = LuaInterface.ToLua.ToString(L, 3);
                bool isAdditive = LuaInterface.LuaDLL.lua_toboolean(L, 4);
                obj.LoadLevelAsync(levelName, bundleName, isAdditive, (LuaInterface.LuaFunction) null);
                return 0;
            }
            else if (count == 5)
            {
                Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
                string levelName = LuaInterface.ToLua.CheckString(L, 2);
                string bundleName = LuaInterface.ToLua.CheckString(L, 3);
                // With count 5, every argument is read with a checking call, so a wrong type at
                // any index raises an error.
                bool isAdditive = LuaInterface.LuaDLL.luaL_checkboolean(L, 4);
                LuaInterface.LuaFunction callback = LuaInterface.ToLua.CheckLuaFunction(L, 5);
                obj.LoadLevelAsync(levelName, bundleName, isAdditive, callback);
                return 0;
            }
            else
            {
                return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: Zenlarel.GameResFactory.LoadLevelAsync");
            }
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int UnloadUnusedAssets(System.IntPtr L)
    {
        try
        {
            int count = LuaInterface.LuaDLL.lua_gettop(L);

            if (count == 1)
            {
                Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
                // Called with self alone, the unload runs with a null callback. A function passed
                // as the second argument is forwarded instead.
                obj.UnloadUnusedAssets(null);
                return 0;
            }
            else if (count == 2)
            {
                Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
                LuaInterface.LuaFunction callback = LuaInterface.ToLua.CheckLuaFunction(L, 2);
                obj.UnloadUnusedAssets(callback);
                return 0;
            }
            else
            {
                return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: Zenlarel.GameResFactory.UnloadUnusedAssets");
            }
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int GarbageCollect(System.IntPtr L)
    {
        try
        {
            // GarbageCollect, UnloadAllAssetBundles and PrintLoadedAssetBundles take only self, so
            // CheckArgsCount(L, 1) rejects any extra argument.
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
            obj.GarbageCollect();
            return 0;
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int LoadAssetBundleAsync(System.IntPtr L)
    {
        try
        {
            LuaInterface.ToLua.CheckArgsCount(L, 3);
            Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
            string bundleName = LuaInterface.ToLua.CheckString(L, 2);
            LuaInterface.LuaFunction callback = LuaInterface.ToLua.CheckLuaFunction(L, 3);
            obj.LoadAssetBundleAsync(bundleName, callback);
            return 0;
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int UnloadAssetBundle(System.IntPtr L)
    {
        try
        {
            LuaInterface.ToLua.CheckArgsCount(L, 3);
            Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
            string bundleName = LuaInterface.ToLua.CheckString(L, 2);
            // Index 3 must be a boolean for unloadAllObjects, and luaL_checkboolean raises an
            // error for any other type rather than coercing it.
            bool unloadAllObjects = LuaInterface.LuaDLL.luaL_checkboolean(L, 3);
            obj.UnloadAssetBundle(bundleName, unloadAllObjects);
            return 0;
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int UnloadAllAssetBundles(System.IntPtr L)
    {
        try
        {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
            obj.UnloadAllAssetBundles();
            return 0;
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int PrintLoadedAssetBundles(System.IntPtr L)
    {
        try
        {
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
            obj.PrintLoadedAssetBundles();
            return 0;
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int LoadTextureAsync(System.IntPtr L)
    {
        try
        {
            LuaInterface.ToLua.CheckArgsCount(L, 3);
            Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
            string textureName = LuaInterface.ToLua.CheckString(L, 2);
            LuaInterface.LuaFunction callback = LuaInterface.ToLua.CheckLuaFunction(L, 3);
            obj.LoadTextureAsync(textureName, callback);
            return 0;
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int UnloadTexture(System.IntPtr L)
    {
        try
        {
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
            string textureName = LuaInterface.ToLua.CheckString(L, 2);
            // Unlike most bindings here, UnloadTexture returns a value. Its bool result is pushed,
            // so factory:UnloadTexture(name) yields true or false in Lua.
            bool result = obj.UnloadTexture(textureName);
            LuaInterface.LuaDLL.lua_pushboolean(L, result);
            return 1;
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int LoadAudioClip(System.IntPtr L)
    {
        try
        {
            LuaInterface.ToLua.CheckArgsCount(L, 3);
            Zenlarel.GameResFactory obj = (Zenlarel.GameResFactory) LuaInterface.ToLua.CheckObject<Zenlarel.GameResFactory>(L, 1);
            string clipName = LuaInterface.ToLua.CheckString(L, 2);
            LuaInterface.LuaFunction callback = LuaInterface.ToLua.CheckLuaFunction(L, 3);
            obj.LoadAudioClip(clipName, callback);
            return 0;
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int get_Instance(System.IntPtr L)
    {
        try
        {
            // Instance is a static property, so no self is read from the stack. The getter ignores
            // any arguments and pushes whatever Instance holds.
            LuaInterface.ToLua.PushObject(L, Zenlarel.GameResFactory.Instance);
            return 1;
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }
}
