// Stand-in for the engine's Debug (to the console), Application, SystemInfo (this machine's id), UnityException, and the immediate-mode Gizmos/GUI (inert).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public static class Application
    {
        public static string dataPath => PlayerLoopHost.dataPath;
        public static string persistentDataPath => PlayerLoopHost.persistentDataPath;
        public static int targetFrameRate { get; set; } = -1;
        public static bool isEditor => false;
        /// <summary>
        /// Only Russian or English comes back here, unlike the engine, which reports the system's
        /// language from a much longer list.
        /// </summary>
        public static SystemLanguage systemLanguage =>
            System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ru" ? SystemLanguage.Russian : SystemLanguage.English;
        /// <summary>
        /// Only logs the address; the engine opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static void Quit() => PlayerLoopHost.Quit();
    }

    public static class SystemInfo
    {
        /// <summary>The same on every start on this machine: a hash of the machine's and the user's names.</summary>
        public static string deviceUniqueIdentifier => Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(
            System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
    }

    public enum SystemLanguage { English = 10, Russian = 30 }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class GUI
    {
        public static void Box(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
    }
}
