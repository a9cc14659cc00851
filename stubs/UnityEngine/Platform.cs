// Stand-in for Unity's platform services: time, logging, the application, the screen, PlayerPrefs,
// JsonUtility and WWW. Only the members the game's scripts (and the host) use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>True, as in a development build, unless the host sets it.</summary>
        public static bool isDebugBuild { get; set; } = true;
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogError(object message) { Write(message, LogType.Error); }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.RaiseLog(text, type);
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, Android = 11, IPhonePlayer = 8 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string text, LogType type) { logMessageReceived?.Invoke(text, "", type); }

        /// <summary>Android, the game's target.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static string version { get; set; } = "1.0";
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin");

        /// <summary>The URLs opened, in order: a device would open them in its browser.</summary>
        public static readonly List<string> openedURLs = new List<string>();
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
            openedURLs.Add(url);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 320;
    }

    /// <summary>Keeps its values in a file under Application.persistentDataPath, written at every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = value.ToString(); Save(); }
        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
        }
    }

    /// <summary>
    /// A GET of an http, https or file URL, done in the background. WWW.redirects maps a URL prefix
    /// to another; it starts from the environment variable WWW_REDIRECT ("from=to", ';' between
    /// pairs), so that the game's servers can be pointed at stand-ins on this machine.
    /// </summary>
    public class WWW : IDisposable
    {
        public static readonly Dictionary<string, string> redirects = (Environment.GetEnvironmentVariable("WWW_REDIRECT") ?? "")
            .Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).Where(p => p.Length == 2)
            .ToDictionary(p => p[0], p => p[1]);
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly Task task;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        public string url { get; private set; }
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return task.IsCompleted; } }
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }

        public WWW(string url)
        {
            foreach (var r in redirects)
                if (url.StartsWith(r.Key)) { url = r.Value + url.Substring(r.Key.Length); break; }
            this.url = url;
            task = Task.Run(async () =>
            {
                try
                {
                    var uri = new Uri(url);
                    bytes = uri.IsFile ? File.ReadAllBytes(uri.LocalPath) : await client.GetByteArrayAsync(uri, cancel.Token);
                }
                catch (Exception e) { error = e.Message; }
            });
        }

        /// <summary>Aborts a download still under way, as Unity's does.</summary>
        public void Dispose() { cancel.Cancel(); }
    }
}
