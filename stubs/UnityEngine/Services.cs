// Stand-in for the Unity engine: Time, Input, Application, Screen, PlayerPrefs, Resources, Debug.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Static services that read what the host sets. Input turns keys queued by Press into the set
    /// seen for one frame at BeginFrame. PlayerPrefs loads a tab-separated file lazily and rewrites
    /// it on every change. Resources reads text files from a host folder before falling back to
    /// registered assets.
    /// </summary>
    public static class Time
    {
        internal const float Step = 1f / 30f;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; }
        public static float timeScale { get; set; }

        internal static void Reset() { time = 0; deltaTime = 0; fixedDeltaTime = 0.02f; timeScale = 1; }
    }

    public enum KeyCode
    {
        A = 97, D = 100, E = 101, F = 102, I = 105, S = 115, U = 117, W = 119,
        Escape = 27, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftControl = 306, LeftAlt = 308,
    }

    /// What the host fed for the current frame.
    public static class Input
    {
        static readonly HashSet<string> pending = new HashSet<string>();
        static HashSet<string> keys = new HashSet<string>();
        static bool wasHeld, down, up;

        internal static void Reset() { pending.Clear(); keys = new HashSet<string>(); wasHeld = down = up = false; }

        internal static void Press(string name) { pending.Add(Key(name)); }

        /// Computes this frame's mouse edges and takes the keys pressed for it.
        internal static void BeginFrame()
        {
            down = Host.mouseHeld && !wasHeld;
            up = !Host.mouseHeld && wasHeld;
            wasHeld = Host.mouseHeld;
            keys = new HashSet<string>(pending);
            pending.Clear();
        }

        static string Key(string name) { return name.Replace(" ", "").ToLowerInvariant(); }

        public static Vector3 mousePosition { get { return Host.mousePosition; } }
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }

        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }

        /// <summary>
        /// A key counts only in the frame after it was pressed, since BeginFrame replaces the set
        /// each frame. Unity's GetKey stays true while the key is held, and GetKeyDown below is the
        /// same test as this one.
        /// </summary>
        public static bool GetKey(KeyCode key) { return keys.Contains(Key(key.ToString())); }
        public static bool GetKeyDown(KeyCode key) { return GetKey(key); }
        public static bool GetKeyDown(string name) { return keys.Contains(Key(name)); }

        public static bool GetButtonDown(string button)
        {
            if (button == "Fire1") return down;
            if (button == "Fire2") return keys.Contains(Key(Host.fire2Key));
            throw new ArgumentException("Input Button " + button + " is not setup.");
        }

        public static float GetAxis(string axis)
        {
            // Only the arrow keys are read, giving -1, 0 or 1 at once, whereas Unity's default
            // axes also take A/D and W/S and ease towards their value.
            if (axis == "Horizontal") return Held(KeyCode.RightArrow) - Held(KeyCode.LeftArrow);
            if (axis == "Vertical") return Held(KeyCode.UpArrow) - Held(KeyCode.DownArrow);
            throw new ArgumentException("Input Axis " + axis + " is not setup.");
        }

        static float Held(KeyCode k) { return GetKey(k) ? 1 : 0; }
    }

    public static class Application
    {
        public static bool isEditor { get { return Host.isEditor; } }
        public static bool isPlaying { get { return true; } }
        public static bool isLoadingLevel { get { return Engine.loadingLevel; } }
        public static int loadedLevel { get { return Engine.loadedLevel; } }
        public static string loadedLevelName { get { return Engine.loadedLevelName; } }
        public static string persistentDataPath { get { Directory.CreateDirectory(Host.dataPath); return Host.dataPath; } }
        public static int targetFrameRate { get; set; }

        public static void LoadLevel(string name) { Engine.RequestLoad(name); }
        public static void OpenURL(string url) { Engine.Print("open: " + url); }
        public static void Quit() { Host.quitRequested = true; }
    }

    public static class Screen
    {
        public static int width { get { return Host.screenWidth; } }
        public static int height { get { return Host.screenHeight; } }
        public static bool showCursor { get; set; }
    }

    /// Kept in PlayerPrefs.txt in Application.persistentDataPath, one escaped `key TAB type TAB value` a line.
    public static class PlayerPrefs
    {
        static Dictionary<string, KeyValuePair<string, string>> prefs;

        internal static void Reset() { prefs = null; }

        static string FilePath { get { return Path.Combine(Host.dataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, KeyValuePair<string, string>> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, KeyValuePair<string, string>>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] p = line.Split('\t');
                        if (p.Length == 3) prefs[Unescape(p[0])] = new KeyValuePair<string, string>(p[1], Unescape(p[2]));
                    }
                return prefs;
            }
        }

        static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kv in Prefs) sb.Append(Escape(kv.Key)).Append('\t').Append(kv.Value.Key).Append('\t').Append(Escape(kv.Value.Value)).Append('\n');
            Directory.CreateDirectory(Host.dataPath);
            File.WriteAllText(FilePath, sb.ToString());
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            KeyValuePair<string, string> v;
            return Prefs.TryGetValue(key, out v) && v.Key == "int" ? int.Parse(v.Value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            KeyValuePair<string, string> v;
            return Prefs.TryGetValue(key, out v) && v.Key == "string" ? v.Value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Prefs[key] = new KeyValuePair<string, string>("int", value.ToString(CultureInfo.InvariantCulture));
            Save();
        }

        public static void SetString(string key, string value)
        {
            Prefs[key] = new KeyValuePair<string, string>("string", value ?? "");
            Save();
        }

        public static void DeleteAll()
        {
            Prefs.Clear();
            Save();
        }
    }

    public static class Resources
    {
        /// A text file under Host.resourcesFolder named path + any extension, else an asset the host registered under path.
        public static Object Load(string path)
        {
            string dir = Path.Combine(Host.resourcesFolder, Path.GetDirectoryName(path) ?? "");
            string name = Path.GetFileName(path);
            if (name.Length > 0 && Directory.Exists(dir))
                foreach (string file in Directory.GetFiles(dir))
                    if (Path.GetFileNameWithoutExtension(file) == name)
                    {
                        // Any matching file becomes a TextAsset whatever its extension, whereas
                        // Unity would load an image or a sound as its own asset type.
                        TextAsset t = new TextAsset(File.ReadAllText(file));
                        t.name = name;
                        return t;
                    }
            Object asset;
            return Engine.assets.TryGetValue(path, out asset) ? asset : null;
        }

        public static void UnloadUnusedAssets() { }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Print(Text(message)); }
        public static void LogWarning(object message) { Engine.Print("warning: " + Text(message)); }
        public static void LogError(object message) { Engine.Print("error: " + Text(message)); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
    }
}
