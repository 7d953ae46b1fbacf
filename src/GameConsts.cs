/*
 * Gathers the version key names, folder names and JSON file names that resource, version and
 * manifest handling look up.
 */
using UnityEngine;

/// <summary>
/// Because these are const, each value is copied into every caller at compile time, so changing one
/// means rebuilding all code that reads it.
/// </summary>
public static class GameConsts
{
    // 客户端、数据库版本号
    public const string kAppVersion = "AppVersion";
    public const string kDatabaseVersion = "DatabaseVersion";

    // 资源目录
    public const string resourceFolder = "resource";
    public const string moduleResourceFolder = "module";
    public const string mainResourceFolder = "main";
    public const string assetBundleFolder = "assetbundle";
    public const string luaFolder = "lua";
    public const string videoFolder = "video";

    // 资源信息文件
    public const string luaBundleFile = "luaBundleList.json";
    public const string appVersionFile = "appVersion.json";
    public const string assetVersionFile = "assetVersions.json";
    public const string mainVersionFile = "mainVersions.json";

    // 清单信息文件
    public const string manifestFolder = "manifest";
    public const string manifestVersionFolder = "manifest_version";
    public const string mainManifestFile = "main.json";
    public const string allManifestFile = "all.json";
    public const string updateManifestFile = "update.json";
    public const string homesceneManFile = "scene_home.json";
}
