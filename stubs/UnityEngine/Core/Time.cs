// Stand-in for UnityEngine.Time: simulated clock advanced by Engine.Step (Engine.FrameDelta per frame, scaled by timeScale).
namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        internal static bool inFixedStep;
        static float levelLoadTime;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        static float frameDelta;
        // Inside FixedUpdate deltaTime answers fixedDeltaTime, as in the engine.
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static float timeScale
        {
            get { return scale; }
            // Only negative values are refused here, so a scale above 100 is stored, whereas Unity
            // rejects it with this same error.
            set { if (value < 0f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; } scale = value; }
        }

        internal static void Advance(float realDelta)
        {
            frameCount++;
            unscaledDeltaTime = realDelta;
            unscaledTime += realDelta;
            realtimeSinceStartup += realDelta;
            frameDelta = System.Math.Min(realDelta, maximumDeltaTime) * scale;
            time += frameDelta;
            // fixedTime simply equals time after every frame, whereas Unity advances it in
            // fixedDeltaTime steps, so it lags behind time.
            fixedTime = time;
            smoothDeltaTime = frameCount == 1 ? frameDelta : smoothDeltaTime + (frameDelta - smoothDeltaTime) * 0.2f;
        }
        internal static void LevelLoaded() { levelLoadTime = time; }
        internal static void Reset()
        {
            time = unscaledTime = realtimeSinceStartup = fixedTime = unscaledDeltaTime = smoothDeltaTime = frameDelta = levelLoadTime = 0f;
            frameCount = 0; scale = 1f; fixedDeltaTime = 0.02f; maximumDeltaTime = 0.3333333f; inFixedStep = false;
        }
    }
}
