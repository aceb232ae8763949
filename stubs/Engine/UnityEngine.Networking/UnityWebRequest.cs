// Stand-in for UnityEngine.Networking (UnityWebRequest, download/upload handlers, texture and asset-bundle
// requests) and UnityEngine.WWWForm, over one shared HttpClient. SendWebRequest starts the HTTP exchange on
// the thread pool; the result is filled in there and the AsyncOperation is completed on the main thread at
// the next frame (Runtime.RunOnMainThread), so coroutines that yield it resume then. Texture and asset-bundle
// downloads do the plain GET and, on success, give a blank Texture2D / AssetBundle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Form fields, posted as application/x-www-form-urlencoded (multipart/form-data when binary data is added).</summary>
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mime)> fields = new List<(string, byte[], string, string)>();
        readonly string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N");
        bool multipart;

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e) => fields.Add((fieldName, e.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = ContentType };
        internal string ContentType => multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded";

        public byte[] data
        {
            get
            {
                if (!multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(f.data)))));
                var ms = new System.IO.MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in fields)
                {
                    W("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    W(f.fileName != null ? "; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n" : "\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    W("\r\n");
                }
                W("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;
        public bool isDone { get; internal set; }
        public byte[] data => bytes;
        public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
        internal virtual void Received(byte[] body, bool success) { bytes = body; isDone = true; }
        public virtual void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture() { }
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture { get; private set; }
        internal override void Received(byte[] body, bool success)
        {
            base.Received(body, success);
            if (success) texture = new Texture2D(1, 1) { name = "DownloadedTexture" };
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string url;
        public DownloadHandlerAssetBundle(string url, uint crc) { this.url = url; }
        public DownloadHandlerAssetBundle(string url, uint version, uint crc) { this.url = url; }
        public AssetBundle assetBundle { get; private set; }
        internal override void Received(byte[] body, bool success)
        {
            base.Received(body, success);
            if (success) assetBundle = AssetBundle.LoadFromFile(url);
        }
        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE", kHttpVerbHEAD = "HEAD";

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false, AllowAutoRedirect = true })
        { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        CancellationTokenSource abort;
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.ToString(); }
        public string method { get; set; } = kHttpVerbGET;
        /// <summary>Seconds; 0 means no time-out.</summary>
        public int timeout { get; set; }
        /// <summary>
        /// Stored only: the shared client follows redirects up to its own limit of 50, the
        /// SocketsHttpHandler default. Unity fails the request once this count is passed.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        /// <summary>
        /// Stored only: no Expect: 100-continue header is sent, while Unity sends it when this is
        /// true.
        /// </summary>
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        /// <summary>
        /// Progress jumps from 0 to 1 when the request is done; Unity reports the fraction as bytes
        /// move.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;
        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public bool isModifiable => operation == null;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data) { contentType = formData.ContentType });
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = "application/x-www-form-urlencoded" });
        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }
        public static UnityWebRequest Put(string uri, string bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData ?? "")));

        public static string EscapeURL(string s) => s == null ? null : WebUtility.UrlEncode(s);
        public static string UnEscapeURL(string s) => s == null ? null : WebUtility.UrlDecode(s);

        public void SetRequestHeader(string name, string value)
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            requestHeaders[name] = value;
        }
        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            abort = new CancellationTokenSource();
            if (timeout > 0) abort.CancelAfter(TimeSpan.FromSeconds(timeout));
            var op = operation;
            Task.Run(() => Exchange(abort.Token)).ContinueWith(_ => Runtime.RunOnMainThread(() => { isDone = true; op.Complete(); }));
            return operation;
        }

        async Task Exchange(CancellationToken token)
        {
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method), url);
                string contentType = uploadHandler?.contentType;
                if (uploadHandler?.data != null) msg.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var h in requestHeaders)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = h.Value; continue; }
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null) msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                if (msg.Content != null && contentType != null)
                {
                    msg.Content.Headers.Remove("Content-Type");
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                using var response = await client.SendAsync(msg, token).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                responseHeaders = response.Headers.Concat(response.Content.Headers)
                    .GroupBy(h => h.Key).ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(x => x.Value)));
                bool ok = responseCode < 400;
                downloadHandler?.Received(body, ok);
                if (ok) result = Result.Success;
                else
                {
                    result = Result.ProtocolError;
                    error = "HTTP/" + response.Version.ToString(2) + " " + responseCode + " " + response.ReasonPhrase;
                }
            }
            catch (OperationCanceledException) when (abort.IsCancellationRequested)
            {
                Fail(aborted ? "Request aborted" : "Request timeout");
            }
            catch (HttpRequestException e)
            {
                var se = e.InnerException as SocketException ?? e.InnerException?.InnerException as SocketException;
                Fail(se != null && (se.SocketErrorCode == SocketError.HostNotFound || se.SocketErrorCode == SocketError.TryAgain || se.SocketErrorCode == SocketError.NoData)
                    ? "Cannot resolve destination host" : "Cannot connect to destination host");
            }
            catch (Exception e) when (e is UriFormatException || e is InvalidOperationException || e is ArgumentException)
            {
                Fail("Malformed URL");
            }
            catch (Exception)
            {
                Fail("Cannot connect to destination host");
            }
        }

        void Fail(string message)
        {
            result = Result.ConnectionError;
            error = message;
            responseCode = 0;
            downloadHandler?.Received(null, false);
        }

        bool aborted;
        public void Abort() { aborted = true; abort?.Cancel(); }

        public void Dispose()
        {
            if (operation != null && !isDone) Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => GetAssetBundle(uri, 0u);
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, version, crc), null);
    }
}
