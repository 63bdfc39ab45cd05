// Stand-in for the Unity engine: Debug (log lines on standard output), Time, Application and Screen.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("[Log] ", message);
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogError(object message) => Write("[Error] ", message);

        public static void LogException(Exception exception)
        {
            if (exception is TargetInvocationException { InnerException: { } inner }) exception = inner;
            var site = exception.TargetSite;
            // Unity logs the full stack trace. This stub writes one line with only the type, the
            // message and the throwing method.
            Write("[Exception] ", $"{exception.GetType().Name}: {exception.Message}" + (site == null ? "" : $" (at {site.DeclaringType?.Name}.{site.Name})"));
        }

        private static void Write(string prefix, object message) => Console.Out.WriteLine(prefix + (message ?? "Null"));
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        /// <summary>Game time since the first frame, scaled by timeScale.</summary>
        public static float time { get; private set; }
        public static float timeScale { get; set; } = 1f;
        internal static float unscaledTime;
        internal static int frameCount;

        internal static void Advance(float unscaledDelta)
        {
            frameCount++;
            deltaTime = unscaledDelta * timeScale;
            time += deltaTime;
            unscaledTime += unscaledDelta;
        }

        internal static void Reset()
        {
            deltaTime = time = unscaledTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Application
    {
        /// <summary>$UNITY_PERSISTENT_DATA_PATH when set, else a folder under ~/.local/share; created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "VoyageAndTrade");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, unlike Unity, where Screen.width and height report the current window
        /// or display.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }
}
