// Stand-in for the Unity engine: the host side the example drives (scenes, assets, settings, frames, input).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Host
    {
        /// Screen size in pixels (Screen.width, Screen.height); 800x480 by default.
        public static int screenWidth = 800, screenHeight = 480;
        /// Application.persistentDataPath, where PlayerPrefs.txt lives; by default "PersistentData" beside the program.
        public static string dataPath = DefaultDataPath;
        /// Application.isEditor.
        public static bool isEditor;
        /// Folder Resources.Load reads text files from; by default "Resources" beside the program.
        public static string resourcesFolder = DefaultResources;
        /// The key that the "Fire2" button stands for; "LeftAlt" by default.
        public static string fire2Key = "LeftAlt";
        /// Every printed line goes through this; Console.WriteLine by default.
        public static Action<string> output = Console.WriteLine;
        /// Set by Application.Quit.
        public static bool quitRequested;
        /// Frames run so far.
        public static int frameCount;
        /// Mouse position in screen pixels for the next frames (Input.mousePosition).
        public static Vector3 mousePosition;
        /// Whether the left mouse button is held; its down and up edges are taken at the start of each frame.
        public static bool mouseHeld;

        static string DefaultDataPath { get { return Path.Combine(AppContext.BaseDirectory, "PersistentData"); } }
        static string DefaultResources { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        /// Forgets every object, scene, asset, input, time, preference cache, screen and flag: a fresh engine.
        public static void Reset()
        {
            Engine.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Seed(0);
            screenWidth = 800; screenHeight = 480;
            dataPath = DefaultDataPath; resourcesFolder = DefaultResources;
            isEditor = false; fire2Key = "LeftAlt"; output = Console.WriteLine;
            quitRequested = false; frameCount = 0;
            mousePosition = Vector3.zero; mouseHeld = false;
            Application.targetFrameRate = -1;
            Screen.showCursor = true;
        }

        static Host() { Time.Reset(); Application.targetFrameRate = -1; Screen.showCursor = true; }

        /// Seeds UnityEngine.Random.
        public static void Seed(int seed) { Random.rng = new System.Random(seed); }

        /// Registers a scene builder under a name; scenes get build indexes 0, 1, ... in registration order.
        public static void RegisterScene(string name, Action build) { Engine.scenes.Add(new System.Collections.Generic.KeyValuePair<string, Action>(name, build)); }

        /// Makes an asset loadable with Resources.Load(path).
        public static void RegisterAsset(string path, Object asset) { Engine.assets[path] = asset; }

        /// Runs build with everything it creates made an asset (outside the scene); returns build's result.
        public static T BuildAsset<T>(Func<T> build) where T : Object { return Engine.BuildAsset(build); }

        /// Loads scene index 0 at once.
        public static void LoadFirstScene() { Engine.Load(0); }

        /// Runs one frame: time, input edges, Starts, Update, animation and audio, LateUpdate, triggers, destroys, a pending level load.
        public static void Frame() { Engine.Frame(); }

        /// Runs round(seconds * 30) frames, stopping early once Application.Quit was called.
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds * 30);
            for (int i = 0; i < frames && !quitRequested; i++) Frame();
        }

        /// Keys (KeyCode or key names such as "a", "Escape", "LeftControl") down and held during the next frame only.
        public static void PressKeys(params string[] names) { foreach (string n in names) Input.Press(n); }
    }
}
