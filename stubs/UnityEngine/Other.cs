// Stand-in for UnityEngine.Networking (a web request hands on to System.Net.Http; its answer arrives on the frame loop),
// UnityEngine.Advertisements (no ad is ever ready) and UnityStandardAssets.CrossPlatformInput (virtual buttons pressed
// through their ButtonHandler).
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        internal abstract void Received(byte[] data);
        public void Dispose() { }
    }
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>The image received, null until one loads.</summary>
        public Texture2D texture { get; private set; }
        internal override void Received(byte[] data)
        {
            var image = new Texture2D(2, 2);
            texture = image.LoadImage(data) ? image : null;
        }
    }
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        readonly string uri;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        AsyncOperation operation;

        UnityWebRequest(string uri, DownloadHandler handler) { this.uri = uri; downloadHandler = handler; }
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, new DownloadHandlerTexture());
        public DownloadHandler downloadHandler { get; private set; }
        public bool isDone => operation != null && operation.done;
        /// <summary>True once done without a successful answer (none came, or its status is not a success).</summary>
        public bool isError => error != null;
        public string error { get; private set; }

        public AsyncOperation Send()
        {
            operation = new AsyncOperation();
            Task<(int status, string reason, byte[] data)> task = Fetch();
            PlayerLoopHost.WhenDone(task, () =>
            {
                if (task.Status != TaskStatus.RanToCompletion) error = "Cannot connect to destination host";
                else if (task.Result.status / 100 != 2) error = task.Result.status + " " + task.Result.reason;
                else downloadHandler.Received(task.Result.data);
                operation.done = true;
            });
            return operation;
        }

        async Task<(int, string, byte[])> Fetch()
        {
            using HttpResponseMessage answer = await client.GetAsync(uri, cancel.Token).ConfigureAwait(false);
            return ((int)answer.StatusCode, answer.ReasonPhrase, await answer.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false));
        }

        public void Dispose() => cancel.Cancel();
    }
}

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        /// <summary>
        /// Nothing starts in this stub, whereas Unity's Advertisement.Initialize begins setting up
        /// the ads service for the given game id.
        /// </summary>
        public static void Initialize(string gameId, bool testMode) { }
        public static bool IsReady() => false;
    }
}

namespace UnityStandardAssets.CrossPlatformInput
{
    // Virtual buttons: held while a ButtonHandler of that name is pressed.
    public static class CrossPlatformInputManager
    {
        static readonly System.Collections.Generic.HashSet<string> held = new System.Collections.Generic.HashSet<string>();
        public static bool GetButton(string name) { lock (held) return held.Contains(name); }
        public static void SetButtonDown(string name) { lock (held) held.Add(name); }
        public static void SetButtonUp(string name) { lock (held) held.Remove(name); }
    }
    public class ButtonHandler : UnityEngine.MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler
    {
        public string Name;
        public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData) => CrossPlatformInputManager.SetButtonDown(Name);
        public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData) => CrossPlatformInputManager.SetButtonUp(Name);
        private void OnDisable() => CrossPlatformInputManager.SetButtonUp(Name);
    }
    public class Joystick : UnityEngine.MonoBehaviour
    {
        public void ResetStaticMode() { }
    }
}
