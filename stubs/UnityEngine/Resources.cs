// Stand-in for the engine's Resources (text assets and prefab views from the client's Resources folder),
// TextAsset, PlayerPrefs (kept in a file) and JsonUtility (handed on to System.Text.Json).
//
// Resources.Load(path) looks for a file "<PlayerLoopHost.resourcesPath>/<path>.<any extension>" (names separated by '/' or a backslash).
// - "<path>.prefab" is a prefab view: a text file, one object per line,
//       Path/Under/Root: ComponentType, OtherType
//   The root itself is written with an empty path (": Canvas"); every object on a path is created; a leading
//   '!' on the path leaves that object inactive; lines starting with '#' are comments. Component types are
//   looked up by full name, else by simple name (engine types first) among the loaded assemblies.
//   The root is named after the file. Load<GameObject> gives the root, Load<SomeComponent> that component of it.
//   A component's serialized fields are set by writing them after its type:
//       Path: SomeType(field=Other/Path, count=3, label=Some text, targets=A;B/C)
//   A value for a field of an engine object type is a path in the view ("" the root): the object there, or its
//   component of the field's type; failing that, a resource of that path. Arrays and lists take values separated
//   by ';' (nothing: empty). Other values are parsed as the field's type (numbers, booleans, enums by name, strings as written).
//   Fields are set once every object of the view exists, so a value may name a later line.
// - Load<TextAsset> gives any other file's bytes and text.
// - Art (sprites, textures, materials, audio, mixers, animator controllers) is a blank placeholder object of
//   the asked type, given when a file of that path exists (an empty file will do); an animator controller's file
//   may list the animation events of its triggers and the clips of its bools (see Inert.cs).
// - Nothing found gives null, as the engine does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        internal static void Clear() => cache.Clear();

        public static Object Load(string path) => Load<Object>(path);
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(PlayerLoopHost.resourcesPath, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Select(f => Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/')))
                .Where(a => a != null).Distinct().ToArray();
        }

        static Object Load(string path, Type type)
        {
            string full = Path.Combine(PlayerLoopHost.resourcesPath, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            string[] files = Directory.GetFiles(dir, name + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == name).ToArray();
            if (files.Length == 0) return null;
            string view = files.FirstOrDefault(f => f.EndsWith(".prefab"));
            if (view != null && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
            {
                var root = (GameObject)Cached(view, () => BuildView(view, name));
                return type == typeof(GameObject) || type == typeof(Object) ? root : root.GetComponent(type);
            }
            string file = files.FirstOrDefault(f => f != view);
            if (file == null || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) return null;
            if (type == typeof(Object) || type == typeof(TextAsset))
                return Cached(file, () => new TextAsset(File.ReadAllBytes(file)) { name = name });
            if (type.IsAbstract) return null;
            return Cached(file + "|" + type.FullName, () =>
            {
                var o = (Object)(type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type));
                o.name = name;
                if (o is RuntimeAnimatorController controller) controller.Read(File.ReadAllLines(file));
                if (o is AnimationClip animationClip) animationClip.Read(File.ReadAllLines(file));
                return o;
            });
        }

        static Object Cached(string key, Func<Object> make)
        {
            if (!cache.TryGetValue(key, out Object o) || o == null) cache[key] = o = make();
            return o;
        }

        static GameObject BuildView(string file, string name)
        {
            var root = new GameObject(name) { asset = true };
            var fields = new List<(Component, string)>();
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int colon = line.IndexOf(':');
                string path = colon < 0 ? line : line.Substring(0, colon).Trim();
                GameObject g = root;
                foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    bool off = part.StartsWith("!");
                    string n = off ? part.Substring(1) : part;
                    Transform t = g.transform.Find(n);
                    if (t == null) { t = new GameObject(n).transform; t.SetParent(g.transform, false); }
                    g = t.gameObject;
                    if (off) g.active = false;
                }
                if (colon < 0) continue;
                foreach (string c in SplitTop(line.Substring(colon + 1), ','))
                {
                    int open = c.IndexOf('(');
                    Type type = FindType(open < 0 ? c : c.Substring(0, open).Trim());
                    Component component = g.GetComponent(type) ?? g.AddComponent(type);
                    if (open >= 0) fields.Add((component, c.Substring(open + 1, c.LastIndexOf(')') - open - 1)));
                }
            }
            foreach (var (component, list) in fields)
                foreach (string assignment in SplitTop(list, ','))
                {
                    int eq = assignment.IndexOf('=');
                    FieldInfo f = FindField(component.GetType(), assignment.Substring(0, eq).Trim());
                    f.SetValue(component, Value(root, f.FieldType, assignment.Substring(eq + 1).Trim()));
                }
            var all = new List<Transform>();
            void Walk(Transform t) { all.Add(t); foreach (Transform c in t.children) Walk(c); }
            Walk(root.transform);
            foreach (Transform t in all) PlayerLoopHost.objects.Remove(t.gameObject);
            return root;
        }

        static IEnumerable<string> SplitTop(string text, char separator)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || text[i] == separator && depth == 0)
                {
                    string part = text.Substring(start, i - start).Trim();
                    if (part.Length > 0) yield return part;
                    start = i + 1;
                }
                else if (text[i] == '(') depth++;
                else if (text[i] == ')') depth--;
            }
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    ?? t.GetField("<" + name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new ArgumentException("Prefab view names an unknown field: " + type.Name + "." + name);
        }

        static object Value(GameObject root, Type type, string text)
        {
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && typeof(System.Collections.IList).IsAssignableFrom(type) ? type.GetGenericArguments()[0] : null;
            if (element != null)
            {
                object[] items = text.Length == 0 ? new object[0] : text.Split(';').Select(v => Value(root, element, v.Trim())).ToArray();
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Length);
                    for (int i = 0; i < items.Length; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (object item in items) list.Add(item);
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                Transform t = text.Length == 0 ? root.transform : root.transform.Find(text);
                if (t == null) return Load(text, type);
                return type == typeof(GameObject) || type == typeof(Object) ? (object)t.gameObject : t.gameObject.GetComponent(type);
            }
            if (type.IsEnum) return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type found)) return found;
            var all = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == typeof(Object).Assembly ? 0 : 1)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(Component).IsAssignableFrom(t));
            Type type = all.FirstOrDefault(t => t.FullName == name) ?? all.FirstOrDefault(t => t.Name == name);
            if (type == null) throw new ArgumentException("Prefab view names an unknown component type: " + name);
            return types[name] = type;
        }
    }

    public sealed class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] data) { this.data = data; }
        public byte[] bytes => data;
        public string text => new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd();
        public override string ToString() => text;
    }

    public class PlayerPrefs
    {
        static Dictionary<string, string[]> prefs;
        static string File_ => Path.Combine(PlayerLoopHost.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, string[]> Prefs =>
            prefs ?? (prefs = File.Exists(File_) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(File_)) : new Dictionary<string, string[]>());
        internal static void Clear() => prefs = null;
        static void Set(string key, string kind, string value) { Prefs[key] = new[] { kind, value }; Save(); }
        static string Get(string key, string kind) => Prefs.TryGetValue(key, out string[] v) && v[0] == kind ? v[1] : null;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void Save() => File.WriteAllText(File_, JsonSerializer.Serialize(Prefs));
        public static void SetFloat(string key, float value) => Set(key, "f", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        public static void SetInt(string key, int value) => Set(key, "i", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s", value);
        public static float GetFloat(string key) => GetFloat(key, 0);
        public static float GetFloat(string key, float defaultValue) { string v = Get(key, "f"); return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { string v = Get(key, "i"); return v == null ? defaultValue : int.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
        public static string GetString(string key) => Get(key, "s") ?? "";
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}
