// Stand-in for the engine's services the client calls besides the object model: Input (axes and the mouse button as
// the host feeds them through PlayerLoopHost; no key is ever down), Random, Screen, QualitySettings, LayerMask, Physics
// (ray casts against capsule colliders), asset bundles (empty), Android bridge (inert but for the Java VK wrapper,
// handed on to stubs/VK),
// script attributes and enums.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, Alpha1 = 49, Alpha2, Alpha3, Alpha4, Alpha5, B = 98, I = 105, J, K, L, M, N, P = 112, U = 117, V, F5 = 286, F12 = 293, RightShift = 303, LeftShift }

    public sealed class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static int mouseDownFrame = -1;
        internal static readonly Dictionary<KeyCode, int> keyDownFrames = new Dictionary<KeyCode, int>();
        /// <summary>
        /// Always zero, unlike the engine, which gives the pointer's position in screen pixels.
        /// </summary>
        public static Vector3 mousePosition => Vector3.zero;
        public static bool anyKeyDown => mouseDownFrame == PlayerLoopHost.frameCount;
        /// <summary>
        /// True only in the frame of the press, as GetKeyDown is, unlike the engine, where GetKey
        /// stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => GetKeyDown(key);
        public static bool GetKeyDown(KeyCode key) => keyDownFrames.TryGetValue(key, out int frame) && frame == PlayerLoopHost.frameCount;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDownFrame == PlayerLoopHost.frameCount;
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;
        public static void ResetInputAxes() => axes.Clear();
    }

    public sealed class Random
    {
        static readonly System.Random random = new System.Random();
        public static float value => (float)random.NextDouble();
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1 || v.sqrMagnitude < 1e-6f);
                return v.normalized;
            }
        }
    }

    public struct Resolution { public int width, height; }

    public sealed class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    public sealed class QualitySettings : Object { public static int vSyncCount { get; set; } }

    public struct LayerMask
    {
        // The engine's built-in layers; the project's own layers get the free ones in order of first use.
        static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        public static int NameToLayer(string layerName)
        {
            int i = layers.IndexOf(layerName);
            // A name not yet known is added as the next layer while fewer than 32 exist, whereas
            // the engine answers -1 for a name that no layer has.
            if (i < 0 && layers.Count < 32) { i = layers.Count; layers.Add(layerName); }
            return i;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }
    public struct RaycastHit
    {
        internal Collider hitCollider;
        internal Vector3 hitPoint;
        public Collider collider => hitCollider;
        /// <summary>
        /// Always zero, unlike the engine, which gives the surface's normal at the hit.
        /// </summary>
        public Vector3 normal => Vector3.zero;
        public Vector3 point => hitPoint;
    }
    // Rays hit the capsule colliders of active objects on the mask's layers (the nearest first); nothing else is solid.
    public class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            float best = maxDistance;
            foreach (GameObject g in PlayerLoopHost.objects)
            {
                if (g.destroyed || !g.activeInHierarchy || (layerMask & (1 << g.layer)) == 0) continue;
                foreach (CapsuleCollider c in g.GetComponents<CapsuleCollider>())
                {
                    float t = Hit(ray, c);
                    if (t >= 0 && t < best) { best = t; hitInfo = new RaycastHit { hitCollider = c, hitPoint = ray.origin + ray.direction * t }; }
                }
            }
            return hitInfo.hitCollider != null;
        }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
        {
            // Fills at most the first slot, with the nearest hit, unlike the engine, which stores
            // every hit that fits in the array.
            if (results.Length == 0 || !Raycast(ray, out RaycastHit hit, maxDistance, layerMask)) return 0;
            results[0] = hit;
            return 1;
        }

        // Distance along the ray to the capsule (its axis along the object's up, sampled in steps), or -1.
        static float Hit(Ray ray, CapsuleCollider c)
        {
            Vector3 center = c.transform.TransformPoint(c.center), up = c.transform.rotation * Vector3.up;
            float half = Mathf.Max(0, c.height / 2 - c.radius), found = -1;
            for (float s = -half; s <= half + 1e-4f; s += Mathf.Max(half / 4, 0.05f))
            {
                Vector3 p = center + up * s, o = p - ray.origin;
                float along = Vector3.Dot(o, ray.direction), off = (o - ray.direction * along).sqrMagnitude;
                if (along < 0 || off > c.radius * c.radius) continue;
                float t = along - Mathf.Sqrt(c.radius * c.radius - off);
                if (found < 0 || t < found) found = Mathf.Max(0, t);
            }
            return found;
        }
    }

    public sealed class AssetBundle : Object
    {
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => new AssetBundleCreateRequest { done = true, bundle = new AssetBundle() };
        public AssetBundleRequest LoadAssetAsync(string name) => new AssetBundleRequest { done = true };
        public AssetBundleRequest LoadAssetAsync<T>(string name) => new AssetBundleRequest { done = true };
        public void Unload(bool unloadAllLoadedObjects) { }
    }
    public class AssetBundleCreateRequest : AsyncOperation { internal AssetBundle bundle; public AssetBundle assetBundle => bundle; }
    public class AssetBundleRequest : AsyncOperation { public Object asset => null; }

    public class AndroidJavaObject : IDisposable
    {
        // The static calls and fields of the Java class where it has a stand-in; null: every call is inert.
        internal Func<string, object[], object> java;
        internal Func<string, object> javaField;
        public FieldType GetStatic<FieldType>(string fieldName) => javaField?.Invoke(fieldName) is FieldType f ? f : default(FieldType);
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => java?.Invoke(methodName, args) is ReturnType r ? r : default(ReturnType);
        public void CallStatic(string methodName, params object[] args) => java?.Invoke(methodName, args);
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            if (className.Substring(className.LastIndexOf('.') + 1) != VK.VkWrapper.ClassName) return;
            java = VK.VkWrapper.CallStatic;
            javaField = VK.VkWrapper.GetStatic;
        }
    }

    public class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class ExecuteInEditMode : Attribute { }
}
