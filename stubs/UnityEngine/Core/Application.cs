// Stand-in for the engine's Application: a player build on a configurable platform (Host.Engine
// settings), scene loading through the player loop, and the data folders.
using System;
using System.IO;
using UnityEngine.Host;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        WebGLPlayer = 17,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public static class Application
    {
        public static bool isPlaying
        {
            // Always true here, even when the platform is set to an editor one, where the engine
            // gives false outside play mode.
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get { return Engine.Platform; }
        }

        public static bool isEditor
        {
            get { return Engine.Platform == RuntimePlatform.OSXEditor || Engine.Platform == RuntimePlatform.WindowsEditor; }
        }

        public static bool isMobilePlatform
        {
            get { return Engine.Platform == RuntimePlatform.Android || Engine.Platform == RuntimePlatform.IPhonePlayer; }
        }

        public static NetworkReachability internetReachability
        {
            get { return Engine.Reachability; }
        }

        public static string productName
        {
            get { return Engine.ProductName; }
        }

        public static string dataPath
        {
            get { return Engine.DataPath; }
        }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(Engine.PersistentDataPath);
                return Engine.PersistentDataPath;
            }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(Engine.DataPath, "StreamingAssets"); }
        }

        public static void LoadLevel(int index)
        {
            Engine.QueueSceneLoad(index, false);
        }

        public static void OpenURL(string url)
        {
            // Only logs the link, whereas the engine opens it.
            Debug.Log("[Application] OpenURL " + url);
        }
    }

    public static class Screen
    {
        public static int width
        {
            get { return Engine.ScreenWidth; }
        }

        public static int height
        {
            get { return Engine.ScreenHeight; }
        }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Profiler
    {
        public static uint GetMonoHeapSize()
        {
            return (uint)GC.GetTotalMemory(false);
        }
    }
}
