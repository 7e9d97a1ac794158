// Stand-in for the Unity engine (UnityEngine.Time): plain replacement so RogueGolf runs without the engine; nothing is rendered.
// Time only moves when EngineLoop.Step is called; realtimeSinceStartup is the driver's unscaled clock too.
namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        internal static float frameDelta, fixedStepTime, unscaledDelta;
        internal static bool inFixed;
        internal static double now, unscaledNow, realNow, fixedNow, fixedUnscaledNow, levelLoadTime;
        public static float time => inFixed ? (float)fixedNow : (float)now;
        public static double timeAsDouble => inFixed ? fixedNow : now;
        public static float deltaTime => inFixed ? fixedDeltaTime : frameDelta;
        public static float unscaledTime => (float)unscaledNow;
        public static double unscaledTimeAsDouble => unscaledNow;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float realtimeSinceStartup => (float)realNow;
        public static double realtimeSinceStartupAsDouble => realNow;
        public static int frameCount { get; internal set; }
        public static float timeScale { get => scale; set => scale = value < 0 ? 0 : value; }

        internal static void Reset()
        {
            scale = 1f; frameDelta = unscaledDelta = fixedStepTime = 0; inFixed = false;
            now = unscaledNow = realNow = fixedNow = fixedUnscaledNow = levelLoadTime = 0; frameCount = 0;
            fixedDeltaTime = 0.02f; maximumDeltaTime = 0.3333333f;
        }
    }
}
