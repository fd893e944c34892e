// Stand-in for the engine's rendering, camera, physics bodies, animator, particles and audio components and assets:
// inert holders of their fields (nothing is drawn, simulated or played). An animator controller's file may list, per
// trigger, the animation events its state calls ("Trigger: Function, Function"); they reach the animator's object's
// behaviours the frame after the trigger is set. Per bool it may name an object under the animator's and the clips
// played on it when the bool is set and when it is cleared ("Bool: Child/Path, SetClip, ClearedClip").
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Returns true for any non-empty array without decoding it, and the size stays as constructed;
    /// Unity decodes the image data, resizes the texture to fit it and returns false when the data
    /// is not a valid image.
    /// </summary>
    public class Texture : Object { public int width { get; protected set; } public int height { get; protected set; } }
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public bool LoadImage(byte[] data) => data != null && data.Length > 0;
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }
    public class RenderTexture : Texture { public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; } }
    public sealed class Sprite : Object { public Rect rect { get; set; } }
    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, which returns null when no shader has
        /// that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => Animator.StringToHash(name);
    }
    public class Material : Object
    {
        internal Material() { }
        public Material(Shader shader) { }
        public bool SetPass(int pass) => true;
        public void SetVector(string name, Vector4 value) { }
    }
    public sealed class MaterialPropertyBlock
    {
        public void Clear() { }
        public void SetTexture(int nameID, Texture value) { }
        public void SetVector(int nameID, Vector4 value) { }
    }
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public int[] triangles { get; set; }
        public int subMeshCount { get; set; }
        public void SetTriangles(int[] triangles, int submesh) { }
    }
    public class Graphics { public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { } }
    public struct Bounds { public Vector3 center { get; set; } public Vector3 extents { get; set; } }

    public enum CameraClearFlags { SolidColor = 2 }
    public sealed class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool orthographic { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float fieldOfView { get; set; } = 60;
        public float orthographicSize { get; set; } = 5;
        public int cullingMask { get; set; } = -1;
        /// <summary>
        /// Always the zero vector here, while Unity projects the point into the camera's viewport
        /// space.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position) => Vector3.zero;
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
    }
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Centred on the transform with zero extents here, while Unity's bounds enclose the
        /// rendered geometry.
        /// </summary>
        public Bounds bounds => new Bounds { center = transform.position };
        public Material material { get; set; }
    }
    public class SkinnedMeshRenderer : Renderer { }
    public sealed class PhysicMaterial : Object { }
    public class Collider : Component { public PhysicMaterial sharedMaterial { get; set; } }
    public sealed class CapsuleCollider : Collider { public Vector3 center { get; set; } public float height { get; set; } = 2; public float radius { get; set; } = 0.5f; }
    public sealed class CharacterJoint : Component { }
    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;
    }

    public class Motion : Object { }
    public class RuntimeAnimatorController : Object
    {
        internal readonly Dictionary<string, string[]> events = new Dictionary<string, string[]>();
        internal void Read(string[] lines)
        {
            foreach (string line in lines)
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && !line.StartsWith("#"))
                    events[line.Substring(0, colon).Trim()] = Array.ConvertAll(line.Substring(colon + 1).Split(','), f => f.Trim());
            }
        }
    }
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name] { get => clips.TryGetValue(name, out AnimationClip c) ? c : null; set => clips[name] = value; }
    }
    public class AnimatorControllerParameter { public string name { get; set; } }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public struct AnimatorStateInfo
    {
        public float length => 0;
        public float normalizedTime => 0;
        public int shortNameHash => 0;
        public bool IsName(string name) => false;
    }
    // Parameters and layer weights are kept so that what is set reads back; no state machine runs.
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> values = new Dictionary<int, float>();
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        /// <summary>
        /// FNV-1a hash; Shader.PropertyToID also uses it, so ids agree within this stub but are not
        /// the numbers Unity's own hash gives.
        /// </summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        /// <summary>
        /// Always empty here; Unity lists the assigned controller's parameters.
        /// </summary>
        public AnimatorControllerParameter[] parameters => new AnimatorControllerParameter[0];
        public AnimatorCullingMode cullingMode { get; set; }
        public bool applyRootMotion { get; set; }
        public bool isInitialized => true;
        public float speed { get; set; } = 1;
        /// <summary>
        /// Both state-info calls give a default with zero length and time and an IsName that is
        /// always false; Unity reports the state actually playing.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default(AnimatorStateInfo);
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default(AnimatorStateInfo);
        public bool IsInTransition(int layerIndex) => false;
        public bool GetBool(string name) => GetFloat(name) != 0;
        public float GetFloat(string name) => values.TryGetValue(StringToHash(name), out float v) ? v : 0;
        public void SetBool(string name, bool value)
        {
            // Clips start only when the stored bool changes, checked before the new value is
            // stored; Unity's SetBool adds no Animation component.
            if (GetBool(name) != value && runtimeAnimatorController != null && runtimeAnimatorController.events.TryGetValue(name, out string[] target))
            {
                AnimationClip clip = Resources.Load<AnimationClip>(target[value ? 1 : 2]);
                GameObject owner = transform.Find(target[0]).gameObject;
                Animation animation = owner.GetComponent<Animation>() ?? owner.AddComponent<Animation>();
                animation.AddClip(clip, clip.name);
                animation.Play(clip.name);
            }
            SetBool(StringToHash(name), value);
        }
        public void SetBool(int id, bool value) => values[id] = value ? 1 : 0;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => values[id] = value;
        public void SetInteger(int id, int value) => values[id] = value;
        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
            // The trigger stays 1 until ResetTrigger, because nothing consumes it as Unity's
            // transitions would.
            if (runtimeAnimatorController != null && runtimeAnimatorController.events.TryGetValue(name, out string[] functions))
                PlayerLoopHost.nextFrame.Add(() =>
                {
                    foreach (string function in functions)
                        foreach (MonoBehaviour b in GetComponents<MonoBehaviour>()) PlayerLoopHost.Send(b, function);
                });
        }
        public void SetTrigger(int id) => values[id] = 1;
        public void ResetTrigger(string name) => values[StringToHash(name)] = 0;
        /// <summary>
        /// Always -1 here, even for a layer that exists.
        /// </summary>
        public int GetLayerIndex(string layerName) => -1;
        /// <summary>
        /// An unset layer reads 0 here, layer 0 included, though Unity's base layer always weighs
        /// 1.
        /// </summary>
        public float GetLayerWeight(int layerIndex) => weights.TryGetValue(layerIndex, out float w) ? w : 0;
        public void SetLayerWeight(int layerIndex, float weight) => weights[layerIndex] = weight;
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { }
        public void Play(int stateNameHash, int layer) { }
        public void Rebind() { }
        public void Update(float deltaTime) { }
    }

    public sealed class ParticleSystem : Component
    {
        bool playing;
        public bool isPlaying => playing;
        public EmissionModule emission => new EmissionModule();
        public void Play() => playing = true;
        public void Stop() => playing = false;
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }
        public struct EmissionModule { public MinMaxCurve rateOverTime => new MinMaxCurve(); }
        public struct MinMaxCurve { public float constant => 0; }
        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public float startLifetime { get; set; }
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; set; }
        public bool LoadAudioData() => true;
    }
    public class AudioBehaviour : Behaviour { }
    public sealed class AudioListener : AudioBehaviour { }
    public sealed class AudioSource : AudioBehaviour
    {
        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float pitch { get; set; } = 1;
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1;
        public float time { get; set; }
        public void Play() { }
        public void PlayDelayed(float delay) { }
        public void Stop() { }
    }
    public sealed class AudioLowPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000; }
    public sealed class AudioHighPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000; }
}

namespace UnityEngine.Audio
{
    // A mixer answers every group name with one group of its own; exposed parameters are kept.
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new[] { new AudioMixerGroup { name = subPath, mixer = this } };
        /// <summary>
        /// Returns true for any name; Unity returns false when the name is not an exposed
        /// parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
    }
    public class AudioMixerGroup : Object
    {
        internal AudioMixer mixer;
        public AudioMixer audioMixer => mixer;
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent { BeforeImageEffects = 18 }
    public class CommandBuffer : IDisposable
    {
        public void Clear() { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties) { }
        public void Dispose() { }
    }
}
