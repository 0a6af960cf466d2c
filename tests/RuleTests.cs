/*
 * Calls Engine.Apply directly against booted game state and checks each rule the presets follow.
 * Caps only lower the game's values, and values the preset doesn't force are handed back. The Off
 * preset restores the game's snapshot exactly.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;
using Object = UnityEngine.Object;

namespace LaptopMode.Tests
{
    // Engine.Apply on the game's start, as the plugin runs it.
    public class RuleTests
    {
        /// <summary>
        /// The presets are taken from Presets.All by position, so reordering that list changes
        /// which preset each test uses.
        /// </summary>
        static readonly Preset Balanced = Presets.All[0], Potato = Presets.All[1], Off = Presets.All[2];
        static UniversalRenderPipelineAsset Urp => GameInfo.UrpAsset;

        [Fact]
        public void CapsLowerLightsAndShadowDistanceButNeverRaiseThem()
        {
            Host.Boot();
            Urp.maxAdditionalLightsCount = 2;
            Urp.shadowDistance = 60;
            Engine.Apply(Balanced);
            // The game's two lights are under the cap and are kept, while the shadow distance of
            // 60 is lowered to 45.
            Assert.Equal((2, 45f), (Urp.maxAdditionalLightsCount, Urp.shadowDistance));
        }

        [Fact]
        public void FsrOverrideAndAnisotropicGiveBackTheGamesUnlessForced()
        {
            Host.Boot();
            Urp.fsrOverrideSharpness = true;
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
            Engine.Apply(Potato);                      // no sharpness; anisotropic false
            // The game's sharpness override stays on because potato sets no sharpness.
            Assert.True(Urp.fsrOverrideSharpness);
            Assert.Equal(AnisotropicFiltering.Disable, QualitySettings.anisotropicFiltering);
            // A preset that asks for anisotropic filtering forces it on.
            Engine.Apply(new Preset { Anisotropic = true });
            Assert.Equal(AnisotropicFiltering.ForceEnable, QualitySettings.anisotropicFiltering);
        }

        [Fact]
        public void FpsCapAppliesOnlyOverAHigherOrUnlimitedGameLimit()
        {
            Host.Boot();
            PlayerPrefs.SetInt("MaxFPS", 30);
            Engine.Apply(Balanced);
            // A game limit of 30 is already below the cap, so it is kept.
            Assert.Equal(30, Application.targetFrameRate);
            // A limit of 0 counts as unlimited, so the cap of 60 applies.
            PlayerPrefs.SetInt("MaxFPS", 0);
            Engine.Apply(Balanced);
            Assert.Equal(60, Application.targetFrameRate);
        }

        [Fact]
        public void ShadowsComeOnWithinTheGamesLowAndHighCaps()
        {
            Host.Boot();
            Engine.Apply(Potato);
            // Shadow quality 1 acts as the low cap: the preset asks for 2 cascades at 2048 but
            // gets 1 at 1024.
            PlayerPrefs.SetInt("ShadowQuality", 1);
            Engine.Apply(new Preset { Shadows = true, ShadowCascades = 2, ShadowmapRes = 2048 });
            Assert.Equal((ShadowQuality.All, LightShadows.Soft, 1, 1024),
                (QualitySettings.shadows, GameInfo.MainLight.shadows, Urp.shadowCascadeCount, Urp.mainLightShadowmapResolution));
            // At quality 2, the high cap gives 4 cascades at 8192 even though the preset names
            // neither value.
            PlayerPrefs.SetInt("ShadowQuality", 2);
            Engine.Apply(new Preset { Shadows = true });
            Assert.Equal((4, 8192), (Urp.shadowCascadeCount, Urp.mainLightShadowmapResolution));
        }

        [Fact]
        public void FxaaLowersOnlyTheModesAboveIt()
        {
            Host.Boot();
            var main = Object.FindObjectsByType<UniversalAdditionalCameraData>()[0];
            // None sits below FXAA, so it is left unchanged.
            main.antialiasing = AntialiasingMode.None;
            Engine.Apply(Balanced);
            Assert.Equal(AntialiasingMode.None, main.antialiasing);
        }

        [Fact]
        public void VolumeComponentComesBackOnlyWhenSwitchedOffHere()
        {
            Host.Boot();
            var vignette = Object.FindObjectsByType<Volume>()[0].sharedProfile.components.OfType<Vignette>().Single();
            vignette.active = false;                   // the game's own choice
            Engine.Apply(Potato);
            Engine.Apply(Off);
            // The vignette was switched off by the game, not by the potato preset, so Off leaves
            // it off.
            Assert.False(vignette.active);
        }

        [Fact]
        public void OffGivesBackEveryValueTheGameHad()
        {
            Host.Boot();
            // A snapshot of the game's values taken before any preset, compared as a whole after
            // Off.
            var game = Game.Values();
            Engine.Apply(Balanced);
            Engine.Apply(Potato);
            Engine.Apply(Off);
            Assert.Equal(game, Game.Values());
        }
    }
}
