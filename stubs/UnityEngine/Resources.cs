// Stand-in for the Unity engine's Resources: assets are files in any folder named "Resources"
// under Application.dataPath. ScriptableObjects are JSON files filled the way the inspector
// serializer would; a TextAsset gets the file's text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = new InspectorContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type type)
        {
            var file = FindFile(path);
            return file == null ? null : LoadFile(file, type);
        }

        /// <summary>The asset in this file as the given type, created once.</summary>
        static Object LoadFile(string file, Type type)
        {
            var key = file + "|" + type.FullName;
            Object asset;
            if (loaded.TryGetValue(key, out asset) && asset)
                return asset;
            asset = Create(file, type);
            if (asset != null)
                loaded[key] = asset;
            return asset;
        }

        /// <summary>
        /// Every asset of type T under path in the Resources folders. A JSON asset names its
        /// script by a "$type" at its top, as the engine's asset file does; one without it is
        /// of no type here.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var assets = new List<T>();
            if (!Directory.Exists(Application.dataPath))
                return assets.ToArray();
            foreach (var folder in Directory.GetDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories))
            {
                var dir = Path.Combine(folder, path);
                if (!Directory.Exists(dir))
                    continue;
                foreach (var file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories))
                {
                    var json = JToken.Parse(File.ReadAllText(file)) as JObject;
                    var script = json == null ? null : json.Value<string>("$type");
                    var type = script == null ? null : Type.GetType(script);
                    if (type != null && typeof(T).IsAssignableFrom(type))
                        assets.Add((T)LoadFile(file, type));
                }
            }
            return assets.ToArray();
        }

        internal static void UnloadAll()
        {
            loaded.Clear();
        }

        static string FindFile(string path)
        {
            if (!Directory.Exists(Application.dataPath))
                return null;
            foreach (var folder in Directory.GetDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories))
            {
                var full = Path.Combine(folder, path);
                var dir = Path.GetDirectoryName(full);
                if (!Directory.Exists(dir))
                    continue;
                var name = Path.GetFileName(full);
                var match = Directory.GetFiles(dir, name + ".*")
                    .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta"));
                if (match != null)
                    return match;
            }
            return null;
        }

        static Object Create(string file, Type type)
        {
            var text = File.ReadAllText(file);
            if (type == typeof(TextAsset) || type == typeof(Object))
                return new TextAsset(text) { name = Path.GetFileNameWithoutExtension(file) };
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
                return null;
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileNameWithoutExtension(file);
            JsonConvert.PopulateObject(text, asset, JsonSettings);
            ScriptableObject.Awaken(asset);
            return asset;
        }
    }

    /// <summary>
    /// Writes [SerializeField] private fields and auto-properties with private setters, as the
    /// inspector serializer does.
    /// </summary>
    public class InspectorContractResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
            {
                if (type == typeof(Object))
                    members.Add(type.GetProperty("name"));
                foreach (var field in type.GetFields(flags))
                {
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
                    {
                        if (!field.IsDefined(typeof(NonSerializedAttribute), true) && !field.Name.Contains("<"))
                            members.Add(field);
                    }
                }
                foreach (var property in type.GetProperties(flags))
                {
                    if (property.GetIndexParameters().Length == 0 && property.GetSetMethod(true) != null && property.GetGetMethod(true) != null
                        && (property.GetGetMethod(true).IsPublic || property.IsDefined(typeof(SerializeField), true))
                        && !(type.Namespace ?? "").StartsWith("UnityEngine"))
                        members.Add(property);
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            return property;
        }
    }
}
