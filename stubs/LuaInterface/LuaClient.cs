// Stand-ins for tolua's global LuaClient (the component that makes the main Lua state, binds the
// wraps and runs the entry file's Main), LuaFileUtils (finds Lua files in the Lua folder, or in
// registered bundles when beZip) and Debugger.
using System;
using System.Collections.Generic;
using System.IO;
using LuaInterface;
using UnityEngine;

public class LuaClient : MonoBehaviour
{
    public static LuaClient Instance { get; protected set; }

    protected LuaState luaState;

    protected virtual void Awake()
    {
        Instance = this;
        Init();
    }

    protected virtual void Init()
    {
        luaState = new LuaState();
        Bind();
        LoadLuaFiles();
    }

    protected virtual void Bind()
    {
        LuaBinder.Bind(luaState);
    }

    protected virtual void LoadLuaFiles()
    {
        OnLoadFinished();
    }

    protected virtual void OnLoadFinished()
    {
        luaState.Start();
        StartMain();
    }

    /// <summary>Runs Main.lua, then its global Main.</summary>
    protected virtual void StartMain()
    {
        luaState.DoFile("Main.lua");
        LuaFunction main = luaState.GetFunction("Main");
        main.Call();
        main.Dispose();
    }

    public static LuaState GetMainState()
    {
        return Instance == null ? null : Instance.luaState;
    }

    protected virtual void OnDestroy()
    {
        if (Instance == this) Instance = null;
        if (luaState != null) luaState.Dispose();
        luaState = null;
    }
}

public class LuaFileUtils
{
    static LuaFileUtils s_Instance;

    public static LuaFileUtils Instance
    {
        get { return s_Instance ?? (s_Instance = new LuaFileUtils()); }
        set { s_Instance = value; }
    }

    /// <summary>Read from the registered bundles instead of the Lua folders.</summary>
    public bool beZip = false;

    protected List<string> searchPaths = new List<string>();
    protected Dictionary<string, AssetBundle> zipMap = new Dictionary<string, AssetBundle>();

    public LuaFileUtils()
    {
        searchPaths.Add(Path.Combine(Application.dataPath, "Lua"));
    }

    public void AddSearchPath(string path)
    {
        if (!searchPaths.Contains(path)) searchPaths.Insert(0, path);
    }

    /// <summary>A bundle of Lua files: "lua" holds the top folder, "lua_a_b" the folder a/b.</summary>
    public void AddSearchBundle(string name, AssetBundle bundle)
    {
        zipMap[name] = bundle;
    }

    /// <summary>A module name ("ui.main", "ui/main" or "ui/main.lua") as a relative file path.</summary>
    static string ToFileName(string name)
    {
        if (name.EndsWith(".lua")) name = name.Substring(0, name.Length - 4);
        return name.Replace('.', '/') + ".lua";
    }

    public string FindFile(string fileName)
    {
        fileName = ToFileName(fileName);
        foreach (string dir in searchPaths)
        {
            string path = Path.Combine(dir, fileName);
            if (File.Exists(path)) return path;
        }
        return null;
    }

    /// <summary>The bytes of a Lua file, or null when it is nowhere.</summary>
    public virtual byte[] ReadFile(string fileName)
    {
        if (!beZip)
        {
            string path = FindFile(fileName);
            return path == null ? null : File.ReadAllBytes(path);
        }
        fileName = ToFileName(fileName);
        string zipName = "lua";
        int slash = fileName.LastIndexOf('/');
        if (slash > 0)
        {
            zipName += "_" + fileName.Substring(0, slash).ToLower().Replace('/', '_');
            fileName = fileName.Substring(slash + 1);
        }
        AssetBundle bundle;
        if (!zipMap.TryGetValue(zipName, out bundle)) return null;
        TextAsset code = bundle.LoadAsset<TextAsset>(fileName + ".bytes");
        return code == null ? null : code.bytes;
    }
}

public static class Debugger
{
    public static void Log(string str, params object[] args)
    {
        Debug.Log(args.Length == 0 ? str : string.Format(str, args));
    }
}
