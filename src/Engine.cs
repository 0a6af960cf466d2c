/*
 * Applies a preset over the game's render pipeline asset, quality settings, frame rate,
 * decorations, post-processing volumes and cameras, writing each value only when it differs from
 * what is live. The first time a setting is touched, its current value is recorded per key, and
 * any preset field left null puts that recorded value back. Shadows, SSAO, volumes and cameras
 * keep their own records or hand control back to the game's menu handlers. After the game's menu
 * writes settings, AfterGameSettingsChanged runs Apply again with the current preset, and the
 * inGameShadowCall flag keeps that from re-entering while this code itself calls the game's shadow
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using URP = UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;

namespace LaptopMode
{
    // Applies a preset over the game's settings and puts the game's own values back where the preset leaves them.
    internal static class Engine
    {
        // what the game had first, per setting
        static readonly Dictionary<string, object> orig = new Dictionary<string, object>();
        /// <summary>
        /// Returns the render scale recorded at the first Apply that found a URP asset, or 1 if
        /// nothing has been recorded yet.
        /// </summary>
        internal static float OriginalRenderScale
        {
            get => orig.TryGetValue("renderScale", out var v) ? (float)v : 1f;
        }

        /// <summary>
        /// The first call for a key stores `now` and returns it; every later call returns the
        /// stored value and ignores `now`. The original is therefore whatever was live at the first
        /// Apply, and later changes made by the game do not update it.
        /// </summary>
        static T Orig<T>(string key, T now)
        {
            if (!orig.TryGetValue(key, out var v)) { orig[key] = now; return now; }
            return (T)v;
        }

        /// <summary>
        /// Prefers the game's asset, swallowing any exception from that getter, then falls back to
        /// the active pipeline; it is null when that pipeline is not URP.
        /// </summary>
        static URP Urp
        {
            get
            {
                try { if (GameInfo.UrpAsset != null) return GameInfo.UrpAsset; }
                catch { }
                return GraphicsSettings.currentRenderPipeline as URP;
            }
        }

        /// <summary>
        /// Example: renderScale starts at 1.0, so it is recorded as 1.0 and a preset value of 0.75
        /// writes 0.75. A later preset with null resolves `want` to the recorded 1.0 and writes it
        /// back. Nothing is written when the live value already matches.
        /// </summary>
        static void Set<T>(string key, T now, T? want, Action<T> set) where T : struct
        {
            T o = Orig(key, now);
            T val = want ?? o;
            if (!EqualityComparer<T>.Default.Equals(now, val)) set(val);
        }

        internal static void Apply(Preset p)
        {
            // Stored first so that AfterGameSettingsChanged and the Runner can re-apply this same
            // preset later.
            Current = p;
            var urp = Urp;
            if (urp != null)
            {
                Set("renderScale", urp.renderScale, p.RenderScale, v => urp.renderScale = v);
                // A non-null Upscaling string must be an exact UpscalingFilterSelection member
                // name, or Enum.Parse throws out of Apply.
                Set("upscaling", urp.upscalingFilter, p.Upscaling == null ? (UpscalingFilterSelection?)null
                                                                         : (UpscalingFilterSelection)Enum.Parse(typeof(UpscalingFilterSelection), p.Upscaling),
                    v => urp.upscalingFilter = v);
                // The override is forced on only when the preset gives a sharpness; otherwise the
                // game's own flag comes back.
                Set("fsrOverride", urp.fsrOverrideSharpness, p.FsrSharpness == null ? (bool?)null : true, v => urp.fsrOverrideSharpness = v);
                Set("fsrSharpness", urp.fsrSharpness, p.FsrSharpness, v => urp.fsrSharpness = v);
                Set("msaa", urp.msaaSampleCount, p.Msaa, v => urp.msaaSampleCount = v);
                Set("hdr", urp.supportsHDR, p.Hdr, v => urp.supportsHDR = v);
                // The preset only lowers the count: original 8 with preset 4 gives 4, while
                // original 2 with preset 4 stays at 2. The inner Orig records the same key and
                // value that Set reads next.
                Set("maxAddLights", urp.maxAdditionalLightsCount,
                    p.MaxAddLights == null ? (int?)null : Math.Min(p.MaxAddLights.Value, Orig("maxAddLights", urp.maxAdditionalLightsCount)),
                    v => urp.maxAdditionalLightsCount = v);
                // Also a ceiling: an original of 50 with a preset of 45 gives 45, and an original
                // of 30 stays at 30.
                Set("shadowDistance", urp.shadowDistance,
                    p.ShadowDistance == null ? (float?)null : Math.Min(p.ShadowDistance.Value, Orig("shadowDistance", urp.shadowDistance)),
                    v => urp.shadowDistance = v);
                ApplyShadows(urp, p);
                ApplySsao(urp, p);
            }

            Set("lodBias", QualitySettings.lodBias, p.LodBias, v => QualitySettings.lodBias = v);
            Set("maxLodLevel", QualitySettings.maximumLODLevel, p.MaxLodLevel, v => QualitySettings.maximumLODLevel = v);
            Set("textureMipLimit", QualitySettings.globalTextureMipmapLimit, p.TextureMipLimit, v => QualitySettings.globalTextureMipmapLimit = v);
            // Only false maps to Disable; true and null both restore the recorded mode.
            Set("anisotropic", QualitySettings.anisotropicFiltering, p.Anisotropic == false ? AnisotropicFiltering.Disable : (AnisotropicFiltering?)null,
                v => QualitySettings.anisotropicFiltering = v);
            Set("softParticles", QualitySettings.softParticles, p.SoftParticles, v => QualitySettings.softParticles = v);
            Set("reflectionProbes", QualitySettings.realtimeReflectionProbes, p.ReflectionProbes, v => QualitySettings.realtimeReflectionProbes = v);
            // The game's MaxFPS preference falls back to the monitor refresh rate. The cap wins
            // when the limit is unlimited (0 or below) or higher than the cap: 144 with a cap of
            // 60 gives 60, 30 stays 30, and 0 gives 60. With no cap, the game's limit is used.
            int limit = PlayerPrefs.GetInt("MaxFPS", (int)Screen.currentResolution.refreshRateRatio.value);
            int fps = p.FpsCap != null && (limit <= 0 || limit > p.FpsCap.Value) ? p.FpsCap.Value : limit;
            if (Application.targetFrameRate != fps) Application.targetFrameRate = fps;

            // Falls back to the game's Decorations preference, on by default. Because decoApplied
            // starts null, the first Apply always calls the toggle.
            bool deco = p.Decorations ?? (PlayerPrefs.GetInt("Decorations", 1) == 1);
            if (decoApplied != deco)
            {
                try { DecorationManager.ToggleLevelDecorations(deco); decoApplied = deco; }
                catch { }  // rooms load later; watch again next time
            }

            ApplyVolumes(p);
            ApplyCameras(p);
        }

        /// <summary>
        /// Last decoration state that applied without throwing; null forces the next Apply to
        /// toggle again.
        /// </summary>
        static bool? decoApplied;

        static int GameShadowQuality => PlayerPrefs.GetInt("ShadowQuality", 2);   // game default: High

        /// <summary>
        /// Handles three states. With null, if shadows were touched earlier, control goes back to
        /// the game's handler once and the marker is removed so this does not repeat. With false,
        /// shadows are disabled globally and on the main light. With true, shadows are switched on
        /// and cascades and resolution are clamped to limits taken from the game's own quality
        /// setting.
        /// </summary>
        static void ApplyShadows(URP urp, Preset p)
        {
            if (p.Shadows == null)
            {
                if (orig.ContainsKey("shadowsTouched"))
                {
                    orig.Remove("shadowsTouched");
                    CallGameShadowQuality();     // off -> the game decides again
                }
                return;
            }
            if (p.Shadows == false)
            {
                // The marker lets a later null preset know it must hand shadows back to the game.
                orig["shadowsTouched"] = true;
                if (QualitySettings.shadows != ShadowQuality.Disable) QualitySettings.shadows = ShadowQuality.Disable;
                try
                {
                    var l = GameInfo.MainLight;
                    if (l != null && l.shadows != LightShadows.None) l.shadows = LightShadows.None;
                }
                catch { }
                return;
            }
            // on, but not when the player set Shadows: Off in the game's own menu
            if (GameShadowQuality == 0) return;

            orig["shadowsTouched"] = true;
            if (QualitySettings.shadows == ShadowQuality.Disable) QualitySettings.shadows = ShadowQuality.All;
            try
            {
                var l = GameInfo.MainLight;
                if (l != null && l.shadows == LightShadows.None) l.shadows = LightShadows.Soft;
            }
            catch { }
            int maxMap = GameShadowQuality == 1 ? 1024 : 8192;          // game settings: Low / High
            int maxCas = GameShadowQuality == 1 ? 1 : 4;
            // Example: game quality Low (1) with preset 1024 px and 1 cascade gives 1024 and 1;
            // High with 1024 gives 1024, and with no preset value gives 8192 and 4 cascades.
            int cas = p.ShadowCascades != null ? Math.Min(maxCas, p.ShadowCascades.Value) : maxCas;
            int res = p.ShadowmapRes != null ? Math.Min(maxMap, p.ShadowmapRes.Value) : maxMap;
            if (urp.shadowCascadeCount != cas) urp.shadowCascadeCount = cas;
            if (urp.mainLightShadowmapResolution != res) urp.mainLightShadowmapResolution = res;
        }

        /// <summary>
        /// Reaches the game's private singleton by reflection and calls its shadow handler with the
        /// player's saved quality. The flag makes the Harmony postfix on that handler return early
        /// instead of re-running Apply from inside Apply, and finally clears it even on failure.
        /// </summary>
        static void CallGameShadowQuality()
        {
            try
            {
                var inst = typeof(ButtonManager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) as ButtonManager;
                if (inst == null) return;
                inGameShadowCall = true;
                // The player's own setting, which the game's handler applies.
                inst.ChangeShadowQuality(GameShadowQuality);
            }
            catch (Exception e) { Plugin.Log.LogWarning("restore shadows: " + e.Message); }
            finally { inGameShadowCall = false; }
        }
        static bool inGameShadowCall;

        /// <summary>
        /// Reads the asset's private renderer data list and toggles the first SSAO feature on the
        /// first renderer only. With no preset value it follows the game's AmbientOcclusion
        /// preference, on by default. Any failure is swallowed.
        /// </summary>
        static void ApplySsao(URP urp, Preset p)
        {
            try
            {
                var rl = typeof(URP).GetField("m_RendererDataList", BindingFlags.Instance | BindingFlags.NonPublic)
                    ?.GetValue(urp) as ScriptableRendererData[];
                if (rl == null || rl.Length == 0 || rl[0] == null) return;
                foreach (var f in rl[0].rendererFeatures)
                    if (f is ScreenSpaceAmbientOcclusion ao)
                    {
                        bool want = p.Ssao ?? (PlayerPrefs.GetInt("AmbientOcclusion", 1) == 1);
                        if (ao.isActive != want) ao.SetActive(want);
                        break;
                    }
            }
            catch { }
        }

        /// <summary>
        /// Active state of each volume component as first seen when a preset disabled it.
        /// </summary>
        static readonly Dictionary<VolumeComponent, bool> volumeOrig = new Dictionary<VolumeComponent, bool>();

        /// <summary>
        /// Matches the exact short type name of each component in every loaded Volume's shared
        /// profile. Components not named are restored only if recorded earlier. For example,
        /// switching from Potato to Balanced turns Vignette back to its recorded state, and Off,
        /// whose list is null, restores every recorded component.
        /// </summary>
        static void ApplyVolumes(Preset p)
        {
            string[] off = p.PostFxOff;
            foreach (var volume in UnityEngine.Object.FindObjectsByType<Volume>())
            {
                var profile = volume.sharedProfile;
                if (profile == null) continue;
                foreach (var c in profile.components)
                {
                    if (c == null) continue;
                    if (off != null && Array.IndexOf(off, c.GetType().Name) >= 0)
                    {
                        if (!volumeOrig.ContainsKey(c)) volumeOrig[c] = c.active;   // remember the game's own setting
                        if (c.active) c.active = false;
                    }
                    else if (volumeOrig.TryGetValue(c, out bool back) && c.active != back) c.active = back;
                }
            }
        }

        /// <summary>
        /// Original AA mode per camera data, recorded the first time each camera is seen.
        /// </summary>
        static readonly Dictionary<UniversalAdditionalCameraData, AntialiasingMode> aaOrig = new Dictionary<UniversalAdditionalCameraData, AntialiasingMode>();
        static readonly Camera[] camBuf = new Camera[32];

        static void ApplyCameras(Preset p)
        {
            // GetAllCameras fills a buffer, no GC.Alloc here
            int n = Camera.GetAllCameras(camBuf);
            for (int i = 0; i < n; i++)
            {
                var cam = camBuf[i]; camBuf[i] = null;    // don't keep cameras rooted between frames
                if (cam == null || cam.targetTexture != null) continue;         // render textures keep their own AA
                if (!cam.TryGetComponent<UniversalAdditionalCameraData>(out var data)) continue;
                if (!aaOrig.ContainsKey(data)) aaOrig[data] = data.antialiasing;
                // Starts from the recorded mode. "None" forces no AA, while "FXAA" only lowers
                // modes declared after FXAA in the enum, so SMAA becomes FXAA and None stays None.
                // Any other value restores the recorded mode.
                AntialiasingMode want = aaOrig[data];
                if (p.CameraAA == "None") want = AntialiasingMode.None;
                else if (p.CameraAA == "FXAA" && want > AntialiasingMode.FastApproximateAntialiasing)
                    want = AntialiasingMode.FastApproximateAntialiasing;
                if (data.antialiasing != want) data.antialiasing = want;
            }
        }

        // the game writes its own values back when the player changes a setting in its menu
        internal static void AfterGameSettingsChanged(string what)
        {
            GameSettingsSeen = true;
            if (inGameShadowCall || Current == null) return;
            if (what == "decorations") decoApplied = null;
            Apply(Current);
        }
        /// <summary>
        /// Null until the first Apply; AfterGameSettingsChanged does nothing while it is null.
        /// </summary>
        internal static Preset Current;
        internal static bool GameSettingsSeen;

        /// <summary>
        /// Both read live values and give -1 when no URP asset is found.
        /// </summary>
        internal static float RenderScaleNow => Urp != null ? Urp.renderScale : -1;
        internal static int ShadowmapResNow => Urp != null ? Urp.mainLightShadowmapResolution : -1;

        /// <summary>
        /// Reports the live values after applying, not the preset's fields. It returns just the
        /// label without URP.
        /// </summary>
        internal static string Describe(Preset p)
        {
            var urp = Urp;
            if (urp == null) return p.Label;
            return $"{p.Label}: scale {urp.renderScale:0.00} {urp.upscalingFilter}, shadows {(QualitySettings.shadows == ShadowQuality.Disable ? "off" : $"{urp.mainLightShadowmapResolution}px x{urp.shadowCascadeCount}")}, lodBias {QualitySettings.lodBias:0.0}, fps cap {Application.targetFrameRate}";
        }
    }
}
