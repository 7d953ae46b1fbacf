/*
 * Tests the three resource-update flavours (Modules, Old, OldEnglish) and the download, unzip and
 * network managers around them against an HttpListener on a loopback port. The constructor starts
 * the server on a background thread. It also rewrites the app config so the resource, api and
 * version URLs point at that server, then registers the managers. Each test fills Files through
 * Put, Zip and Manifest, runs operations with Settle, Drive or Frames, and checks the installed
 * files and the Requests log. Holds pause the server on a path until a test sets them, and Dispose
 * sets them all. Lua-facing tests collect notifications in a Lua table that Got reads back.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LuaInterface;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Zenlarel;
using Zenlarel.Modules;

namespace Game.Tests
{
    /// <summary>
    /// The three update flavours against a local HTTP server whose files are in Files, keyed by
    /// path; it answers HEAD with the length (refused under nohead/, none under nolength/), a Range
    /// with the rest, holds a path while Holds has it, and logs each request as "METHOD path".
    /// </summary>
    public class UpdateFlavoursTest : AppTest
    {
        /// <summary>
        /// Keyed by the server-relative path without a leading slash, e.g. m_Res + "a.txt". Put and
        /// Answer touch it under its own lock, because server threads read it while tests write it.
        /// </summary>
        readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        /// <summary>
        /// A request whose path has an entry here is logged first and then waits on the event
        /// before it is answered. Count and Settle therefore see a held request as soon as it
        /// arrives.
        /// </summary>
        readonly Dictionary<string, ManualResetEventSlim> Holds = new Dictionary<string, ManualResetEventSlim>();
        /// <summary>
        /// Appended under lock from the server threads. A Range header is added after a space, e.g.
        /// "GET res/hello.txt bytes=5-". Tests compare whole entries, so the exact format matters.
        /// </summary>
        readonly List<string> Requests = new List<string>();
        readonly HttpListener m_Server = new HttpListener();
        readonly string m_Url;
        readonly string m_ResUrl;
        readonly string m_Res;
        readonly Zenlarel.SettingManager m_Settings;

        public UpdateFlavoursTest()
        {
            // HttpListener prefixes must end with "/". Every URL built below, and every server
            // path key, hangs off this root.
            m_Url = "http://127.0.0.1:" + FreePort() + "/";
            m_ResUrl = m_Url + "res/";
            m_Server.Prefixes.Add(m_Url);
            m_Server.Start();
            // GetContext blocks, so Serve runs on its own thread. Being a background thread, it
            // cannot keep the test process alive. Dispose closes the listener, which ends the
            // loop.
            new Thread(Serve) { IsBackground = true }.Start();

            // The source database.json path is resolved while dataPath is null. dataPath is then
            // moved under TempDir, so the copy lands in this test's own streaming assets tree.
            Application.dataPath = null;
            string database = Path.Combine(Application.streamingAssetsPath, "Configs", "database.json");
            Application.dataPath = TempDir + "/Assets";
            File.Copy(database, Application.streamingAssetsPath + "/Configs/database.json");
            // The config is rewritten before InitSettings so that the settings load the local
            // URLs. apiUrl has no trailing slash and i_apiUrl has one. The network tests expect
            // echoed paths that start with "api/", and the version check fetches version.txt from
            // the root.
            var config = JObject.Parse(File.ReadAllText(ConfigPath));
            config["resourceUrl"]["Win"] = m_ResUrl;
            config["apiUrl"] = m_Url + "api";
            config["i_apiUrl"] = m_Url + "api/";
            config["versionUrl"]["Android"] = m_Url + "version.txt";
            File.WriteAllText(ConfigPath, config.ToString());
            m_Settings = InitSettings();
            // The resource URL relative to the server root, e.g. "res/" when resourceUrl equals
            // m_ResUrl. This prefix is used for the Files keys and the Requests log because Answer
            // strips the leading slash.
            m_Res = m_Settings.resourceUrl.Substring(m_Url.Length);
            Add<Zenlarel.Old.NetworkManager>();
            Add<FileManager>();
            var sqlite = Add<SQLiteManager>();
            // Tests later read download records through SQLiteManager (asset_download_files), so
            // the schema upgrade is settled before the downloaders are registered.
            DatabaseUpgradeOperation upgrade = sqlite.Upgrade();
            Settle(upgrade.IsDone);
            Add<Zenlarel.Modules.ResourceDownloader>();
            Add<Zenlarel.ResourceDownloader>();
            Add<Zenlarel.FileHelper>();
            Add<Zenlarel.OldEnglish.FileHelper>();
        }

        /// <summary>
        /// Holds are set before the listener closes, so no server thread stays blocked in Answer.
        /// Reachability is reset because one test sets it to NotReachable.
        /// </summary>
        public override void Dispose()
        {
            foreach (ManualResetEventSlim hold in Holds.Values) hold.Set();
            m_Server.Close();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            base.Dispose();
        }

        [Fact]
        public void LowSpeedDetectorFiresAfterTheSecondsBelowTheSpeedOnly()
        {
            // The detector is built with 2000f and 5f. The expected trace has 3 s below the speed,
            // then 1 s above it, which restarts the count. Another 3 s below gives 3 s again, with
            // no event. Then 2 s at 1999 gives 5 s, and exactly one event fires.
            int fired = 0;
            var detector = new LowSpeedDetector(2000f, 5f);
            detector.onDetected += () => fired++;
            detector.Update(100f, 3f);
            detector.Update(2500f, 1f);
            detector.Update(100f, 3f);
            Assert.Equal(0, fired);
            detector.Update(1999f, 2f);
            Assert.Equal(1, fired);
        }

        [Fact]
        public void ModulesUpdateInstallsUnzipsAndRecordsTheChangedFilesAndLaterFetchesNone()
        {
            // A plain file and a zip. The zip is expected to be extracted into a folder named
            // after it without ".zip" (main + "z/"). The version file is copied, the staged
            // "a.txt-h1" is gone from installPath, and the zip's hash is recorded in the download
            // database.
            Put(m_Res + "a.txt", "alpha");
            Files[m_Res + "z.zip"] = Zip("y.txt", "yankee");
            Put(m_Res + "manifest_version/main.json", "2");
            Put(m_Res + "manifest/main.json", Manifest("2", "a.txt", "h1", "z.zip", "h2"));

            Zenlarel.Modules.AssetUpdateOperation op = Zenlarel.Modules.ResourceDownloader.Instance.UpdateAssets("main.json");
            Settle(op.IsDone);

            Assert.Null(op.Error);
            string main = m_Settings.mainResourcePath;
            Assert.Equal("alpha", File.ReadAllText(main + "a.txt"));
            Assert.Equal("yankee", File.ReadAllText(main + "z/y.txt"));
            Assert.Equal("2", File.ReadAllText(main + "manifest_version/main.json"));
            Assert.False(File.Exists(m_Settings.installPath + "a.txt-h1"));
            Assert.Equal("h2", SQLiteManager.Instance.GetDbAccess("zenlarel-download").GetItem<AssetFileItem>("asset_download_files", "z.zip", "name").hash);

            // Version 3 lists the same hashes, so nothing should be fetched. Each file's GET count
            // stays at one across both runs.
            Put(m_Res + "manifest_version/main.json", "3");
            Put(m_Res + "manifest/main.json", Manifest("3", "a.txt", "h1", "z.zip", "h2"));
            op = Zenlarel.Modules.ResourceDownloader.Instance.UpdateAssets("main.json");
            Settle(op.IsDone);

            Assert.Equal("no file need update", op.Message);
            Assert.Equal(1, Count("GET " + m_Res + "a.txt"));
            Assert.Equal(1, Count("GET " + m_Res + "z.zip"));
        }

        [Fact]
        public void ModulesUpdateFailsWhenTheServerIsDownAndEndsWithStopOnRequest()
        {
            var downloader = Zenlarel.Modules.ResourceDownloader.Instance;
            // A freshly taken free port has no listener, so fetching the manifest version fails.
            // The second operation is stopped right after creation and is expected to report
            // "stop".
            Zenlarel.Modules.AssetUpdateOperation down = downloader.UpdateAssets("main.json", "http://127.0.0.1:" + FreePort() + "/");
            Zenlarel.Modules.AssetUpdateOperation stopped = downloader.UpdateAssets("main.json");
            stopped.RequestStop();
            Settle(() => down.IsDone() && stopped.IsDone());

            Assert.StartsWith("fail to load remote manifest version - ", down.Error);
            Assert.Equal("stop", stopped.Error);
        }

        [Fact]
        public void OldUpdatesInstallTheChangedFilesAfterTheAppThenTheAssetVersion()
        {
            Put(m_Res + "a.txt", "alpha");
            Files[m_Res + "z.zip"] = Zip("y.txt", "yankee", "w/x.txt", "xray");
            Put(m_Res + "b.txt", "bravo");
            Put(m_Res + "app.txt", "1.1");
            Put(m_Res + "assets.json", Manifest("1.1", "a.txt", "h1", "z.zip", "h2"));
            Put(m_Res + "m1.json", Manifest("1", "b.txt", "hb"));
            string tmp = m_Settings.tmpPath, install = m_Settings.installPath;
            string main = GameSettings.MainResourcePath, module = GameSettings.ModuleResourcePath;

            // The Old operations advance only when Update is called, so Drive pumps them frame by
            // frame. The app version comes from app.txt and the manifest from assets.json. Files
            // are staged in tmp, then in install, and end up in main.
            var op = new Zenlarel.Old.AssetUpdateOperation("app.txt", "assets.json", m_Settings.resourceUrl, tmp, install, main);
            op.Start();
            Drive(op.Update);
            var moduleOp = new Zenlarel.Old.AssetUpdateModuleOperation("m1.json", m_Settings.resourceUrl, tmp, install, module);
            moduleOp.Start();
            Drive(moduleOp.Update);

            Assert.Null(op.Error);
            Assert.Equal("alpha", File.ReadAllText(main + "a.txt"));
            Assert.Equal("yankee", File.ReadAllText(main + "z/y.txt"));
            Assert.Equal("xray", File.ReadAllText(main + "z/w/x.txt"));
            Assert.Equal("1.1", File.ReadAllText(main + "app.txt"));
            // The saved list is expected in manifest order. It holds only the manifest's items,
            // not app.txt.
            var saved = JsonUtility.FromJson<AssetVersionList>(File.ReadAllText(main + "assetDownloadedVersions.json"));
            Assert.Equal(new[] { "a.txt", "z.zip" }, saved.items.ConvertAll(i => i.name));
            Assert.Null(moduleOp.Error);
            Assert.Equal("bravo", File.ReadAllText(module + "b.txt"));
            Assert.True(File.Exists(module + "m1.json"));
        }

        [Fact]
        public void OldEnglishUpdatesThroughTheDownloaderAndTheFileHelper()
        {
            Put(m_Res + "a.txt", "alpha");
            Files[m_Res + "z.zip"] = Zip("y.txt", "yankee");
            Put(m_Res + "b.txt", "bravo");
            Put(m_Res + "manifest_version/main.json", "2");
            Put(m_Res + "manifest/main.json", Manifest("2", "a.txt", "h1", "z.zip", "h2"));
            Put(m_Res + "c.txt", "charlie");
            Put(m_Res + "m1.json", Manifest("1", "c.txt", "hc"));
            string main = GameSettings.MainResourcePath;

            // First run through Zenlarel.ResourceDownloader. The second run below goes through
            // FileHelper with explicit version and manifest paths, concurrently with a module
            // update.
            Zenlarel.OldEnglish.AssetUpdateOperation op = Zenlarel.ResourceDownloader.Instance.UpdateAssets("main.json");
            Settle(op.IsDone);
            Assert.Null(op.Error);
            Assert.Equal("alpha", File.ReadAllText(main + "a.txt"));
            Assert.Equal("yankee", File.ReadAllText(main + "z/y.txt"));

            // A newer manifest adding b.txt: only b.txt is fetched.
            Put(m_Res + "manifest_version/main.json", "3");
            Put(m_Res + "manifest/main.json", Manifest("3", "a.txt", "h1", "z.zip", "h2", "b.txt", "hb"));
            var helper = Zenlarel.OldEnglish.FileHelper.Instance;
            op = helper.UpdateAsset("manifest_version/main.json", "manifest/main.json", m_Settings.resourceUrl);
            Zenlarel.OldEnglish.AssetUpdateModuleOperation moduleOp = helper.UpdateModuleAsset("m1.json", m_Settings.resourceUrl, false);
            // Only b.txt is new in version 3, so a.txt and z.zip must still show a single GET
            // each.
            Settle(() => op.IsDone() && moduleOp.IsDone());

            Assert.Null(op.Error);
            Assert.Null(moduleOp.Error);
            Assert.Equal("bravo", File.ReadAllText(main + "b.txt"));
            Assert.Equal("charlie", File.ReadAllText(GameSettings.ModuleResourcePath + "c.txt"));
            Assert.Equal(1, Count("GET " + m_Res + "a.txt"));
            Assert.Equal(1, Count("GET " + m_Res + "z.zip"));
        }

        [Fact]
        public void LuaMakesAnOldEnglishModuleUpdate()
        {
            Put(m_Res + "c.txt", "charlie");
            Put(m_Res + "m2.json", Manifest("1", "c.txt", "hc"));
            string module = GameSettings.ModuleResourcePath;
            StartLua();

            // The operation is built through its Lua binding's New, then read back as a CLR object
            // through the global "op" and pumped from C#.
            State.DoString(string.Format("op = Zenlarel.OldEnglish.AssetUpdateModuleOperation.New('m2.json', '{0}', '{1}', '{2}', '{3}', true)",
                m_Settings.resourceUrl, m_Settings.tmpPath, m_Settings.installPath, module));
            var op = (Zenlarel.OldEnglish.AssetUpdateModuleOperation)Global("op");
            op.Start();
            Drive(op.Update);

            Assert.Null(op.Error);
            Assert.Equal("charlie", File.ReadAllText(module + "c.txt"));
            Assert.True(File.Exists(module + "m2.json"));
        }

        [Fact]
        public void AHttpDownloadResumesAPartialFileWithARangeRequest()
        {
            Put(m_Res + "hello.txt", "hello world");
            // A 5-byte partial file. The expected requests are a HEAD for the full length (11),
            // then a GET with "bytes=5-". Answer sends the 6 remaining bytes " world", which join
            // onto "hello" to make the final file.
            File.WriteAllText(TempDir + "/part", "hello");

            var op = new Zenlarel.OldEnglish.AssetHttpDownloadOperation(m_Settings.resourceUrl + "hello.txt", TempDir + "/part", TempDir + "/hello.txt");
            op.Start();
            Settle(op.IsDone);

            // Success here is an empty Error string, not null.
            Assert.Empty(op.Error);
            Assert.Equal("hello world", File.ReadAllText(TempDir + "/hello.txt"));
            Assert.Equal(new[] { "HEAD " + m_Res + "hello.txt", "GET " + m_Res + "hello.txt bytes=5-" }, Requests);
        }

        /// <summary>
        /// A retained download started again after a 404, a HEAD without a length or refused, and a
        /// stop while the HEAD waits.
        /// </summary>
        [Fact]
        public void AHttpDownloadWithoutALengthFromHeadKeepsWhatTheGetBringsAndStopsOnRequest()
        {
            // No file paths are given. IgnoreWrite and RetainData keep the body in text instead.
            // The first Start hits a 404 because the file does not exist yet. After Put, the same
            // operation is started again and must succeed.
            var retained = new Zenlarel.OldEnglish.AssetHttpDownloadOperation(m_Settings.resourceUrl + "nolength/a.txt");
            retained.IgnoreWrite = true;
            retained.RetainData = true;
            retained.Start();
            Settle(retained.IsDone);
            Put(m_Res + "nolength/a.txt", "alpha");
            retained.Start();
            Settle(retained.IsDone);
            Assert.Empty(retained.Error);
            Assert.Equal("alpha", retained.text);

            Put(m_Res + "nohead/b.txt", "bravo");
            Put(m_Res + "nolength/c.txt", "charlie");
            // The hold is registered before starting, so the HEAD for c.txt blocks in Answer. The
            // stop is requested only after that HEAD is logged, then the hold is released.
            lock (Holds) Holds[m_Res + "nolength/c.txt"] = new ManualResetEventSlim(false);
            // Its HEAD is answered with 405, yet the download is expected to finish from the GET
            // alone.
            var refused = new Zenlarel.OldEnglish.AssetHttpDownloadOperation(m_Settings.resourceUrl + "nohead/b.txt", TempDir + "/b.part", TempDir + "/b.txt");
            refused.Start();
            var stopped = new Zenlarel.OldEnglish.AssetHttpDownloadOperation(m_Settings.resourceUrl + "nolength/c.txt", TempDir + "/c.part", TempDir + "/c.txt");
            stopped.Start();
            Settle(() => Count("HEAD " + m_Res + "nolength/c.txt") == 1);
            stopped.RequestStop();
            Holds[m_Res + "nolength/c.txt"].Set();
            Settle(() => refused.IsDone() && stopped.IsDone());

            Assert.Empty(refused.Error);
            Assert.Equal("bravo", File.ReadAllText(TempDir + "/b.txt"));
            Assert.Equal("stop", stopped.Error);
            Assert.False(File.Exists(TempDir + "/c.txt"));
        }

        [Fact]
        public void AnOldEnglishUnzipLeavesNoHandleOnTheArchive()
        {
            string zip = TempDir + "/z.zip";
            File.WriteAllBytes(zip, Zip("y.txt", "yankee"));
            // MultiUnzipFile is expected to extract into unzippedFolder.
            var item = new Zenlarel.OldEnglish.FileListUnzipOperation.FileItem { fileName = zip, fileSize = 1, unzippedFolder = TempDir + "/z/" };
            var unzip = Zenlarel.OldEnglish.FileHelper.Instance.MultiUnzipFile(new[] { item }, false);
            Settle(unzip.IsDone);

            Assert.Equal("yankee", File.ReadAllText(TempDir + "/z/y.txt"));
            // Opening with FileShare.None throws if any handle on the archive is still open, so
            // this empty using block is the assertion.
            using (File.Open(zip, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        /// <summary>
        /// A move into the resource folder failing partway (a folder in b.txt's place): what it did
        /// not install, the new b.txt and the changed c.txt, is fetched again by the next update.
        /// </summary>
        [Theory]
        [InlineData("Modules")]
        [InlineData("Old")]
        [InlineData("OldEnglish")]
        public void AnUpdateWhoseMoveFailsPartwayFetchesWhatItDidNotInstallAgain(string flavour)
        {
            // Version 2 installs c.txt. Then c.txt changes and a directory is created where b.txt
            // must go, so the version 3 move fails, and c.txt keeps its old text. Version 4 lists
            // the same hashes as version 3, so the update must not treat b.txt or c.txt as
            // installed. Both must be fetched and installed again.
            string main = GameSettings.MainResourcePath;
            Put(m_Res + "b.txt", "bravo");
            Put(m_Res + "c.txt", "charlie");
            Assert.Null(Update(flavour, "2", "c.txt", "hc"));
            Put(m_Res + "c.txt", "charlie2");
            Directory.CreateDirectory(main + "b.txt");
            Assert.NotNull(Update(flavour, "3", "b.txt", "hb", "c.txt", "hc2"));
            Assert.Equal("charlie", File.ReadAllText(main + "c.txt"));

            Directory.Delete(main + "b.txt");
            Assert.Null(Update(flavour, "4", "b.txt", "hb", "c.txt", "hc2"));
            Assert.Equal("bravo", File.ReadAllText(main + "b.txt"));
            Assert.Equal("charlie2", File.ReadAllText(main + "c.txt"));
        }

        /// <summary>One update of the flavour to the version listing the name, hash pairs; its error.</summary>
        string Update(string flavour, string version, params string[] nameHash)
        {
            // The Old flavour uses app.txt and assets.json through its own operation. The other
            // two share manifest_version/main.json and manifest/main.json and differ only in the
            // downloader. The result is the Error, which is null on success.
            if (flavour == "Old")
            {
                Put(m_Res + "app.txt", version);
                Put(m_Res + "assets.json", Manifest(version, nameHash));
                var old = new Zenlarel.Old.AssetUpdateOperation("app.txt", "assets.json", m_Settings.resourceUrl, m_Settings.tmpPath, m_Settings.installPath, GameSettings.MainResourcePath);
                old.Start();
                Drive(old.Update);
                return old.Error;
            }
            Put(m_Res + "manifest_version/main.json", version);
            Put(m_Res + "manifest/main.json", Manifest(version, nameHash));
            if (flavour == "Modules")
            {
                Zenlarel.Modules.AssetUpdateOperation op = Zenlarel.Modules.ResourceDownloader.Instance.UpdateAssets("main.json");
                Settle(op.IsDone);
                return op.Error;
            }
            Zenlarel.OldEnglish.AssetUpdateOperation en = Zenlarel.ResourceDownloader.Instance.UpdateAssets("main.json");
            Settle(en.IsDone);
            return en.Error;
        }

        [Fact]
        public void AMultiFileDownloadStartsOneAtATimeAfterSixSlowSeconds()
        {
            var downloader = Zenlarel.ResourceDownloader.Instance;
            var items = new List<AssetFileItem>();
            // Every file is held, so no download can finish until the test sets its event.
            foreach (string name in new[] { "a", "b", "c", "d" })
            {
                Put(m_Res + name, name);
                lock (Holds) Holds[m_Res + name] = new ManualResetEventSlim(false);
                items.Add(new AssetFileItem { name = name, hash = "h", size = 1 });
            }
            var op = downloader.MultiDownloadFile(items, m_Settings.tmpPath, m_Settings.installPath, m_Settings.resourceUrl);
            op.MaxIntercurrentCount = 2;
            // Seven frames at 1f each pass with no bytes arriving. After them the test expects b's
            // download to have started.
            Frames(7, 1f);
            Assert.NotNull(downloader.GetDownloadOperation("b"));

            Holds[m_Res + "a"].Set();
            Holds[m_Res + "b"].Set();
            // Releasing a and b lets c start. Three more frames are too few for d to start.
            Settle(() => downloader.GetDownloadOperation("c") != null);
            Frames(3);
            Assert.Null(downloader.GetDownloadOperation("d"));

            Holds[m_Res + "c"].Set();
            Holds[m_Res + "d"].Set();
            Settle(op.IsDone);
            Assert.Null(op.Error);
            // The staged file is expected in installPath under "name-hash".
            Assert.True(File.Exists(m_Settings.installPath + "d-h"));
        }

        [Fact]
        public void NetworkManagerVerbsNotifyRequestCompletedToLua()
        {
            // Listen registers on the Old manager's listener table, yet the Modules manager's
            // notifications are expected to reach it. Requests 1 to 4 use relative paths resolved
            // under apiUrl, which become "api/a" and so on. Request 5 uses an absolute URL that is
            // neither in Files nor under api/, so it gets a 404.
            Listen(Zenlarel.Modules.NetworkManager.kOnRequestCompleted);
            var headers = (LuaTable)Eval("return { ['X-Test'] = 'h', useHttpContinue = false }");
            Zenlarel.Modules.NetworkManager network = Zenlarel.Modules.NetworkManager.Instance;
            network.Get("/a", headers, 1);
            network.Post("/b", (LuaTable)Eval("return { k = 'v' }"), headers, 2);
            network.Put("/c", "put", headers, 3);
            network.Delete("/d", headers, 4);
            network.Get(m_Url + "none", headers, 5);
            Settle(() => new[] { 1, 2, 3, 4, 5 }.All(id => Got("kOnRequestCompleted" + id) != null));

            // Each body echoes "METHOD path X-Test body". The POST table is expected to be sent as
            // "k=v".
            Assert.Equal("requestId=1 isError=false responseCode=200 responseBody=GET api/a h ", Got("kOnRequestCompleted1"));
            Assert.Equal("requestId=2 isError=false responseCode=200 responseBody=POST api/b h k=v", Got("kOnRequestCompleted2"));
            Assert.Equal("requestId=3 isError=false responseCode=200 responseBody=PUT api/c h put", Got("kOnRequestCompleted3"));
            Assert.Equal("requestId=4 isError=false responseCode=200 responseBody=", Got("kOnRequestCompleted4"));
            Assert.StartsWith("requestId=5 error=", Got("kOnRequestCompleted5"));
            Assert.EndsWith("isError=false responseCode=404 responseBody=", Got("kOnRequestCompleted5"));
        }

        [Fact]
        public void OldNetworkManagerReachesItsEndpointsAndNotifiesTheirKeys()
        {
            // The version check fetches version.txt from the server root, which the constructor
            // set as versionUrl.
            Put("version.txt", "1.2.3");
            new GameObject("GameMain").AddComponent<GameMain>().enabled = false;
            Listen("On_Send_Sms", "On_Validate_Code", "On_Submit_User_Info", "OnSync_", "OnSync", "On_Request_Completed", "On_Check_Version");
            var network = Zenlarel.Old.NetworkManager.Instance;
            var headers = (LuaTable)Eval("return { ['X-Test'] = 'h' }");
            var user = new DynamicDictionary();
            user.set("name", "ann");
            network.SendSms("123");
            network.ValidateCode("123", "9");
            network.SubmitUserInfo(user);
            network.Sync(7, "Learner", 5, "d");
            network.Sync_v1(7, "d", 3);
            // NewRequestId is expected to give 1 and then 2, matching the keys checked below.
            network.Get("a", headers, network.NewRequestId());
            network.Post("/b", (LuaTable)Eval("return { k = 'v' }"), headers, network.NewRequestId());
            network.CheckVersion();
            // A host name gets no reply (Ping takes an IP address), so the state stays PingIng.
            m_Settings.JsonObject["pingHost"] = "localhost";
            network.TestConnection();
            Assert.Equal(PingState.PingIng, network.PingState);
            m_Settings.JsonObject["pingHost"] = "127.0.0.1";
            network.TestConnection();
            // Settle waits for every key and for PingOk, since the requests complete on server
            // threads in any order.
            Settle(() => Got("On_Check_Version") != null && Got("On_Request_Completed1") != null && Got("On_Request_Completed2") != null && Got("OnSync3") != null && Got("OnSync_") != null
                && Got("On_Submit_User_Info") != null && Got("On_Validate_Code") != null && Got("On_Send_Sms") != null && network.PingState == PingState.PingOk);

            Assert.Equal("state=0 data=POST api/sms  mobile=123", Got("On_Send_Sms"));
            Assert.Equal("state=0 error= data=POST api/sms/validateCode  mobile=123&code=9", Got("On_Validate_Code"));
            Assert.Equal("state=0 error= data=POST api/weChat  name=ann", Got("On_Submit_User_Info"));
            Assert.Equal("table_name=Learner state=0 data=POST api/sync/learner  account_id=7&last_updated_at=5&data=d", Got("OnSync_"));
            Assert.Equal("requestId=3 state=0 data=POST api/api/v1/update/7  data=d", Got("OnSync3"));
            Assert.Equal("requestId=1 isError=false responseCode=200 responseBody=GET api/a h ", Got("On_Request_Completed1"));
            Assert.Equal("requestId=2 isError=false responseCode=200 responseBody=POST api/b h k=v", Got("On_Request_Completed2"));
            Assert.Equal("state=0 data=1.2.3", Got("On_Check_Version"));
        }

        [Fact]
        public void WithoutNetworkTheRequestsAndUpdatesEndWithTheUnreachableState()
        {
            Listen("On_Send_Sms", "OnSync_", "OnSync");
            // With no network, the notifications are checked with no settling. They must therefore
            // be raised synchronously, and Requests must stay empty because nothing reaches the
            // server.
            Application.internetReachability = NetworkReachability.NotReachable;
            var network = Zenlarel.Old.NetworkManager.Instance;
            network.SendSms("123");
            network.Sync(7, "Learner", 5, "d");
            network.Sync_v1(7, "d", 3);
            var op = new Zenlarel.Old.AssetUpdateOperation("app.txt", "assets.json", m_Settings.resourceUrl);
            op.Start();

            Assert.Equal("state=100500", Got("On_Send_Sms"));
            Assert.Equal("table_name=Learner state=100500", Got("OnSync_"));
            Assert.Equal("requestId=3 state=100500", Got("OnSync3"));
            Assert.Equal(Zenlarel.Old.AssetUpdateOperation.NetworkUnreachable, op.Error);
            Assert.Equal("network unreachable", Zenlarel.ResourceDownloader.Instance.UpdateAssets("main.json").Error);
            Assert.Empty(Requests);
        }

        /// <summary>Lua records each notification of the key in got[key .. requestId].</summary>
        void Listen(params string[] keys)
        {
            StartLua();
            // on(key) returns a closure that joins "field=value" for each listed field the
            // notification carries, always in the same order. It stores the result under key
            // followed by the requestId, or under key alone when there is none.
            State.DoString(@"
                got = {}
                function on(key)
                    return function(r)
                        local parts = {}
                        for _, f in ipairs({ 'table_name', 'requestId', 'state', 'error', 'isError', 'responseCode', 'data', 'responseBody' }) do
                            if r:get(f) ~= nil then parts[#parts + 1] = f .. '=' .. tostring(r:get(f)) end
                        end
                        got[key .. (r:get('requestId') or '')] = table.concat(parts, ' ')
                    end
                end");
            // Each key gets its own closure, so notifications of different keys never overwrite
            // each other's entries.
            foreach (string key in keys)
                Zenlarel.Old.NetworkManager.Instance.AddListener(key, (LuaFunction)Eval("return on('" + key + "')"), null);
        }

        string Got(string key)
        {
            // A key that was never notified reads back as nil, which becomes null here. Settle
            // loops rely on that.
            return (string)Eval("return got['" + key + "']");
        }

        static object Eval(string chunk)
        {
            // Wrapping the chunk in a function lets it use "return". The value goes through the
            // global __result because DoString's own result is not used.
            State.DoString("__result = (function() " + chunk + " end)()");
            return Global("__result");
        }

        /// <summary>
        /// Calls update each frame until it returns false; frames take as long as they last, so the
        /// frame-timed waits of the Old code (ping, remote files) match the real time.
        /// </summary>
        static void Drive(System.Func<bool> update)
        {
            // At most 1000 rounds of a 10 ms sleep plus one 0.01 frame, about 10 s in all. The
            // final call advances the operation once more and must report that it has finished.
            for (int i = 0; i < 1000 && update(); i++)
            {
                Thread.Sleep(10);
                Frames(1, 0.01f);
            }
            Assert.False(update(), "timed out");
        }

        int Count(string request)
        {
            // Exact match, so a ranged request ("... bytes=5-") does not count as a plain GET.
            lock (Requests) return Requests.FindAll(r => r == request).Count;
        }

        void Put(string path, string text)
        {
            lock (Files) Files[path] = Encoding.UTF8.GetBytes(text);
        }

        /// <summary>A manifest of the version listing name, hash pairs, with their sizes.</summary>
        string Manifest(string version, params string[] nameHash)
        {
            // Each size is the UTF-8 byte length already stored in Files, so files must be Put
            // before their manifest. For example, "alpha" gives size 5. A name not in Files
            // throws.
            var items = new JArray();
            for (int i = 0; i < nameHash.Length; i += 2)
                items.Add(new JObject { ["name"] = nameHash[i], ["hash"] = nameHash[i + 1], ["size"] = Files[m_Res + nameHash[i]].Length });
            return new JObject { ["version"] = version, ["items"] = items }.ToString();
        }

        /// <summary>A zip of the entry, text pairs.</summary>
        static byte[] Zip(params string[] entryText)
        {
            // leaveOpen keeps the stream alive after the archive is disposed. The archive must be
            // disposed before ToArray, because disposing writes the zip's central directory.
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                for (int i = 0; i < entryText.Length; i += 2)
                    using (var writer = new StreamWriter(zip.CreateEntry(entryText[i]).Open()))
                        writer.Write(entryText[i + 1]);
            return stream.ToArray();
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    // Each request is answered on its own thread so that a held request does not
                    // stall the others. Exceptions from Answer are dropped. Closing the listener
                    // makes GetContext throw, and the catches below end the loop.
                    HttpListenerContext context = m_Server.GetContext();
                    new Thread(() => { try { Answer(context); } catch (System.Exception) { } }) { IsBackground = true }.Start();
                }
            }
            catch (HttpListenerException)
            {
            }
            catch (System.ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// A file of Files, from a Range's start on; under api/ the method, path, X-Test header and
        /// body echoed;
        /// else 404.
        /// </summary>
        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            // E.g. "/res/a.txt" becomes "res/a.txt", the same form as the Files keys.
            string path = request.Url.AbsolutePath.TrimStart('/');
            string body = new StreamReader(request.InputStream).ReadToEnd();
            // The log is written before the hold is awaited, so tests can see a request that is
            // still blocked.
            lock (Requests) Requests.Add(request.HttpMethod + " " + path + (request.Headers["Range"] != null ? " " + request.Headers["Range"] : ""));
            ManualResetEventSlim hold;
            lock (Holds) Holds.TryGetValue(path, out hold);
            if (hold != null) hold.Wait();
            byte[] data;
            lock (Files) Files.TryGetValue(path, out data);
            // An api/ path answers only when no file is stored under it. The answer is "METHOD
            // path X-Test body", e.g. "GET api/a h " for a GET with no body.
            if (data == null && path.StartsWith("api/"))
            {
                data = Encoding.UTF8.GetBytes(request.HttpMethod + " " + path + " " + request.Headers["X-Test"] + " " + body);
            }
            // A missing file gets a 404 even for HEAD, before the nohead and nolength cases are
            // checked.
            if (data == null)
            {
                context.Response.StatusCode = 404;
            }
            else if (request.HttpMethod == "HEAD" && path.Contains("/nohead/"))
            {
                context.Response.StatusCode = 405;
            }
            else if (request.HttpMethod == "HEAD" && path.Contains("/nolength/"))
            {
                // A chunked HEAD response carries no Content-Length, so the client cannot learn
                // the size from it.
                context.Response.SendChunked = true;
            }
            else
            {
                int offset = 0;
                if (request.Headers["Range"] != null)
                {
                    // Only open-ended ranges are read. "bytes=5-" becomes "5-" after Substring(6),
                    // then 5 after TrimEnd. For "hello world" that gives 206 with length 11 - 5 =
                    // 6.
                    offset = int.Parse(request.Headers["Range"].Substring(6).TrimEnd('-'));
                    context.Response.StatusCode = 206;
                }
                context.Response.ContentLength64 = data.Length - offset;
                // HEAD gets the same length header with no body. Without a Range the offset is 0,
                // so the whole file is sent.
                if (request.HttpMethod != "HEAD") context.Response.OutputStream.Write(data, offset, data.Length - offset);
            }
            // Closing the response sends it and ends the request for the client.
            context.Response.Close();
        }
    }
}
