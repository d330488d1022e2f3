// Stand-in for the rest of UnityEngine the game calls: Time, Debug, Application, Screen, Cursor, PlayerPrefs, Input, Resources, attributes, Camera, Animator, colliders, textures.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now, unscaledNow;
        static float scale = 1;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time => (float)now;
        public static float unscaledTime => (float)unscaledNow;
        public static int frameCount { get; internal set; }
        public static float timeScale { get => scale; set => scale = Math.Max(0, value); }
        internal static void Reset() { now = unscaledNow = 0; deltaTime = unscaledDeltaTime = 0; frameCount = 0; scale = 1; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log, "");
        public static void LogWarning(object message) => Write(message, LogType.Warning, "");
        public static void LogError(object message) => Write(message, LogType.Error, Environment.StackTrace);
        public static void LogException(Exception exception) => Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? "");

        static void Write(object message, LogType type, string stackTrace)
        {
            var text = message?.ToString() ?? "Null";
            if (StandIn.ConsoleLog)
            {
                if (type == LogType.Log) Console.WriteLine(text);
                else Console.Error.WriteLine($"[{type}] {text}" + (type == LogType.Exception ? "\n" + stackTrace : ""));
            }
            Application.Raise(text, stackTrace, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
        internal static void ResetLog() => logMessageReceived = null;

        public static string persistentDataPath { get { Directory.CreateDirectory(StandIn.PersistentDataPath); return StandIn.PersistentDataPath; } }
        public static string version => StandIn.Version;
        /// <summary>
        /// This only sets a flag. Unity's player shuts down on this call.
        /// </summary>
        public static void Quit() => StandIn.QuitRequested = true;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    /// <summary>
    /// Values live only in memory for the process. Unity's PlayerPrefs are written to persistent
    /// storage and survive a restart.
    /// </summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public static float GetFloat(string key) => GetFloat(key, 0);
        public static float GetFloat(string key, float defaultValue) => floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => floats[key] = value;
        public static void DeleteAll() => floats.Clear();
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    public static class Input
    {
        internal class Control { public bool held, pressed, released, down, up; }
        internal static readonly Dictionary<string, Control> buttons = new Dictionary<string, Control>();
        internal static readonly Dictionary<KeyCode, Control> keys = new Dictionary<KeyCode, Control>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        internal static void Set<K>(Dictionary<K, Control> map, K id, bool held)
        {
            if (!map.TryGetValue(id, out var c)) map[id] = c = new Control();
            if (c.held == held) return;
            c.held = held;
            if (held) c.pressed = true; else c.released = true;
        }
        internal static void NextFrame()
        {
            foreach (var c in buttons.Values) Latch(c);
            foreach (var c in keys.Values) Latch(c);
        }
        static void Latch(Control c) { c.down = c.pressed; c.up = c.released; c.pressed = c.released = false; }
        static Control Get<K>(Dictionary<K, Control> map, K id) => map.TryGetValue(id, out var c) ? c : new Control();

        /// <summary>
        /// An unknown axis or button name gives 0 or false here. Unity throws an ArgumentException
        /// for names not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;
        /// <summary>
        /// This returns the same value as GetAxis. Unity's GetAxis applies smoothing from the axis
        /// settings, while GetAxisRaw does not.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static bool GetButtonDown(string buttonName) => Get(buttons, buttonName).down;
        public static bool GetButtonUp(string buttonName) => Get(buttons, buttonName).up;
        public static bool GetKeyDown(KeyCode key) => Get(keys, key).down;
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static Object Load(string path) => assets.TryGetValue(path, out var o) ? o : null;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute { public readonly string menuItem; public ContextMenu(string itemName) { menuItem = itemName; } }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float aspect = 16f / 9f;
        public int pixelWidth = 1920, pixelHeight = 1080;

        public static Camera main
        {
            get
            {
                foreach (var c in Engine.Live(false))
                    if (c is Camera cam && cam.enabled && cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }
        /// <summary>
        /// This assumes an orthographic camera with no rotation. Unity uses the camera's full
        /// projection and transform, including perspective.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var d = position - transform.position;
            return new Vector3(0.5f + d.x / (2 * orthographicSize * aspect), 0.5f + d.y / (2 * orthographicSize), d.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public struct AnimatorStateInfo
    {
        public int fullPathHash;
        public float normalizedTime;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        AnimatorStateInfo state;

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name) h = (h ^ ch) * 16777619;
            return (int)h;
        }
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;
        /// <summary>
        /// This only records the hash and the time, and it ignores the layer. normalizedTime never
        /// advances here, while Unity plays the state and moves its time forward.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0) => state = new AnimatorStateInfo { fullPathHash = stateNameHash, normalizedTime = normalizedTime };
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;
    }

    public class Collider2D : Behaviour { }
    public class BoxCollider2D : Collider2D { }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored here. Unity's sprite uses them for the texture area it
        /// shows and its pivot point.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture?.name ?? "" };
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }
}
