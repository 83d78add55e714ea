// Stand-in for Unity's Time, Debug, PlayerPrefs, Application, Screen, Cursor and SystemInfo (UnityEngine): frame clock, console log, in-memory prefs.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        static float scaledDelta;
        internal static bool inFixedStep;
        public static float time { get; private set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
        /// <summary>
        /// Returns this frame's scaled delta unchanged; Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => scaledDelta;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Grows only by the steps handed to Advance, not by wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt; realtimeSinceStartup += dt;
            scaledDelta = dt * timeScale; time += scaledDelta;
        }
        internal static void Reset()
        {
            time = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = scaledDelta = 0f;
            frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f; inFixedStep = false;
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        [ThreadStatic] static bool inLog;
        public static void Log(object message) => Write(LogType.Log, message, "");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message, "");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message, Environment.StackTrace);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception == null ? "null" : $"{exception.GetType().Name}: {exception.Message}", exception?.ToString() ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", Environment.StackTrace); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, Environment.StackTrace); }
        public static void Assert(bool condition, object message, Object context) => Assert(condition, message);
        /// <summary>
        /// Draws nothing; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : type == LogType.Assert ? "Assert: " : "Error: ";
            Console.WriteLine(type == LogType.Exception ? prefix + stackTrace : prefix + text);
            if (inLog) return;
            inLog = true;
            try { Application.RaiseLog(text, stackTrace, type); }
            catch (Exception e) { Console.WriteLine("Exception in a log handler: " + e); }
            finally { inLog = false; }
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary and Save does nothing, so nothing outlasts the
        /// process; Unity stores them on disk.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void DeleteAll() => values.Clear();
        public static void Save() { }
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        static string tempRoot;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string dataPath => EngineStandIn.DataRoot;
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string persistentDataPath => TempDir("persistent");
        public static string temporaryCachePath => TempDir("cache");

        /// <summary>
        /// Only sets a flag; in a Unity player the application quits.
        /// </summary>
        public static void Quit() => EngineStandIn.QuitRequested = true;
        public static void CancelQuit() => EngineStandIn.QuitRequested = false;
        /// <summary>
        /// Only records the URL; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => EngineStandIn.OpenedUrls.Add(url);
        public static void LoadLevel(string name) => SceneManager.LoadScene(name);

        static string TempDir(string name)
        {
            // A fresh folder per process under the system temp path, deleted again by Reset;
            // Unity's persistentDataPath is one fixed folder kept between runs.
            tempRoot = tempRoot ?? Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId);
            var dir = Path.Combine(tempRoot, name);
            Directory.CreateDirectory(dir);
            return dir;
        }
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
        internal static void Reset()
        {
            if (tempRoot != null && Directory.Exists(tempRoot)) try { Directory.Delete(tempRoot, true); } catch (IOException) { }
            platform = RuntimePlatform.WindowsPlayer; version = "1.0"; targetFrameRate = -1; runInBackground = false;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            EngineStandIn.QuitRequested = false; EngineStandIn.OpenedUrls.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here; in Unity width and height are read-only and change through
        /// Screen.SetResolution.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        internal static void Reset() { width = 1280; height = 720; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        internal static void Reset() => visible = true;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed at 8192; Unity reports the device's memory in megabytes.
        /// </summary>
        public static int systemMemorySize => 8192;
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }
}
