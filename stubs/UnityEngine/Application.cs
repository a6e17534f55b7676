// Stand-in for the Unity engine API (UnityEngine.Application): persistentDataPath (env var GAME_DATA_PATH, else the
// folder given to SetPersistentDataPath, else ./persistent; created on use), targetFrameRate, and OpenURL, which
// logs the address and keeps it in OpenedURLs (a test hook).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string s_DataPath;

        // The addresses passed to OpenURL, oldest first.
        public static readonly List<string> OpenedURLs = new List<string>();

        // Test/host hook: the folder used when GAME_DATA_PATH is not set.
        public static void SetPersistentDataPath(string path) { s_DataPath = path; }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = s_DataPath;
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        internal static void Reset()
        {
            targetFrameRate = -1;
            OpenedURLs.Clear();
        }
    }
}
