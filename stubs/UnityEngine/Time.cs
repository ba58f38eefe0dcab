// Stand-in for the Unity engine (UnityEngine.Time): a clock advanced only by EngineLoop.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static float scaledTime, unscaled, delta, unscaledDelta, fixedT, levelLoadTime, smoothDelta = 1f / 60f;
        internal static int frames;
        internal static bool inFixedStep;
        static float scale = 1f;

        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 1f / 3f;

        public static float time { get { return inFixedStep ? fixedT : scaledTime; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : delta; } }
        public static float unscaledTime { get { return unscaled; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        public static float fixedTime { get { return fixedT; } }
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float smoothDeltaTime { get { return smoothDelta; } }
        public static int frameCount { get { return frames; } }
        /// <summary>
        /// Follows the time fed to Advance rather than the wall clock, unlike Unity, where this is
        /// real elapsed time.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaled; } }
        public static float timeSinceLevelLoad { get { return scaledTime - levelLoadTime; } }
        public static bool inFixedTimeStep { get { return inFixedStep; } }

        public static float timeScale
        {
            get { return scale; }
            // Only negative values are rejected here, while Unity rejects values above 100 with
            // the same error.
            set { if (value < 0f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; } scale = value; }
        }

        internal static void Advance(float dt)
        {
            frames++;
            unscaledDelta = dt;
            unscaled += dt;
            delta = dt * scale;
            scaledTime += delta;
            smoothDelta += (delta - smoothDelta) * 0.2f;
        }

        internal static void Reset()
        {
            scaledTime = unscaled = delta = unscaledDelta = fixedT = levelLoadTime = 0f;
            smoothDelta = 1f / 60f;
            frames = 0;
            inFixedStep = false;
            scale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
