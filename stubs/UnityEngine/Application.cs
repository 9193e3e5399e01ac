// Part of the stand-in for the Unity engine: Application, Time, Screen, Input, Debug, PlayerPrefs, JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11
    }

    public static class Application
    {
        internal static string dataPathValue;
        internal static string dataRoot;

        /// <summary>The project's Assets folder (the host may set another).</summary>
        public static string dataPath
        {
            get
            {
                if (dataPathValue == null) dataPathValue = DefaultDataPath();
                return dataPathValue;
            }
        }

        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string temporaryCachePath { get { return Folder("cache"); } }
        public static string consoleLogPath { get { return Path.Combine(DataRoot, "Player.log"); } }
        public static string productName { get; internal set; } = "GameCenter";
        public static string version { get; internal set; } = "1.0.0";
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Ends the host's loop (OnApplicationQuit is sent at the end of the frame).</summary>
        public static void Quit() { Engine.RequestQuit(); }

        internal static string DataRoot
        {
            get
            {
                if (dataRoot == null) dataRoot = Path.Combine(Path.GetTempPath(), "unity-standin");
                Directory.CreateDirectory(dataRoot);
                return dataRoot;
            }
        }

        private static string Folder(string name)
        {
            string p = Path.Combine(DataRoot, name);
            Directory.CreateDirectory(p);
            return p;
        }

        /// <summary>The nearest "src/Assets" above the program, else "Assets" beside it.</summary>
        private static string DefaultDataPath()
        {
            for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            {
                string candidate = Path.Combine(d.FullName, "src", "Assets");
                if (Directory.Exists(candidate)) return candidate;
            }
            return Path.Combine(AppContext.BaseDirectory, "Assets");
        }
    }

    public static class Time
    {
        internal static bool inFixedStep;
        private static float frameDelta;

        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; private set; }
        /// <summary>The host's clock: frames are stepped by the host, so real time is the stepped time.</summary>
        public static float realtimeSinceStartup { get { return time; } }

        internal static void Advance(float delta)
        {
            frameDelta = delta;
            time += delta;
        }

        internal static void Reset()
        {
            frameDelta = 0f;
            time = 0f;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        internal static int screenWidth = 1920;
        internal static int screenHeight = 1080;
        internal static Resolution monitor = new Resolution { width = 1920, height = 1080 };

        public static int width { get { return screenWidth; } }
        public static int height { get { return screenHeight; } }
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>The monitor's resolution.</summary>
        public static Resolution currentResolution { get { return monitor; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            screenWidth = width;
            screenHeight = height;
            fullScreen = fullscreen;
        }
    }

    public enum KeyCode
    {
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Joystick1Button0 = 350,
        Joystick1Button1 = 351,
        Joystick1Button2 = 352,
        Joystick1Button3 = 353,
        Joystick1Button4 = 354,
        Joystick1Button5 = 355
    }

    /// <summary>Input as the host sets it for the next frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static bool pendingMouseDown;
        private static bool mouseDown;
        internal static bool mouseHeld;
        internal static Vector3 mouse;

        public static bool anyKeyDown { get { return down.Count > 0 || mouseDown; } }
        public static Vector3 mousePosition { get { return mouse; } }
        public static bool multiTouchEnabled { get; set; } = true;

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }

        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        internal static void PressKey(KeyCode key) { pendingDown.Add(key); }
        internal static void SetAxis(string name, float value) { axes[name] = value; }

        internal static void SetMouse(Vector2 position, bool held)
        {
            mouse = new Vector3(position.x, position.y, 0f);
            if (held && !mouseHeld) pendingMouseDown = true;
            mouseHeld = held;
        }

        internal static void MousePressed() { pendingMouseDown = true; }

        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(pendingDown);
            pendingDown.Clear();
            mouseDown = pendingMouseDown;
            pendingMouseDown = false;
        }

        internal static void EndFrame()
        {
            down.Clear();
            mouseDown = false;
        }

        internal static void Reset()
        {
            pendingDown.Clear();
            down.Clear();
            axes.Clear();
            pendingMouseDown = mouseDown = mouseHeld = false;
            mouse = Vector3.zero;
            multiTouchEnabled = true;
        }
    }

    /// <summary>Logs to the console and appends to Application.consoleLogPath.</summary>
    public static class Debug
    {
        private static readonly object gate = new object();

        public static void Log(object message) { Write("", message, Console.Out); }
        public static void LogError(object message) { Write("Error: ", message, Console.Error); }

        private static void Write(string prefix, object message, TextWriter console)
        {
            string text = prefix + (message ?? "Null");
            lock (gate)
            {
                console.WriteLine(text);
                try { File.AppendAllText(Application.consoleLogPath, text + Environment.NewLine); }
                catch (IOException) { }
            }
        }
    }

    /// <summary>Preferences kept in PlayerPrefs.json under the data root, written on every change.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JToken> values;
        private static string loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.DataRoot, "PlayerPrefs.json"); } }

        private static Dictionary<string, JToken> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = new Dictionary<string, JToken>();
                    loadedFrom = path;
                    if (File.Exists(path))
                        foreach (KeyValuePair<string, JToken> kv in JObject.Parse(File.ReadAllText(path))) values[kv.Key] = kv.Value;
                }
                return values;
            }
        }

        private static void Set(string key, JToken value)
        {
            Values[key] = value;
            JObject o = new JObject();
            foreach (KeyValuePair<string, JToken> kv in values) o[kv.Key] = kv.Value;
            File.WriteAllText(FilePath, o.ToString());
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static int GetInt(string key)
        {
            return Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.Integer ? (int)v : 0;
        }

        public static float GetFloat(string key)
        {
            return Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.Float ? (float)v : 0f;
        }

        public static string GetString(string key)
        {
            return Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.String ? (string)v : "";
        }

        public static void SetInt(string key, int value) { Set(key, new JValue(value)); }
        public static void SetFloat(string key, float value) { Set(key, new JValue((double)value)); }
        public static void SetString(string key, string value) { Set(key, new JValue(value ?? "")); }

        internal static void Forget() { values = null; loadedFrom = null; }
    }

    /// <summary>Unity's JSON: public and [SerializeField] fields, no properties.</summary>
    public static class JsonUtility
    {
        private sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> list = new List<MemberInfo>();
                foreach (FieldInfo f in Serialization.SerializedFields(objectType)) list.Add(f);
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(object obj)
        {
            return obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }

    /// <summary>Java objects exist only on Android; on this Windows player they cannot be made.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal AndroidJavaObject()
        {
            throw new PlatformNotSupportedException("AndroidJavaObject is only available on Android");
        }

        public FieldType GetStatic<FieldType>(string fieldName) { throw new PlatformNotSupportedException(); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { throw new PlatformNotSupportedException(); }
        public void Call(string methodName, params object[] args) { throw new PlatformNotSupportedException(); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}
