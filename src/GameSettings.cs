/*
 * Static game settings: mode flags plus a set of file paths built on demand from the running
 * platform. DataPathV2 picks a writable base folder per platform, and the resource, photo and
 * database paths each append a fixed subfolder to it, so every read recomputes the whole chain.
 * AppContentPath instead points at content shipped inside the app, and OsAppContentPath adds a
 * platform folder name taken from GetOS(RuntimePlatform). GetMiTime builds a numeric timestamp
 * string down to milliseconds.
 */
using UnityEngine;
using System;
using Zenlarel;

public static class GameSettings
{

    public const string ExtName = ".unity3d";
    public static bool DevelopMode = false;
    public static bool EnableLuaDebug = false;
    public static bool LuaEncryptMode = false;
    public static bool UpdateMode = true;
    public const string Secret = "YOUR_SECRET_HERE";
    public const string AppNameV2 = "Zenlarel";
    public const int DatabaseVersion = 0;
    public static string DataPathV2
    {
        get
        {
            if (Application.isMobilePlatform)
            {
                return Application.persistentDataPath + "/" + AppNameV2.ToLower() + "/";
            }
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                // In the editor the data folder is placed beside the Assets folder; for
                // "/proj/Assets" the last slash is at index 5, so the result is "/proj/" +
                // "zenlarel/".
                int i = Application.dataPath.LastIndexOf('/');
                return Application.dataPath.Substring(0, i + 1) + AppNameV2.ToLower() + "/";
            }

            // Players that are neither mobile nor editor read from streaming assets, in a
            // subfolder named by PlatformUtil.GetOS().
            return Application.streamingAssetsPath + "/" + PlatformUtil.GetOS() + "/";
        }
    }

    public static string ResourcePath
    {
        get
        {
            return DataPathV2 + "resource/";
        }
    }

    public static string ModuleResourcePath
    {
        get
        {
            return ResourcePath + "module/";
        }
    }

    public static string MainResourcePath
    {
        get
        {
            return ResourcePath + "main/";
        }
    }

    public static string PhotoPath
    {
        get
        {
            return DataPathV2 + "photo/";
        }
    }

    public static string DatabasePath
    {
        get
        {
            return DataPathV2 + "database/zenlarel.db";
        }
    }

    public static string GetMiTime()
    {
        // The epoch is moved into local time so that subtracting it from the local DateTime.Now
        // gives whole seconds since the epoch.
        System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));// 当地时区
        long timeStamp = (long)(DateTime.Now - startTime).TotalSeconds; // 相差00:00:00
        // The milliseconds are zero-padded, so 1700000000 s and 5 ms gives "1700000000005" and
        // 123 ms gives "1700000000123".
        return timeStamp + "" + DateTime.Now.Millisecond.ToString("000");
    }

    public static string AppContentPath
    {
        get
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                // On Android the packaged assets sit inside the APK, so the path is a jar URL into
                // its assets folder.
                return "jar:file://" + Application.dataPath + "!/assets/";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return Application.dataPath + "/Raw/";
            }
            else
            {
                return Application.streamingAssetsPath + "/";
            }
        }
    }

    public static string OsAppContentPath
    {
        get
        {
            // On a Windows player this yields streamingAssetsPath + "/Win/"; on a platform GetOS
            // maps to an empty string it ends in "//".
            return AppContentPath + GetOS(Application.platform) + "/";
        }
    }

    public static string GetOS2()
    {
        // Returns "TV" only when GameMain.Instance.tvVersion is set, otherwise "Android".
        if (GameMain.Instance.tvVersion)
            return "TV";
        else
            return "Android";
    }
    public static string GetOS()
    {
        // The parameterless overload returns "Android" on every platform; the overload below maps
        // the actual platform.
        return "Android";
    }

    public static string GetOS(RuntimePlatform platform)
    {
        switch(platform)
        {
            case RuntimePlatform.Android:
                return "Android";
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                return "Win";
            case RuntimePlatform.IPhonePlayer:
                return "iOS";
            default:
                return string.Empty;
        }
    }
}
