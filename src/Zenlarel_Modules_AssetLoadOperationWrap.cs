/// <summary>
/// Registers AssetLoadOperation with Lua as a subclass of Operation, exposing tostring and a
/// read-only Progress. The getter reads the value at stack index 1, casts it to AssetLoadOperation
/// and pushes Progress as a Lua number. If that fails, the error passed to toluaL_exception
/// includes the object and a message about indexing nil.
/// </summary>
public class Zenlarel_Modules_AssetLoadOperationWrap
{
    public static void Register(LuaInterface.LuaState L)
    {
        L.BeginClass(typeof(Zenlarel.Modules.AssetLoadOperation), typeof(Zenlarel.Modules.Operation), null);
        L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
        L.RegVar("Progress", get_Progress, null);
        L.EndClass();
    }

    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    private static int get_Progress(System.IntPtr L)
    {
        object o = null;

        try
        {
            o = LuaInterface.ToLua.ToObject(L, 1);
            Zenlarel.Modules.AssetLoadOperation obj = (Zenlarel.Modules.AssetLoadOperation) o;
            float progress = obj.Progress;
            LuaInterface.LuaDLL.lua_pushnumber(L, progress);
            return 1;
        }
        catch (System.Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index Progress on a nil value");
        }
    }
}
