// Stand-in for UnityEngine.Networking (web requests answer with an error: no network in the stand-in),
// UnityEngine.Advertisements (no ad is ever ready), UnityEngine.Purchasing (nothing the code names) and
// UnityStandardAssets.CrossPlatformInput (virtual buttons pressed through their ButtonHandler).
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
    }
}

namespace UnityEngine.Purchasing
{
    // The client imports this namespace and names nothing from it.
    static class Anchor { }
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
