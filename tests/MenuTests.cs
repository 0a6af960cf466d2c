/*
 * Drives the plugin through the game's own menu handlers, scene loads and frame ticks, then checks
 * where a preset and the player's settings end up. Each test starts from Host.Boot, optionally
 * with config text naming a preset, and uses EngineLoop to advance frames or time before asserting
 * on engine state.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LaptopMode.Tests
{
    public class MenuTests
    {
        [Fact]
        public void PresetWinsOverTheMenuSceneLoadsAndTheGamesOwnWrites()
        {
            Host.Boot("[General]\nPreset = potato");
            EngineLoop.Frame();
            Assert.True(DecorationManager.Shown);      // at the title the toggle fails
            // The slider handler writes 144, yet the frame rate target stays at 60, so the potato
            // preset's cap holds over the player's higher choice.
            Host.Menu("MaxFPS", 144, m => m.MaxFPSSliderChange());
            Assert.Equal(60, Application.targetFrameRate);
            SceneManager.LoadScene("Lake");
            Assert.EndsWith("volume: Bloom off, Vignette off, Tonemapping on\nMain Camera: None\nMirror Camera: SubpixelMorphologicalAntiAliasing", Game.Values());
            // After the Lake scene loads, the decorations end up hidden even though they were
            // still shown at the title.
            Assert.False(DecorationManager.Shown);
            // The game overwrites the LOD bias. Waiting past two seconds brings back the preset's
            // 0.4.
            QualitySettings.lodBias = 1;
            EngineLoop.Wait(2.1f);
            Assert.Equal(0.4f, QualitySettings.lodBias);
        }

        /// <summary>
        /// Counts entries into Engine.Apply through the Harmony patch below, so nested applies
        /// would show up as more than one.
        /// </summary>
        static int applies;
        static void Count() => applies++;

        [Fact]
        public void OffHandsShadowsToTheGameOnceWithoutReapplyingInside()
        {
            Host.Boot();
            EngineLoop.Frame();                        // balanced turned shadows on
            PlayerPrefs.SetInt("ShadowQuality", 0);    // the player's own, handed to the game's handler
            var h = new Harmony("tests");
            h.Patch(AccessTools.Method(typeof(Engine), nameof(Engine.Apply)), new HarmonyMethod(typeof(MenuTests), nameof(Count)));
            applies = 0;
            Engine.Apply(Presets.All[2]);
            // Unpatching before the asserts keeps the counter patch from staying on Engine.Apply
            // for later tests.
            h.UnpatchAll("tests");
            Assert.Equal(1, applies);
            Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
            // A later change by the game survives a second Off apply.
            QualitySettings.shadows = ShadowQuality.All;
            Engine.Apply(Presets.All[2]);
            Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
        }

        [Fact]
        public void DecorationsToggleRunsAgainAfterThePlayersToggle()
        {
            Host.Boot("[General]\nPreset = potato");
            SceneManager.LoadScene("Lake");
            EngineLoop.Frame();
            // The player's toggle runs through the game's handler, and the decorations are hidden
            // again afterwards.
            Host.Menu("Decorations", 1, m => m.DecorationsToggle());
            Assert.False(DecorationManager.Shown);
        }

        [Fact]
        public void HooksMarkGameSettingsSeenBeforeAnyPreset()
        {
            Host.Boot();
            // No frame has run, so this shows that the hook alone marks the game settings as seen.
            Host.Menu("MaxFPS", 30, m => m.MaxFPSInputFieldChange());
            Assert.True(Engine.GameSettingsSeen);
            Assert.Equal(30, Application.targetFrameRate);
        }

        [Fact]
        public void PresetShadowsStayOffWhenThePlayerTurnedThemOff()
        {
            Host.Boot();
            EngineLoop.Frame();
            // Turning shadows off in the menu must clear both the quality setting and the main
            // light's shadows.
            Host.Menu("ShadowQuality", 0, m => m.ChangeShadowQuality(0));
            Assert.Equal((ShadowQuality.Disable, LightShadows.None), (QualitySettings.shadows, GameInfo.MainLight.shadows));
        }
    }
}
