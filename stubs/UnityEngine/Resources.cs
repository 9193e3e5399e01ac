// Part of the stand-in for the Unity engine: Resources and AssetBundle, and the prefab JSON they load.
//
// A prefab is one file `<path>.prefab.json` (under Application.dataPath/Resources, or inside an
// AssetBundle zip). It holds one object tree, loaded once into an inactive template that
// Instantiate copies:
//
//   { "name": "AlertView", "active": true, "tag": "Untagged", "layer": 5,
//     "components": [
//       { "type": "RectTransform", "anchorMin": [0, 0], "anchorMax": [1, 1], "sizeDelta": [0, 0] },
//       { "type": "UnityEngine.UI.Image", "color": [0, 0, 0, 0.5], "sprite": { "asset": "Images/bg" } },
//       { "type": "Alert", "title": { "ref": "Panel/Title", "type": "Text" },
//         "okButton": { "ref": "Panel/Ok", "type": "UnityEngine.UI.Button" } } ],
//     "children": [
//       { "name": "Panel", "components": [ { "type": "RectTransform", "sizeDelta": [600, 400] } ],
//         "children": [
//           { "name": "Title", "components": [ { "type": "Text", "text": "Notice" } ] },
//           { "name": "Ok", "components": [ { "type": "Image" },
//               { "type": "Button", "onClick": { "calls": [ { "target": { "ref": "", "type": "Alert" }, "method": "Close" } ] } } ] } ] } ] }
//
// - node: "name", "active" (default true), "tag", "layer", "components", "children" (all optional
//   but the name). Every object has a Transform; a "Transform"/"RectTransform" entry sets its values,
//   and UI components make it a RectTransform. A Graphic gets its CanvasRenderer by itself.
// - component: "type" is a full or short type name from any loaded assembly; every other key sets
//   the serialized field of that name (public or [SerializeField]), or "m_" + Name, or else a
//   settable public property of that name.
// - values: numbers, strings, booleans; enums by name or number; Vector2/Vector3/Quaternion/Color/Rect
//   as arrays ([x, y, z], [r, g, b, a], [x, y, width, height]) or objects by field name, colours also
//   as "#RRGGBB" or "#RRGGBBAA"; arrays and List<T> as JSON arrays; [Serializable] classes as objects.
// - references: {"ref": "Panel/Title"} is the object at that path from the prefab's root ("" is the
//   root), with "type" the component on it (without it, the field's type decides); {"asset": "path"}
//   loads another asset of the field's type from the same place (Resources path, or bundle name).
// - UnityEvents (Button.onClick, Toggle.onValueChanged, ...): {"calls": [{"target": ref, "method":
//   "Name", "argument": "constant"}]} calls the method by name (with the argument, or the event's).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static AssetStore store;

        internal static AssetStore Store
        {
            get
            {
                string root = Path.Combine(Application.dataPath, "Resources");
                if (store == null || store.Root != root) store = new AssetStore(root, null);
                return store;
            }
        }

        public static Object Load(string path) { return Store.Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Store.Load(path, typeof(T)) as T; }

        /// <summary>Drops every loaded asset; later loads read the files again.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            Store.Clear();
            return new AsyncOperation(true);
        }

        public static void UnloadAsset(Object assetToUnload) { Store.Forget(assetToUnload); }

        internal static void Reset() { store = null; }
    }

    /// <summary>A zip of asset files (the same kinds Resources reads), opened with LoadFromFile.</summary>
    public class AssetBundle : Object
    {
        private readonly AssetStore assets;

        private AssetBundle(AssetStore assets) { this.assets = assets; }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                foreach (ZipArchiveEntry e in zip.Entries)
                {
                    if (e.FullName.EndsWith("/")) continue;
                    using (Stream s = e.Open())
                    using (MemoryStream ms = new MemoryStream())
                    {
                        s.CopyTo(ms);
                        files[e.FullName.Replace('\\', '/')] = ms.ToArray();
                    }
                }
            }
            return new AssetBundle(new AssetStore(path, files)) { name = Path.GetFileNameWithoutExtension(path) };
        }

        /// <summary>The first prefab in the bundle, else its first asset.</summary>
        public Object mainAsset
        {
            get
            {
                foreach (string f in assets.Files())
                    if (f.EndsWith(".prefab.json", StringComparison.OrdinalIgnoreCase)) return assets.Load(AssetStore.StripKind(f), typeof(GameObject));
                foreach (string f in assets.Files())
                {
                    Object o = assets.Load(AssetStore.StripKind(f), typeof(Object));
                    if (!(o is null)) return o;
                }
                return null;
            }
        }

        public Object LoadAsset(string name, Type type) { return assets.Load(assets.Resolve(name), type); }

        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        /// <summary>The asset and the objects inside it (an image gives its Texture2D, then its Sprite).</summary>
        public Object[] LoadAssetWithSubAssets(string name, Type type)
        {
            string path = assets.Resolve(name);
            List<Object> list = new List<Object>();
            foreach (Type t in new[] { typeof(GameObject), typeof(Texture2D), typeof(Sprite), typeof(AudioClip) })
            {
                if (!type.IsAssignableFrom(t) && !t.IsAssignableFrom(type)) continue;
                Object o = assets.Load(path, t);
                if (!(o is null) && type.IsInstanceOfType(o)) list.Add(o);
            }
            return list.ToArray();
        }
    }

    /// <summary>Loads and caches assets from a folder or from a bundle's files.</summary>
    internal sealed class AssetStore
    {
        private static readonly string[] ImageKinds = { ".png", ".jpg", ".jpeg" };
        private static readonly string[] AudioKinds = { ".wav", ".mp3", ".ogg" };
        private readonly Dictionary<string, byte[]> bundleFiles;
        private readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        internal readonly string Root;

        internal AssetStore(string root, Dictionary<string, byte[]> bundleFiles)
        {
            Root = root;
            this.bundleFiles = bundleFiles;
        }

        internal IEnumerable<string> Files() { return bundleFiles == null ? Array.Empty<string>() : bundleFiles.Keys; }

        internal static string StripKind(string file)
        {
            if (file.EndsWith(".prefab.json", StringComparison.OrdinalIgnoreCase)) return file.Substring(0, file.Length - 12);
            string ext = Path.GetExtension(file);
            return ext.Length > 0 ? file.Substring(0, file.Length - ext.Length) : file;
        }

        /// <summary>A bundle asset named by full path, path without extension, or file name.</summary>
        internal string Resolve(string name)
        {
            string want = StripKind(name.Replace('\\', '/'));
            if (want.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)) want = want.Substring(0, want.Length - 7);
            foreach (string f in Files())
                if (string.Equals(StripKind(f), want, StringComparison.OrdinalIgnoreCase)) return StripKind(f);
            foreach (string f in Files())
                if (string.Equals(Path.GetFileName(StripKind(f)), Path.GetFileName(want), StringComparison.OrdinalIgnoreCase)) return StripKind(f);
            return want;
        }

        private byte[] Read(string file)
        {
            if (bundleFiles != null) return bundleFiles.TryGetValue(file, out byte[] b) ? b : null;
            string full = Path.Combine(Root, file);
            if (File.Exists(full)) return File.ReadAllBytes(full);
            full = FindIgnoringCase(file);
            return full == null ? null : File.ReadAllBytes(full);
        }

        /// <summary>Unity's asset names ignore case (as Windows does); so does this folder lookup.</summary>
        private string FindIgnoringCase(string file)
        {
            string cur = Root;
            foreach (string part in file.Split('/'))
            {
                if (!Directory.Exists(cur)) return null;
                string next = null;
                foreach (string entry in Directory.EnumerateFileSystemEntries(cur))
                    if (string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase)) { next = entry; break; }
                if (next == null) return null;
                cur = next;
            }
            return File.Exists(cur) ? cur : null;
        }

        internal Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/');
            bool any = type == typeof(Object);
            if (any || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject template = Cached(path + "|prefab", () =>
                {
                    byte[] json = Read(path + ".prefab.json");
                    return json == null ? null : PrefabLoader.Load(JObject.Parse(System.Text.Encoding.UTF8.GetString(json)), this);
                }) as GameObject;
                if (!(template is null))
                    return typeof(Component).IsAssignableFrom(type) ? FindComponent(template, type) : template;
            }
            bool image = type == typeof(Sprite) || typeof(Texture).IsAssignableFrom(type);
            if (any || image)
            {
                Texture2D tex = Cached(path + "|texture", () =>
                {
                    foreach (string ext in ImageKinds)
                    {
                        byte[] data = Read(path + ext);
                        if (data == null) continue;
                        Texture2D t = new Texture2D(0, 0) { name = Path.GetFileName(path) };
                        t.LoadImage(data);
                        return t;
                    }
                    return null;
                }) as Texture2D;
                if (!(tex is null))
                    return type == typeof(Sprite) ? Cached(path + "|sprite", () => new Sprite(tex)) : tex;
            }
            if (any || type == typeof(AudioClip))
            {
                return Cached(path + "|audio", () =>
                {
                    foreach (string ext in AudioKinds)
                    {
                        byte[] data = Read(path + ext);
                        if (data != null) return AudioClip.FromFile(Path.GetFileName(path), data);
                    }
                    return null;
                });
            }
            return null;
        }

        private static Object FindComponent(GameObject go, Type type)
        {
            foreach (Component c in go.components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        private Object Cached(string key, Func<Object> make)
        {
            if (cache.TryGetValue(key, out Object o) && !o.destroyed) return o;
            o = make();
            if (!(o is null)) cache[key] = o;
            return o;
        }

        internal void Clear() { cache.Clear(); }

        internal void Forget(Object asset)
        {
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, Object> kv in cache)
                if (ReferenceEquals(kv.Value, asset)) keys.Add(kv.Key);
            foreach (string k in keys) cache.Remove(k);
        }
    }

    /// <summary>Builds a prefab template from its JSON (format at the top of this file).</summary>
    internal static class PrefabLoader
    {
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static GameObject Load(JObject json, AssetStore assets)
        {
            List<KeyValuePair<Component, JObject>> pending = new List<KeyValuePair<Component, JObject>>();
            GameObject root = Build(json, null, pending);
            foreach (KeyValuePair<Component, JObject> p in pending)
            {
                foreach (JProperty prop in p.Value.Properties())
                    if (prop.Name != "type") SetMember(p.Key, prop.Name, prop.Value, root, assets);
            }
            return root;
        }

        private static GameObject Build(JObject node, Transform parent, List<KeyValuePair<Component, JObject>> pending)
        {
            GameObject go = new GameObject((string)node["name"] ?? "GameObject", false);
            go.activeSelfFlag = (bool?)node["active"] ?? true;
            go.tagName = (string)node["tag"] ?? "Untagged";
            go.layer = (int?)node["layer"] ?? 0;
            if (!(parent is null)) parent.AttachChildQuiet(go.transform);
            if (node["components"] is JArray comps)
            {
                foreach (JObject c in comps)
                {
                    Type t = ResolveType((string)c["type"]);
                    if (t == null) { Debug.LogError("Prefab: unknown component type " + c["type"]); continue; }
                    pending.Add(new KeyValuePair<Component, JObject>(go.AddComponentQuiet(t), c));
                }
            }
            if (node["children"] is JArray children)
                foreach (JObject child in children) Build(child, go.transform, pending);
            return go;
        }

        /// <summary>A component type by full or short name, from any loaded assembly.</summary>
        internal static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (types)
            {
                if (types.TryGetValue(name, out Type cached)) return cached;
                Type found = Search(name);
                if (found == null && LoadReferencedAssemblies()) found = Search(name);
                if (found != null) types[name] = found;
                return found;
            }
        }

        private static Type Search(string name)
        {
            Type found = null;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(name, false);
                if (t != null && typeof(Component).IsAssignableFrom(t)) { found = t; break; }
            }
            if (found == null)
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try { all = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { all = Array.FindAll(e.Types, x => x != null); }
                    foreach (Type t in all)
                    {
                        if (t.Name != name || !typeof(Component).IsAssignableFrom(t)) continue;
                        if (found == null || t.Assembly == typeof(Object).Assembly) found = t;
                    }
                }
            }
            return found;
        }

        /// <summary>Loads the assemblies the loaded ones reference (a script assembly may not be loaded yet); true when any was new.</summary>
        private static bool LoadReferencedAssemblies()
        {
            bool any = false;
            HashSet<string> seen = new HashSet<string>();
            Queue<Assembly> queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Assembly a in queue) seen.Add(a.GetName().Name);
            while (queue.Count > 0)
            {
                foreach (AssemblyName r in queue.Dequeue().GetReferencedAssemblies())
                {
                    if (!seen.Add(r.Name)) continue;
                    try { queue.Enqueue(Assembly.Load(r)); any = true; }
                    catch (Exception) { }
                }
            }
            return any;
        }

        private static void SetMember(object target, string key, JToken value, GameObject root, AssetStore assets)
        {
            Type type = target.GetType();
            FieldInfo field = null;
            string alt = "m_" + char.ToUpperInvariant(key[0]) + key.Substring(1);
            foreach (FieldInfo f in Serialization.SerializedFields(type))
                if (f.Name == key) { field = f; break; }
            if (field == null)
                foreach (FieldInfo f in Serialization.SerializedFields(type))
                    if (f.Name == alt) { field = f; break; }
            if (field != null)
            {
                field.SetValue(target, Convert(value, field.FieldType, root, assets));
                return;
            }
            PropertyInfo prop = type.GetProperty(key, BindingFlags.Instance | BindingFlags.Public);
            if (prop != null && prop.CanWrite)
            {
                prop.SetValue(target, Convert(value, prop.PropertyType, root, assets));
                return;
            }
            Debug.LogError("Prefab: " + type.Name + " has no serialized member " + key);
        }

        internal static object Convert(JToken v, Type type, GameObject root, AssetStore assets)
        {
            if (v == null || v.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) return Reference((JObject)v, type, root, assets);
            if (type.IsEnum)
                return v.Type == JTokenType.String ? Enum.Parse(type, (string)v, true) : Enum.ToObject(type, (int)v);
            if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal)) return v.ToObject(type);
            if (type == typeof(Color) && v.Type == JTokenType.String) return HexColor((string)v);
            if (type.IsArray)
            {
                Type et = type.GetElementType();
                JArray arr = (JArray)v;
                Array a = Array.CreateInstance(et, arr.Count);
                for (int i = 0; i < arr.Count; i++) a.SetValue(Convert(arr[i], et, root, assets), i);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = type.GetGenericArguments()[0];
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (JToken item in (JArray)v) list.Add(Convert(item, et, root, assets));
                return list;
            }
            object result = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            if (type == typeof(Color)) result = Color.white;
            if (v is JArray values)
            {
                List<FieldInfo> fields = new List<FieldInfo>(type.GetFields(BindingFlags.Instance | BindingFlags.Public));
                for (int i = 0; i < values.Count && i < fields.Count; i++)
                    fields[i].SetValue(result, Convert(values[i], fields[i].FieldType, root, assets));
                return result;
            }
            if (type.Namespace == "UnityEngine" && type.IsValueType)
            {
                foreach (JProperty p in ((JObject)v).Properties())
                {
                    FieldInfo f = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (f != null) f.SetValue(result, Convert(p.Value, f.FieldType, root, assets));
                }
                return result;
            }
            foreach (JProperty p in ((JObject)v).Properties()) SetMember(result, p.Name, p.Value, root, assets);
            return result;
        }

        private static Color HexColor(string s)
        {
            s = s.TrimStart('#');
            uint n = System.Convert.ToUInt32(s, 16);
            if (s.Length == 6) n = (n << 8) | 0xFF;
            return new Color(((n >> 24) & 0xFF) / 255f, ((n >> 16) & 0xFF) / 255f, ((n >> 8) & 0xFF) / 255f, (n & 0xFF) / 255f);
        }

        private static Object Reference(JObject v, Type type, GameObject root, AssetStore assets)
        {
            if (v["asset"] != null) return assets.Load((string)v["asset"], type);
            string path = (string)v["ref"] ?? "";
            Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
            if (t is null) { Debug.LogError("Prefab: no object at " + path + " in " + root.name); return null; }
            Type want = v["type"] != null ? ResolveType((string)v["type"]) : type;
            if (want == null || want == typeof(GameObject) || want == typeof(Object)) return t.gameObject;
            foreach (Component c in t.gameObject.components)
                if (want.IsInstanceOfType(c)) return c;
            Debug.LogError("Prefab: no " + want.Name + " at " + path + " in " + root.name);
            return null;
        }
    }
}
