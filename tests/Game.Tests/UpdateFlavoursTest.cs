using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Zenlarel;
using Zenlarel.Modules;

namespace Game.Tests
{
    /// <summary>
    /// The three update flavours against a local HTTP server whose files are in Files, keyed by
    /// path; it answers HEAD with the length, a Range with the rest, holds a path while Holds has
    /// it, and logs each request as "METHOD path".
    /// </summary>
    public class UpdateFlavoursTest : AppTest
    {
        readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        readonly Dictionary<string, ManualResetEventSlim> Holds = new Dictionary<string, ManualResetEventSlim>();
        readonly List<string> Requests = new List<string>();
        readonly HttpListener m_Server = new HttpListener();
        readonly string m_Url;
        readonly string m_ResUrl;
        readonly string m_Res;
        readonly Zenlarel.SettingManager m_Settings;

        public UpdateFlavoursTest()
        {
            m_Url = "http://127.0.0.1:" + FreePort() + "/";
            m_ResUrl = m_Url + "res/";
            m_Server.Prefixes.Add(m_Url);
            m_Server.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            Application.dataPath = null;
            string database = Path.Combine(Application.streamingAssetsPath, "Configs", "database.json");
            Application.dataPath = TempDir + "/Assets";
            File.Copy(database, Application.streamingAssetsPath + "/Configs/database.json");
            var config = JObject.Parse(File.ReadAllText(ConfigPath));
            config["resourceUrl"]["Win"] = m_ResUrl;
            config["apiUrl"] = m_Url + "api";
            config["i_apiUrl"] = m_Url + "api/";
            config["versionUrl"]["Android"] = m_Url + "version.txt";
            File.WriteAllText(ConfigPath, config.ToString());
            m_Settings = InitSettings();
            m_Res = m_Settings.resourceUrl.Substring(m_Url.Length);
            Add<Zenlarel.Old.NetworkManager>();
            Add<FileManager>();
            var sqlite = Add<SQLiteManager>();
            DatabaseUpgradeOperation upgrade = sqlite.Upgrade();
            Settle(upgrade.IsDone);
            Add<Zenlarel.Modules.ResourceDownloader>();
            Add<Zenlarel.ResourceDownloader>();
            Add<Zenlarel.FileHelper>();
            Add<Zenlarel.OldEnglish.FileHelper>();
        }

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
            Zenlarel.Modules.AssetUpdateOperation down = downloader.UpdateAssets("main.json", "http://127.0.0.1:" + FreePort() + "/");
            Zenlarel.Modules.AssetUpdateOperation stopped = downloader.UpdateAssets("main.json");
            stopped.RequestStop();
            Settle(() => down.IsDone() && stopped.IsDone());

            Assert.StartsWith("fail to load remote manifest version - ", down.Error);
            Assert.Equal("stop", stopped.Error);
        }

        int Count(string request)
        {
            lock (Requests) return Requests.FindAll(r => r == request).Count;
        }

        void Put(string path, string text)
        {
            lock (Files) Files[path] = Encoding.UTF8.GetBytes(text);
        }

        /// <summary>A manifest of the version listing name, hash pairs, with their sizes.</summary>
        string Manifest(string version, params string[] nameHash)
        {
            var items = new JArray();
            for (int i = 0; i < nameHash.Length; i += 2)
                items.Add(new JObject { ["name"] = nameHash[i], ["hash"] = nameHash[i + 1], ["size"] = Files[m_Res + nameHash[i]].Length });
            return new JObject { ["version"] = version, ["items"] = items }.ToString();
        }

        static byte[] Zip(string entry, string text)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(zip.CreateEntry(entry).Open()))
                writer.Write(text);
            return stream.ToArray();
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = m_Server.GetContext();
                    new Thread(() => Answer(context)) { IsBackground = true }.Start();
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
        /// A file of Files, from a Range's start on; under api/ the method, path and body echoed;
        /// else 404.
        /// </summary>
        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimStart('/');
            string body = new StreamReader(request.InputStream).ReadToEnd();
            lock (Requests) Requests.Add(request.HttpMethod + " " + path + (request.Headers["Range"] != null ? " " + request.Headers["Range"] : ""));
            ManualResetEventSlim hold;
            lock (Holds) Holds.TryGetValue(path, out hold);
            if (hold != null) hold.Wait();
            byte[] data;
            lock (Files) Files.TryGetValue(path, out data);
            if (data == null && path.StartsWith("api/"))
            {
                data = Encoding.UTF8.GetBytes(request.HttpMethod + " " + path + " " + body);
            }
            if (data == null)
            {
                context.Response.StatusCode = 404;
            }
            else
            {
                int offset = 0;
                if (request.Headers["Range"] != null)
                {
                    offset = int.Parse(request.Headers["Range"].Substring(6).TrimEnd('-'));
                    context.Response.StatusCode = 206;
                }
                context.Response.ContentLength64 = data.Length - offset;
                if (request.HttpMethod != "HEAD") context.Response.OutputStream.Write(data, offset, data.Length - offset);
            }
            try { context.Response.Close(); } catch (HttpListenerException) { }
        }
    }
}
