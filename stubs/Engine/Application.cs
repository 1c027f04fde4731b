// Stand-in for the Unity engine: Application, Screen, Handheld, Caching, Resources, Debug, JsonUtility and SceneManager.
using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Answers engine queries with fixed values, unlike Unity, which reports the device and loads
    /// assets: the screen is always 1080 by 1920, reachability is always local area network, and
    /// Resources.LoadAll always returns an empty array. OpenURL and PlayFullScreenMovie only print
    /// a line, and Vibrate does nothing.
    /// </summary>
    public static class Application
    {
        public static void OpenURL(string url) => Engine.Line("[openurl] " + url);
        public static string loadedLevelName => Engine.ActiveScene;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string temporaryCachePath
        {
            get { var p = Path.Combine(PlayerPrefs.Folder, "cache"); Directory.CreateDirectory(p); return p; }
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3 }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Engine.Line("[movie] " + path);
            return true;
        }
        public static void Vibrate() { }
    }

    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
    public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

    // Bundles loaded with a version are kept in <PLAYER_DATA>/bundles, one file per url and version.
    public static class Caching
    {
        internal static string Folder => Path.Combine(PlayerPrefs.Folder, "bundles");
        public static bool ready => true;
        public static bool CleanCache()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            return true;
        }
    }

    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Line("[log] " + (message?.ToString() ?? "Null"));
        public static void LogError(object message) => Engine.Line("[error] " + (message?.ToString() ?? "Null"));
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };
        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene };
        public static void LoadScene(string sceneName) => Host.LoadScene(sceneName);
    }
}
