// Stand-in for Unity's core render pipeline and the Universal Render Pipeline (URP): the settings
// objects that the plugin reads and writes. Nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class RenderPipelineAsset { }

    public static class GraphicsSettings
    {
        /// <summary>
        /// This is writable so the game's start can set it; in Unity it is read-only and gives the
        /// quality level's pipeline, or else the default one.
        /// </summary>
        public static RenderPipelineAsset currentRenderPipeline;
    }

    public class VolumeComponent
    {
        public bool active = true;
    }

    public class VolumeProfile
    {
        public readonly List<VolumeComponent> components = new List<VolumeComponent>();
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile sharedProfile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum UpscalingFilterSelection { Auto, Linear, Point, FSR }

    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float renderScale, fsrSharpness, shadowDistance;
        public UpscalingFilterSelection upscalingFilter;
        public bool fsrOverrideSharpness, supportsHDR;
        public int msaaSampleCount, maxAdditionalLightsCount, shadowCascadeCount, mainLightShadowmapResolution;
#pragma warning disable CS0414 // read by reflection, as the plugin does
        ScriptableRendererData[] m_RendererDataList;
#pragma warning restore CS0414

        public UniversalRenderPipelineAsset(params ScriptableRendererData[] renderers) => m_RendererDataList = renderers;
    }

    public class ScriptableRendererData
    {
        public readonly List<ScriptableRendererFeature> rendererFeatures = new List<ScriptableRendererFeature>();
    }

    public class ScriptableRendererFeature
    {
        public bool isActive { get; private set; } = true;

        public void SetActive(bool on) => isActive = on;
    }

    public class ScreenSpaceAmbientOcclusion : ScriptableRendererFeature { }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing;
    }

    public class Bloom : VolumeComponent { }

    public class Vignette : VolumeComponent { }

    public class Tonemapping : VolumeComponent { }
}
