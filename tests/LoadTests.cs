/*
 * Checks what loading the plugin and its first frame leave behind: the config written with its
 * defaults, one postfix on each settings-menu handler, a hidden runner that survives scene loads,
 * and, for each configured preset, the exact values Game.Values prints.
 */
using System.IO;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace LaptopMode.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadBindsConfigPatchesMenuAndKeepsHiddenRunner()
        {
            Host.Boot();
            // Boot leaves an empty config, so every line read back here is a default that the
            // binds wrote.
            var cfg = File.ReadAllText(Host.Cfg);
            foreach (var line in new[] { "[General]", "Preset = balanced", "ShowFps = true", "[Keys]", "CyclePreset = F8", "ToggleFps = F9" })
                Assert.Contains(line + "\n", cfg);
            foreach (var m in new[] { "ChangeShadowQuality", "AmbientOcclusionToggle", "MaxFPSSliderChange", "MaxFPSInputFieldChange", "DecorationsToggle" })
                Assert.Single(Harmony.GetPatchInfo(typeof(ButtonManager).GetMethod(m)).Postfixes);
            Assert.Equal(HideFlags.HideAndDontSave, Host.Runner.gameObject.hideFlags);
            // Loading a level removes every object that was not kept, yet exactly one runner
            // remains.
            SceneManager.LoadScene("Lake");
            Assert.Single(Object.FindObjectsByType<Runner>());
            Assert.Contains("Laptop Mode 1.0.0 loaded", Host.Log.ToString());
        }

        /// <summary>
        /// The mirror camera renders to a texture and keeps its SMAA while the main camera gets
        /// FXAA; ssao False is the renderer feature switched off.
        /// </summary>
        const string Balanced =
            "urp: scale 0.75 FSR, fsr override True 0.85, msaa 1, hdr True, lights 4, shadow distance 30, cascades 1, shadow map 1024, ssao False\n"
            + "quality: shadows All, light Soft, lod bias 0.7, max lod 0, mip limit 0, anisotropic Disable, soft particles False, reflection probes False, fps 60, decorations True\n"
            + "volume: Bloom off, Vignette on, Tonemapping on\nMain Camera: FastApproximateAntialiasing\nMirror Camera: SubpixelMorphologicalAntiAliasing";

        // values null: the game's own, as they were before the first frame
        [Theory]
        [InlineData("balanced", "Balanced", Balanced)]
        [InlineData("potato", "Potato",
            "urp: scale 0.5 Linear, fsr override False 0.92, msaa 1, hdr False, lights 1, shadow distance 20, cascades 4, shadow map 4096, ssao False\n"
            + "quality: shadows Disable, light None, lod bias 0.4, max lod 1, mip limit 1, anisotropic Disable, soft particles False, reflection probes False, fps 60, decorations True\n"
            + "volume: Bloom off, Vignette off, Tonemapping on\nMain Camera: None\nMirror Camera: SubpixelMorphologicalAntiAliasing")]
        [InlineData("off", "Off (game's own settings)", null)]
        [InlineData("nonsense", "Balanced", Balanced)]
        public void FirstFrameAppliesTheConfiguredPreset(string id, string label, string values)
        {
            Host.Boot("[General]\nPreset = " + id);
            // Read before the first frame, these are the game's own values, which off must leave
            // unchanged.
            var game = Game.Values();
            EngineLoop.Frame();
            Assert.Equal(values ?? game, Game.Values());
            // The log names the preset actually applied, so an id that no preset has, such as
            // nonsense, logs Balanced.
            Assert.Contains("applied " + label + ": scale", Host.Log.ToString());
        }
    }
}
