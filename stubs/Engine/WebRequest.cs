// Stand-in for UnityEngine.Networking's UnityWebRequest: a real HTTP GET through HttpClient, finished on the main thread.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// This stub has only data, while Unity's DownloadHandler also gives text and isDone.
    /// </summary>
    public class DownloadHandler
    {
        internal DownloadHandler() { }

        /// <summary>The bytes received; null until the request has finished.</summary>
        public byte[] data { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    /// <summary>
    /// This stub can only GET. It has no responseCode, timeout, Abort or SetRequestHeader, all of
    /// which Unity's UnityWebRequest offers.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity's Result also has DataProcessingError, which this stub never gives.
        /// </summary>
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        /// <summary>One client for all requests. Its default handler uses the proxy from HTTP_PROXY and the like.</summary>
        static readonly HttpClient client = new HttpClient();

        /// <summary>Finished requests waiting for the main thread.</summary>
        static readonly ConcurrentQueue<Action> finished = new ConcurrentQueue<Action>();

        static UnityWebRequest()
        {
            PlayerLoop.EarlyUpdate += () =>
            {
                while (finished.TryDequeue(out var complete)) complete();
            };
        }

        readonly string url;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;
        bool disposed;

        UnityWebRequest(string url)
        {
            this.url = url;
            downloadHandler = new DownloadHandler();
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public Result result { get; private set; } = Result.InProgress;

        /// <summary>Null unless the request failed.</summary>
        public string error { get; private set; }

        public DownloadHandler downloadHandler { get; }

        /// <summary>Starts the GET. The returned operation is done (on the main thread, at the start of a frame) when it ends.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be reused");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            _ = Run();
            return operation;
        }

        async Task Run()
        {
            Result outcome;
            string message = null;
            byte[] body = null;
            try
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) throw new HttpRequestException($"{url} is not an absolute URL");
                using var response = await client.GetAsync(uri, HttpCompletionOption.ResponseContentRead, cancel.Token).ConfigureAwait(false);
                body = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    outcome = Result.Success;
                }
                else
                {
                    outcome = Result.ProtocolError;
                    message = $"HTTP/{response.Version.Major}.{response.Version.Minor} {(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested)
            {
                outcome = Result.ConnectionError;
                message = "the request was disposed before it finished";
            }
            catch (OperationCanceledException)
            {
                outcome = Result.ConnectionError;
                // A slow server fails after HttpClient's default timeout here, while Unity's
                // request waits without limit unless its timeout is set.
                message = "no answer before HttpClient's timeout";
            }
            catch (Exception ex)
            {
                outcome = Result.ConnectionError;
                message = ex.Message;
            }
            finished.Enqueue(() =>
            {
                downloadHandler.data = body;
                error = message;
                result = outcome;
                operation.isDone = true;
            });
        }

        /// <summary>Aborts a request still running.</summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            cancel.Cancel();
        }
    }
}
