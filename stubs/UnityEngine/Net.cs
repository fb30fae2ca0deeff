// Stand-in for the Unity engine: UnityEngine.Networking (UnityWebRequest handed on to System.Net.Http.HttpClient, its upload and download handlers and async operation).
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// UnityWebRequest carried out through one shared HttpClient. SendWebRequest starts Run on the
    /// thread pool. Run sends the headers and the upload bytes, then streams the body into the
    /// download handler. It then records result, responseCode and error, which the caller polls
    /// through isDone. Dispose cancels a request that is still running.
    /// </summary>
    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        internal UploadHandler() { }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    // The request's task feeds a handler from a worker thread: Begin, Receive (any number), End.
    public abstract class DownloadHandler : IDisposable
    {
        internal DownloadHandler() { }
        internal virtual void Begin(long? contentLength) { }
        internal abstract void Receive(byte[] buffer, int count);
        internal virtual void End(bool aborted) { }
        public virtual byte[] data => null;
        public virtual string text => null;
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream body = new MemoryStream();
        public DownloadHandlerBuffer() { }
        internal override void Receive(byte[] buffer, int count) { lock (body) body.Write(buffer, 0, count); }
        public override byte[] data { get { lock (body) return body.ToArray(); } }
        public override string text => System.Text.Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        FileStream file;
        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path)
        {
            this.path = path ?? throw new ArgumentNullException(nameof(path));
        }

        internal override void Begin(long? contentLength)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        internal override void Receive(byte[] buffer, int count) => file.Write(buffer, 0, count);

        internal override void End(bool aborted)
        {
            file?.Dispose();
            file = null;
            if (aborted && removeFileOnAbort) { try { File.Delete(path); } catch (IOException) { } catch (UnauthorizedAccessException) { } }
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly Task task;
        internal UnityWebRequestAsyncOperation(Task task) { this.task = task; }
        public override bool isDone => task.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly string url, method;
        readonly System.Collections.Generic.List<(string name, string value)> headers = new System.Collections.Generic.List<(string, string)>();
        readonly CancellationTokenSource abort = new CancellationTokenSource();
        Task task;
        volatile bool aborted;
        long received, expected = -1;
        volatile Result resultValue = Result.InProgress;
        long code;
        string errorText;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }                   // seconds; 0 waits for ever
        public Result result => resultValue;
        public long responseCode => Interlocked.Read(ref code);
        public string error => Volatile.Read(ref errorText);

        public float downloadProgress
        {
            get
            {
                if (task == null) return 0f;
                if (resultValue == Result.Success) return 1f;
                long total = Interlocked.Read(ref expected);
                return total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / total) : 0f;
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            // The name is not checked here, while Unity throws an ArgumentException for a null or
            // empty header name.
            if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be changed");
            headers.Add((name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; create a new one");
            var limit = CancellationTokenSource.CreateLinkedTokenSource(abort.Token);
            if (timeout > 0) limit.CancelAfter(TimeSpan.FromSeconds(timeout));
            task = Task.Run(() => Run(limit.Token)).ContinueWith(_ => limit.Dispose(), TaskScheduler.Default);
            return new UnityWebRequestAsyncOperation(task);
        }

        async Task Run(CancellationToken ct)
        {
            DownloadHandler sink = downloadHandler;
            bool began = false;
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler?.payload != null) msg.Content = new ByteArrayContent(uploadHandler.payload);
                foreach (var (name, value) in headers)
                {
                    if (msg.Headers.TryAddWithoutValidation(name, value)) continue;
                    if (msg.Content == null) msg.Content = new ByteArrayContent(Array.Empty<byte>());
                    msg.Content.Headers.Remove(name);
                    msg.Content.Headers.TryAddWithoutValidation(name, value);
                }
                using var resp = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
                Interlocked.Exchange(ref code, (long)resp.StatusCode);
                long? length = resp.Content.Headers.ContentLength;
                Interlocked.Exchange(ref expected, length ?? -1);
                if (sink != null)
                {
                    sink.Begin(length);
                    began = true;
                    using var body = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                    var buffer = new byte[16384];
                    int n;
                    while ((n = await body.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false)) > 0)
                    {
                        sink.Receive(buffer, n);
                        Interlocked.Add(ref received, n);
                    }
                    sink.End(false);
                    began = false;
                }
                if (resp.IsSuccessStatusCode) Finish(Result.Success, null);
                else Finish(Result.ProtocolError, $"HTTP/{resp.Version.Major}.{resp.Version.Minor} {(int)resp.StatusCode} {resp.ReasonPhrase}");
            }
            catch (OperationCanceledException)
            {
                // A request that times out or is aborted reports no response, as one that never connected.
                Interlocked.Exchange(ref code, 0);
                Finish(Result.ConnectionError, aborted ? "Request aborted" : "Request timeout");
            }
            catch (HttpRequestException e)
            {
                Interlocked.Exchange(ref code, 0);
                Finish(Result.ConnectionError, e.HttpRequestError == HttpRequestError.NameResolutionError
                    ? "Cannot resolve destination host" : "Cannot connect to destination host");
            }
            catch (Exception e)
            {
                // A malformed address is a failure to connect; anything else (a file that can't be
                // written, say) is a failure to handle the data.
                bool address = e is UriFormatException || e is InvalidOperationException || e is ArgumentException || e is NotSupportedException;
                if (address) Interlocked.Exchange(ref code, 0);
                Finish(address ? Result.ConnectionError : Result.DataProcessingError, e.Message);
            }
            finally
            {
                if (began) { try { sink.End(true); } catch (Exception) { } }
            }
        }

        void Finish(Result r, string message)
        {
            Volatile.Write(ref errorText, message);
            resultValue = r;
        }

        public void Dispose()
        {
            if (task != null && !task.IsCompleted) { aborted = true; abort.Cancel(); }
            uploadHandler?.Dispose();
            downloadHandler?.Dispose();
        }
    }
}
