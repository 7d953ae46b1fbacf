/*
 * Runs an HttpListener on the loopback address whose background thread answers every request with
 * the request's own path. FileHelper then downloads one file from it, using a temp folder and an
 * install folder, and the test checks that the installed text names the path that was requested.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Zenlarel.OldEnglish;

namespace Game.Tests
{
    public class DownloadTest : AppTest
    {
        [Fact]
        public void FileHelperDownloadsABatchFromThisMachineIntoTheInstallFolder()
        {
            // HttpListener prefixes must end in a slash. The helper appends each file name to this
            // base, so a.txt is requested as /files/a.txt and its body reads files/a.txt.
            string url = "http://127.0.0.1:" + FreePort() + "/files/";
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                var serving = new Thread(() => Serve(server)) { IsBackground = true };
                serving.Start();

                var helper = Add<Zenlarel.FileHelper>();
                var items = new[] { new AssetMultiHttpDownloadOperation.FileItem { fileName = "a.txt", fileSize = 9 } };
                var op = helper.MultiDownloadFile(items, TempDir + "/tmp", TempDir + "/install", url, false);
                Settle(() => op.IsDone());

                Assert.Null(op.Error);
                Assert.Equal("files/a.txt", File.ReadAllText(TempDir + "/install/a.txt"));
            }
        }

        /// <summary>Answers each request with its own path, until the listener stops.</summary>
        static void Serve(HttpListener server)
        {
            try
            {
                while (true)
                {
                    // GetContext blocks until a request arrives. When the using block disposes the
                    // listener, GetContext throws one of the exceptions caught below, which ends
                    // the loop and the thread.
                    HttpListenerContext context = server.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath.TrimStart('/'));
                    context.Response.ContentLength64 = body.Length;
                    if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(body, 0, body.Length);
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
