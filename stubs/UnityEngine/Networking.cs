// Stand-in for the Unity engine: UnityWebRequest does real HTTP through HttpClient and reads
// file:// URLs (and plain rooted paths) from disk. It completes on the main thread, in a frame.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> completedHandlers;

        public bool isDone { get; private set; }
        public float progress { get; internal set; }

        /// <summary>
        /// A handler added after completion runs at once.
        /// </summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else completedHandlers += value;
            }
            remove => completedHandlers -= value;
        }

        internal void Complete()
        {
            isDone = true;
            progress = 1f;
            var handlers = completedHandlers;
            completedHandlers = null;
            handlers?.Invoke(this);
        }
    }
}

namespace UnityEngine.Networking
{
    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; }
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly CancellationTokenSource abort = new CancellationTokenSource();

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler)
        {
            uri = ToUri(url);
            this.method = method;
            this.downloadHandler = downloadHandler;
        }

        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler)
        {
            this.uri = uri;
            this.method = method;
            this.downloadHandler = downloadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer());
        public static UnityWebRequest Get(Uri uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer());

        private static Uri ToUri(string url) =>
            Path.IsPathRooted(url) && !url.Contains("://") ? new Uri(Path.GetFullPath(url)) : new Uri(url, UriKind.Absolute);

        public Uri uri { get; set; }
        public string url { get => uri.AbsoluteUri; set => uri = ToUri(value); }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public float downloadProgress { get; private set; }
        public ulong downloadedBytes { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation(this);
            var context = EngineLoop.Context;
            Task.Run(async () =>
            {
                byte[] body = null;
                try
                {
                    body = uri.IsFile ? await ReadFile() : await ReadHttp();
                }
                catch (Exception e) when (e is HttpRequestException || e is IOException || e is OperationCanceledException || e is UnauthorizedAccessException)
                {
                    isNetworkError = true;
                    error = abort.IsCancellationRequested ? "Request aborted" : e.Message;
                }
                context.Post(_ =>
                {
                    isDone = true;
                    downloadProgress = 1f;
                    downloadHandler?.Complete(body ?? new byte[0]);
                    operation.Complete();
                }, null);
            });
            return operation;
        }

        private async Task<byte[]> ReadFile()
        {
            // As with any URL, what follows '?' is the query, not part of the file's name.
            var path = uri.LocalPath;
            var query = path.IndexOf('?');
            var bytes = await File.ReadAllBytesAsync(query < 0 ? path : path.Substring(0, query), abort.Token);
            responseCode = 200;
            downloadedBytes = (ulong)bytes.Length;
            return bytes;
        }

        private async Task<byte[]> ReadHttp()
        {
            using var message = new HttpRequestMessage(new HttpMethod(method), uri);
            using var cancel = CancellationTokenSource.CreateLinkedTokenSource(abort.Token);
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            using var response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
            responseCode = (long)response.StatusCode;
            var total = response.Content.Headers.ContentLength ?? 0;
            using var stream = await response.Content.ReadAsStreamAsync(cancel.Token);
            using var buffer = new MemoryStream();
            var chunk = new byte[81920];
            int read;
            while ((read = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
            {
                buffer.Write(chunk, 0, read);
                downloadedBytes = (ulong)buffer.Length;
                if (total > 0) downloadProgress = (float)buffer.Length / total;
            }
            if (isHttpError)
            {
                error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
            }
            return buffer.ToArray();
        }

        public void Abort() => abort.Cancel();

        /// <summary>
        /// Dispose here only releases the abort token and leaves the download handler alone, unlike
        /// Unity, whose UnityWebRequest.Dispose also disposes the download handler by default.
        /// </summary>
        public void Dispose() => abort.Dispose();
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; private set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
        public bool isDone { get; private set; }

        internal virtual void Complete(byte[] body)
        {
            data = body;
            isDone = true;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where disposing a download handler releases the
        /// memory that holds its downloaded data.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override void Complete(byte[] body)
        {
            base.Complete(body);
            texture = new Texture2D(2, 2);
            texture.LoadImage(body);
        }

        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture());
        public static UnityWebRequest GetTexture(Uri uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture());
    }
}
