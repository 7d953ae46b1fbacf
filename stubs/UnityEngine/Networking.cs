// Stand-in for the Unity engine's WWW and UnityWebRequest: real I/O, file:// from the disk and
// http(s):// through HttpClient, on a worker, which counts the body's bytes as they arrive; the
// result is read on the main thread once isDone.
// WWW decodes images with StbImageSharp and reads WAV files. WWWForm is a url-encoded form body,
// or multipart/form-data once it holds binary data, for UnityWebRequest.Post.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>One transfer: status 0 for a file, the HTTP status otherwise; error for a failure.</summary>
    internal sealed class Transfer
    {
        static readonly HttpClient s_Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public long status;
        public byte[] data = new byte[0];
        public long received;
        public Dictionary<string, string> responseHeaders;
        public string error;
        public bool networkError;
        public Task task;

        static readonly List<Transfer> s_Active = new List<Transfer>();
        bool m_Done;

        public Transfer(string method, string url, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            task = Task.Run(() => Run(method, url, body, headers, timeoutSeconds));
            s_Active.Add(this);
        }

        /// <summary>Transfers whose work has ended turn done here, at the start of a frame, as in the player.</summary>
        internal static void Poll()
        {
            foreach (Transfer t in s_Active.ToArray())
            {
                if (!t.task.IsCompleted) continue;
                t.m_Done = true;
                s_Active.Remove(t);
            }
        }

        async Task Run(string method, string url, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                    throw new IOException("Cannot resolve destination host: " + url);
                if (uri.IsFile)
                {
                    if (!File.Exists(uri.LocalPath)) throw new IOException("Couldn't open file " + uri.LocalPath);
                    data = File.ReadAllBytes(uri.LocalPath);
                    received = data.Length;
                    return;
                }
                if (uri.Scheme != "http" && uri.Scheme != "https") throw new IOException("Unsupported protocol: " + url);
                using (var cts = new CancellationTokenSource(timeoutSeconds > 0 ? TimeSpan.FromSeconds(timeoutSeconds) : Timeout.InfiniteTimeSpan))
                using (var request = new HttpRequestMessage(new HttpMethod(method), uri))
                {
                    if (body != null) request.Content = new ByteArrayContent(body);
                    if (headers != null)
                        foreach (var h in headers)
                            if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (HttpResponseMessage response = await s_Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token))
                    using (Stream stream = await response.Content.ReadAsStreamAsync(cts.Token))
                    {
                        status = (long)response.StatusCode;
                        var headersRead = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in response.Headers.Concat(response.Content.Headers)) headersRead[h.Key] = string.Join(", ", h.Value);
                        responseHeaders = headersRead;
                        var content = new MemoryStream();
                        var buffer = new byte[16384];
                        int count;
                        while ((count = await stream.ReadAsync(buffer, 0, buffer.Length, cts.Token)) > 0)
                        {
                            content.Write(buffer, 0, count);
                            Interlocked.Add(ref received, count);
                        }
                        data = content.ToArray();
                        if (!response.IsSuccessStatusCode) error = string.Format("{0} {1}", status, response.ReasonPhrase);
                    }
                }
            }
            catch (Exception e)
            {
                networkError = true;
                error = e is OperationCanceledException ? "Request timeout" : e.Message;
            }
        }

        public bool done { get { return m_Done; } }

        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Transfer m_Transfer;

        public WWW(string url)
        {
            this.url = url;
            m_Transfer = new Transfer("GET", url, null, null, 0);
        }

        public string url { get; private set; }
        public bool isDone { get { return m_Transfer.done; } }
        public override bool keepWaiting { get { return !isDone; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? m_Transfer.error : null; } }
        public byte[] bytes { get { return isDone ? m_Transfer.data : new byte[0]; } }
        public string text { get { return isDone ? m_Transfer.text : string.Empty; } }
        /// <summary>
        /// Does nothing here. In Unity, Dispose aborts a download that is still running and frees
        /// it.
        /// </summary>
        public void Dispose() { }

        /// <summary>A new texture of the downloaded PNG or JPG image (StbImageSharp); null when it is not one.</summary>
        public Texture2D texture
        {
            get { return Texture2D.Decode(bytes, Path.GetFileNameWithoutExtension(url)); }
        }

        /// <summary>The downloaded bundle (a zip archive); null when it is not one.</summary>
        public AssetBundle assetBundle { get { return AssetBundle.FromBytes(bytes, Path.GetFileName(url)); } }

        /// <summary>A clip of the downloaded WAV file; null when it is not one.</summary>
        public AudioClip GetAudioClip()
        {
            return AudioClip.FromWav(bytes, Path.GetFileNameWithoutExtension(url));
        }
    }
}

namespace UnityEngine
{
    /// <summary>Url-encoded, or multipart/form-data once it holds binary data.</summary>
    public class WWWForm
    {
        readonly StringBuilder m_Data = new StringBuilder();
        readonly List<KeyValuePair<string, byte[]>> m_Parts = new List<KeyValuePair<string, byte[]>>();
        readonly string m_Boundary = Encoding.ASCII.GetString(Networking.UnityWebRequest.GenerateBoundary());
        bool m_Multipart;

        public void AddField(string fieldName, string value)
        {
            if (m_Data.Length > 0) m_Data.Append('&');
            m_Data.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value));
            m_Parts.Add(new KeyValuePair<string, byte[]>("Content-Disposition: form-data; name=\"" + fieldName + "\"\r\nContent-Type: text/plain; charset=utf-8", Encoding.UTF8.GetBytes(value)));
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        /// <summary>A file part named file.dat, of type application/octet-stream.</summary>
        public void AddBinaryData(string fieldName, byte[] contents)
        {
            m_Multipart = true;
            m_Parts.Add(new KeyValuePair<string, byte[]>("Content-Disposition: form-data; name=\"" + fieldName + "\"; filename=\"file.dat\"\r\nContent-Type: application/octet-stream", contents));
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", m_Multipart ? "multipart/form-data; boundary=" + m_Boundary : "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get
            {
                if (!m_Multipart) return Encoding.UTF8.GetBytes(m_Data.ToString());
                var body = new MemoryStream();
                foreach (var part in m_Parts)
                {
                    byte[] head = Encoding.UTF8.GetBytes("--" + m_Boundary + "\r\n" + part.Key + "\r\n\r\n");
                    body.Write(head, 0, head.Length);
                    body.Write(part.Value, 0, part.Value.Length);
                    body.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
                }
                byte[] end = Encoding.ASCII.GetBytes("--" + m_Boundary + "--\r\n");
                body.Write(end, 0, end.Length);
                return body.ToArray();
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal Transfer m_Transfer;
        public byte[] data { get { return m_Transfer?.data; } }
        public string text { get { return m_Transfer == null ? null : m_Transfer.text; } }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest m_Request;
        public override bool isDone { get { return m_Request.isDone; } }
        /// <summary>
        /// Jumps from 0 to 1 here. Unity's operation progress rises as the request uploads and
        /// downloads.
        /// </summary>
        public override float progress { get { return isDone ? 1f : 0f; } }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        Transfer m_Transfer;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer(), m_UploadData = formData.data };
            request.SetRequestHeader("Content-Type", formData.headers["Content-Type"]);
            return request;
        }

        /// <summary>40 random letters and digits to mark the parts of a multipart body.</summary>
        public static byte[] GenerateBoundary()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var boundary = new byte[40];
            for (int i = 0; i < boundary.Length; i++) boundary[i] = (byte)chars[System.Security.Cryptography.RandomNumberGenerator.GetInt32(chars.Length)];
            return boundary;
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return new UnityWebRequest(uri, "PUT") { downloadHandler = new DownloadHandlerBuffer(), m_UploadData = Encoding.UTF8.GetBytes(bodyData) };
        }

        /// <summary>As in Unity, a DELETE request has no download handler.</summary>
        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, "DELETE");
        }

        internal byte[] m_UploadData;

        /// <summary>With a body, asks the server to accept it first (Expect: 100-continue).</summary>
        public bool useHttpContinue { get; set; } = true;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get { return m_Transfer != null && m_Transfer.done; } }
        public bool isNetworkError { get { return isDone && m_Transfer.networkError; } }
        public string error { get { return isDone ? m_Transfer.error : null; } }
        public long responseCode { get { return isDone ? m_Transfer.status : 0; } }
        public ulong downloadedBytes { get { return m_Transfer == null ? 0 : (ulong)Interlocked.Read(ref m_Transfer.received); } }

        /// <summary>A header of the response, once its headers have arrived; null before or without it.</summary>
        public string GetResponseHeader(string name)
        {
            string value = null;
            if (m_Transfer != null && m_Transfer.responseHeaders != null) m_Transfer.responseHeaders.TryGetValue(name, out value);
            return value;
        }

        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (useHttpContinue && m_UploadData != null) m_Headers["Expect"] = "100-continue";
            // Each call replaces the transfer with a new one. Unity allows one send per request
            // and throws on a second.
            m_Transfer = new Transfer(method, url, m_UploadData, m_Headers, timeout);
            if (downloadHandler != null) downloadHandler.m_Transfer = m_Transfer;
            return new UnityWebRequestAsyncOperation { m_Request = this };
        }

        /// <summary>The older name of SendWebRequest.</summary>
        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        /// <summary>
        /// Does nothing here. In Unity, Dispose aborts a running request and frees its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
