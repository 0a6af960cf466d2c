// Stand-in for the game's own classes that the plugin calls (GameInfo, its settings menu
// ButtonManager, DecorationManager), and for the game's start (Game.Start): its title screen with
// the game's own values, from which the host loads levels.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

public static class GameInfo
{
    public static UniversalRenderPipelineAsset UrpAsset;
    public static Light MainLight;
}

public static class DecorationManager
{
    internal static bool inLevel;
    public static bool Shown { get; internal set; }

    public static void ToggleLevelDecorations(bool on)
    {
        // the decorations are in the level's rooms; at the title there are none yet
        if (!inLevel) throw new System.InvalidOperationException("no level loaded");
        Shown = on;
    }
}

// The settings menu: each handler writes back the game's own value from the player's prefs (shadows
// from the dropdown's index it is handed).
// NoInlining keeps them patchable.
public class ButtonManager : MonoBehaviour
{
#pragma warning disable CS0414 // read by the plugin through reflection
    static ButtonManager _instance;
#pragma warning restore CS0414

    void Awake() => _instance = this;

    // The dropdown's index: 0 Off, 1 Low, 2 High.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeShadowQuality(int q)
    {
        QualitySettings.shadows = q == 0 ? ShadowQuality.Disable : ShadowQuality.All;
        GameInfo.MainLight.shadows = q == 0 ? LightShadows.None : LightShadows.Soft;
        GameInfo.UrpAsset.shadowCascadeCount = q == 1 ? 1 : 4;
        GameInfo.UrpAsset.mainLightShadowmapResolution = q == 1 ? 1024 : 4096;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AmbientOcclusionToggle() => Game.Ssao.SetActive(PlayerPrefs.GetInt("AmbientOcclusion", 1) == 1);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MaxFPSSliderChange() => MaxFps();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MaxFPSInputFieldChange() => MaxFps();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DecorationsToggle() => DecorationManager.ToggleLevelDecorations(PlayerPrefs.GetInt("Decorations", 1) == 1);

    // the game's limit: its MaxFPS pref, or the monitor's refresh when unset
    internal static void MaxFps() =>
        Application.targetFrameRate = PlayerPrefs.GetInt("MaxFPS", (int)Screen.currentResolution.refreshRateRatio.value);
}

public static class Game
{
    public static ScreenSpaceAmbientOcclusion Ssao;

    // A new engine session at the game's title screen; no level is loaded yet.
    public static void Start()
    {
        EngineLoop.Reset();
        Screen.width = 1920;
        Screen.height = 1080;
        Screen.currentResolution.refreshRateRatio.value = 144;
        var renderer = new ScriptableRendererData();
        renderer.rendererFeatures.Add(Ssao = new ScreenSpaceAmbientOcclusion());
        GraphicsSettings.currentRenderPipeline = GameInfo.UrpAsset = new UniversalRenderPipelineAsset(renderer)
        {
            renderScale = 1, upscalingFilter = UpscalingFilterSelection.Auto, fsrSharpness = 0.92f, msaaSampleCount = 4,
            supportsHDR = true, maxAdditionalLightsCount = 8, shadowDistance = 30, shadowCascadeCount = 4, mainLightShadowmapResolution = 4096,
        };
        QualitySettings.shadows = ShadowQuality.All;
        QualitySettings.lodBias = 1;
        QualitySettings.maximumLODLevel = QualitySettings.globalTextureMipmapLimit = 0;
        QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
        QualitySettings.softParticles = QualitySettings.realtimeReflectionProbes = true;
        ButtonManager.MaxFps();
        DecorationManager.Shown = true;
        SceneManager.content = Build;
        SceneManager.LoadScene("Title");
        var menu = new GameObject("Settings Menu");
        Object.DontDestroyOnLoad(menu);
        menu.AddComponent<ButtonManager>();
    }

    // Every scene brings its own light, a camera, one that renders to a texture and a volume.
    static void Build(string name)
    {
        DecorationManager.inLevel = name != "Title";
        GameInfo.MainLight = new GameObject("Sun").AddComponent<Light>();
        GameInfo.MainLight.shadows = LightShadows.Soft;
        Camera("Main Camera");
        Camera("Mirror Camera").targetTexture = new RenderTexture();
        var profile = new VolumeProfile();
        profile.components.AddRange(new VolumeComponent[] { new Bloom(), new Vignette(), new Tonemapping() });
        new GameObject("Volume").AddComponent<Volume>().sharedProfile = profile;
    }

    static Camera Camera(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<UniversalAdditionalCameraData>().antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
        return go.AddComponent<Camera>();
    }

    // The live values that the presets touch, a line a group, for the host to print.
    public static string Values()
    {
        var u = GameInfo.UrpAsset;
        var lines = new List<string>
        {
            $"urp: scale {u.renderScale} {u.upscalingFilter}, fsr override {u.fsrOverrideSharpness} {u.fsrSharpness}, msaa {u.msaaSampleCount}, hdr {u.supportsHDR}, "
                + $"lights {u.maxAdditionalLightsCount}, shadow distance {u.shadowDistance}, cascades {u.shadowCascadeCount}, shadow map {u.mainLightShadowmapResolution}, ssao {Ssao.isActive}",
            $"quality: shadows {QualitySettings.shadows}, light {GameInfo.MainLight.shadows}, lod bias {QualitySettings.lodBias}, max lod {QualitySettings.maximumLODLevel}, "
                + $"mip limit {QualitySettings.globalTextureMipmapLimit}, anisotropic {QualitySettings.anisotropicFiltering}, soft particles {QualitySettings.softParticles}, "
                + $"reflection probes {QualitySettings.realtimeReflectionProbes}, fps {Application.targetFrameRate}, decorations {DecorationManager.Shown}",
        };
        foreach (var v in Object.FindObjectsByType<Volume>())
            lines.Add("volume: " + string.Join(", ", v.sharedProfile.components.Select(c => c.GetType().Name + " " + (c.active ? "on" : "off"))));
        foreach (var c in Object.FindObjectsByType<Camera>())
            lines.Add($"{c.gameObject.name}: {(c.TryGetComponent(out UniversalAdditionalCameraData d) ? d.antialiasing : AntialiasingMode.None)}");
        return string.Join("\n", lines);
    }
}
