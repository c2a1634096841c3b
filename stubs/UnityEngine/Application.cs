// A plain stand-in for the Unity engine (not Unity): the application's settings, which the host sets,
// its log, and the screen's sleep setting.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    /// <summary>
    /// Unity exposes platform, internetReachability and both paths as read-only properties. Here
    /// they are plain static fields that the host sets directly.
    /// </summary>
    public static class Application
    {
        public static int targetFrameRate = -1;
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string streamingAssetsPath;
        public static string persistentDataPath;

        public static event LogCallback logMessageReceived;

        internal static void Log(object message, LogType type)
        {
            string condition = message == null ? "Null" : message.ToString();
            Console.WriteLine(condition);
            LogCallback callback = logMessageReceived;
            if (callback != null)
            {
                callback(condition, Environment.StackTrace, type);
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Application.Log(message, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Application.Log(message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Application.Log(message, LogType.Error);
        }
    }

    public static class Screen
    {
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }
}
