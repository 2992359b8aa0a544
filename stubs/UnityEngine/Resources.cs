// Stand-in for UnityEngine's Resources and asset types (Unity cannot run here): case-insensitive loading from
// Assets/Resources in the program's folder. .prefab -> template GameObject (an indented text tree), .json/.txt ->
// TextAsset, .png -> Sprite, .wav -> AudioClip, .asset -> ScriptableObject filled from JSON as Unity serializes fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Sprite, this one keeps only a name: the .png file is never read, so there is
    /// no texture, rect or pixel data behind it.
    /// </summary>
    public sealed class Sprite : Object
    {
        internal Sprite(string name)
        {
            this.name = name;
        }
    }

    public class TextAsset : Object
    {
        /// <summary>
        /// Unlike Unity's TextAsset, which also has a public constructor from text and a bytes
        /// property, this one is made only by the loader and holds just the file's text.
        /// </summary>
        internal TextAsset(string name, string text)
        {
            this.name = name;
            this.text = text;
        }

        public string text { get; }
    }

    /// <summary>
    /// Unlike Unity's AudioClip, this one carries only a name: the .wav file is never opened, so it
    /// has no samples, channels or length.
    /// </summary>
    public sealed class AudioClip : Object
    {
        internal AudioClip(string name)
        {
            this.name = name;
        }
    }

    /// <summary>
    /// An empty class here, unlike Unity's Font with its members, and Resources in this stub has no
    /// file extension that loads one.
    /// </summary>
    public sealed class Font : Object
    {
    }

    public class ScriptableObject : Object
    {
        // The .asset it was read from (Instantiate reads it again for a fresh copy).
        internal string sourceFile;
    }

    public static class Resources
    {
        private static readonly string[] extensions = { ".prefab", ".json", ".txt", ".png", ".wav", ".asset" };
        private static Dictionary<string, List<string>> index;
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) => Load<Object>(path);

        // The first file at that path (any case, no extension) whose asset fits T; the same object on each load.
        public static T Load<T>(string path) where T : Object
        {
            if (path == null || !Index.TryGetValue(Key(path), out List<string> files))
            {
                return null;
            }
            foreach (string file in files)
            {
                cache.TryGetValue(file, out Object cached);
                if (cached is T hit && hit)
                {
                    return hit;
                }
                Type kind = AssetType(file, typeof(T));
                if (kind != null && typeof(T).IsAssignableFrom(kind))
                {
                    Object asset = Read(file, kind);
                    cache[file] = asset;
                    return (T)asset;
                }
            }
            return null;
        }

        internal static void Clear()
        {
            index = null;
            cache.Clear();
        }

        private static string Root => Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");

        private static string Key(string path) => path.Trim().Replace('\\', '/').TrimStart('/').ToLowerInvariant();

        private static Dictionary<string, List<string>> Index
        {
            get
            {
                if (index != null)
                {
                    return index;
                }
                index = new Dictionary<string, List<string>>();
                if (!Directory.Exists(Root))
                {
                    return index;
                }
                foreach (string file in Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories))
                {
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    if (Array.IndexOf(extensions, ext) < 0)
                    {
                        continue;
                    }
                    string relative = Path.GetRelativePath(Root, file);
                    string key = Key(relative.Substring(0, relative.Length - ext.Length));
                    if (!index.TryGetValue(key, out List<string> list))
                    {
                        index[key] = list = new List<string>();
                    }
                    list.Add(file);
                }
                foreach (List<string> list in index.Values)
                {
                    list.Sort((a, b) => Array.IndexOf(extensions, Path.GetExtension(a).ToLowerInvariant())
                        .CompareTo(Array.IndexOf(extensions, Path.GetExtension(b).ToLowerInvariant())));
                }
                return index;
            }
        }

        // What the file loads as; a .asset only as the concrete ScriptableObject type asked for.
        private static Type AssetType(string file, Type asked)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab":
                    return typeof(GameObject);
                case ".json":
                case ".txt":
                    return typeof(TextAsset);
                case ".png":
                    return typeof(Sprite);
                case ".wav":
                    return typeof(AudioClip);
                default:
                    // Only a concrete ScriptableObject subtype asked for by name gets an .asset,
                    // so Load(path) or Load<ScriptableObject> on an .asset gives null here, while
                    // Unity returns the asset whatever base type is asked for.
                    return typeof(ScriptableObject).IsAssignableFrom(asked) && asked != typeof(ScriptableObject) && !asked.IsAbstract ? asked : null;
            }
        }

        private static Object Read(string file, Type kind)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (kind == typeof(GameObject))
            {
                return PrefabReader.Read(file);
            }
            if (kind == typeof(TextAsset))
            {
                return new TextAsset(name, File.ReadAllText(file));
            }
            if (kind == typeof(Sprite))
            {
                return new Sprite(name);
            }
            if (kind == typeof(AudioClip))
            {
                return new AudioClip(name);
            }
            return AssetReader.Read(file, kind);
        }
    }

    // The prefab format: one object a line, two spaces a level, "Name: Component Component", '~' inactive, '#' comment.
    internal static class PrefabReader
    {
        private static Dictionary<string, Type> componentTypes;

        internal static GameObject Read(string file)
        {
            string[] lines = File.ReadAllLines(file);
            List<GameObject> path = new List<GameObject>();
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].TrimEnd();
                int indent = 0;
                while (indent < line.Length && line[indent] == ' ')
                {
                    indent++;
                }
                string text = line.Substring(indent);
                if (text.Length == 0 || text[0] == '#')
                {
                    continue;
                }
                int level = indent / 2;
                if (indent % 2 != 0 || level > path.Count || (level == 0) != (path.Count == 0))
                {
                    throw new FormatException($"{file}:{n + 1}: bad indentation");
                }
                bool active = text[0] != '~';
                if (!active)
                {
                    text = text.Substring(1).TrimStart();
                }
                int colon = text.IndexOf(':');
                GameObject go = new GameObject((colon < 0 ? text : text.Substring(0, colon)).Trim(), false);
                go.active = active;
                if (level > 0)
                {
                    Transform parent = path[level - 1].transform;
                    go.transform.parentTransform = parent;
                    parent.children.Add(go.transform);
                }
                path.RemoveRange(level, path.Count - level);
                path.Add(go);
                if (colon < 0)
                {
                    continue;
                }
                foreach (string typeName in text.Substring(colon + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    go.AddComponent(ComponentType(typeName) ?? throw new FormatException($"{file}:{n + 1}: unknown component type '{typeName}'"));
                }
            }
            return path.Count > 0 ? path[0] : throw new FormatException($"{file}: no objects");
        }

        // Concrete Component types by simple name, from Stubs and the assemblies that reference it; rescanned on a miss.
        private static Type ComponentType(string name)
        {
            if (componentTypes == null || !componentTypes.ContainsKey(name))
            {
                componentTypes = new Dictionary<string, Type>();
                string stubs = typeof(Component).Assembly.GetName().Name;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly != typeof(Component).Assembly && !assembly.GetReferencedAssemblies().Any(a => a.Name == stubs))
                    {
                        continue;
                    }
                    foreach (Type type in LoadableTypes(assembly))
                    {
                        if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters)
                        {
                            componentTypes.TryAdd(type.Name, type);
                        }
                    }
                }
            }
            componentTypes.TryGetValue(name, out Type found);
            return found;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    // Unity's field serialization from JSON: public and [SerializeField] fields; numbers, bools, strings, enums (as
    // numbers), arrays, List<T>, nested [Serializable] classes and structs (Vector2/3 as {"x":..,"y":..}); fields absent
    // from the JSON keep their defaults.
    internal static class AssetReader
    {
        private static readonly object skip = new object();
        private static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();

        internal static ScriptableObject Read(string file, Type type)
        {
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
            {
                ScriptableObject asset = (ScriptableObject)Create(type);
                Fill(asset, doc.RootElement);
                asset.name = Path.GetFileNameWithoutExtension(file);
                asset.sourceFile = file;
                return asset;
            }
        }

        private static object Create(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        private static void Fill(object target, JsonElement json)
        {
            if (json.ValueKind != JsonValueKind.Object)
            {
                return;
            }
            foreach (FieldInfo field in FieldsOf(target.GetType()))
            {
                if (json.TryGetProperty(field.Name, out JsonElement value))
                {
                    object converted = Convert(value, field.FieldType);
                    if (converted != skip)
                    {
                        field.SetValue(target, converted);
                    }
                }
            }
        }

        private static object Convert(JsonElement value, Type type)
        {
            // Fields that reference Unity objects are never set from the JSON and keep their
            // defaults, unlike Unity, which restores serialized references to other assets.
            if (value.ValueKind == JsonValueKind.Null || typeof(Object).IsAssignableFrom(type))
            {
                return skip;
            }
            if (type == typeof(string))
            {
                return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            }
            if (type == typeof(bool))
            {
                return value.GetBoolean();
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, (long)value.GetDouble());
            }
            if (type.IsPrimitive)
            {
                return System.Convert.ChangeType(value.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                if (value.ValueKind != JsonValueKind.Array)
                {
                    return skip;
                }
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                List<object> items = new List<object>();
                foreach (JsonElement item in value.EnumerateArray())
                {
                    object converted = Convert(item, element);
                    items.Add(converted == skip ? (element.IsValueType ? Activator.CreateInstance(element) : null) : converted);
                }
                IList result = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    if (type.IsArray)
                    {
                        result[i] = items[i];
                    }
                    else
                    {
                        result.Add(items[i]);
                    }
                }
                return result;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && value.ValueKind == JsonValueKind.Object)
            {
                object nested = Create(type);
                Fill(nested, value);
                return nested;
            }
            return skip;
        }

        // Instance fields Unity would serialize, from the type up to (not including) the engine's base classes.
        private static FieldInfo[] FieldsOf(Type type)
        {
            if (!serializedFields.TryGetValue(type, out FieldInfo[] fields))
            {
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            list.Add(f);
                        }
                    }
                }
                serializedFields[type] = fields = list.ToArray();
            }
            return fields;
        }
    }
}
