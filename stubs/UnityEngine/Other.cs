// Stand-in for UnityEngine.Networking (web requests answer with an error: no network in the stand-in),
// UnityEngine.Advertisements (no ad is ever ready) and UnityStandardAssets.CrossPlatformInput (no button is ever down).
using System;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable { public void Dispose() { } }
    public sealed class DownloadHandlerTexture : DownloadHandler { public Texture2D texture => null; }
    public class UnityWebRequest : IDisposable
    {
        AsyncOperation operation;
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest { downloadHandler = new DownloadHandlerTexture() };
        public DownloadHandler downloadHandler { get; private set; }
        public AsyncOperation Send() => operation = new AsyncOperation { done = true };
        public bool isDone => operation != null;
        public bool isError => isDone;
        public string error => isDone ? "Cannot connect to destination host" : null;
        public void Dispose() { }
    }
}

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static void Initialize(string gameId, bool testMode) { }
        public static bool IsReady() => false;
    }
}

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static bool GetButton(string name) => false;
    }
    public class Joystick : UnityEngine.MonoBehaviour
    {
        public void ResetStaticMode() { }
    }
}
