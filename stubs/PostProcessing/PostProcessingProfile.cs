// Stand-in for the post-processing stack (UnityEngine.PostProcessing): a profile asset whose effect models
// hold their enabled flag and settings; nothing is rendered.
using System;

namespace UnityEngine.PostProcessing
{
    [Serializable]
    public abstract class PostProcessingModel
    {
        [SerializeField] bool m_Enabled;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public abstract void Reset();
    }

    [Serializable]
    public class BloomModel : PostProcessingModel
    {
        [Serializable]
        public struct BloomSettings
        {
            public float intensity;
            public float threshold;
            public float softKnee;
            public float radius;
            public bool antiFlicker;

            public static BloomSettings defaultSettings
            {
                get { return new BloomSettings { intensity = 0.5f, threshold = 1.1f, softKnee = 0.5f, radius = 4f, antiFlicker = false }; }
            }
        }

        [Serializable]
        public struct Settings
        {
            /// <summary>
            /// The package's Settings also carries lens dirt settings, which are absent in this
            /// stub.
            /// </summary>
            public BloomSettings bloom;

            public static Settings defaultSettings
            {
                get { return new Settings { bloom = BloomSettings.defaultSettings }; }
            }
        }

        [SerializeField] Settings m_Settings = Settings.defaultSettings;

        // A struct: callers copy it, change the copy and assign it back.
        public Settings settings { get { return m_Settings; } set { m_Settings = value; } }

        public override void Reset() { m_Settings = Settings.defaultSettings; }
    }

    [Serializable]
    public class AntialiasingModel : PostProcessingModel
    {
        public enum Method { Fxaa, Taa }

        public enum FxaaPreset { ExtremePerformance, Performance, Default, Quality, ExtremeQuality }

        [Serializable]
        public struct FxaaSettings
        {
            public FxaaPreset preset;

            public static FxaaSettings defaultSettings { get { return new FxaaSettings { preset = FxaaPreset.Default }; } }
        }

        [Serializable]
        public struct Settings
        {
            public Method method;
            public FxaaSettings fxaaSettings;

            public static Settings defaultSettings
            {
                get { return new Settings { method = Method.Fxaa, fxaaSettings = FxaaSettings.defaultSettings }; }
            }
        }

        [SerializeField] Settings m_Settings = Settings.defaultSettings;

        public Settings settings { get { return m_Settings; } set { m_Settings = value; } }

        public override void Reset() { m_Settings = Settings.defaultSettings; }
    }

    /// <summary>
    /// Only bloom and antialiasing exist here, while the package's profile also holds models such
    /// as depth of field, color grading and vignette.
    /// </summary>
    public class PostProcessingProfile : ScriptableObject
    {
        public BloomModel bloom = new BloomModel();
        public AntialiasingModel antialiasing = new AntialiasingModel();
    }
}
