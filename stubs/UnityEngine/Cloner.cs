// Stand-in for the engine's Instantiate: copies a hierarchy with its components and their serialized fields,
// references inside the copied hierarchy pointing at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(src, map);
            copy.name = src.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c) Fields(c, (Component)pair.Value, map);
            Transform t = copy.transform;
            if (parent != null) t.SetParent(parent, worldStays);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            copy.SetActive(src.activeSelf);
            return map[original];
        }

        static GameObject Copy(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { active = false, layer = src.layer, tag = src.tag };
            map[src] = g;
            foreach (Component c in src.components)
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n);
                map[c] = n;
            }
            g.transform.CopyLocal(src.transform);
            foreach (Transform ch in src.transform.children)
            {
                GameObject k = Copy(ch.gameObject, map);
                k.transform.parentT = g.transform;
                g.transform.children.Add(k.transform);
                k.active = ch.gameObject.active;
            }
            return g;
        }

        // Engine types copy all their fields; project types the fields the engine serializes (public or [SerializeField]).
        // Readonly and event fields keep the fresh instance: listeners added at run time are not copied.
        static void Fields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).isEnabled = b.isEnabled;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    // Values other than engine objects, arrays and generic lists are copied by
                    // reference, so a class instance or dictionary in a field is shared with the
                    // original; the engine deep-copies serializable classes and leaves types it
                    // does not serialize, such as dictionaries, at their fresh value.
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out Object n) ? n : o;
            if (v is Array a)
            {
                var r = (Array)a.Clone();
                for (int i = 0; i < r.Length; i++) r.SetValue(Remap(r.GetValue(i), map), i);
                return r;
            }
            if (v is IList l && v.GetType().IsGenericType)
            {
                var r = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l) r.Add(Remap(e, map));
                return r;
            }
            return v;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
