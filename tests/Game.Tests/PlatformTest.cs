/*
 * Tests the platform glue: the state machine's hook order, the native bridges whose calls appear
 * in Log as tagged lines and whose SendMessage callbacks reach Lua listeners, the TV key handling,
 * the bad-network popup, and LuaManager's periodic unload and reload. Lua callbacks store values
 * in the global got table through Recorder, and Got joins them with commas for the asserts.
 * Unstarted gives a disabled GameMain, so code that asks the startup object for the TV flag finds
 * one without booting the game. Hooks is static and shared, so a test clears it just before the
 * step it measures.
 */
using System.Collections.Generic;
using System.IO;
using LuaInterface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenlarel;
using Zenlarel.Modules;

namespace Game.Tests
{
    public class PlatformTest : AppTest
    {
        /// <summary>
        /// Static, so it outlives each test; the state machine test clears it after its first
        /// transition.
        /// </summary>
        public static readonly List<string> Hooks = new List<string>();

        public class StateA : GameStateBase
        {
            public override void PrepareEnter() { Hooks.Add("A.PrepareEnter"); }
            public override void PrepareExit() { Hooks.Add("A.PrepareExit"); }
            public override void Exit() { Hooks.Add("A.Exit"); }
            public override void DoneExit() { Hooks.Add("A.DoneExit"); }
        }

        public class StateB : GameStateBase
        {
            public override void PrepareEnter() { Hooks.Add("B.PrepareEnter"); }
            public override void Enter() { Hooks.Add("B.Enter"); }
            public override void DoneEnter() { Hooks.Add("B.DoneEnter"); }
        }

        [Fact]
        public void StateMachineInterleavesTheHooksAndDropsTheOldState()
        {
            var machine = Add<GameStateMachine>();
            StateA a = machine.StateTransition<StateA>();
            // Cleared after entering A, so only the hooks of the A to B transition are recorded.
            Hooks.Clear();
            machine.StateTransition<StateB>();
            Frames(1);

            // The hooks interleave: each stage of A's exit runs just before the same stage of B's
            // enter. The frame above lets the final stages run.
            Assert.Equal(new[] { "A.PrepareExit", "B.PrepareEnter", "A.Exit", "B.Enter", "A.DoneExit", "B.DoneEnter" }, Hooks);
            // Unity's == reports a destroyed component as null; Assert.Null would not, because the
            // C# reference remains.
            Assert.True(a == null);
            Assert.NotNull(machine.GetComponent<StateB>());
        }

        /// <summary>A Lua function that records the given field of its argument in "got".</summary>
        static LuaFunction Recorder(string field)
        {
            // got = got or {} keeps earlier records, so several recorders share one list. Each
            // call redefines the global recorder, but GetFunction takes the current one, so each
            // LuaFunction keeps its own field.
            State.DoString("got = got or {} function recorder(d) got[#got + 1] = d:get('" + field + "') end");
            return State.GetFunction("recorder");
        }

        static string Got()
        {
            State.DoString("got_text = table.concat(got, ',')");
            return (string)Global("got_text");
        }

        [Fact]
        public void WeixinCallsReachTheActivityAndItsCallbacksReachLua()
        {
            StartLua();
            var wx = Add<WeixinManager>();
            Assert.False(WeixinManager.IsAppInstalled());
            WeixinManager.SendMessageToWX("t", "d", "th", "http://x");
            WeixinManager.LaunchMiniProgram("user", "path");
            Assert.Contains("[Java] currentActivity.WX_IsAppInstalled()", Log);
            Assert.Contains("[Java] currentActivity.sendReq(t, d, th, http://x)", Log);
            Assert.Contains("[Java] currentActivity.WX_LaunchMiniProgram(user, path)", Log);

            wx.AddListener(WeixinManager.ON_WX_AUTHORIZED, Recorder("code"), null);
            // SendMessage delivers the callback as the native side would, and the listener
            // receives a dictionary whose code field is "CODE".
            wx.gameObject.SendMessage("WX_OnAuthorized", "CODE");
            Assert.Equal("CODE", Got());
        }

        [Fact]
        public void StoreKitCallbacksReachLua()
        {
            StartLua();
            Add<StoreKitUtil>();
            StoreKitUtil store = StoreKitUtil.Instance;
            store.AddListener(StoreKitUtil.ON_PURCHASED, Recorder("jsonData"), null);
            store.AddListener(StoreKitUtil.ON_RESTORE_PURCHASES, Recorder("state"), null);

            store.gameObject.SendMessage("_Iap_OnPurchased", "{}");
            store.gameObject.SendMessage("_Iap_OnRestorePurchases", "restored");

            // The records follow the order of the two messages: the purchase payload, then the
            // restore state.
            Assert.Equal("{},restored", Got());
        }

        [Fact]
        public void ClipboardTextGoesToTheActivityAndComesBackToTheLuaFunctionOnce()
        {
            StartLua();
            // Set before the module is added and the clipboard is used, because the asserted Java
            // call is expected on Android.
            Application.platform = RuntimePlatform.Android;
            var api = Add<CPCommonApi>();
            CPCommonApi.CopyTextToClipboard("hello");
            Assert.Contains("[Java] currentActivity.clipBoard(hello)", Log);

            State.DoString("got = {} function paste(text) got[#got + 1] = text end");
            CPCommonApi.GetTextToClipboard(State.GetFunction("paste"));
            api.gameObject.SendMessage("OnGetTextFromClipboard", "hello");
            api.gameObject.SendMessage("OnGetTextFromClipboard", "again");
            // paste is called only for the first message. The second finds no pending function, so
            // got holds only "hello".
            Assert.Equal("hello", Got());
        }

        [Fact]
        public void UmengStartsWithTheChannelAndHearsPauseResumeAndQuit()
        {
            InitSettings();
            Add<UMengUtil>();
            new GameObject("Umeng").AddComponent<UmengManager>();
            Frames(1);
            EngineLoop.Pause(true);
            EngineLoop.Pause(false);
            Application.Quit();
            // A frame after the quit lets the kill-process call be logged after
            // "Application.Quit".
            Frames(1);

            // The channel "local" comes from the config's umengChannel, as SettingsTest also
            // asserts.
            Assert.Contains("[Umeng] Analytics.StartWithAppKeyAndChannelId(YOUR_UMENG_APP_KEY, local)", Log);
            int start = Log.IndexOf("[Umeng] Analytics.onPause()");
            // GetRange checks that the pause, resume, quit and kill entries are consecutive and in
            // this order.
            Assert.Equal(new[] { "[Umeng] Analytics.onPause()", "[Umeng] Analytics.onResume()", "Application.Quit", "[Umeng] Analytics.onKillProcess()" }, Log.GetRange(start, 4));
        }

        [Fact]
        public void ExampleButtonsStartAndFinishALevel()
        {
            new GameObject("Example").AddComponent<Example>();
            Frames(1);
            GUI.Click("StartLevel");
            Frames(1);
            GUI.Click("FinishLevel");
            Frames(1);

            Assert.Contains("[Umeng] Analytics.StartWithAppKeyAndChannelId(app key, App Store)", Log);
            int start = Log.IndexOf("[Umeng] GA.StartLevel(your level name)");
            // The level-finish entry must come right after the level-start entry.
            Assert.Equal("[Umeng] GA.FinishLevel(your level name)", Log[start + 1]);
        }
    
        /// <summary>The startup object's GameMain, awake but not started, so nothing boots.</summary>
        static GameMain Unstarted(bool tv)
        {
            var main = new GameObject("GameMain").AddComponent<GameMain>();
            main.enabled = false;
            main.tvVersion = tv;
            return main;
        }

        [Theory]
        [InlineData(true, "tv_up,tv_ok,tv_back")]
        [InlineData(false, "tv_back")]
        public void TvKeysReachLuaListenersAndArrowsOnlyInTheTvEdition(bool tv, string events)
        {
            // The TV flag is set before TvUtil is added and Lua listeners are attached.
            Unstarted(tv);
            StartLua();
            var util = Add<TvUtil>();
            // on(name) returns a closure for that name. The global f is overwritten for each key,
            // but GetFunction takes the closure current at that moment.
            State.DoString("got = {} function on(name) return function() got[#got + 1] = name end end");
            foreach (string key in new[] { TvUtil.EVENT_TV_UP, TvUtil.EVENT_TV_OK, TvUtil.EVENT_TV_BACK })
            {
                State.DoString("f = on('" + key + "')");
                util.AddListener(key, State.GetFunction("f"), null);
            }
            foreach (KeyCode key in new[] { KeyCode.UpArrow, KeyCode.Return, KeyCode.Escape })
            {
                Input.PressKey(key);
                // Two frames per key let each press be handled before the next. Outside the TV
                // edition only Escape gives an event, so got is "tv_back".
                Frames(2);
            }

            Assert.Equal(events, Got());
        }

        [Fact]
        public void BoardCallsReachTheAndroidBridgeWithTheirArguments()
        {
            Unstarted(false);
            Application.platform = RuntimePlatform.Android;
            // The flags are static, so they are reset to make the first connectPad actually send.
            IOSToUnity.connected = IOSToUnity.connecting = false;
            IOSToUnity.connectPad("pad-1");
            // The second call, made while connecting is still true, sends nothing; the single
            // matching log line below shows this.
            IOSToUnity.connectPad("pad-1");
            IOSToUnity.showInfo("hi");
            IOSToUnity.WXPay("p1");
            IOSToUnity.closeApp();

            Assert.True(IOSToUnity.connecting);
            Assert.Single(Log.FindAll(m => m.StartsWith("[Java] ") && m.EndsWith(".connectPad(pad-1)")));
            Assert.Contains("[Java] currentActivity.showToast(hi)", Log);
            Assert.Contains("[Java] currentActivity.WXPayDetail(p1)", Log);
            Assert.Contains("[Java] currentActivity.CloseAll()", Log);

            // The board's native messages reach BlueTooth, which keeps the flags.
            Add<BlueTooth>().gameObject.SendMessage("OnConnected", "pad-1");
            Assert.True(IOSToUnity.connected && !IOSToUnity.connecting);
            IOSToUnity.openIdentify();
            Assert.Contains(Log, m => m.StartsWith("[Java] ") && m.EndsWith(".openIdentification()"));
            // Reset because connected is static and would leak into later tests.
            IOSToUnity.connected = false;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheBadNetPopupOpensOnlyInTheTvEditionAndEnterOrItsButtonQuits(bool button)
        {
            // After null, dataPath gives the path where the shipped prefab is found. dataPath is
            // then moved to TempDir, where a copy of the prefab is placed.
            Application.dataPath = null;
            string prefab = Application.dataPath + "/Resources/Prefab/Popup_net.prefab";
            Application.dataPath = TempDir + "/Assets";
            Directory.CreateDirectory(Application.dataPath + "/Resources/Prefab");
            File.Copy(prefab, Application.dataPath + "/Resources/Prefab/Popup_net.prefab");

            Unstarted(false).ShowBadNetPopup();
            Frames(1);
            // With tvVersion false, ShowBadNetPopup creates no popup.
            Assert.Null(GameObject.Find("Popup_Net(Clone)"));

            GameMain.Instance.tvVersion = true;
            GameMain.Instance.ShowBadNetPopup();
            Frames(1);
            Button ok = GameObject.Find("Popup_Net(Clone)/Button").GetComponent<Button>();
            Assert.False(EngineLoop.QuitRequested);
            // Either the popup's button or the Return key must lead to a quit request.
            if (button) ok.onClick.Invoke();
            else Input.PressKey(KeyCode.Return);
            Frames(1);
            Assert.True(EngineLoop.QuitRequested);
        }
    
        [Fact]
        public void LuaManagerUnloadsUnusedAssetsEachPeriodAndCtrlEnterReloadsTheLuaFiles()
        {
            var config = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(ConfigPath));
            // A one-minute period: 59 seconds of frame time do not trigger the unload, and one
            // more second does.
            config["assetsCollectEveryMinutes"] = 1;
            File.WriteAllText(ConfigPath, config.ToString());
            Directory.CreateDirectory(PathUtil.luaPath + "ui");
            File.WriteAllText(PathUtil.luaPath + "Main.lua", "");
            File.WriteAllText(PathUtil.luaPath + "ui/main.lua", "");
            Unstarted(false);
            InitSettings();
            Add<ResourceManager>();
            StartLua();
            // Reload gets the files as a C# array, so Length and 0-based indexing apply. Each file
            // arrives as a module name relative to luaPath, e.g. "ui/main.lua" becomes "ui.main".
            State.DoString("function Reload(d) local f = d:get('files') reloaded = f.Length .. ' ' .. f[0] .. ' ' .. f[1] end");
            Add<Zenlarel.LuaManager>();

            Frames(1, 59f);
            Assert.DoesNotContain("Resources.UnloadUnusedAssets", Log);
            Frames(1, 1f);
            Assert.Contains("Resources.UnloadUnusedAssets", Log);

            Input.SetKey(KeyCode.LeftControl, true);
            Input.PressKey(KeyCode.Return);
            // Holding LeftControl while Return is pressed triggers the reload, and the two frames
            // let Reload run.
            Frames(2);
            Assert.Equal("2 Main ui.main", Global("reloaded"));
        }
    }
}
