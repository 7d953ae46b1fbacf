/*
 * Extends the framework's Lua manager module with per-frame housekeeping and small helpers. Each
 * Update does three things in order. It counts time toward a periodic asynchronous unload of
 * unused assets. It checks for a reload key combination; when found, it rebuilds a list of Lua
 * module names from the Lua source folder and passes it to the global Lua function Reload. Finally
 * it runs the base Update. The other members trigger Lua or .NET garbage collection, forward
 * analytics events, and register Lua asset bundles with LuaFileUtils while recording their names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LuaInterface;
using System.IO;

namespace Zenlarel
{
    public class LuaManager : Zenlarel.Modules.LuaManager
{
    /// <summary>
    /// Resolved through AppFacade by the alias LuaManager on every access; the result is not
    /// cached.
    /// </summary>
    public static LuaManager Instance
    {
        get
        {
            return AppFacade.Instance.GetModuleByAlias<LuaManager>("LuaManager");
        }
    }

    /// <summary>
    /// Interval in minutes between asset unloads, read from settings with 5 as the default.
    /// </summary>
    private float m_assetsCollectEveryMinutes;
    private float m_assetsCollectTimer;

    void Awake()
    {
        m_assetsCollectEveryMinutes = SettingManager.Instance.GetValue<float>("assetsCollectEveryMinutes" , 5);
        m_assetsCollectTimer = 0;
    }

    public void LuaGC()
    {
        LuaState lua = LuaClient.GetMainState();
        // Forces a full collection cycle on the main Lua state. GarbageCollect below covers only
        // the managed .NET heap.
        lua.LuaGC(LuaGCOptions.LUA_GCCOLLECT);
    }

    public void GarbageCollect()
    {
        System.GC.Collect();
    }

    public void RunBlueTooth()
    {
        
    }

    public void UMengTj(string name)
    {
        Umeng.Analytics.Event(name);
    }

    public void UMengTjLabel(string name, string value)
    {
        Umeng.Analytics.Event(name , value);
    }

    public void UMengTjEvent(string name, string e_name)
    {
        Umeng.Analytics.Event(name , e_name);
    }

    public void UMengStartLevel(string name)
    {
        Umeng.GA.StartLevel(name);
    }

    public void UMengFinishLevel(string name)
    {
        Umeng.GA.FinishLevel(name);
    }

    void AddSearchBundles(Dictionary<string, AssetBundle> loadedAssetBundles)
    {
        if(loadedAssetBundles != null)
        {
            foreach(KeyValuePair<string, AssetBundle> keyValue in loadedAssetBundles)
            {
                AddSearchBundle(keyValue.Key , keyValue.Value);
            }
        }
    }

    void AddSearchBundle(string abName, AssetBundle ab)
    {
        // Only bundle names ending in .unity3d are registered. For example, lua/lua_ui.unity3d is
        // recorded in full and lowercased, then registered with LuaFileUtils as lua_ui. Both
        // replacements are case-sensitive and run before lowercasing.
        if(abName.EndsWith(".unity3d"))
        {
            m_LoadedAssetBundleNames.Add(abName.ToLower());

            abName = abName.Replace("lua/" , string.Empty);
            abName = abName.Replace(".unity3d" , string.Empty);

            LuaFileUtils.Instance.AddSearchBundle(abName.ToLower() , ab);
        }
    }

    private HashSet<string> m_LoadedAssetBundleNames = new HashSet<string>();

    protected override void Update()
    {
        m_assetsCollectTimer += Time.deltaTime;
        // The setting is in minutes, so the default of 5 gives a threshold of 300 seconds. The
        // timer resets to 0 rather than subtracting the interval, which drops any overshoot.
        if(m_assetsCollectTimer >= m_assetsCollectEveryMinutes * 60)
        {
            m_assetsCollectTimer = 0f;

            Zenlarel.Modules.ResourceManager rm = Zenlarel.Modules.ResourceManager.Instance;
            if(rm != null)
            {
                rm.UnloadUnusedAssetsAsync();
            }
        }

        // GetKeyUp makes the Ctrl+Return path fire once, on the frame Return is released. The
        // tvVersion path uses GetKey for both keys, so it fires on every frame LeftShift and
        // LeftAlt are held.
        bool reloadKeysPressed = (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && Input.GetKeyUp(KeyCode.Return);
		if((!GameMain.Instance.tvVersion && reloadKeysPressed) || (GameMain.Instance.tvVersion && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftAlt)))
        {
            LuaState lua = LuaClient.GetMainState();

            string folderPath = PathUtil.luaPath;

            List<string> files = new List<string>();
            List<string> folders = new List<string>();

            PathUtil.TraverseR(folderPath, ref files, ref folders);

            for(int i = 0; i < files.Count; i++)
            {
                //过滤掉DS_Store文件
                if(files[i].EndsWith(".DS_Store"))
                    continue;
                string extension = Path.GetExtension(files[i]);

                // Turns a file path into a dotted module name; for example, folderPath followed by
                // ui/menu.lua becomes ui.menu.
                if (extension != string.Empty)
                {
                    files[i] = files[i].Replace(extension, string.Empty);
                    files[i] = files[i].Replace(folderPath, string.Empty);
                    files[i] = files[i].Replace("/", ".");
                }
            }

            DynamicDictionary args = new DynamicDictionary();
            args.set("files", files.ToArray());

            // Calls the Lua global Reload with a single dictionary whose files field holds the
            // module names.
            var func = lua.GetFunction("Reload");
            func.Call<DynamicDictionary>(args);
        }

        // Runs after both checks, so the base module's per-frame work happens every frame, whether
        // or not anything above fired.
        base.Update();
    }
}
}
