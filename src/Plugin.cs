/*
 * Loads as a BepInEx plugin that binds the config entries, patches five of the game's menu
 * handlers with postfixes, and starts a hidden, persistent Runner. Each postfix sends a reason to
 * Engine.AfterGameSettingsChanged, so the preset is laid over whatever the menu just wrote. Runner
 * picks the configured preset and applies it at start, on every scene load, when the cycle key is
 * pressed and every 2 seconds. It also draws an FPS counter and a preset banner, and logs the
 * average FPS every 30 seconds.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LaptopMode
{
    [BepInPlugin(Guid, "Laptop Mode", Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "LaptopMode.HowToFish";
        public const string Version = "1.0.0";

        internal static BepInEx.Logging.ManualLogSource Log;
        internal static ConfigEntry<string> PresetCfg;
        internal static ConfigEntry<KeyCode> CycleKey, FpsKey;
        internal static ConfigEntry<bool> ShowFps;

        private void Awake()
        {
            Log = Logger;
            PresetCfg = Config.Bind("General", "Preset", "balanced", "Active preset: balanced, potato or off. F8 changes it in game.");
            CycleKey = Config.Bind("Keys", "CyclePreset", KeyCode.F8, "Cycle Balanced -> Potato -> Off.");
            FpsKey = Config.Bind("Keys", "ToggleFps", KeyCode.F9, "Show or hide the FPS counter.");
            ShowFps = Config.Bind("General", "ShowFps", true, "Show a small FPS counter in the top-left corner.");
            // Patches only the postfixes declared in GameHooks.
            new Harmony(Guid).PatchAll(typeof(GameHooks));
            var go = new GameObject("LaptopMode");
            // Hidden and kept across scene loads, so one Runner lives for the whole session.
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            go.AddComponent<Runner>();
            Log.LogInfo("Laptop Mode " + Version + " loaded");
        }
    }

    // Settings menu writes stock values back onto Game Settings; this re-applies the preset.
    [HarmonyPatch]
    internal static class GameHooks
    {
        [HarmonyPostfix, HarmonyPatch(typeof(ButtonManager), "ChangeShadowQuality")]
        static void Shadow() => Engine.AfterGameSettingsChanged("shadows");

        [HarmonyPostfix, HarmonyPatch(typeof(ButtonManager), "AmbientOcclusionToggle")]
        static void Ao() => Engine.AfterGameSettingsChanged("ssao");

        [HarmonyPostfix, HarmonyPatch(typeof(ButtonManager), "MaxFPSSliderChange")]
        static void Fps() => Engine.AfterGameSettingsChanged("fps");

        [HarmonyPostfix, HarmonyPatch(typeof(ButtonManager), "MaxFPSInputFieldChange")]
        static void FpsField() => Engine.AfterGameSettingsChanged("fps");

        [HarmonyPostfix, HarmonyPatch(typeof(ButtonManager), "DecorationsToggle")]
        static void Deco() => Engine.AfterGameSettingsChanged("decorations");
    }

    internal class Runner : MonoBehaviour
    {
        int index;
        float nextWatch;

        /// <summary>
        /// Tries the legacy Input manager first, then the new Input System by parsing the KeyCode
        /// name as a Key name. Names with no match, or any exception while reading, give false.
        /// </summary>
        static bool Pressed(KeyCode k)
        {
            if (Input.GetKeyDown(k)) return true;
            // reading is not blocked while a text field is focused
            try
            {
                var kb = UnityEngine.InputSystem.Keyboard.current;
                if (kb != null && System.Enum.TryParse(k.ToString(), out UnityEngine.InputSystem.Key key) && key != UnityEngine.InputSystem.Key.None)
                    return kb[key].wasPressedThisFrame;
            }
            catch { }
            return false;
        }

        void Start()
        {
            // An unknown or missing id makes FindIndex return -1, which Max turns into 0, the
            // first preset.
            index = Mathf.Max(0, System.Array.FindIndex(Presets.All, x => x.Id == Plugin.PresetCfg.Value));
            // Never unsubscribed; safe only because the Runner is never destroyed.
            SceneManager.sceneLoaded += (s, m) => Engine.Apply(Presets.All[index]);
            Engine.Apply(Presets.All[index]);
            Plugin.Log.LogInfo("applied " + Engine.Describe(Presets.All[index]));
            fpsWindowStart = Time.unscaledTime;
        }

        internal void Select(int i, bool save)
        {
            // Wraps both ways: one past the last index gives 0, and -1 gives the last index.
            index = (i + Presets.All.Length) % Presets.All.Length;
            // When testing, the preset changes in game but the config keeps its saved id.
            if (save) Plugin.PresetCfg.Value = Presets.All[index].Id;
            Engine.Apply(Presets.All[index]);
            banner = "Laptop Mode: " + Presets.All[index].Label;
            bannerUntil = Time.unscaledTime + 2.5f;
            Plugin.Log.LogInfo("applied " + Engine.Describe(Presets.All[index]));
        }

        internal int Index => index;

        /// <summary>
        /// Mean of every half-second sample since start; it is never reset.
        /// </summary>
        internal float AverageFps => fpsSamples > 0 ? sumFps / fpsSamples : 0;

        // fps counter
        float fpsWindowStart;
        float nextLog = 30f;
        float bannerUntil;
        string fpsText = "";
        string banner = "";
        float sumFps; int frames, fpsSamples;
        int logSamples; float logSum;
        GUIStyle style, bannerStyle;
        internal bool testing;

        void Update()
        {
            if (Pressed(Plugin.CycleKey.Value)) Select(index + 1, !testing);
            if (Pressed(Plugin.FpsKey.Value)) Plugin.ShowFps.Value = !Plugin.ShowFps.Value;
            frames++;
            // Example: 31 frames over a 0.52 s window is about 59.6, shown as "60 FPS".
            float now = Time.unscaledTime, w = now - fpsWindowStart;
            if (w >= 0.5f)
            {
                float f = frames / w;
                fpsText = Mathf.RoundToInt(f) + " FPS";
                sumFps += f; fpsSamples++; frames = 0; fpsWindowStart = now;
                logSum += f; logSamples++;
            }
            // unscaledTime counts from startup, so the first log line comes about 30 s in.
            if (now >= nextLog)
            {
                if (logSamples > 0)
                    Plugin.Log.LogInfo("fps avg " + (logSum / logSamples).ToString("0.0") + " over 30 s (" + Presets.All[index].Id + ")");
                logSum = logSamples = 0; nextLog = now + 30f;
            }
            // Re-applies every 2 s, catching values the game changes without a patched handler and
            // decorations in rooms that load late.
            if (now >= nextWatch) { nextWatch = now + 2f; Engine.Apply(Presets.All[index]); }
        }

        void OnGUI()
        {
            // GUI.skin is only available inside OnGUI, so the styles are built lazily on the first
            // call.
            if (style == null)
            {
                style = new GUIStyle(GUI.skin.label) { fontSize = 16, fontStyle = FontStyle.Bold, alignment = TextAnchor.UpperRight };
                style.normal.textColor = Color.white;
                bannerStyle = new GUIStyle(style) { fontSize = 22, alignment = TextAnchor.UpperCenter };
            }
            if (Plugin.ShowFps.Value)
            {
                // A translucent black copy one pixel down and to the left is drawn first as a
                // shadow under the white text.
                GUI.color = new Color(0, 0, 0, 0.6f);
                GUI.Label(new Rect(Screen.width - 111, 7, 100, 24), fpsText, style);
                GUI.color = Color.white;
                GUI.Label(new Rect(Screen.width - 112, 6, 100, 24), fpsText, style);
            }
            if (Time.unscaledTime < bannerUntil)
            {
                var r = new Rect(0, Screen.height * 0.12f, Screen.width, 32);
                GUI.color = new Color(0, 0, 0, 0.6f);
                GUI.Label(new Rect(r.x + 1, r.y + 1, r.width, r.height), banner, bannerStyle);
                GUI.color = Color.white;
                GUI.Label(r, banner, bannerStyle);
            }
        }
    }
}
