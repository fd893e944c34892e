// Stand-in for the engine's legacy Animation: a played clip runs over its length on the frame loop and fires its
// events by message to the object's behaviours. A clip asset's file (Resources, listed in a prefab view's
// `Animation(animations=Path/Clip;...)`) gives its length and the values it moves on the object's components, one per
// line: "length: 0.25", "CanvasGroup.alpha: 0 1" (from, to, linear over the length); nothing else is moved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
    }
    public sealed class AnimationClip : Motion
    {
        internal readonly List<AnimationEvent> clipEvents = new List<AnimationEvent>();
        internal readonly List<(string component, string member, float from, float to)> curves = new List<(string, string, float, float)>();
        public float length { get; set; }
        internal void Read(string[] lines)
        {
            foreach (string line in lines.Where(l => !l.StartsWith("#") && l.Contains(':')))
            {
                string key = line.Substring(0, line.IndexOf(':')).Trim();
                float[] values = line.Substring(line.IndexOf(':') + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                if (key == "length") length = values[0];
                else curves.Add((key.Substring(0, key.IndexOf('.')), key.Substring(key.IndexOf('.') + 1), values[0], values[1]));
            }
        }
        public AnimationEvent[] events => clipEvents.ToArray();
        public void AddEvent(AnimationEvent evt) => clipEvents.Add(evt);
    }
    public class TrackedReference { }
    public sealed class AnimationState : TrackedReference { public float length { get; set; } }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public sealed class Animation : Behaviour, IEnumerable
    {
        internal static readonly List<Animation> playing = new List<Animation>();
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        AnimationClip current;
        float elapsed;

        public AnimationClip clip { get; set; }
        public AnimationClip[] animations;
        public bool isPlaying => current != null;
        /// <summary>
        /// A name with no clip gives a fresh state of length 0 here, where the engine gives null.
        /// </summary>
        public AnimationState this[string name] => new AnimationState { length = Find(name)?.length ?? 0 };
        public void AddClip(AnimationClip clip, string newName) => clips[newName] = clip;
        public bool Play() => Start(clip);
        public bool Play(string animation) => Start(Find(animation));
        AnimationClip Find(string name) => clips.TryGetValue(name, out AnimationClip c) ? c : animations?.FirstOrDefault(a => a != null && a.name == name);
        public AnimationState PlayQueued(string animation) => PlayQueued(animation, QueueMode.CompleteOthers);
        public AnimationState PlayQueued(string animation, QueueMode queue) => PlayQueued(animation, queue, PlayMode.StopSameLayer);
        /// <summary>
        /// Plays the clip at once whatever the queue and mode, where the engine by default starts
        /// it only after the other clips finish.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
        {
            Play(animation);
            return this[animation];
        }
        public void Stop() { current = null; playing.Remove(this); }
        /// <summary>
        /// Enumerates nothing, unlike the engine, which yields an AnimationState for each of its
        /// clips.
        /// </summary>
        public IEnumerator GetEnumerator() { yield break; }

        bool Start(AnimationClip c)
        {
            if (c == null) return false;
            current = c;
            elapsed = 0;
            if (!playing.Contains(this)) playing.Add(this);
            Advance(0);
            return true;
        }

        // Moves the clip on by dt and sends the events passed on the way; a clip at its end stops.
        void Advance(float dt)
        {
            AnimationClip c = current;
            float from = elapsed;
            elapsed += dt;
            bool end = elapsed >= c.length;
            foreach (var curve in c.curves)
            {
                Component target = gameObject.GetComponents<Component>().FirstOrDefault(k => k.GetType().Name == curve.component);
                PropertyInfo member = target?.GetType().GetProperty(curve.member);
                member?.SetValue(target, curve.from + (curve.to - curve.from) * (end ? 1f : elapsed / c.length));
            }
            // Only methods of that name that take no parameters run here; the engine also calls a
            // method that takes the event's parameter.
            foreach (AnimationEvent e in c.clipEvents.Where(e => e.time >= from && (e.time < elapsed || end)).ToArray())
                foreach (MonoBehaviour b in gameObject.GetComponents<MonoBehaviour>())
                    b.GetType().GetMethod(e.functionName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(b, null);
            if (current == c && end) Stop();
        }

        internal static void AdvanceAll(float dt)
        {
            foreach (Animation a in playing.ToArray())
                if (Object.Dead(a) || !a.gameObject.activeInHierarchy) playing.Remove(a);
                else if (a.current != null) a.Advance(dt);
        }
    }
}
