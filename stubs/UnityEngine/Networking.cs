// Part of the stand-in for the Unity engine: WWWForm and UnityWebRequest over real HTTP (HttpClient).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Form fields, sent as application/x-www-form-urlencoded.</summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public WWWForm() { }

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Receives a response body; this base keeps it in memory (data, text).</summary>
    public class DownloadHandler : IDisposable
    {
        private readonly MemoryStream buffer = new MemoryStream();

        internal DownloadHandler() { }

        public virtual byte[] data { get { lock (buffer) return buffer.ToArray(); } }
        public virtual string text { get { byte[] d = data; return d == null ? null : Encoding.UTF8.GetString(d); } }

        internal virtual void Begin() { }
        internal virtual void Receive(byte[] chunk, int count) { lock (buffer) buffer.Write(chunk, 0, count); }
        internal virtual void End() { }

        public virtual void Dispose() { }
    }

    /// <summary>Writes the body to a file (appending when asked, e.g. to resume with a Range header).</summary>
    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;
        private readonly bool append;
        private FileStream file;

        public DownloadHandlerFile(string path) : this(path, false) { }

        public DownloadHandlerFile(string path, bool append)
        {
            this.path = path;
            this.append = append;
        }

        public override byte[] data { get { return null; } }
        public override string text { get { return null; } }

        internal override void Begin()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            file = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        }

        internal override void Receive(byte[] chunk, int count) { file.Write(chunk, 0, count); }

        internal override void End()
        {
            FileStream f = Interlocked.Exchange(ref file, null);
            f?.Dispose();
        }

        public override void Dispose() { End(); }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() : base(false) { }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        internal static int inFlight;

        private readonly HttpMethod method;
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private readonly WWWForm form;
        private CancellationTokenSource cancel;
        private UnityWebRequestAsyncOperation operation;
        private long received;
        private volatile bool aborted;
        private volatile string errorText;
        private volatile int resultCode = (int)Result.InProgress;

        private UnityWebRequest(string url, HttpMethod method, WWWForm form)
        {
            this.url = url;
            this.method = method;
            this.form = form;
            downloadHandler = new DownloadHandler();
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, HttpMethod.Get, null); }

        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, HttpMethod.Post, formData); }

        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; set; }
        /// <summary>Seconds before the request gives up; 0 waits for ever.</summary>
        public int timeout { get; set; }
        public string error { get { return errorText; } }
        public Result result { get { return (Result)resultCode; } }
        public ulong downloadedBytes { get { return (ulong)Interlocked.Read(ref received); } }

        public void SetRequestHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>Starts the request in the background; the operation is done when it ends.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its not allowed to be reused");
            operation = new UnityWebRequestAsyncOperation();
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Interlocked.Increment(ref inFlight);
            Task.Run(() => Run(cancel.Token));
            return operation;
        }

        private async Task Run(CancellationToken token)
        {
            DownloadHandler handler = downloadHandler;
            try
            {
                using (HttpRequestMessage msg = new HttpRequestMessage(method, url))
                {
                    if (form != null) msg.Content = new FormUrlEncodedContent(form.fields);
                    foreach (KeyValuePair<string, string> h in headers)
                        if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                        {
                            msg.Content.Headers.Remove(h.Key);
                            msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    using (HttpResponseMessage response = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        handler?.Begin();
                        using (Stream body = await response.Content.ReadAsStreamAsync(token))
                        {
                            byte[] buffer = new byte[64 * 1024];
                            int n;
                            while ((n = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                            {
                                handler?.Receive(buffer, n);
                                Interlocked.Add(ref received, n);
                            }
                        }
                        if ((int)response.StatusCode >= 400)
                            Finish(Result.ProtocolError, "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase);
                        else Finish(Result.Success, null);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, aborted ? "Request aborted" : "Request timeout");
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, e is HttpRequestException ? "Cannot connect to destination host" : e.Message);
            }
            finally
            {
                handler?.End();
                Interlocked.Decrement(ref inFlight);
                operation.Finish();
            }
        }

        private void Finish(Result r, string err)
        {
            if (resultCode != (int)Result.InProgress) return;
            errorText = err;
            resultCode = (int)r;
        }

        public void Abort()
        {
            if (operation == null || operation.isDone) return;
            aborted = true;
            try { cancel.Cancel(); }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            Abort();
        }
    }
}
