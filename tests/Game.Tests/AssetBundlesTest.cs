/*
 * Checks the asset bundle stack from end to end, using bundles that are written as zip archives
 * into the main resource folder: the bundle manager, level loading, the resource manager, the
 * shared cache, the Lua-facing factory, Lua bundle loading and the version-file loader. Each test
 * follows a fixed order: it writes config keys, then calls InitSettings, then writes the bundle
 * files, and only then adds a component and runs its initialization. The manager reads the
 * manifest bundle when it initializes, so that bundle must already be on disk. The shared manifest
 * makes ui depend on common and lists pic.sd and pic.hd as variants, which lets the assertions
 * check reference counts and which variant was picked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using LuaInterface;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenlarel;
using Zenlarel.Modules;

namespace Game.Tests
{
    public class AssetBundlesTest : AppTest
    {
        /// <summary>
        /// Maps each bundle name to its direct dependencies, so ui pulls in common. With
        /// activeVariants set to hd, a request for bundle pic resolves to pic.hd.
        /// </summary>
        const string Manifest = "{\"bundles\":{\"ui\":[\"common\"],\"common\":[],\"scenes\":[],\"pic.sd\":[],\"pic.hd\":[]},\"variants\":[\"pic.sd\",\"pic.hd\"]}";

        /// <summary>Sets config keys before the settings read it.</summary>
        void Config(string json)
        {
            JObject config = JObject.Parse(File.ReadAllText(ConfigPath));
            // Merging keeps the config keys that json does not name, so several calls can build up
            // settings before InitSettings reads the file.
            config.Merge(JObject.Parse(json));
            File.WriteAllText(ConfigPath, config.ToString());
        }

        /// <summary>A bundle file: a zip archive of the named entries.</summary>
        static void Bundle(string path, params object[] entries)
        {
            // ZipFile.Open in Create mode needs the folder to exist, and nested paths such as lua/
            // are not created for it.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Entries come in pairs of entry name and content, so i steps by two.
                for (int i = 0; i < entries.Length; i += 2)
                {
                    object data = entries[i + 1];
                    using (Stream s = zip.CreateEntry((string)entries[i]).Open())
                    {
                        // A byte[] content is written as it is, and a string content is written as
                        // UTF-8 text.
                        byte[] bytes = data as byte[] ?? Encoding.UTF8.GetBytes((string)data);
                        s.Write(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        /// <summary>The settings, the bundles of the manifest under resource/main/assetbundle/ and the bundle manager initialized.</summary>
        AssetBundleManager Bundles()
        {
            // Has to come before InitSettings, which picks up the active variant list from the
            // config.
            Config("{\"activeVariants\":{\"default\":[\"hd\"]}}");
            string dir = InitSettings().mainResourcePath + "assetbundle/";
            // The manifest bundle is named after its folder, assetbundle, and carries the manifest
            // JSON under the AssetBundleManifest entry.
            Bundle(dir + "assetbundle", "AssetBundleManifest", Manifest);
            Bundle(dir + "ui", "ui/title.txt", "Hello", "ui/card.txt", "Card");
            Bundle(dir + "common", "font.txt", "font");
            Bundle(dir + "scenes", "Lesson.unity", "scene");
            Bundle(dir + "pic.sd", "pic.txt", "small");
            Bundle(dir + "pic.hd", "pic.txt", "large");
            var manager = Add<AssetBundleManager>();
            // Run steps the engine until the Initialize operation ends, so the manifest is loaded
            // by the time the method returns.
            Run(manager, manager.Initialize());
            return manager;
        }

        [Fact]
        public void ManagerLoadsAnAssetWithItsDependencyCountsUnloadsPicksTheVariantAndReportsAMissingBundle()
        {
            var manager = Bundles();
            Assert.NotNull(manager.AssetBundleManifestObject);

            AssetBundleLoadAssetOperation title = manager.LoadAssetAsync("ui", "title", typeof(TextAsset));
            Run(manager, title);
            Assert.Equal("Hello", title.GetAsset<TextAsset>().text);
            // The printout lists (name,refcount) pairs and then each bundle's dependency list.
            // Here ui holds 0 and common holds 1 because ui references it.
            string loaded = manager.PrintLoadedAssetBundles();
            Assert.Contains("(ui,0),", loaded);
            Assert.Contains("(common,1),", loaded);
            Assert.Contains("(ui,[common,]), ", loaded);

            // Unloading ui also releases common, whose only reference came from ui, so only the
            // manifest bundle is left.
            manager.UnloadAssetBundle("ui", false);
            Assert.Equal("(assetbundle,0),\n", manager.PrintLoadedAssetBundles());
            string error;
            Assert.Null(manager.GetLoadedAssetBundle("common", out error));
            Assert.Equal("Missing bundle common", error);

            // Both requests are started before either one is run, so they are in flight together.
            // pic resolves to the hd variant, and its text is large.
            AssetBundleLoadAssetOperation pic = manager.LoadAssetAsync("pic", "pic", typeof(TextAsset));
            AssetBundleLoadAssetOperation none = manager.LoadAssetAsync("none", "x", typeof(TextAsset));
            Run(manager, pic);
            Run(manager, none);
            Assert.Equal("large", pic.GetAsset<TextAsset>().text);
            Assert.StartsWith("Failed loading bundle none: ", none.Error);
        }

        [Fact]
        public void LevelLoadsFromABundleAndCallsBack()
        {
            Bundles();
            var resources = Add<ResourceManager>();
            // Keeps the resource manager alive across the scene switch so that it can still
            // deliver the callback.
            UnityEngine.Object.DontDestroyOnLoad(resources.gameObject);
            // The sentinel tells apart a callback that has not run yet from one that reported a
            // null error, which means success.
            string result = "unset";
            resources.LoadLevelAsync("Lesson", "scenes", false, error => result = error);
            Settle(() => result != "unset");
            Assert.Null(result);
            Assert.Equal("Lesson", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ResourceManagerLoadsFromResourcesABundleAndAPngAndUnloadsUnused()
        {
            Bundles();
            var resources = Add<ResourceManager>();
            Add<ResourceLoader>();
            // Synchronous LoadAsset reads from the Resources folder under Application.dataPath, by
            // a path with no extension.
            Directory.CreateDirectory(Application.dataPath + "/Resources/Texts");
            File.WriteAllText(Application.dataPath + "/Resources/Texts/hi.txt", "hi");
            Png(TempDir + "/photo.png");

            Assert.Equal("hi", ((TextAsset)resources.LoadAsset("Texts/hi")).text);
            UnityEngine.Object card = null;
            Texture2D photo = null;
            bool unloaded = false;
            // A bundle load, a PNG read and an unload are all started together, and Settle waits
            // until all three callbacks have fired.
            resources.LoadAssetAsync("card", "ui", typeof(TextAsset), (obj, error) => card = obj);
            resources.LoadTextureAsync(TempDir + "/photo.png", tex => photo = tex);
            resources.UnloadUnusedAssetsAsync(() => unloaded = true);
            Settle(() => card != null && photo != null && unloaded);
            Assert.Equal("Card", ((TextAsset)card).text);
            Assert.Equal(2, photo.width);
        }

        [Fact]
        public void CacheSharesOneAssetAndReleasesTheBundleWithTheLastOne()
        {
            var manager = Bundles();
            Add<ResourceManager>();
            var cache = Add<ResourceCache>();
            var got = new List<UnityEngine.Object>();

            cache.LoadAssetAsync("title", "ui", typeof(TextAsset), (obj, error) => got.Add(obj));
            Settle(() => got.Count == 1);
            // The second request for a cached asset calls back at once, so got[1] can be checked
            // without settling.
            cache.LoadAssetAsync("title", "ui", typeof(TextAsset), (obj, error) => got.Add(obj));
            Assert.Same(got[0], got[1]);
            // The cache keeps one bundle reference for the asset, so ui shows 1 after two
            // requests, where a plain manager load showed 0.
            Assert.Contains("(ui,1),", manager.PrintLoadedAssetBundles());

            // A single unload drops the ui bundle, and a second call finds nothing cached and
            // returns false.
            Assert.True(cache.UnloadAsset("title", "ui", true));
            Assert.DoesNotContain("(ui,", manager.PrintLoadedAssetBundles());
            Assert.False(cache.UnloadAsset("title", "ui", true));
        }

        [Fact]
        public void GameResFactoryLoadsAssetsTexturesAndClipsForLua()
        {
            Bundles();
            Add<ResourceManager>();
            Add<ResourceLoader>();
            Add<Zenlarel.FileHelper>();
            // Clears the private static singleton so that Instance is created again against this
            // test's managers.
            typeof(GameResFactory).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            File.WriteAllBytes(TempDir + "/a.wav", Wav(8000, 1, 2, 3));
            StartLua();

            // The Lua callbacks store their results in globals. titleDone marks completion
            // separately, since title and titleErr are checked apart.
            State.DoString(@"
                local f = Zenlarel.GameResFactory.Instance
                f:LoadAssetAsync('title', 'ui', function(obj, err) title, titleErr, titleDone = obj, err, true end)
                f:LoadAssetAsync('none', 'ui', function(obj, err) none, noneErr = obj, err end)
                unloaded = f:UnloadTexture('x.png')
                f:LoadAudioClip('" + TempDir + @"/a.wav', function(c) clip = c end)");
            Settle(() => Global("titleDone") != null && Global("noneErr") != null && Global("clip") != null);
            State.DoString("Zenlarel.GameResFactory.Instance:PrintLoadedAssetBundles()");

            Assert.Equal("Hello", ((TextAsset)Global("title")).text);
            Assert.Null(Global("titleErr"));
            Assert.Null(Global("none"));
            // A missing asset in an existing bundle gives a nil object and the error NotFound.
            Assert.Equal("NotFound", Global("noneErr"));
            Assert.Equal(false, Global("unloaded"));
            Assert.Equal(3, ((AudioClip)Global("clip")).samples);
            // PrintLoadedAssetBundles writes to the log when called from Lua: ui at 0 and common
            // at 1.
            Assert.Contains(Log, l => l.Contains("(ui,0),(common,1),\n"));
        }

        [Fact]
        public void LuaBundlesLoadFromTheManifestForRequireAndALoadedBundleCallsBackAtOnce()
        {
            // Lua bundle mode makes require read scripts out of bundles listed in
            // manifest/main.json instead of plain files.
            Config("{\"luaBundleMode\":true}");
            string main = InitSettings().mainResourcePath;
            Add<FileManager>();
            Directory.CreateDirectory(main + "manifest");
            // Only lua/lua_ui.unity3d is in the lua group, so Initialize loads it, while
            // lua_extra.unity3d stays unloaded until it is asked for.
            File.WriteAllText(main + "manifest/main.json", "{\"version\":\"1\",\"items\":[{\"name\":\"lua/lua_ui.unity3d\",\"group_\":\"lua\"},{\"name\":\"ui\",\"group_\":\"main\"}]}");
            Bundle(main + "lua/lua_ui.unity3d", "main.lua.bytes", "return 'ui main'");
            Bundle(main + "lua/lua_extra.unity3d", "tool.lua.bytes", "return 'extra tool'");
            var lua = Add<Zenlarel.Modules.LuaManager>();
            try
            {
                Run(lua, lua.Initialize());
                State.DoString(@"
                    ui = require 'ui.main'
                    function done(err) errors = (errors or '') .. tostring(err) .. ';' end");
                // require 'ui.main' finds main.lua.bytes inside lua_ui.unity3d.
                Assert.Equal("ui main", Global("ui"));
                Assert.Equal(1f, lua.InitializeProgress);

                lua.LoadLuaBundle("lua_extra.unity3d", State.GetFunction("done"));
                Settle(() => Global("errors") != null);
                State.DoString("extra = require 'extra.tool'");
                Assert.Equal("extra tool", Global("extra"));
                // The bundle is already loaded, so done runs again at once with nil, and errors
                // reads nil;nil; with no settling.
                lua.LoadLuaBundle("lua_extra.unity3d", State.GetFunction("done"));
                Assert.Equal("nil;nil;", Global("errors"));

                lua.LoadMultiLuaBundles(new[] { "lua/none.unity3d" }, State.GetFunction("done"));
                // The trailing separator adds an empty last piece, so the third entry,
                // "nil;nil;error;", splits into 4.
                Settle(() => ((string)Global("errors")).Split(';').Length == 4);
                Assert.Contains("none.unity3d", (string)Global("errors"));
            }
            finally
            {
                // The loader singleton is built during Initialize for bundle mode, and clearing it
                // keeps it from reaching later tests.
                LuaFileUtils.Instance = null;
            }
        }

        [Fact]
        public void OldEnglishLoadsTheBundlesOfOneGroupFromAVersionFile()
        {
            InitSettings();
            Add<Zenlarel.OldEnglish.FileHelper>();
            string main = GameSettings.MainResourcePath;
            Directory.CreateDirectory(main + "manifest_version");
            // Only items in group main are loaded, so b.unity3d is never opened, and it does not
            // exist on disk either.
            File.WriteAllText(main + "manifest_version/main.json", "{\"version\":\"1\",\"items\":[{\"name\":\"a.unity3d\",\"group_\":\"main\"},{\"name\":\"b.unity3d\",\"group_\":\"lua\"}]}");
            Bundle(main + "a.unity3d", "a.txt", "A");

            var op = new Zenlarel.OldEnglish.AssetLoadAssetBundlesWithVersionsOperation("manifest_version/main.json", "main");
            op.Start();
            // Update returns false once the operation has finished, with or without an error.
            Settle(() => !op.Update());

            Assert.Null(op.Error);
            Assert.Equal(new[] { "a.unity3d" }, op.LoadedAssetBundles.Keys);
            Assert.Equal("A", op.LoadedAssetBundles["a.unity3d"].LoadAsset<TextAsset>("a").text);

            // A version file cut short is an error, not an empty list.
            File.WriteAllText(main + "manifest_version/main.json", "{\"version\":\"1\",\"items\":[{\"name\":\"a.unity3d\"");
            op = new Zenlarel.OldEnglish.AssetLoadAssetBundlesWithVersionsOperation("manifest_version/main.json", "main");
            op.Start();
            Settle(() => !op.Update());
            Assert.NotNull(op.Error);
        }
    }
}
