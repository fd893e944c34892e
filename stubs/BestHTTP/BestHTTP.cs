// Stand-in for the BestHTTP client: a request hands on to System.Net.Http, and its callback (with the progress
// event before it) is delivered on the engine stand-in's frame loop. A streamed request gets its whole body as one
// fragment. No answer (refused, timed out) gives a null response, as the library does.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Post }
    public enum HTTPRequestStates { Initial, Processing, Finished, Error, Aborted }
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, int downloaded, int downloadLength);

    public static class HTTPManager
    {
        static HttpClient client;
        public static byte MaxConnectionPerServer { get; set; } = 4;
        internal static HttpClient Client => client ??= new HttpClient(new SocketsHttpHandler { MaxConnectionsPerServer = MaxConnectionPerServer }) { Timeout = TimeSpan.FromSeconds(60) };
    }

    public sealed class HTTPRequest : IDisposable
    {
        readonly Uri uri;
        readonly HTTPMethods method;
        readonly OnRequestFinishedDelegate callback;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        CancellationTokenSource cancel;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            this.method = method;
            this.callback = callback;
        }

        public HTTPRequestStates State { get; private set; }
        public object Tag { get; set; }
        public byte[] RawData { get; set; }
        public bool UseStreaming { get; set; }
        public int StreamFragmentSize { get; set; }
        /// <summary>
        /// Priority is stored but never read here, so every request goes out as soon as Send is
        /// called; BestHTTP instead queues requests and dequeues those with higher priority first.
        /// </summary>
        public int Priority { get; set; }
        public Action OnStartLoading { get; set; }
        public OnDownloadProgressDelegate OnProgress { get; set; }

        public void AddHeader(string name, string value) => headers.Add(new KeyValuePair<string, string>(name, value));
        public void SetRangeHeader(int firstBytePos)
        {
            headers.RemoveAll(h => h.Key == "Range");
            AddHeader("Range", "bytes=" + firstBytePos + "-");
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            cancel = new CancellationTokenSource();
            Task<HTTPResponse> task = Fetch(cancel.Token);
            OnStartLoading?.Invoke();
            Deliver(task, cancel);
            return this;
        }

        public void Abort()
        {
            if (State != HTTPRequestStates.Processing) return;
            State = HTTPRequestStates.Aborted;
            cancel.Cancel();
            callback?.Invoke(this, null);
        }

        public void Dispose() => cancel?.Dispose();

        async Task<HTTPResponse> Fetch(CancellationToken token)
        {
            using var message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
            if (RawData != null) message.Content = new ByteArrayContent(RawData);
            foreach (var h in headers)
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            using HttpResponseMessage answer = await HTTPManager.Client.SendAsync(message, token).ConfigureAwait(false);
            return new HTTPResponse((int)answer.StatusCode, await answer.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false), UseStreaming);
        }

        // A request sent again or aborted before the answer is in drops this one.
        void Deliver(Task<HTTPResponse> task, CancellationTokenSource sent)
        {
            PlayerLoopHost.WhenDone(task, () =>
            {
                if (cancel != sent || State != HTTPRequestStates.Processing) return;
                HTTPResponse response = task.Status == TaskStatus.RanToCompletion ? task.Result : null;
                State = response != null ? HTTPRequestStates.Finished : HTTPRequestStates.Error;
                // Progress is reported once, after the whole body is in, with downloaded equal to
                // the length, whereas BestHTTP raises OnProgress repeatedly as the data arrives.
                if (response != null) OnProgress?.Invoke(this, response.data.Length, response.data.Length);
                callback?.Invoke(this, response);
            });
        }
    }

    public sealed class HTTPResponse
    {
        internal readonly byte[] data;
        List<byte[]> fragments;

        internal HTTPResponse(int statusCode, byte[] data, bool streamed)
        {
            StatusCode = statusCode;
            this.data = data;
            IsStreamingFinished = streamed;
            if (streamed) fragments = new List<byte[]> { data };
        }

        public int StatusCode { get; }
        public string DataAsText => Encoding.UTF8.GetString(data);
        public bool IsStreamingFinished { get; }
        /// <summary>The fragments not yet taken; null once taken.</summary>
        public List<byte[]> GetStreamedFragments()
        {
            List<byte[]> f = fragments;
            fragments = null;
            return f;
        }
    }
}
