// Stand-in for the engine's object model: UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0 }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        string objName;
        public virtual string name { get => objName; set => objName = value; }
        public HideFlags hideFlags { get; set; }
        internal static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => id;
        /// <summary>
        /// Unity writes the type's full name with its namespace here, as in "Cube
        /// (UnityEngine.GameObject)"; this stub gives only the short name, "Cube (GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object o) => Destroy(o, 0);
        public static void Destroy(Object o, float t) { if (!Dead(o)) PlayerLoopHost.DestroyLater(o, t); }
        public static void DestroyImmediate(Object o) { if (!Dead(o)) PlayerLoopHost.DestroyNow(o); }
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject g = o as GameObject ?? (o as Component)?.gameObject;
            // Given a child, this stub marks the root of its hierarchy, whereas Unity's
            // DontDestroyOnLoad works only on root objects and warns when given a child.
            if (g != null) g.transform.root.gameObject.keepOnLoad = true;
        }

        internal Object CloneAsset() { var c = (Object)MemberwiseClone(); c.name = name + "(Clone)"; return c; }
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            PlayerLoopHost.objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, keepOnLoad, asset;
        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { go = this });
            PlayerLoopHost.objects.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name) { foreach (Type t in components) AddComponent(t); }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, whereas Unity throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !asset && (transform.parentT is null || transform.parentT.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (value == active || destroyed) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) PlayerLoopHost.Activation(this, value);
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.Split(new[] { '/' }, 2);
            foreach (GameObject g in PlayerLoopHost.objects)
            {
                if (g.destroyed || !g.activeInHierarchy || g.name != parts[0]) continue;
                if (parts.Length == 1) return g;
                Transform t = g.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (type == typeof(Transform)) return null;
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy && c is MonoBehaviour m) PlayerLoopHost.Wake(m);
            return c;
        }
        internal void Attach(Component c)
        {
            c.go = this;
            if (c is Transform t)
            {
                Transform old = transform;
                t.CopyPlace(old);
                foreach (Transform ch in old.children) ch.parentT = t;
                if (!(old.parentT is null)) old.parentT.children[old.parentT.children.IndexOf(old)] = t;
                components[0] = t;
                old.destroyed = true;
            }
            else components.Add(c);
            if (c is MonoBehaviour m) PlayerLoopHost.behaviours.Add(m);
        }

        public T GetComponent<T>() { foreach (Component c in components) if (c is T t) return t; return default(T); }
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> result) { result.Clear(); Collect(transform, false, result); }
        /// <summary>
        /// This stub also looks at components on inactive objects, whereas Unity's
        /// GetComponentInParent returns only components on active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; !(t is null); t = t.parentT) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }
        static void Collect<T>(Transform t, bool inactive, List<T> list)
        {
            if (!inactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform c in t.children) Collect(c, inactive, list);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> result) => go.GetComponentsInChildren(result);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        internal bool awoken, onEnabled, started;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                if (this is MonoBehaviour m && awoken && go.activeInHierarchy)
                {
                    if (value) PlayerLoopHost.Enable(m); else PlayerLoopHost.Disable(m);
                }
            }
        }
        public bool isActiveAndEnabled => isEnabled && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoopHost.Start(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() => PlayerLoopHost.StopAll(this);
        public void Invoke(string methodName, float time) => PlayerLoopHost.invokes.Add(new PlayerLoopHost.Pending(this, methodName, Time.time + time));
        public void CancelInvoke(string methodName) => PlayerLoopHost.invokes.RemoveAll(p => p.owner == this && p.method == methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;
        internal void CopyPlace(Transform o) { lp = o.lp; lr = o.lr; ls = o.ls; parentT = o.parentT; children.AddRange(o.children); }
        internal void CopyLocal(Transform o) { lp = o.lp; lr = o.lr; ls = o.ls; }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 position
        {
            get => parentT is null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT is null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT is null ? lr : parentT.rotation * lr;
            set => lr = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 lossyScale => parentT is null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = lp + lr * Vector3.Scale(ls, p);
            return parentT is null ? local : parentT.TransformPoint(local);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (!(parentT is null)) p = parentT.InverseTransformPoint(p);
            Vector3 q = Quaternion.Inverse(lr) * (p - lp);
            return new Vector3(q.x / ls.x, q.y / ls.y, q.z / ls.z);
        }
        public void Rotate(Vector3 axis, float angle) => lr = lr * Quaternion.AngleAxis(angle, axis);
        public void Rotate(float x, float y, float z) => lr = lr * Quaternion.Euler(x, y, z);
        public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position);

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root => parentT is null ? this : parentT.root;
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            Vector3 wp = position, wsc = lossyScale;
            Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p is null ? Vector3.one : p.lossyScale;
                ls = new Vector3(wsc.x / ps.x, wsc.y / ps.y, wsc.z / ps.z);
            }
            if (was != go.activeInHierarchy) PlayerLoopHost.Activation(go, !was);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Every root reports index 0 in this stub and SetSiblingIndex leaves a root unmoved,
        /// whereas Unity also orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => parentT is null ? 0 : parentT.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (parentT is null) return;
            List<Transform> l = parentT.children;
            l.Remove(this);
            l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        // Exact names, one level per '/'; inactive children are found too.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.go.name == part);
                if (t is null) return null;
            }
            return t;
        }
        public Transform FindChild(string path) => Find(path);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Unity's attribute also has constructors that take two or three types, kept in m_Type1
        /// and m_Type2; this stub can require only one type per attribute.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
