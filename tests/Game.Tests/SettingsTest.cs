/*
 * Tests the settings module: the paths, URLs and flags it derives from the shipped config, its
 * behaviour when the config file is missing and later appears, the resource version it reports to
 * Lua, and GameSettings.GetMiTime. InitSettings gives an initialised module. Where a test needs a
 * fresh read, it either removes the module from AppFacade or runs Initialize again through Run.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;
using Zenlarel;
using Zenlarel.Modules;

namespace Game.Tests
{
    public class SettingsTest : AppTest
    {
        [Fact]
        public void ShippedConfigGivesThePathsUrlsAndFlagsOfThePlatform()
        {
            var settings = InitSettings();
            // GetOS2, under versionUrl, asks the startup object whether this is the TV edition.
            new GameObject("GameMain").AddComponent<GameMain>().enabled = false;

            // Every path asserted below sits under this data folder.
            string data = TempDir + "/zenlarel/";
            Assert.Equal(data, settings.dataPath);
            Assert.Equal(data + "resource/main/", settings.mainResourcePath);
            Assert.Equal(data + "resource/module/", settings.moduleResourcePath);
            Assert.Equal(data + "tmp/", settings.tmpPath);
            Assert.Equal(data + "install/", settings.installPath);
            Assert.Equal(data + "database/", settings.databasePath);
            // The resource URL is the platform's entry plus appVersion plus "/". For Win that is
            // ".../resource/Win/" followed by "1.0.0/".
            Assert.Equal("http://127.0.0.1:8000/resource/Win/1.0.0/", settings.resourceUrl);
            Assert.Equal("http://127.0.0.1:8000/version/Android.txt", settings.versionUrl);
            Assert.Equal("app", settings.CHANNEL_VERSION);
            Assert.Equal("local", settings.umengChannel);
            Assert.False(settings.USE_BLUETOOTH);
            Assert.False(settings.updateMode || settings.luaEncryptMode || settings.assetBundleEncryptMode);

            Application.platform = RuntimePlatform.Android;
            // These are read after the platform changes, so Android moves the data folder to
            // persistentDataPath and the resource URL to the Android entry.
            Assert.Equal(Application.persistentDataPath + "/zenlarel/", settings.dataPath);
            Assert.Equal("http://127.0.0.1:8000/resource/Android/1.0.0/", settings.resourceUrl);
        }

        [Fact]
        public void AMissingConfigIsLoggedAndALaterInitializeReadsIt()
        {
            File.Delete(ConfigPath);
            var settings = Add<Zenlarel.SettingManager>();
            // Run drives the Initialize coroutine to its end; with no file it only logs and leaves
            // JsonObject null.
            Run(settings, settings.Initialize());

            Assert.Contains("[SettingManager] Initialize: fail to load config file.", Log);
            Assert.Null(settings.JsonObject);

            File.WriteAllText(ConfigPath, @"{ ""appVersion"": ""2.1"", ""channel"": ""store"", ""USE_BLUETOOTH"": true,
                ""resourceUrl"": { ""store"": ""http://127.0.0.1:9/store/"", ""Win"": ""http://127.0.0.1:9/win/"" } }");
            Run(settings, settings.Initialize());

            // With channel "store", the entry named after the channel is used instead of Win, and
            // the new appVersion 2.1 is appended.
            Assert.Equal("http://127.0.0.1:9/store/2.1/", settings.resourceUrl);
            Assert.True(settings.USE_BLUETOOTH);
        }

        [Fact]
        public void ResourceVersionIsTheLocalManifestVersionOrTheAppVersion()
        {
            var settings = InitSettings();
            Add<FileManager>();
            StartLua();
            State.DoString("versions = {} function got(v) versions[#versions + 1] = v end");

            settings.AsyncGetResourceVersion(State.GetFunction("got"));
            // With no local version file, the first answer is the app version, 1.0.0.
            Settle(() => NVersions() == 1);

            // A new module reads the version file now written under resource/main.
            AppFacade.Instance.RemoveModule(typeof(Zenlarel.SettingManager).ToString());
            Frames(1);
            settings = InitSettings();
            Directory.CreateDirectory(settings.mainResourcePath + "manifest_version");
            // Once this file exists, the new module reports its content, 1.0.3, instead of the app
            // version.
            File.WriteAllText(settings.mainResourcePath + "manifest_version/main.json", "1.0.3");
            settings.AsyncGetResourceVersion(State.GetFunction("got"));
            Settle(() => NVersions() == 2);

            State.DoString("result = table.concat(versions, ' ')");
            Assert.Equal("1.0.0 1.0.3", Global("result"));
        }

        [Fact]
        public void GetMiTimeGivesTheMillisecondsSince1970()
        {
            // In the first 50 ms of a second the milliseconds have fewer than three digits.
            while (DateTime.Now.Millisecond >= 50) Thread.Sleep(1);
            long stamp = long.Parse(GameSettings.GetMiTime());
            // The epoch is converted to local time so that both sides of the subtraction are local
            // times.
            long now = (long)(DateTime.Now - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).TotalMilliseconds;
            // The stamp is taken before now, so it may only be up to one second behind it.
            Assert.InRange(stamp, now - 1000, now);
        }

        static int NVersions()
        {
            State.DoString("n = #versions");
            // Lua numbers arrive as double, so the count is unboxed as double before the cast to
            // int.
            return (int)(double)Global("n");
        }
    }
}
