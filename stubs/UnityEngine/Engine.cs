// Stand-in for Unity: logging, Player Settings, resources, JSON and PlayerPrefs.
using System.Text.Json;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Debug
    {
        // The console shows Unity's rich-text colour tags as plain text.
        public static void Log(object message) => Console.WriteLine(Regex.Replace(message?.ToString() ?? "", "</?color[^>]*>", ""));
    }

    public static class Application
    {
        public static string version { get; set; } = "1.0";
        public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    // Loads from the Resources folder beside the program, with any file extension, as Unity does.
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string[] files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*");
            return files.Length == 0 ? null : new TextAsset(File.ReadAllText(files[0])) as T;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new() { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
    }

    // Kept in a file under persistentDataPath, so values last into a later run.
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Read() => File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new();

        public static string GetString(string key) => Read().GetValueOrDefault(key, "");

        public static void SetString(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}
