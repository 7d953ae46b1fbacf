using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Base of the tests: a fresh engine, with the persistent-data folder in a temp folder and the
    /// editor platform.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string TempDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>The culture a test may change; Dispose restores it.</summary>
        readonly CultureInfo m_Culture = CultureInfo.CurrentCulture;

        protected EngineTest()
        {
            EngineLoop.Reset();
            Directory.CreateDirectory(TempDir);
            Application.persistentDataPath = TempDir;
            Application.platform = RuntimePlatform.WindowsEditor;
        }

        /// <summary>Runs frames of deltaTime seconds each.</summary>
        protected static void Frames(int count, float deltaTime = 1f / 30)
        {
            for (int i = 0; i < count; i++) EngineLoop.Frame(deltaTime);
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            CultureInfo.CurrentCulture = m_Culture;
            try { Directory.Delete(TempDir, true); } catch (IOException) { }
        }
    }
}
