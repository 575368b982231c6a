// Stand-in for the Unity engine (UnityEngine): the host is not rebuilt here. These are the members the
// game calls, doing their work headless; the frame loop that drives them is Host (Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        /// <summary>
        /// Destroy does nothing in this stub, unlike Unity, which removes the object and its
        /// components.
        /// </summary>
        public static void Destroy(Object obj) { }
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal WWW waitingOn;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { routine = routine };
            // Unity runs a coroutine up to its first yield at once.
            if (Host.Step(c)) Host.coroutines.Add(c);
            return c;
        }
    }

    public class GameObject : Object
    {
        List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(string className)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
            if (type == null) throw new ArgumentException("No component class " + className);
            return AddComponent(type);
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            c.name = name;
            _components.Add(c);
            if (c is MonoBehaviour mb) Host.Add(mb);
            return c;
        }

        public Component GetComponent(Type type)
        {
            return _components.FirstOrDefault(type.IsInstanceOfType);
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f); } }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
        {
            return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        }
        public float xMin { get { return x; } set { width += x - value; x = value; } }
        public float yMin { get { return y; } set { height += y - value; y = value; } }
        public float xMax { get { return x + width; } set { width = value - x; } }
        public float yMax { get { return y + height; } set { height = value - y; } }
        public bool Contains(Vector2 p)
        {
            return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        }
        public override string ToString() { return "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")"; }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
    }

    public static class Random
    {
        static System.Random _rng = new System.Random();
        public static int Range(int min, int max) { return max <= min ? min : _rng.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)_rng.NextDouble() * (max - min); }
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float timeScale = 1;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public enum KeyCode
    {
        None, Return, KeypadEnter, Escape, Backspace, Space, UpArrow, DownArrow, LeftArrow, RightArrow,
        X, U, LeftShift, RightShift
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        /// <summary>
        /// GetKey and GetKeyDown read the same set here, while Unity reports GetKeyDown only on the
        /// frame a key is first pressed and GetKey for as long as it stays held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return down.Contains(key); }
        public static bool anyKey { get { return down.Count > 0; } }
        /// <summary>
        /// Every axis always reads 0 in this stub, unlike Unity, which reports the current axis
        /// input.
        /// </summary>
        public static float GetAxisRaw(string axis) { return 0; }
    }

    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor
    }

    public static class Application
    {
        /// <summary>
        /// The platform comes from TD_PLATFORM, defaulting to LinuxPlayer, instead of from the
        /// running device as in Unity; a value that is not a RuntimePlatform name throws when the
        /// class is first used.
        /// </summary>
        public static RuntimePlatform platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform),
            Environment.GetEnvironmentVariable("TD_PLATFORM") ?? "LinuxPlayer");
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }
        /// <summary>
        /// No browser opens in this stub: the URL is only printed, where Unity hands it to the
        /// system to open.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
        public static void Quit() { Host.quit = true; }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        public static bool fullScreen;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// deviceModel is fixed text built from the platform, not the model Unity reads from the
        /// device.
        /// </summary>
        public static string deviceModel { get { return "Headless player (" + Application.platform + ")"; } }
    }

    /// <summary>Kept in a JSON file (TD_PREFS); every change is written through.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;
        static string _path;

        static Dictionary<string, object> Values
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("TD_PREFS") ?? "playerprefs.json";
                if (_values == null || path != _path)
                {
                    _path = path;
                    _values = new Dictionary<string, object>();
                    if (File.Exists(path))
                    {
                        foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(path)).RootElement.EnumerateObject())
                        {
                            JsonElement v = p.Value;
                            _values[p.Name] = v.ValueKind == JsonValueKind.String ? v.GetString()
                                : v.TryGetInt32(out int i) ? (object)i : (float)v.GetDouble();
                        }
                    }
                }
                return _values;
            }
        }

        static void Set(string key, object value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { return !Values.TryGetValue(key, out object v) ? defaultValue : v is float f ? f : v is int i ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void Save() { string json = JsonSerializer.Serialize(Values); File.WriteAllText(_path, json); }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class AudioClip : Object
    {
    }

    public static class Resources
    {
        public static string folder { get { return Environment.GetEnvironmentVariable("TD_RESOURCES") ?? "Resources"; } }

        /// <summary>Text files load as TextAsset; art and sounds are missing and load as null.</summary>
        public static Object Load(string path)
        {
            foreach (string ext in new[] { ".json", ".txt" })
            {
                string file = Path.Combine(folder, path + ext);
                if (File.Exists(file)) return new TextAsset { name = path, text = File.ReadAllText(file) };
            }
            return null;
        }

        public static void UnloadAsset(Object asset) { }
    }

    /// <summary>No sound device: a source plays its clip as silence.</summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Pause or Stop, even for a clip that does not loop, while in
        /// Unity it turns false when the clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip, float volume) { }
    }

    public class AudioListener : Component
    {
        public static float volume = 1;
        public static bool pause;
    }

    // Renderer stand-ins: nothing is drawn, so a capture is an empty image.
    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { }
    }

    public enum TextureFormat { RGB24, ARGB32 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public byte[] EncodeToPNG() { return new byte[0]; }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public void Render() { }
    }

    /// <summary>A real HTTP GET. TD_WWW_BASE, when set, takes the place of the scheme and host of
    /// every URL, so the code's fixed hosts reach a server on this machine.</summary>
    public class WWW
    {
        static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        internal System.Threading.Tasks.Task task;
        public string text = string.Empty;
        public string error;

        public WWW(string url)
        {
            string baseUrl = Environment.GetEnvironmentVariable("TD_WWW_BASE");
            if (!string.IsNullOrEmpty(baseUrl))
            {
                Uri u = new Uri(url);
                url = baseUrl.TrimEnd('/') + u.PathAndQuery;
            }
            task = Fetch(url);
        }

        async System.Threading.Tasks.Task Fetch(string url)
        {
            try
            {
                HttpResponseMessage r = await _client.GetAsync(url);
                text = await r.Content.ReadAsStringAsync();
                if (!r.IsSuccessStatusCode) error = ((int)r.StatusCode) + " " + r.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public bool isDone { get { return task.IsCompleted; } }
    }

    public enum TouchScreenKeyboardType { Default }

    /// <summary>The on-screen keyboard: the player's "type" command finishes the open one.</summary>
    public class TouchScreenKeyboard
    {
        public static TouchScreenKeyboard current;
        public string text;
        public bool done;

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type = TouchScreenKeyboardType.Default)
        {
            current = new TouchScreenKeyboard { text = text };
            Console.WriteLine("Keyboard open: " + text);
            return current;
        }
    }
}
