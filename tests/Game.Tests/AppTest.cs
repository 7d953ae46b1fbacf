using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using StbImageWriteSharp;
using LuaInterface;
using UnityEngine;
using Xunit;
using Zenlarel;

namespace Game.Tests
{
    /// <summary>
    /// Base of the tests that run the app's modules: Assets in a temp folder holding a copy of the
    /// shipped config, the modules on one root object and removed again, the log kept.
    /// </summary>
    public abstract class AppTest : EngineTest
    {
        protected readonly List<string> Log = new List<string>();
        protected readonly string ConfigPath;
        readonly List<string> m_Modules = new List<string>();

        protected AppTest()
        {
            Application.dataPath = null;
            Application.streamingAssetsPath = null;
            string shipped = Path.Combine(Application.streamingAssetsPath, "Configs", "config.json");
            Application.dataPath = TempDir + "/Assets";
            ConfigPath = Application.streamingAssetsPath + "/Configs/config.json";
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.Copy(shipped, ConfigPath);
            AppFacade.Instance.Initialize(new GameObject("GameMain"));
            Application.logMessageReceived += OnLog;
        }

        void OnLog(string message, string stack, LogType type) { lock (Log) Log.Add(message); }

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            foreach (string name in m_Modules) AppFacade.Instance.RemoveModule(name);
            Application.dataPath = null;
            base.Dispose();
        }

        protected T Add<T>() where T : Module
        {
            m_Modules.Add(typeof(T).ToString());
            return AppFacade.Instance.AddModule<T>();
        }

        /// <summary>Runs frames, giving the workers time, until done holds (at most 10 s).</summary>
        protected static void Settle(Func<bool> done)
        {
            for (int i = 0; i < 1000 && !done(); i++)
            {
                Thread.Sleep(10);
                Frames(1);
            }
            Assert.True(done(), "timed out");
        }

        /// <summary>Runs a routine as a coroutine of owner to its end.</summary>
        protected static void Run(MonoBehaviour owner, IEnumerator routine)
        {
            bool done = false;
            owner.StartCoroutine(Then(routine, () => done = true));
            Settle(() => done);
        }

        static IEnumerator Then(IEnumerator routine, Action after)
        {
            yield return routine;
            after();
        }

        /// <summary>The settings module with the config read.</summary>
        protected Zenlarel.SettingManager InitSettings()
        {
            var settings = Add<Zenlarel.SettingManager>();
            Run(settings, settings.Initialize());
            return settings;
        }

        protected static LuaState State { get { return LuaClient.GetMainState(); } }

        /// <summary>Makes the Lua client, which binds the wraps.</summary>
        protected static void StartLua()
        {
            new GameObject("Lua").AddComponent<SimpleLuaClient>();
            Frames(1);
        }

        /// <summary>A Lua global as C# sees it.</summary>
        protected static object Global(string name)
        {
            var l = KeraLua.Lua.FromIntPtr(State.Handle);
            l.GetGlobal(name);
            object o = ToLua.ToObject(State.Handle, -1);
            l.Pop(1);
            return o;
        }

        /// <summary>A mono 16-bit PCM WAV file.</summary>
        protected static byte[] Wav(int frequency, params short[] samples)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + samples.Length * 2);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(frequency);
            w.Write(frequency * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(samples.Length * 2);
            foreach (short s in samples) w.Write(s);
            return stream.ToArray();
        }

        /// <summary>A TCP port on 127.0.0.1 that is free now, for a test's local server.</summary>
        protected static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>A 2x1 PNG: a red pixel, then a blue one.</summary>
        protected static void Png(string path)
        {
            using (var stream = File.Create(path))
                new ImageWriter().WritePng(new byte[] { 255, 0, 0, 255, 0, 0, 255, 255 }, 2, 1, ColorComponents.RedGreenBlueAlpha, stream);
        }
    }
}
