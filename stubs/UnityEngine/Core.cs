// Stand-in for Unity's Time, Debug, Application, PlayerPrefs, Screen, Cursor, QualitySettings, Resources
// and the inspector attributes: written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; deltaTime = dt * timeScale;
            // realtimeSinceStartup grows by each frame's step here, not by wall-clock time as in
            // Unity.
            time += deltaTime; unscaledTime += dt; realtimeSinceStartup += dt; frameCount++;
        }
        internal static void Reset() { time = unscaledTime = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0f; timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0; }
    }

    public static class Debug
    {
        static void Write(string kind, object m)
        {
            var line = kind + m;
            Host.Log.Add(line);
            if (Host.EchoLog) Console.WriteLine(line);
        }
        public static void Log(object m) => Write("", m);
        public static void LogWarning(object m) => Write("Warning: ", m);
        public static void LogError(object m) => Write("Error: ", m);
        public static void LogException(Exception e) => Write("Exception: ", e);
        /// <summary>
        /// Draws nothing; Unity shows the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color color = default, float duration = 0f) { }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                // The folder comes from GAME_DATA_DIR, or else a game-data folder under the system
                // temp path, not Unity's per-product folder.
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static bool QuitRequested { get; private set; }
        public static string LastOpenedURL { get; private set; }
        public static void Quit() { QuitRequested = true; Host.Quit(); }
        /// <summary>
        /// Only records the URL; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => LastOpenedURL = url;
        internal static void Reset() { QuitRequested = false; LastOpenedURL = null; targetFrameRate = -1; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, JsonElement>();
                    if (File.Exists(FilePath))
                        try { values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)); } catch (JsonException) { }
                }
                return values;
            }
        }
        /// <summary>
        /// Every set writes the whole JSON file at once, where Unity writes its prefs on Save or on
        /// quit.
        /// </summary>
        static void Put(string key, object v) { Values[key] = JsonSerializer.SerializeToElement(v); Save(); }
        public static void SetString(string key, string v) => Put(key, v);
        public static string GetString(string key, string def = "") => Values.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : def;
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        internal static void Reset() { values = null; Application.Reset(); }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// Takes effect at once, where Unity applies a resolution change when the current frame
        /// ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }
    public enum CursorLockMode { None, Locked }
    public enum CursorMode { ForceSoftware }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) { }
    }
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Host.Assets.TryGetValue(path, out var asset) ? asset as T : null;
        public static T[] LoadAll<T>(string path) where T : Object => Host.Assets.Where(a => a.Key.StartsWith(path + "/")).Select(a => a.Value).OfType<T>().ToArray();
        /// <summary>
        /// The operation is already finished when it returns, where Unity unloads in the
        /// background.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } }
}
