/*
 * Exercises the Lua client, the Module listener registry, LuaBehaviour payloads and the binding of
 * C# objects and enums in the main Lua state. The constructor creates a SimpleLuaClient and runs
 * one frame, after which onInit has set m_Inited. Log messages are captured into m_Log through
 * Application.logMessageReceived until Dispose unhooks the handler. Eval reads Lua values back by
 * storing a chunk's return in the global __result and converting the top of the stack with
 * ToLua.ToObject, so Lua numbers arrive as double. LuaDictTableExtensions copies a Lua table's
 * pairs into a Dictionary for the asserts.
 */
using System;
using System.Collections.Generic;
using LuaInterface;
using UnityEngine;
using Xunit;
using Zenlarel;

namespace Game.Tests
{
    public class LuaTest : EngineTest
    {
        readonly List<string> m_Log = new List<string>();
        readonly SimpleLuaClient m_Client;
        bool m_Inited;

        public LuaTest()
        {
            Application.logMessageReceived += OnLog;
            m_Client = new GameObject("Lua").AddComponent<SimpleLuaClient>();
            m_Client.onInit += () => m_Inited = true;
            // One frame lets the client's start-up run, so the main state exists and onInit has
            // fired before any test body starts.
            Frames(1);
        }

        void OnLog(string message, string stack, LogType type) { m_Log.Add(message); }

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        /// <summary>
        /// Fetched on every use, so it always gives the current main state.
        /// </summary>
        static LuaState State { get { return LuaClient.GetMainState(); } }

        /// <summary>Runs a chunk that returns one value, and gives it as C# sees it.</summary>
        static object Eval(string chunk)
        {
            // Wrapping the chunk in a function lets it use return; its value reaches C# through
            // the global __result.
            State.DoString("__result = (function() " + chunk + " end)()");
            var l = KeraLua.Lua.FromIntPtr(State.Handle);
            l.GetGlobal("__result");
            // ToObject converts the value at the top of the stack. The Pop that follows leaves the
            // stack as it was before Eval.
            object o = ToLua.ToObject(State.Handle, -1);
            l.Pop(1);
            return o;
        }

        [Fact]
        public void ClientBindsRaisesOnInitAndRunsMainWhenFilesAreLoaded()
        {
            Assert.True(m_Inited);
            Assert.Equal("table", Eval("return type(CameraTransitions)"));
            // Main only runs once OnLuaFilesLoaded is called, so binding and onInit alone do not
            // start it.
            Assert.DoesNotContain("Lua Main started", m_Log);

            m_Client.OnLuaFilesLoaded();

            Assert.Contains("Lua Main started", m_Log);
        }

        [Fact]
        public void ModuleListenersAreCalledWithTheirTableInOrderUntilRemoved()
        {
            var module = new GameObject("m").AddComponent<Module>();
            State.DoString(@"
                calls = {}
                a = { name = 'a' }
                b = { name = 'b' }
                function record(self, x, y) calls[#calls + 1] = self.name .. ':' .. tostring(x) .. ',' .. tostring(y) end
                function plain(x) calls[#calls + 1] = 'plain:' .. tostring(x) end");
            LuaFunction record = State.GetFunction("record"), plain = State.GetFunction("plain");
            var a = (LuaTable)Eval("return a");
            var b = (LuaTable)Eval("return b");

            // Listeners of one event are called in the order they were added. Each record listener
            // gets its table as self before the Notify arguments, and the null-table listener gets
            // only the arguments.
            module.AddListener("evt", record, a);
            module.AddListener("evt", record, b);
            module.AddListener("evt", plain, null);
            // This listener is on another event, so Notify("evt") leaves it out of "a:1,two
            // b:1,two plain:1".
            module.AddListener("other", record, a);
            module.Notify("evt", 1, "two");
            Assert.Equal("a:1,two b:1,two plain:1", Eval("return table.concat(calls, ' ')"));

            // A new LuaFunction for the same Lua function removes the listener.
            module.RemoveListener("evt", State.GetFunction("record"), b);
            // RemoveAllListeners with a table removes every listener bound to a, on both "evt" and
            // "other".
            module.RemoveAllListeners(a);
            State.DoString("calls = {}");
            module.Notify("evt", 3);
            module.Notify("other", 3);
            // Only plain survives: b's listener was removed by function and table, and a's by
            // table.
            Assert.Equal("plain:3", Eval("return table.concat(calls, ' ')"));

            module.RemoveAllListeners("evt");
            module.AddListener("other", record, b);
            // ClearListeners also removes the "other" listener that was added after
            // RemoveAllListeners("evt"), so nothing runs and #calls comes back as the double 0.0.
            module.ClearListeners();
            State.DoString("calls = {}");
            module.Notify("evt", 4);
            module.Notify("other", 4);
            Assert.Equal(0.0, Eval("return #calls"));
        }

        [Fact]
        public void ListenersRemovedDuringNotifyDoNotBreakTheDispatch()
        {
            var module = new GameObject("m").AddComponent<Module>();
            State.DoString(@"
                calls = {}
                t = { }
                function leave(self) calls[#calls + 1] = 'leave'; module:RemoveListener('evt', leave, t) end
                function clear(self) calls[#calls + 1] = 'clear'; module:RemoveAllListeners('evt') end
                function stay(self) calls[#calls + 1] = 'stay' end");
            // Lua reaches the module through a small binding of the two calls it makes here.
            Func<IntPtr, int> remove = L => { module.RemoveListener("evt", ToLua.CheckLuaFunction(L, 3), ToLua.CheckLuaTable(L, 4)); return 0; };
            // Lua calls these as module:Name(...), so argument 1 is the module table, the event
            // name is at 2, and RemoveListener's function and table are at 3 and 4.
            Func<IntPtr, int> removeAll = L => { module.RemoveAllListeners(ToLua.CheckString(L, 2)); return 0; };
            BindModule(remove, removeAll);
            var t = (LuaTable)Eval("return t");

            module.AddListener("evt", State.GetFunction("leave"), t);
            module.AddListener("evt", State.GetFunction("stay"), t);
            // leave removes itself during this dispatch, and stay still runs in the same Notify.
            // The second Notify calls only stay, giving "leave stay stay".
            module.Notify("evt");
            module.Notify("evt");
            Assert.Equal("leave stay stay", Eval("return table.concat(calls, ' ')"));

            module.ClearListeners();
            module.AddListener("evt", State.GetFunction("clear"), t);
            module.AddListener("evt", State.GetFunction("stay"), t);
            State.DoString("calls = {}");
            module.Notify("evt");
            module.Notify("evt");
            // clear empties the event during dispatch, so stay is skipped even in the first
            // Notify, and the second Notify finds nothing.
            Assert.Equal("clear", Eval("return table.concat(calls, ' ')"));
        }

        static void BindModule(Func<IntPtr, int> remove, Func<IntPtr, int> removeAll)
        {
            // A null module name registers at global scope, so the static lib becomes the global
            // table module that leave and clear call.
            State.BeginModule(null);
            State.BeginStaticLibs("module");
            State.RegFunction("RemoveListener", new LuaCSFunction(remove));
            State.RegFunction("RemoveAllListeners", new LuaCSFunction(removeAll));
            State.EndStaticLibs();
            State.EndModule();
        }

        [Fact]
        public void LuaBuildsAPayloadForLuaBehaviourAndReadsOneFromCSharp()
        {
            var behaviour = new GameObject("b").AddComponent<LuaBehaviour>();
            State.DoString(@"
                function setup(b)
                    local t = { got = {} }
                    function t:KEY_TEST(args) self.got[#self.got + 1] = args:get('name') .. '/' .. tostring(args:get('n')) end
                    b:Initialize(t)
                    b.behaviourName = 'ui'
                    local d = DynamicDictionary.New()
                    d:set('name', 'from lua')
                    d:set('n', 3)
                    assert(d:get('missing') == nil)
                    b:Notify('KEY_TEST', d)
                    return t
                end");
            // Lua initialises the behaviour with its table, renames it, and notifies it with a
            // dictionary built in Lua. It also checks that get on a missing key gives nil.
            State.GetFunction("setup").Call(behaviour);
            var payload = new DynamicDictionary();
            payload.set("name", "from c#");
            // The float 4.5 reaches Lua as a number and prints as 4.5, so the second entry is
            // "from c#/4.5".
            payload.set("n", 4.5f);
            behaviour.Notify("KEY_TEST", payload);

            Assert.Equal("ui", behaviour.behaviourName);
            var got = (LuaTable)behaviour.LuaTable["got"];
            // Lua array keys arrive as doubles, so 1.0 and 2.0 index the two notifications in
            // order.
            Assert.Equal("from lua/3", got.ToDictTable().ToDictionary()[1.0]);
            Assert.Equal("from c#/4.5", got.ToDictTable().ToDictionary()[2.0]);
        }

        [Fact]
        public void AnObjectOfAnUnboundClassUsesItsNearestBoundBase()
        {
            var op = new Zenlarel.Modules.AssetLoadFileOperation("x.txt", TempDir + "/");
            // Progress is read directly, while reading an unknown member raises an error that
            // pcall catches into err.
            State.DoString("function progress(op) result = op.Progress; ok, err = pcall(function() return op.Missing end) end");
            State.GetFunction("progress").Call(op);

            // Progress is 0 because no load has run on the operation.
            Assert.Equal(0.0, Eval("return result"));
            Assert.Contains("field or property Missing does not exist", (string)Eval("return err"));
        }

        [Fact]
        public void EnumsConvertAndWrongArgumentCountsRaiseLuaErrors()
        {
            // IntToEnum(2) gives the same value as Fade, and == between enum values works in Lua.
            Assert.Equal(true, Eval("local E = CameraTransitions.CameraTransitionEffects; return E.IntToEnum(2) == E.Fade and E.Fade ~= E.Doom"));
            Assert.Equal(CameraTransitions.CameraTransitionEffects.Fade, Eval("return CameraTransitions.CameraTransitionEffects.IntToEnum(2)"));

            State.DoString("function setb(x) b = x end");
            State.GetFunction("setb").Call(new GameObject("b").AddComponent<LuaBehaviour>());
            // Calling Notify with only one argument after self makes the binding raise an error.
            // pcall returns false and the message, and select(2, ...) keeps the message.
            object error = Eval("return select(2, pcall(b.Notify, b, 'only'))");

            Assert.Contains("LuaBehaviour.Notify", (string)error);
            Assert.Contains("takes '2' arguments", (string)error);
        }
    }

    static class LuaDictTableExtensions
    {
        /// <summary>
        /// A key that appears twice keeps its last value; keys keep the type Lua gave them, with
        /// numbers as double.
        /// </summary>
        public static Dictionary<object, object> ToDictionary(this LuaDictTable t)
        {
            var d = new Dictionary<object, object>();
            foreach (var e in t) d[e.Key] = e.Value;
            return d;
        }
    }
}
