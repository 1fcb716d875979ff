// Stand-in for the Unity engine (UnityEngine): Resources (host-registered assets and JSON data files). Not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Assets by path: those the host registered, else the data file Resources/&lt;path&gt;.json next to the program
    /// ({ "$type": "ClassName", field: value, ... }; a field holding an engine object is written as a Resources path).
    /// One path gives one shared instance.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        static JsonSerializer s_Serializer;

        static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        /// <summary>Host: makes an asset loadable under a path; a GameObject becomes a prefab asset.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go)
            {
                go.transform.root.gameObject.m_AssetRoot = true;
            }
            s_Registered[path] = asset;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return As(Find(path), systemTypeInstance);
        }

        /// <summary>Every asset under the folder (subfolders too) that is, or whose prefab has, a T.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string prefix = path.Trim('/');
            var found = new SortedDictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in s_Registered)
            {
                if (prefix.Length == 0 || kv.Key.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
                {
                    Object o = As(kv.Value, typeof(T));
                    if (!(o is null))
                    {
                        found[kv.Key] = o;
                    }
                }
            }
            string dir = Path.Combine(Root, prefix);
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories))
                {
                    string rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
                    rel = rel.Substring(0, rel.Length - ".json".Length);
                    if (!found.ContainsKey(rel))
                    {
                        Object o = As(Find(rel), typeof(T));
                        if (!(o is null))
                        {
                            found[rel] = o;
                        }
                    }
                }
            }
            var result = new List<T>();
            foreach (Object o in found.Values)
            {
                result.Add((T)o);
            }
            return result.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded and the operation is already done on return, unlike Unity, which
            // frees unreferenced assets over time.
            return new AsyncOperation { isDone = true };
        }

        static Object As(Object o, Type type)
        {
            if (o is null || o.destroyed)
            {
                return null;
            }
            if (type.IsInstanceOfType(o))
            {
                return o;
            }
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return null;
        }

        static Object Find(string path)
        {
            if (s_Registered.TryGetValue(path, out Object o) || s_Loaded.TryGetValue(path, out o))
            {
                return o;
            }
            string file = Path.Combine(Root, path + ".json");
            return File.Exists(file) ? LoadFile(path, file) : null;
        }

        static Object LoadFile(string path, string file)
        {
            JObject jo = JObject.Parse(File.ReadAllText(file));
            string typeName = (string)jo["$type"];
            jo.Remove("$type");
            Type type = FindType(typeName);
            if (type == null)
            {
                Debug.LogError("Resources: unknown $type '" + typeName + "' in " + file);
                return null;
            }
            Object obj = typeof(ScriptableObject).IsAssignableFrom(type)
                ? ScriptableObject.CreateInstance(type)
                : (Object)Activator.CreateInstance(type, true);
            obj.name = Path.GetFileName(path);
            s_Loaded[path] = obj;
            if (s_Serializer == null)
            {
                var settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };
                settings.Converters.Add(new ObjectRefConverter());
                s_Serializer = JsonSerializer.Create(settings);
            }
            using (JsonReader reader = jo.CreateReader())
            {
                s_Serializer.Populate(reader, obj);
            }
            return obj;
        }

        static Type FindType(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (!s_Types.TryGetValue(name, out Type found))
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types;
                    }
                    foreach (Type t in types)
                    {
                        if (t != null && (t.FullName == name || (found == null && t.Name == name)) && typeof(Object).IsAssignableFrom(t))
                        {
                            found = t;
                        }
                    }
                }
                s_Types[name] = found;
            }
            return found;
        }

        internal static void Reset()
        {
            foreach (Object o in s_Loaded.Values)
            {
                o.destroyed = true;
            }
            s_Loaded.Clear();
            s_Registered.Clear();
        }

        /// <summary>Data files fill the fields Unity would serialize (public or [SerializeField]).</summary>
        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return new List<MemberInfo>(Object.SerializedFields(objectType));
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }

        /// <summary>An engine object inside a data file is a Resources path string.</summary>
        sealed class ObjectRefConverter : JsonConverter
        {
            public override bool CanWrite
            {
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                string path = (string)reader.Value;
                Object o = Load(path, objectType);
                if (o is null)
                {
                    Debug.LogError("Resources: no " + objectType.Name + " at '" + path + "'");
                }
                return o;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
