// Stand-in for the Unity engine: the members the plugin and the example host call, and the
// engine's frame (EngineLoop) that the host drives. Nothing is rendered; GUI.Label only keeps
// what each frame draws.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { None, HideAndDontSave }
    public enum KeyCode { None, Alpha1, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum LightShadows { None, Hard, Soft }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperCenter, UpperRight }

    public class Object
    {
        public HideFlags hideFlags;

        /// <summary>
        /// Takes no sort mode and has no inactive objects to skip, unlike Unity's; components come
        /// in the order their objects were created.
        /// </summary>
        public static T[] FindObjectsByType<T>() where T : Object =>
            GameObject.live.SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>
        /// The cast makes a component throw here, where Unity also accepts a component on a root
        /// GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) => ((GameObject)o).kept = true;
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        public readonly string name;

        public GameObject(string name)
        {
            this.name = name;
            live.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t);
            c.gameObject = this;
            components.Add(c);
            // Only Awake runs here; Unity also calls OnEnable right after it for an active object.
            EngineLoop.Call(c, "Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public bool TryGetComponent<T>(out T c)
        {
            c = gameObject.components.OfType<T>().FirstOrDefault();
            return c != null;
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public class RenderTexture : Object { }

    public class Light : Behaviour
    {
        public LightShadows shadows;
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;

        public static int GetAllCameras(Camera[] buf)
        {
            var all = Object.FindObjectsByType<Camera>();
            int n = Math.Min(all.Length, buf.Length);
            Array.Copy(all, buf, n);
            return n;
        }
    }

    public static class Time
    {
        public static float unscaledTime;
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    public struct RefreshRate
    {
        public double value;
    }

    public struct Resolution
    {
        public RefreshRate refreshRateRatio;
    }

    public static class Screen
    {
        public static int width, height;
        public static Resolution currentResolution;
    }

    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int def) => ints.TryGetValue(key, out var v) ? v : def;
        public static void SetInt(string key, int v) => ints[key] = v;
    }

    public static class QualitySettings
    {
        public static float lodBias;
        public static int maximumLODLevel, globalTextureMipmapLimit;
        public static AnisotropicFiltering anisotropicFiltering;
        public static bool softParticles, realtimeReflectionProbes;
        public static ShadowQuality shadows;
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode k) => down.Contains(k);

        // The host's press through the legacy input, seen during the next frame only.
        public static void Press(KeyCode k) => down.Add(k);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle o)
        {
            fontSize = o.fontSize; fontStyle = o.fontStyle; alignment = o.alignment;
            normal.textColor = o.normal.textColor;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        public static Color color = Color.white;

        // What the last frame drew, for the host to read: the text, where, and in which colour.
        public static readonly List<(string text, Rect rect, Color color)> Drawn = new List<(string, Rect, Color)>();

        public static void Label(Rect r, string text, GUIStyle style) => Drawn.Add((text, r, color));
    }

    // The engine's frame, driven by the host (the example or a test).
    public static class EngineLoop
    {
        // Time moves on by one frame at the target rate, or the monitor's when the target is 0 or below.
        public static void Frame()
        {
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : (int)Screen.currentResolution.refreshRateRatio.value;
            // Time moves on by exactly one interval at this rate, whereas Unity's unscaledTime
            // follows real elapsed time.
            Time.unscaledTime += 1f / rate;
            var all = Object.FindObjectsByType<MonoBehaviour>();
            foreach (var b in all.Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in all) Call(b, "Update");
            GUI.Drawn.Clear();
            // OnGUI runs once per frame here; Unity calls it at least twice, for the layout and
            // repaint events.
            foreach (var b in all) Call(b, "OnGUI");
            Input.down.Clear();
            Keyboard.current.down.Clear();
        }

        public static void Wait(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end) Frame();
        }

        // A new session: no objects, time 0, no prefs, no sceneLoaded handlers.
        public static void Reset()
        {
            GameObject.live.Clear();
            Time.unscaledTime = 0;
            Application.targetFrameRate = -1;
            PlayerPrefs.ints.Clear();
            SceneManager.Clear();
            GUI.Drawn.Clear();
        }

        internal static void Call(object o, string method) =>
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(o, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // What a scene holds, by name; the game's start sets it, standing in for its built scenes.
        internal static Action<string> content;

        // The objects not kept with DontDestroyOnLoad go, the scene's own come, then sceneLoaded is raised.
        public static void LoadScene(string name)
        {
            GameObject.live.RemoveAll(g => !g.kept);
            // The new scene's objects come at once; in Unity, LoadScene finishes in the next
            // frame, so sceneLoaded is not raised during the call.
            content?.Invoke(name);
            sceneLoaded?.Invoke(new Scene(), LoadSceneMode.Single);
        }

        internal static void Clear()
        {
            sceneLoaded = null;
            content = null;
        }
    }
}
