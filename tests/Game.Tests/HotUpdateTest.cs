/*
 * Tests the resource downloader's ping, batch file download and multi-manifest update against an
 * HttpListener on a free local port. The listener's Serve loop answers each request from the Files
 * table, or with 404, and counts it in Requests. The constructor points the config's Win resource
 * URL at that listener before the settings are initialised, so every URL the downloader builds
 * lands on it. The network and file modules are added before the downloader. Dispose closes the
 * listener, which ends Serve through its caught exceptions, and resets the reachability that one
 * test switches off.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using AssetFileItem = Zenlarel.AssetFileItem;
using Zenlarel.Modules;

namespace Game.Tests
{
    /// <summary>
    /// The Modules update code against a local HTTP server whose files are in Files, keyed by path
    /// under the settings' resource URL; requests are counted by path.
    /// </summary>
    public class HotUpdateTest : AppTest
    {
        /// <summary>
        /// Response bodies keyed by the request path left after cutting off the settings' resource
        /// URL, e.g. "lua/a.txt". Tests fill it before starting an operation, because Serve reads
        /// it from its own thread.
        /// </summary>
        readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        /// <summary>
        /// Hits per path, written on the server thread under a lock on this dictionary. A path
        /// never requested has no key, so reading it throws rather than giving 0.
        /// </summary>
        readonly Dictionary<string, int> Requests = new Dictionary<string, int>();
        readonly HttpListener m_Server = new HttpListener();
        readonly Zenlarel.SettingManager m_Settings;
        readonly ResourceDownloader m_Downloader;

        public HotUpdateTest()
        {
            // HttpListener prefixes must end in a slash, and every deeper path under /res/ reaches
            // the same listener.
            string url = "http://127.0.0.1:" + FreePort() + "/res/";
            m_Server.Prefixes.Add(url);
            m_Server.Start();
            // A background thread, so a listener still blocked in GetContext never keeps the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();

            var config = JObject.Parse(File.ReadAllText(ConfigPath));
            // Written back to the config file before InitSettings reads it, so the settings'
            // resource URL is built on the local listener's address.
            config["resourceUrl"]["Win"] = url;
            File.WriteAllText(ConfigPath, config.ToString());
            m_Settings = InitSettings();
            // The test of UpdateAssets under no reachability depends on the network module being
            // registered under this old-namespace type.
            Add<Zenlarel.Old.NetworkManager>();
            Add<FileManager>();
            m_Downloader = Add<ResourceDownloader>();
        }

        public override void Dispose()
        {
            m_Server.Close();
            // Reachability is static engine state, and
            // UpdateAssetsAsksTheNetworkModuleAddedAsTheOldOne sets it to NotReachable. It is
            // reset here so later tests are unaffected.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            base.Dispose();
        }

        [Fact]
        public void PingReachesTheConfiguredHostAndAHostNameTimesOut()
        {
            PingOperation configured = m_Downloader.Ping();
            // A named host with a 0.5 second limit is expected to end with the error "fail", while
            // the configured host answers with no error.
            PingOperation named = m_Downloader.Ping("localhost", 0.5f);
            Settle(() => configured.IsDone() && named.IsDone());

            Assert.Null(configured.Error);
            Assert.Equal("fail", named.Error);
        }

        [Fact]
        public void UpdateAssetsAsksTheNetworkModuleAddedAsTheOldOne()
        {
            Application.internetReachability = NetworkReachability.NotReachable;
            // The error is read without Settle, so UpdateAssets must return an operation that
            // already carries it when the network is unreachable.
            Assert.Equal("NetworkUnreachable", m_Downloader.UpdateAssets("main.json").Error);
        }

        [Fact]
        public void MultiDownloadFileFetchesEachFileFromTheResourceUrlIntoTheInstallFolder()
        {
            Files["lua/a.txt"] = "alpha";
            Files["b.txt"] = "bravo!";
            var items = new List<AssetFileItem>
            {
                new AssetFileItem { name = "lua/a.txt", hash = "h1", size = 5 },
                new AssetFileItem { name = "b.txt", hash = "h2", size = 6 },
            };
            // Each file lands in the install folder under its name plus "-" plus its hash, e.g.
            // "lua/a.txt-h1", as the asserts below read it.
            AssetMultiFileDownloadOperation op = m_Downloader.MultiDownloadFile(items, m_Settings.tmpPath, m_Settings.installPath, m_Settings.resourceUrl);
            Settle(op.IsDone);

            Assert.Null(op.Error);
            // DownloadSize adds the items' sizes: 5 + 6 = 11, which matches the byte lengths
            // served.
            Assert.Equal(11, op.DownloadSize);
            Assert.Equal("alpha", File.ReadAllText(m_Settings.installPath + "lua/a.txt-h1"));
            Assert.Equal("bravo!", File.ReadAllText(m_Settings.installPath + "b.txt-h2"));
            string error;
            // GetDownloadedFile looks a file up by name and hash and gives back the size recorded
            // for it.
            Assert.Equal(6, m_Downloader.GetDownloadedFile("b.txt", "h2", out error).size);
        }

        [Fact]
        public void AFileMissingOnTheServerIsTriedThreeTimesThenFailsTheBatch()
        {
            var items = new List<AssetFileItem> { new AssetFileItem { name = "none.txt", hash = "h", size = 1 } };
            AssetMultiFileDownloadOperation op = m_Downloader.MultiDownloadFile(items, m_Settings.tmpPath, m_Settings.installPath, m_Settings.resourceUrl);
            Settle(op.IsDone);

            // Serve counts a request before it answers 404, so Requests shows that the one item
            // was asked for three times before the batch failed with the status in its message.
            Assert.StartsWith("Failed downloading file none.txt: 404", op.Error);
            Assert.Equal(3, Requests["none.txt"]);
            Assert.False(File.Exists(m_Settings.installPath + "none.txt-h"));
        }

        [Fact]
        public void MultiUpdateAssetsRunsOneManifestAtATimeAndStopsAtTheFirstFailure()
        {
            // a: the local version equals the remote one. b: no local version, so the remote one
            // is newer, but its manifest is no JSON. c: no files, so run beside b it would fail
            // first.
            Directory.CreateDirectory(m_Settings.mainResourcePath + "manifest_version");
            File.WriteAllText(m_Settings.mainResourcePath + "manifest_version/a.json", "1.0.0");
            Files["manifest_version/a.json"] = "1.0\n";
            Files["manifest_version/b.json"] = "2";
            Files["version/b.json"] = "not json";

            AssetMultiUpdateOperation op = m_Downloader.MultiUpdateAssets(new[] { "a", "b", "c" });
            Settle(op.IsDone);

            Assert.Equal("invalid format of remote manifest\n", op.Error);
            // One request for a's version file shows that a was compared and skipped, not fetched
            // again.
            Assert.Equal(1, Requests["manifest_version/a.json"]);
            // b's remote version is stored under tmpPath before its manifest fails to parse.
            Assert.Equal("2", File.ReadAllText(m_Settings.tmpPath + "manifest_version/b.json"));
        }

        /// <summary>Answers with the file of the path, or 404, until the listener closes.</summary>
        void Serve()
        {
            // Close in Dispose makes GetContext throw one of the two caught exceptions, which ends
            // the loop quietly.
            try
            {
                while (true)
                {
                    HttpListenerContext context = m_Server.GetContext();
                    // The key is the absolute URI after the settings' resource URL, so a request
                    // for resourceUrl + "b.txt" looks up "b.txt".
                    string path = context.Request.Url.AbsoluteUri.Substring(m_Settings.resourceUrl.Length);
                    string text;
                    // Counted before the lookup, so requests that get a 404 are counted too.
                    lock (Requests) Requests[path] = (Requests.TryGetValue(path, out int n) ? n : 0) + 1;
                    if (Files.TryGetValue(path, out text))
                    {
                        byte[] body = Encoding.UTF8.GetBytes(text);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        // No body is written, so the client gets an empty 404.
                        context.Response.StatusCode = 404;
                    }
                    // Closing the response sends it, whether it carries a body or only a status.
                    context.Response.Close();
                }
            }
            catch (HttpListenerException)
            {
            }
            catch (System.ObjectDisposedException)
            {
            }
        }
    }
}
