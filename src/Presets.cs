/*
 * Declares the three presets that Runner cycles through and Engine applies. A null field means the
 * game's own value is kept or restored. The Off preset sets every field to null, so applying it
 * returns all recorded settings to the game.
 */
namespace LaptopMode
{
    /// <summary>
    /// Applied to the game by Engine.Apply. ShadowDistance, MaxAddLights and FpsCap only ever lower
    /// the game's value. ShadowCascades and ShadowmapRes are clamped by the game's shadow quality
    /// and are used only when Shadows is true. Upscaling must be an exact enum member name.
    /// </summary>
    public sealed class Preset
    {
        public string Id, Label;
        public float? RenderScale;
        public string Upscaling;                   // UpscalingFilterSelection
        public float? FsrSharpness;
        public int? Msaa;
        public bool? Hdr;
        public bool? Shadows;
        public float? ShadowDistance;
        public int? ShadowCascades, ShadowmapRes;
        public int? MaxAddLights;
        public bool? Ssao;
        public string[] PostFxOff;                 // volume component type names to disable
        public string CameraAA;                    // "None" or "FXAA"
        public float? LodBias;
        public int? MaxLodLevel;
        public int? TextureMipLimit;
        public bool? Anisotropic, SoftParticles, ReflectionProbes;
        public bool? Decorations;
        public int? FpsCap;
    }

    public static class Presets
    {
        /// <summary>
        /// The array order is the cycle order for the cycle key, and index 0 is the fallback for an
        /// unknown config id. Potato disables shadows, so its cascade and resolution values go
        /// unused, but its ShadowDistance still applies.
        /// </summary>
        public static readonly Preset[] All =
        {
            new Preset { Id = "balanced", Label = "Balanced",
                RenderScale = 0.75f, Upscaling = "FSR", FsrSharpness = 0.85f, Msaa = 1, Hdr = null,
                Shadows = true, ShadowDistance = 45f, ShadowCascades = 1, ShadowmapRes = 1024, MaxAddLights = 4,
                Ssao = false,
                PostFxOff = new[] { "Bloom", "MotionBlur", "DepthOfField", "ChromaticAberration", "FilmGrain", "LensDistortion", "PaniniProjection", "ScreenSpaceLensFlare" },
                CameraAA = "FXAA",
                LodBias = 0.7f, MaxLodLevel = 0, TextureMipLimit = 0, Anisotropic = false, SoftParticles = false, ReflectionProbes = false,
                Decorations = null, FpsCap = 60 },
            new Preset { Id = "potato", Label = "Potato",
                RenderScale = 0.5f, Upscaling = "Linear", FsrSharpness = null, Msaa = 1, Hdr = false,
                Shadows = false, ShadowDistance = 20f, ShadowCascades = 1, ShadowmapRes = 512, MaxAddLights = 1,
                Ssao = false,
                PostFxOff = new[] { "Bloom", "MotionBlur", "DepthOfField", "ChromaticAberration", "FilmGrain", "LensDistortion", "PaniniProjection", "ScreenSpaceLensFlare", "Vignette" },
                CameraAA = "None",
                LodBias = 0.4f, MaxLodLevel = 1, TextureMipLimit = 1, Anisotropic = false, SoftParticles = false, ReflectionProbes = false,
                Decorations = false, FpsCap = 60 },
            new Preset { Id = "off", Label = "Off (game's own settings)" },
        };
    }
}
