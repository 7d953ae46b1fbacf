/*
 * Boots the real GameMain on copies of the shipped files in a temp Assets folder, then checks the
 * state sequence, the progress notices, app-version and channel handling, TV edition Escape
 * handling, BLE battery polling, the Bluetooth parent page and update downloads from a local
 * HttpListener. The constructor points Application.dataPath at the copies before any boot starts.
 * Dispose removes every registered module and the Lua file loader, so each test boots from
 * nothing. Config edits and Serve both rewrite the config file, so they must run before Boot.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Zenlarel;

namespace Game.Tests
{
    /// <summary>
    /// The boot through the real GameMain, as the player starts it, on the shipped config, database
    /// list and Lua entry file copied to a temp folder.
    /// </summary>
    public class BootTest : AppTest
    {
        /// <summary>The module registry, to drop every module a boot adds.</summary>
        class Registry : Facade
        {
            /// <summary>
            /// Reaches the protected module table through a subclass. It returns a copy of the
            /// keys, so modules can be removed while the list is walked.
            /// </summary>
            public static List<string> Names { get { return new List<string>(m_Modules.Keys); } }
        }

        public BootTest()
        {
            // Resetting to null brings back the shipped Assets path, which is read as the copy
            // source before dataPath moves to the temp folder.
            Application.dataPath = null;
            string shipped = Application.dataPath;
            Application.dataPath = TempDir + "/Assets";
            // The files the boot reads on its way to Ready: the database list, the manifest
            // bundle, the Lua entry file and the network popup prefab.
            foreach (string file in new[] { "StreamingAssets/Configs/database.json", "StreamingAssets/Win/assetbundle/assetbundle", "Lua/Main.lua", "Resources/Prefab/Popup_net.prefab" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Application.dataPath + "/" + file));
                File.Copy(shipped + "/" + file, Application.dataPath + "/" + file);
            }
            LuaFileUtils.Instance = null;    // made again on this test's Assets, and after it
        }

        public override void Dispose()
        {
            // Modules are removed before base.Dispose so that none of them carries over into the
            // next test's boot.
            foreach (string name in Registry.Names) AppFacade.Instance.RemoveModule(name);
            LuaFileUtils.Instance = null;
            base.Dispose();
        }

        /// <summary>
        /// Replaces one top-level config key whole, which is unlike a merge.
        /// </summary>
        void Config(string key, JToken value)
        {
            var config = JObject.Parse(File.ReadAllText(ConfigPath));
            config[key] = value;
            File.WriteAllText(ConfigPath, config.ToString());
        }

        static GameMain Boot()
        {
            var main = new GameObject("GameMain").AddComponent<GameMain>();
            // Boot has finished once the Ready state component has been added to the GameMain
            // object.
            Settle(() => main.GetComponent<GameState_Ready>() != null);
            return main;
        }

        /// <summary>
        /// Records the first notification argument, which is the load progress and must be a boxed
        /// float.
        /// </summary>
        class ProgressBar : Receptor
        {
            public readonly List<float> Values = new List<float>();
            public override void OnNotification(string p_event, params object[] p_data) { Values.Add((float)p_data[0]); }
        }

        class FirstValueOnly : ProgressBar
        {
            public override void OnNotification(string p_event, params object[] p_data)
            {
                base.OnNotification(p_event, p_data);
                // Removes itself from inside the notification loop, which is the case the next
                // test checks.
                ReceptorManager.Instance.RemoveReceptor(p_event, this);
            }
        }

        [Fact]
        public void AReceptorRemovingItselfWhenNotifiedLeavesTheNextOneNotified()
        {
            var receptors = Add<ReceptorManager>();
            var once = new GameObject("Once").AddComponent<FirstValueOnly>();
            var bar = new GameObject("Bar").AddComponent<ProgressBar>();
            receptors.AddReceptor("game.load", once);
            receptors.AddReceptor("game.load", bar);
            receptors.Notify("game.load", 0.5f);
            receptors.Notify("game.load", 1f);

            // once sees only the first notice, while bar still gets both, so the removal during
            // the loop skipped nobody.
            Assert.Equal(new[] { 0.5f }, once.Values);
            Assert.Equal(new[] { 0.5f, 1f }, bar.Values);
        }

        [Fact]
        public void StartReachesReadyWithModulesDatabasesAndLuaAndStartsAgainOnItsData()
        {
            // The second run boots on the databases and files that the first one left behind.
            for (int run = 0; run < 2; run++)
            {
                var main = new GameObject("GameMain").AddComponent<GameMain>();
                // The bar is registered as soon as the receptor manager exists, so it catches the
                // load notices from early on. DontDestroyOnLoad keeps it through scene loads.
                Settle(() => ReceptorManager.Instance != null);
                var bar = new GameObject("Bar").AddComponent<ProgressBar>();
                GameObject.DontDestroyOnLoad(bar);
                ReceptorManager.Instance.AddReceptor("game.load", bar);
                Settle(() => main.GetComponent<GameState_Ready>() != null);

                // The final progress notice is 1, which means loading finished.
                Assert.Equal(1f, bar.Values[bar.Values.Count - 1]);
                Assert.NotNull(AppFacade.Instance.GetModule<StoreKitUtil>());
                Assert.NotNull(AppFacade.Instance.GetModule<Zenlarel.Modules.AssetBundleManager>().AssetBundleManifestObject);
                Assert.True(File.Exists(Zenlarel.SettingManager.Instance.databasePath + "zenlarel-download.db"));
                Assert.Contains("Lua Main started", Log);
                var states = Log.FindAll(m => m.StartsWith("[GameStateMachine]"));
                // Each state machine log line ends with the state name, taken here from after its
                // last space.
                Assert.Equal(new[] { "GameState_Initializing", "GameState_Upgrading", "GameState_Ready" }, states.ConvertAll(m => m.Substring(m.LastIndexOf(' ') + 1)));

                Log.Clear();
                foreach (string name in Registry.Names) AppFacade.Instance.RemoveModule(name);
                // Removing the modules and resetting the engine loop lets the next run construct
                // GameMain from scratch.
                EngineLoop.Reset();
            }
        }

        [Fact]
        public void ANewerAppVersionClearsTheMainResourcesAndIsSaved()
        {
            // A stored version of 0.9.0 is older than 1.0.0, so the boot deletes the main resource
            // folder and saves 1.0.0.
            PlayerPrefs.SetString("AppVersion", "0.9.0");
            Directory.CreateDirectory(GameSettings.MainResourcePath);
            Boot();

            Assert.False(Directory.Exists(GameSettings.MainResourcePath));
            Assert.Equal("1.0.0", PlayerPrefs.GetString("AppVersion"));
        }

        [Fact]
        public void AnOverseasBuildSavesEnglishOnItsFirstStart()
        {
            Config("CHANNEL_VERSION", "overseas");
            Boot();

            // The default CN makes the assertion fail if the boot never saved a language.
            Assert.Equal("EN", PlayerPrefs.GetString("Setting_Language", "CN"));
        }

        [Fact]
        public void TvEditionJoinsTheSplashStartsBleAndQuitsOnTheThirdEscape()
        {
            Config("CHANNEL_VERSION", "tv_test");
            // The TV path needs Android. LoadSplash is added to the object named UI, and the Java
            // bridge logs its onInit call.
            Application.platform = RuntimePlatform.Android;
            var ui = new GameObject("UI");
            var main = new GameObject("GameMain").AddComponent<GameMain>();
            Settle(() => main.tvVersion);
            Assert.NotNull(ui.GetComponent<LoadSplash>());
            Assert.Contains(Log, m => m.StartsWith("[Java] ") && m.EndsWith(".onInit(currentActivity)"));
            Settle(() => main.GetComponent<GameState_Ready>() != null);

            Frames(1, 3.1f);    // the Escape window runs out and a new one opens
            for (int press = 1; press <= 3; press++)
            {
                // The toast appears after the second press in one window, and the third press asks
                // to quit. Frames(2) gives each press time to be handled.
                Assert.Equal(press == 3, Log.Exists(m => m.Contains(".showToast(")));
                Assert.False(EngineLoop.QuitRequested);
                Input.PressKey(KeyCode.Escape);
                Frames(2);
            }
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void TheBleBatteryIsAskedEvery180Seconds()
        {
            Application.platform = RuntimePlatform.Android;
            Boot();
            Assert.DoesNotContain(Log, m => m.EndsWith(".getBattery()"));
            // The battery is asked for at the 180 second mark: after 180 + 100 seconds there is
            // one call, and after 81 more, for 361 in all, the 360 mark adds a second.
            Frames(1, 180f);
            Frames(1, 100f);
            Assert.Single(Log.FindAll(m => m.EndsWith(".getBattery()")));
            Frames(1, 81f);
            Assert.Equal(2, Log.FindAll(m => m.EndsWith(".getBattery()")).Count);
        }

        [Theory]
        [InlineData(RuntimePlatform.IPhonePlayer, true, true)]
        [InlineData(RuntimePlatform.IPhonePlayer, false, false)]
        [InlineData(RuntimePlatform.Android, true, false)]
        public void TheBluetoothParentPageShowsOnlyOnIPhoneWithAFetchedPage(RuntimePlatform platform, bool served, bool shown)
        {
            // FreePort gives a port with nothing bound to it, so when served is false the page
            // fetch fails.
            string url = "http://127.0.0.1:" + FreePort() + "/bluetooth_parent.php";
            Config("bluetooth_parent", url);
            var server = new HttpListener();
            if (served)
            {
                server.Prefixes.Add(url.Substring(0, url.LastIndexOf('/') + 1));
                server.Start();
                // Answers a single request with an empty 200 response. The exception thrown when
                // the listener closes is caught so the background thread ends quietly.
                new Thread(() => { try { server.GetContext().Response.Close(); } catch (HttpListenerException) { } }) { IsBackground = true }.Start();
            }
            Application.platform = platform;
            GameMain main = Boot();
            Frames(2);
            // Two frames give the fetch time to complete or fail before the listener closes.
            server.Close();

            Assert.Equal(shown, main.showBlueTooth);
        }
    
        /// <summary>
        /// Turns update mode on against a local server answering each path with its text in files,
        /// keyed under the app version, chunk bytes every 100 ms; a null text holds the request until
        /// the server closes.
        /// </summary>
        HttpListener Serve(Dictionary<string, string> files, int chunk = 1 << 30)
        {
            string url = "http://127.0.0.1:" + FreePort() + "/";
            var config = JObject.Parse(File.ReadAllText(ConfigPath));
            config["updateMode"] = true;
            config["resourceUrl"]["Win"] = url;
            File.WriteAllText(ConfigPath, config.ToString());
            var server = new HttpListener();
            var closed = new ManualResetEventSlim();
            server.Prefixes.Add(url);
            server.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = server.GetContext();
                        // Strips the app version folder, so a request for /1.0.0/a.txt looks up
                        // a.txt.
                        string path = context.Request.Url.AbsolutePath.Substring("/1.0.0/".Length);
                        // Each request gets its own thread, so a held request does not block the
                        // ones after it.
                        new Thread(() =>
                        {
                            string text;
                            if (!files.TryGetValue(path, out text)) context.Response.StatusCode = 404;
                            else if (text == null) closed.Wait();
                            else
                            {
                                byte[] body = System.Text.Encoding.UTF8.GetBytes(text);
                                context.Response.ContentLength64 = body.Length;
                                // Sleeps 100 ms between chunks and not after the last one. The
                                // default chunk of 1 << 30 sends any body in a single write.
                                for (int at = 0; at < body.Length; at += chunk, Thread.Sleep(at < body.Length ? 100 : 0))
                                    context.Response.OutputStream.Write(body, at, System.Math.Min(chunk, body.Length - at));
                            }
                            // The client may have gone already, so a failing Close is ignored.
                            try { context.Response.Close(); } catch (System.Exception) { }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (HttpListenerException) { closed.Set(); }
                catch (System.ObjectDisposedException) { closed.Set(); }
            }) { IsBackground = true }.Start();
            return server;
        }

        [Fact]
        public void InUpdateModeTheBootInstallsTheUpdateBeforeStartingLua()
        {
            // The server's version 2 differs from the installed one, which makes the boot download
            // the items in manifest/main.json.
            var files = new Dictionary<string, string>
            {
                ["a.txt"] = "alpha",
                ["manifest_version/main.json"] = "2",
                ["manifest/main.json"] = "{\"version\": \"2\", \"items\": [{\"name\": \"a.txt\", \"hash\": \"h1\", \"size\": 5}]}",
            };
            using (Serve(files))
                Boot();

            Assert.Equal("alpha", File.ReadAllText(Zenlarel.SettingManager.Instance.mainResourcePath + "a.txt"));
            int installed = Log.FindIndex(m => m.StartsWith("[GameState_Upgrading] LoadProcess: finish update asset"));
            // InRange from 0 needs the install line to be found, and to come before the Lua start
            // line.
            Assert.InRange(installed, 0, Log.IndexOf("Lua Main started"));
        }

        [Fact]
        public void AFileArrivingSteadilyForLongerThanTheTimeoutAndTheDetectorIsInstalled()
        {
            // 245,760 characters sent in 4096-byte chunks make 60 writes with 59 pauses, about 5.9
            // s.
            string slow = new string('s', 240 * 1024);
            var files = new Dictionary<string, string>
            {
                ["a.txt"] = slow,
                ["manifest_version/main.json"] = "2",
                ["manifest/main.json"] = "{\"version\": \"2\", \"items\": [{\"name\": \"a.txt\", \"hash\": \"h1\", \"size\": " + slow.Length + "}]}",
            };
            using (Serve(files, 4096))    // 40 KB/s for 6 s
                Boot();

            Assert.Equal(slow, File.ReadAllText(Zenlarel.SettingManager.Instance.mainResourcePath + "a.txt"));
            Assert.DoesNotContain("low speed detected", Log);
            // A progress line with a nonzero speed shows the download was measured while it ran.
            Assert.Contains(Log, m => m.StartsWith("progress = 0.") && !m.EndsWith("speed = 0"));
        }

        [Fact]
        public void AStalledUpdateIsStoppedAndTheBootGoesOn()
        {
            // Only the version file is served, and it is held open, so the update stalls from its
            // first request.
            using (Serve(new Dictionary<string, string> { ["manifest_version/main.json"] = null }))
                Boot();

            int detected = Log.IndexOf("low speed detected");
            // The low-speed detection must be logged before the upgrade state logs its stop.
            Assert.InRange(detected, 0, Log.IndexOf("[GameState_Upgrading] LoadProcess: stop"));
        }
    }
}
