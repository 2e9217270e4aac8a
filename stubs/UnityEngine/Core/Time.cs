// Stand-in for the engine's Time: a virtual clock that the player loop advances frame by frame,
// with scaled and unscaled time kept apart.
using UnityEngine.Host;

namespace UnityEngine
{
    public static class Time
    {
        public static float time
        {
            get { return Engine.s_Time; }
        }

        public static float deltaTime
        {
            get { return Engine.s_DeltaTime; }
        }

        public static float unscaledTime
        {
            get { return Engine.s_UnscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return Engine.s_UnscaledDeltaTime; }
        }

        public static float realtimeSinceStartup
        {
            get { return Engine.s_Realtime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return Engine.s_Time - Engine.s_LevelLoadTime; }
        }

        public static float fixedDeltaTime
        {
            get { return Engine.s_FixedDeltaTime; }
            set { Engine.s_FixedDeltaTime = value; }
        }

        public static int frameCount
        {
            get { return Engine.s_FrameCount; }
        }

        public static float timeScale
        {
            get { return Engine.s_TimeScale; }
            set { Engine.s_TimeScale = value; }
        }
    }
}
