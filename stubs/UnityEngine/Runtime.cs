// Stand-in for UnityEngine's Time, Debug, Input, Application and Screen (Unity cannot run here): the engine clock,
// logging to stdout, the simulated mouse button, the data folder and a fixed 1920x1080 screen.
using System;
using System.IO;

namespace UnityEngine
{
    // Every frame lasts exactly 1/60 s of engine time; the "real" clock is the engine clock too.
    public static class Time
    {
        public static float deltaTime => 1f / 60f;

        public static float fixedDeltaTime => 1f / 60f;

        public static float realtimeSinceStartup => (float)EngineHost.Now;
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        private sealed class Logger : ILogger
        {
            public bool logEnabled { get; set; } = true;
        }

        public static ILogger unityLogger { get; } = new Logger();

        public static void Log(object message) => Write("", message);

        public static void LogWarning(object message) => Write("Warning: ", message);

        public static void LogError(object message) => Write("Error: ", message);

        private static void Write(string prefix, object message)
        {
            if (unityLogger.logEnabled)
            {
                Console.WriteLine(prefix + (message ?? "Null"));
            }
        }
    }

    public static class Input
    {
        internal static bool mouseDown;

        public static bool multiTouchEnabled { get; set; } = true;

        // Button 0 is down only during the frame of an EngineHost.Click.
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
    }

    public static class Application
    {
        // $PERSISTENT_DATA_PATH when set, else ~/.local/share/TriPeaks; created if missing.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "TriPeaks");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string identifier => "com.tripeaks.solitaire";

        // No browser: the URL is printed and kept in EngineHost.OpenedUrls.
        public static void OpenURL(string url)
        {
            EngineHost.OpenedUrls.Add(url);
            Console.WriteLine("OpenURL " + url);
        }

        public static void Quit()
        {
            EngineHost.QuitRequested = true;
        }
    }

    public static class Screen
    {
        public static int width => 1920;

        public static int height => 1080;
    }
}
