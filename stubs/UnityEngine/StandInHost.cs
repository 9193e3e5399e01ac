// Part of the stand-in for the Unity engine: the host's controls (not Unity's API; used by example/ and tests).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>What the Unity player does around the scripts: paths, frames, input, and a look at the screen.</summary>
    public static class StandInHost
    {
        internal static readonly List<Exception> exceptions = new List<Exception>();

        /// <summary>Builds scene i (called by SceneManager.LoadScene after the old scene is cleared).</summary>
        public static Action<int> SceneBuilder { get; set; }

        /// <summary>Set by Application.Quit: the host's loop should end.</summary>
        public static bool QuitRequested { get; internal set; }
        public static bool IsQuitting { get { return QuitRequested; } }

        /// <summary>Exceptions thrown by scripts (logged and swallowed as Unity does), oldest first.</summary>
        public static IReadOnlyList<Exception> Exceptions { get { return exceptions; } }

        /// <summary>Length in seconds of any video a VideoPlayer plays (a file's length is unknown here).</summary>
        public static float VideoLength { get; set; } = 10f;
        public static int VideoWidth { get; set; } = 1920;
        public static int VideoHeight { get; set; } = 1080;

        /// <summary>Folder for persistentDataPath, temporaryCachePath, the log and PlayerPrefs.</summary>
        public static void SetDataRoot(string path)
        {
            Application.dataRoot = System.IO.Path.GetFullPath(path);
            PlayerPrefs.Forget();
            // as the player does at its start, the last run's log becomes Player-prev.log
            if (System.IO.File.Exists(Application.consoleLogPath))
                System.IO.File.Move(Application.consoleLogPath, System.IO.Path.Combine(Application.dataRoot, "Player-prev.log"), true);
        }

        /// <summary>Application.dataPath (the project's Assets folder by default).</summary>
        public static string DataPath
        {
            get { return Application.dataPath; }
            set { Application.dataPathValue = value; Resources.Reset(); }
        }

        public static string ProductName { get { return Application.productName; } set { Application.productName = value; } }
        public static string Version { get { return Application.version; } set { Application.version = value; } }

        /// <summary>The window's size (Screen.width/height) and the monitor's (Screen.currentResolution).</summary>
        public static void SetScreen(int width, int height)
        {
            Screen.screenWidth = width;
            Screen.screenHeight = height;
            Screen.monitor = new Resolution { width = width, height = height };
        }

        /// <summary>One frame: input, FixedUpdate steps, Update, coroutines, clocks, LateUpdate, layout, end-of-frame destroys.</summary>
        public static void Step(float delta)
        {
            Engine.Step(delta);
        }

        public static void RunFrames(int frames, float delta = 1f / 60f)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Step(delta);
        }

        public static void RunSeconds(float seconds, float delta = 1f / 60f)
        {
            float end = Time.time + seconds - delta * 0.5f;
            while (Time.time < end && !QuitRequested) Step(delta);
        }

        /// <summary>How many UnityWebRequests are sent and not yet ended.</summary>
        public static int WebRequestsInFlight { get { return Networking.UnityWebRequest.inFlight; } }

        /// <summary>Steps frames until the condition holds (true) or maxSeconds of game time pass (false);
        /// while web requests are in flight it also waits a little real time per frame.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds, float delta = 1f / 60f)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end || QuitRequested) return false;
                if (Networking.UnityWebRequest.inFlight > 0) Thread.Sleep(Math.Max(1, (int)(delta * 1000)));
                Step(delta);
            }
            return true;
        }

        /// <summary>GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key) { Input.PressKey(key); }

        public static void SetAxis(string name, float value) { Input.SetAxis(name, value); }

        /// <summary>Moves the mouse and holds (or releases) its left button.</summary>
        public static void SetMouse(Vector2 position, bool held) { Input.SetMouse(position, held); }

        /// <summary>A press and release at a screen point through the EventSystem; returns the object hit, or null.</summary>
        public static GameObject ClickAt(Vector2 screenPosition)
        {
            UI.Layout.Run(Engine.Roots());
            Input.SetMouse(screenPosition, Input.mouseHeld);
            Input.MousePressed();
            return EventSystem.Click(screenPosition);
        }

        /// <summary>Clicks the centre of a UI object; false when the object is inactive or something else covers it.</summary>
        public static bool Click(GameObject target)
        {
            if (target is null || target.destroyed || !target.activeInHierarchy || !(target.transform is RectTransform rt)) return false;
            UI.Layout.Run(Engine.Roots());
            Vector2 at = rt.ScreenCenter();
            PointerEventData probe = new PointerEventData(EventSystem.current) { position = at };
            List<RaycastResult> hits = EventSystem.RaycastAll(probe);
            if (hits.Count == 0) return false;
            for (Transform t = hits[0].gameObject.transform; !(t is null); t = t.parent)
                if (ReferenceEquals(t.gameObject, target)) return !(ClickAt(at) is null);
            return false;
        }

        /// <summary>Clears the scene and all engine state, keeping the host's paths, names and scene builder.</summary>
        public static void Reset()
        {
            Engine.Clear();
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            PlayerPrefs.Forget();
            EventSystem.current = null;
            RenderTexture.active = null;
            exceptions.Clear();
            QuitRequested = false;
            Screen.screenWidth = 1920;
            Screen.screenHeight = 1080;
            Screen.monitor = new Resolution { width = 1920, height = 1080 };
            Screen.fullScreen = true;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Application.targetFrameRate = -1;
            VideoLength = 10f;
        }

        /// <summary>The active UI as text: each canvas's tree, one line per object, indented, with each Text's
        /// string, Images and RawImages (with their picture's name), Buttons and Toggles (with isOn).</summary>
        public static string ScreenText()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject root in Engine.Roots()) Write(root.transform, 0, false, sb);
            return sb.ToString();
        }

        private static void Write(Transform t, int depth, bool underCanvas, StringBuilder sb)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy || (go.hideFlags & HideFlags.HideInHierarchy) != 0) return;
            if (!underCanvas && go.GetComponent<Canvas>() is null)
            {
                foreach (Transform child in t.children.ToArray()) Write(child, depth, false, sb);
                return;
            }
            sb.Append(' ', depth * 2).Append(go.name);
            foreach (Component c in go.components)
            {
                if (c.destroyed || (c is Behaviour b && !b.enabled)) continue;
                if (c is Text text) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
                else if (c is Image img) sb.Append(" [Image").Append(img.sprite is null ? "" : " " + img.sprite.name).Append(']');
                else if (c is RawImage raw) sb.Append(" [RawImage").Append(raw.texture is null ? "" : " " + raw.texture.name).Append(']');
                else if (c is Button btn) sb.Append(btn.interactable ? " [Button]" : " [Button disabled]");
                else if (c is Toggle tg) sb.Append(tg.isOn ? " [Toggle on]" : " [Toggle off]");
            }
            sb.Append('\n');
            foreach (Transform child in t.children.ToArray()) Write(child, depth + 1, true, sb);
        }
    }
}
