// Stand-in for the Unity engine: the log, the application's settings and paths, PlayerPrefs kept in
// a file, cameras (pose, field of view and culling mask; nothing is rendered) and the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        private static readonly object Gate = new object();

        private static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            lock (Gate)
            {
                Console.Out.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
                Console.Out.Flush();
            }
            // Only exceptions pass a stack trace on to logMessageReceived, and every other log
            // type gets an empty one, while Unity can also give one for logs, warnings and errors.
            Application.Log(text, type == LogType.Exception && message is Exception e ? e.StackTrace ?? "" : "", type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    }

    public static class Application
    {
        private static string streamingAssets;

        /// <summary>
        /// Set by the start, as the player's settings would.
        /// </summary>
        public static string version { get; set; } = "1.0.0";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = "Tours";
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying => true;

        /// <summary>
        /// The project's 001_App/StreamingAssets, found from the working folder or the program's
        /// folder upwards.
        /// </summary>
        public static string streamingAssetsPath
        {
            get
            {
                if (streamingAssets != null) return streamingAssets;
                foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                {
                    for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    {
                        var candidate = Path.Combine(dir.FullName, "001_App", "StreamingAssets");
                        if (Directory.Exists(candidate)) return streamingAssets = candidate;
                    }
                }
                return streamingAssets = Path.Combine(Directory.GetCurrentDirectory(), "001_App", "StreamingAssets");
            }
        }

        /// <summary>
        /// The folder the program runs from.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static string persistentDataPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "unity3d", companyName, productName);

        public static event Action quitting;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        public static void Quit()
        {
            EngineLoop.ApplicationQuit();
            PlayerPrefs.Save();
            quitting?.Invoke();
            EngineLoop.QuitRequested = true;
        }

        /// <summary>
        /// There is no browser here: the address is written to the log.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"Application.OpenURL: {url}");
    }

    /// <summary>
    /// Kept in memory and written to a JSON file under the user's config folder on Save and quit.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values != null) return values;
                values = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        private static void Set<T>(string key, T value) => Values[key] = JsonSerializer.SerializeToElement(value);

        private static T Get<T>(string key, T defaultValue, JsonValueKind kind) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == kind ? v.Deserialize<T>() : defaultValue;

        public static void SetString(string key, string value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue, JsonValueKind.String);
        public static void SetInt(string key, int value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
        public static void SetFloat(string key, float value) => Set(key, value);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue, JsonValueKind.Number);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            if (values == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private float m_Near = 0.3f;

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// The enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                {
                    if (c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        /// <summary>
        /// A ray from the near plane through the screen point (pixels, origin at the bottom left).
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var tan = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            var x = (2f * position.x / Screen.width - 1f) * tan * aspect;
            var y = (2f * position.y / Screen.height - 1f) * tan;
            var local = new Vector3(x, y, 1f);
            var direction = transform.rotation * local;
            return new Ray(transform.position + direction * m_Near, direction);
        }

    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>
        /// The name is fixed in this stub, whereas Unity gives the name of the scene that is
        /// actually active.
        /// </summary>
        public string name => "Main";
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
