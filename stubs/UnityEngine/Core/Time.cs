// Stand-in for UnityEngine.Time (the engine is not available here): simulated time that Engine.Step
// advances; realtimeSinceStartup advances by the unscaled frame time, so runs are repeatable.
namespace UnityEngine
{
    public static class Time
    {
        private static float s_timeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        /// <summary>
        /// Unlike Unity, timeSinceLevelLoad never resets on a scene load, smoothDeltaTime is
        /// unsmoothed deltaTime, and fixedTime mirrors time instead of stepping by fixedDeltaTime.
        /// </summary>
        public static float timeSinceLevelLoad { get { return time; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedTime { get { return time; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        internal static void BeginFrame(float unscaled)
        {
            frameCount++;
            unscaledDeltaTime = unscaled;
            unscaledTime += unscaled;
            realtimeSinceStartup += unscaled;
            deltaTime = Mathf.Min(unscaled, maximumDeltaTime) * s_timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
