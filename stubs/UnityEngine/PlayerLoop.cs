// Stand-in for the engine's player loop (frame loop, messages, animations, coroutines, Invoke, deferred Destroy) and Time;
// PlayerLoopHost is the host's handle on it (example/ and tests drive frames through it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class PlayerLoopHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Pending> invokes = new List<Pending>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Action> nextFrame = new List<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrameStart;
        static string data, persistent, resources;

        internal class Pending
        {
            public MonoBehaviour owner; public string method; public float time;
            public Pending(MonoBehaviour owner, string method, float time) { this.owner = owner; this.method = method; this.time = time; }
        }

        public static int frameCount { get; private set; }
        public static string dataPath { get => Folder(ref data, "Data"); set => data = value; }
        public static string persistentDataPath { get => Folder(ref persistent, "PersistentData"); set => persistent = value; }
        /// <summary>The client's Resources folder; default: the nearest GameClient/Resources above the current or program directory.</summary>
        public static string resourcesPath { get => resources ?? (resources = FindResources()); set => resources = value; }
        /// <summary>Set by Application.Quit; RunUntil stops.</summary>
        public static bool quitRequested { get; internal set; }
        static string FindResources()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string p = Path.Combine(d.FullName, "GameClient", "Resources");
                    if (Directory.Exists(p)) return p;
                }
            return Path.Combine(Directory.GetCurrentDirectory(), "Resources");
        }
        static string Folder(ref string path, string name)
        {
            if (path == null) path = Path.Combine(Directory.GetCurrentDirectory(), name);
            Directory.CreateDirectory(path);
            return path;
        }
        internal static float realtime => (float)clock.Elapsed.TotalSeconds;

        /// <summary>Calls done on the frame loop once the task has ended (checked once a frame), as an answer from another thread is delivered.</summary>
        internal static void WhenDone(System.Threading.Tasks.Task task, Action done)
        {
            nextFrame.Add(() =>
            {
                if (task.IsCompleted) done();
                else WhenDone(task, done);
            });
        }

        public static void RunFrame()
        {
            if (Application.targetFrameRate > 0)
            {
                double wait = lastFrameStart + 1.0 / Application.targetFrameRate - clock.Elapsed.TotalSeconds;
                if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            double now = clock.Elapsed.TotalSeconds;
            float dt = frameCount == 0 ? 0.02f : (float)Math.Min(now - lastFrameStart, 0.3333);
            lastFrameStart = now;
            frameCount++;
            // unscaledDeltaTime gets the same capped value as deltaTime in this stub, whereas in
            // Unity only deltaTime is capped, by Time.maximumDeltaTime.
            Time.unscaledDeltaTime = Time.deltaTime = dt;
            Time.time += dt;

            foreach (Action a in Take(nextFrame)) Guard(a);
            // One snapshot serves the frame: a behaviour added later in it has not started, so Update and the rest skip it anyway.
            MonoBehaviour[] live = behaviours.ToArray();
            foreach (MonoBehaviour b in live)
                if (b.onEnabled && !b.started && !b.destroyed) { b.started = true; Send(b, "Start"); }
            // This loop never sends FixedUpdate and never reads Time.fixedDeltaTime, whereas Unity
            // calls FixedUpdate on its fixed timestep before Update.
            Each(live, "Update");
            // Animation advances before Invoke calls and coroutines in this stub, whereas in
            // Unity, coroutines resumed after yield null or WaitForSeconds run after Update but
            // ahead of the animation update.
            Animation.AdvanceAll(dt);
            foreach (Pending p in invokes.ToArray())
                if (p.time <= Time.time && invokes.Remove(p) && !Object.Dead(p.owner)) Send(p.owner, p.method);
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.endOfFrame && c.stepped != frameCount && (c.wait == null || c.wait())) Step(c);
            Each(live, "LateUpdate");
            // This stub sends OnGUI once a frame, whereas Unity may call it several times a frame,
            // once for each GUI event.
            Each(live, "OnGUI");
            foreach (Coroutine c in coroutines.ToArray())
                if (c.endOfFrame) { c.endOfFrame = false; Step(c); }
            coroutines.RemoveAll(c => c.done);
            foreach (var d in destroys.ToArray())
                if (d.Value <= Time.time && destroys.Remove(d) && !Object.Dead(d.Key)) DestroyNow(d.Key);
        }

        public static int RunUntil(Func<bool> done, int maxFrames)
        {
            int n = 0;
            while (n < maxFrames && !quitRequested && !done()) { RunFrame(); n++; }
            return n;
        }

        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray()) if (!g.destroyed && g.transform.parentT is null) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); Animation.playing.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); nextFrame.Clear();
            frameCount = 0;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = 0;
            Application.targetFrameRate = -1;
            quitRequested = false;
            Resources.Clear();
            Input.axes.Clear(); Input.mouseDownFrame = -1; Input.keyDownFrames.Clear();
            PlayerPrefs.Clear();
            SceneManagement.SceneManager.Clear();
        }
        internal static void Quit()
        {
            // This stub sends only OnApplicationQuit, whereas a Unity player that quits goes on to
            // disable and destroy its objects, which sends OnDisable and OnDestroy.
            foreach (MonoBehaviour b in behaviours.ToArray()) if (!b.destroyed) Send(b, "OnApplicationQuit");
            quitRequested = true;
        }

        static List<T> Take<T>(List<T> l) { var r = l.ToList(); l.Clear(); return r; }
        static void Each(MonoBehaviour[] live, string message)
        {
            foreach (MonoBehaviour b in live)
                if (b.onEnabled && b.started && !b.destroyed) Send(b, message);
        }
        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        // Messages are the component's own parameterless methods of that name, of any visibility.
        internal static void Send(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            var key = (type, message);
            if (!messages.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return;
            try
            {
                if (m.Invoke(b, null) is IEnumerator e) Start(b, e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.onEnabled && !b.destroyed && b.gameObject.activeInHierarchy) Enable(b);
        }
        internal static void Enable(MonoBehaviour b) { b.onEnabled = true; Send(b, "OnEnable"); }
        internal static void Disable(MonoBehaviour b) { b.onEnabled = false; Send(b, "OnDisable"); }

        // Runs Awake/OnEnable (or OnDisable) for the components whose object just changed activeInHierarchy.
        internal static void Activation(GameObject g, bool on)
        {
            foreach (Component c in g.components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.destroyed || g.activeInHierarchy != on) continue;
                if (on) Wake(b);
                else { if (b.onEnabled) Disable(b); StopAll(b); }
            }
            foreach (Transform t in g.transform.children.ToArray())
                if (t.gameObject.activeSelf) Activation(t.gameObject, on);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }
        internal static void StopAll(MonoBehaviour owner) { foreach (Coroutine c in coroutines) if (c.owner == (object)owner) c.done = true; }

        static void Step(Coroutine c)
        {
            c.stepped = frameCount;
            c.wait = null;
            while (!c.done)
            {
                if (Object.Dead(c.owner) || !c.owner.gameObject.activeInHierarchy) { c.done = true; return; }
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is WaitForSeconds ws) { float until = Time.time + ws.seconds; c.wait = () => Time.time >= until; }
                else if (y is WaitForEndOfFrame) c.endOfFrame = true;
                else if (y is AsyncOperation op) c.wait = () => op.isDone;
                else if (y is Coroutine other) c.wait = () => other.done;
                return;
            }
        }

        internal static void DestroyLater(Object o, float t) => destroys.Add(new KeyValuePair<Object, float>(o, Time.time + t));
        /// <summary>
        /// This stub destroys a Transform's whole object, whereas Unity refuses to destroy a
        /// Transform component and logs an error.
        /// </summary>
        internal static void DestroyNow(Object o)
        {
            if (o is GameObject g)
            {
                var all = new List<GameObject>();
                Gather(g, all);
                foreach (GameObject x in all)
                    foreach (Component c in x.components.ToArray())
                        if (c is MonoBehaviour b && b.onEnabled) Disable(b);
                foreach (GameObject x in all)
                {
                    foreach (Component c in x.components.ToArray()) Drop(c);
                    x.destroyed = true;
                    objects.Remove(x);
                }
                g.transform.parentT?.children.Remove(g.transform);
            }
            else if (o is Transform t) DestroyNow(t.gameObject);
            else if (o is Component c)
            {
                if (c is MonoBehaviour b && b.onEnabled) Disable(b);
                Drop(c);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }
        static void Gather(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (Transform t in g.transform.children) Gather(t.gameObject, all);
        }
        static void Drop(Component c)
        {
            if (c is MonoBehaviour b)
            {
                StopAll(b);
                if (b.awoken) Send(b, "OnDestroy");
                behaviours.Remove(b);
                invokes.RemoveAll(p => p.owner == (object)b);
            }
            c.destroyed = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup => PlayerLoopHost.realtime;
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> wait;
        internal bool endOfFrame, done;
        internal int stepped = -1;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone => done;
        /// <summary>
        /// Progress jumps from 0 to 1 in this stub, whereas Unity reports values in between while
        /// the operation runs.
        /// </summary>
        public float progress => done ? 1 : 0;
        /// <summary>While false, a loaded scene waits to replace the active one.</summary>
        public bool allowSceneActivation { get; set; } = true;
    }
}
