using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

/// <summary>
/// Stores profiles as JSON files under Application.persistentDataPath:
/// Profiles/&lt;profileID&gt;/profile.json is the slot's current save, and every save is also kept
/// as Profiles/&lt;profileID&gt;/save_&lt;number&gt;_&lt;SaveType&gt;.json (number counting up); the
/// earlier saves are all of these but the newest. A folder (cloudFolder) stands in for the
/// platform's cloud and holds one copy, profile.json.
/// Every field of the profile's objects is saved, private ones too, and an object met twice is
/// written once and referenced after, so shared vehicles and missions stay shared. Game assets
/// (ScriptableObjects) are saved by name and found again on load among the assets GameController
/// refers to (or in Resources); scene objects are left out.
/// </summary>
public class Profiles
{
    public enum SaveType
    {
        USERSAVE,
        AUTOSAVE
    }

    const string currentSaveName = "profile";
    const string previousSavePrefix = "save_";
    /// <summary>
    /// The oldest saves beyond this count are deleted.
    /// </summary>
    const int maxSavesKept = 100;

    /// <summary>
    /// Folder standing in for the platform's cloud; null means persistentDataPath/Cloud.
    /// </summary>
    public static string cloudFolder;

    static Profiles instance;

    public static Profiles GetInstance()
    {
        if (instance == null)
        {
            instance = new Profiles();
        }
        return instance;
    }

    static string SlotFolder(string slotId)
    {
        return Path.Combine(Application.persistentDataPath, "Profiles", slotId);
    }

    static string CloudFolder()
    {
        return cloudFolder != null ? cloudFolder : Path.Combine(Application.persistentDataPath, "Cloud");
    }

    /// <summary>
    /// Counts the save in lastSaveID, then writes the slot's current save and a numbered copy.
    /// </summary>
    public void SaveProfile(Profile profile, SaveType saveType = SaveType.AUTOSAVE)
    {
        profile.lastSaveID++;
        string json = Serialize(profile);
        string folder = SlotFolder(profile.profileID);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, currentSaveName + ".json"), json);

        List<string> saves = GetSaveNames(profile.profileID);
        int number = saves.Count > 0 ? SaveNumber(saves[saves.Count - 1]) + 1 : 1;
        File.WriteAllText(Path.Combine(folder, previousSavePrefix + number.ToString("D6") + "_" + saveType + ".json"), json);
        for (int i = 0; i + maxSavesKept <= saves.Count; i++)
        {
            File.Delete(Path.Combine(folder, saves[i] + ".json"));
        }
    }

    /// <summary>
    /// Loads the save fileName ("profile" for the current one) of slot slotId, or the cloud copy;
    /// null when it is missing or cannot be read.
    /// </summary>
    public Profile LoadProfile(string slotId, string fileName, bool fromCloud = false)
    {
        string path = Path.Combine(fromCloud ? CloudFolder() : SlotFolder(slotId), fileName + ".json");
        if (!File.Exists(path))
        {
            return null;
        }
        try
        {
            return JsonConvert.DeserializeObject<Profile>(File.ReadAllText(path), Settings());
        }
        catch (Exception e)
        {
            Debug.LogError("Profile " + path + " could not be loaded: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// The current save of the profile with this id.
    /// </summary>
    public Profile GetProfileByID(string id)
    {
        return LoadProfile(id, currentSaveName);
    }

    /// <summary>
    /// Names of the slot's earlier saves for LoadProfile, oldest first.
    /// </summary>
    public List<string> GetPreviousList(string slotId)
    {
        List<string> saves = GetSaveNames(slotId);
        if (saves.Count > 0)
        {
            saves.RemoveAt(saves.Count - 1);
        }
        return saves;
    }

    /// <summary>
    /// Deletes the active slot (PlayerPrefs "SlotId") with all its saves and forgets it.
    /// </summary>
    public static void DeleteProfile()
    {
        if (!PlayerPrefs.HasKey("SlotId"))
        {
            return;
        }
        string folder = SlotFolder(PlayerPrefs.GetString("SlotId"));
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
        PlayerPrefs.DeleteKey("SlotId");
    }

    public void SaveProfileToCloud(Profile profile)
    {
        Directory.CreateDirectory(CloudFolder());
        File.WriteAllText(Path.Combine(CloudFolder(), currentSaveName + ".json"), Serialize(profile));
    }

    /// <summary>
    /// Loads the cloud copy and saves it as its slot's current save; null when the cloud has none.
    /// </summary>
    public Profile LoadProfileCloud()
    {
        Profile profile = LoadProfile(null, currentSaveName, true);
        if (profile != null)
        {
            SaveProfile(profile, SaveType.AUTOSAVE);
        }
        return profile;
    }

    /// <summary>
    /// Names of all numbered saves of the slot, oldest first.
    /// </summary>
    static List<string> GetSaveNames(string slotId)
    {
        List<string> names = new List<string>();
        string folder = SlotFolder(slotId);
        if (Directory.Exists(folder))
        {
            foreach (string file in Directory.GetFiles(folder, previousSavePrefix + "*.json"))
            {
                names.Add(Path.GetFileNameWithoutExtension(file));
            }
        }
        names.Sort(string.CompareOrdinal);
        return names;
    }

    static int SaveNumber(string saveName)
    {
        return int.Parse(saveName.Substring(previousSavePrefix.Length, 6));
    }

    static string Serialize(Profile profile)
    {
        return JsonConvert.SerializeObject(profile, Formatting.Indented, Settings());
    }

    static readonly FieldsResolver fieldsResolver = new FieldsResolver();

    static JsonSerializerSettings Settings()
    {
        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.ContractResolver = fieldsResolver;
        settings.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
        settings.TypeNameHandling = TypeNameHandling.Auto;
        settings.SerializationBinder = new GameTypesBinder();
        settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
        settings.ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
        settings.Converters.Add(new AssetConverter());
        return settings;
    }

    /// <summary>
    /// Scene objects: components and GameObjects (ScriptableObjects are assets).
    /// </summary>
    static bool IsSceneObject(Type type)
    {
        if (type.IsArray)
        {
            return IsSceneObject(type.GetElementType());
        }
        if (type.IsGenericType)
        {
            foreach (Type argument in type.GetGenericArguments())
            {
                if (IsSceneObject(argument))
                {
                    return true;
                }
            }
        }
        return typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type);
    }

    /// <summary>
    /// Saves every instance field, public or not, down the base classes; not readonly,
    /// [NonSerialized], event/delegate or scene-object fields.
    /// </summary>
    class FieldsResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            List<JsonProperty> properties = new List<JsonProperty>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType) || IsSceneObject(field.FieldType))
                    {
                        continue;
                    }
                    JsonProperty property = CreateProperty(field, memberSerialization);
                    property.Readable = true;
                    property.Writable = true;
                    if (properties.Exists(p => p.PropertyName == property.PropertyName))
                    {
                        property.PropertyName = t.Name + "." + field.Name;
                    }
                    properties.Add(property);
                }
            }
            return properties;
        }
    }

    /// <summary>
    /// Type names in a save may only name the game's own types.
    /// </summary>
    class GameTypesBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = base.BindToType(assemblyName, typeName);
            if (type.Assembly != typeof(Profile).Assembly)
            {
                throw new JsonSerializationException("Type not allowed in a save: " + typeName);
            }
            return type;
        }
    }

    /// <summary>
    /// Writes a game asset as its name; on load finds the asset of that name and type among the
    /// assets reachable from GameController and PerksManager, else in Resources.
    /// </summary>
    class AssetConverter : JsonConverter
    {
        List<ScriptableObject> assets;

        public override bool CanConvert(Type objectType)
        {
            return typeof(ScriptableObject).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((ScriptableObject)value).name);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            string assetName = (string)reader.Value;
            if (assets == null)
            {
                assets = new List<ScriptableObject>();
                Collect(GameController.Instance);
                Collect(Jalnovio.Singleton<PerksManager>.Instance);
            }
            ScriptableObject asset = Find(assets, assetName, objectType);
            if (asset == null)
            {
                asset = Find(new List<ScriptableObject>(Resources.LoadAll<ScriptableObject>("")), assetName, objectType);
            }
            if (asset == null)
            {
                Debug.LogError("Profile asset not found: " + objectType.Name + " " + assetName);
            }
            return asset;
        }

        static ScriptableObject Find(List<ScriptableObject> list, string assetName, Type objectType)
        {
            return list.Find(a => a.name == assetName && objectType.IsInstanceOfType(a));
        }

        /// <summary>
        /// Adds the ScriptableObjects held by the fields the game declares on source (also in lists
        /// and arrays), and theirs in turn.
        /// </summary>
        void Collect(object source)
        {
            if (source == null)
            {
                return;
            }
            for (Type t = source.GetType(); t.Assembly == typeof(Profile).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(source);
                    if (value is IList && !(value is string))
                    {
                        foreach (object element in (IList)value)
                        {
                            Add(element as ScriptableObject);
                        }
                    }
                    else
                    {
                        Add(value as ScriptableObject);
                    }
                }
            }
        }

        void Add(ScriptableObject asset)
        {
            if (asset != null && !assets.Contains(asset))
            {
                assets.Add(asset);
                Collect(asset);
            }
        }
    }
}
