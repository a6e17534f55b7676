// Stand-in for the Unity engine API (UnityEngine.Debug): Log/LogWarning/LogError (and the Exception
// form) print to the console with a prefix ("", "WARNING: ", "ERROR: ") and keep the last lines in History (a test
// hook). DrawLine draws nothing, as no frame is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        const int k_MaxHistory = 5000;

        // The last lines logged, oldest first, each with its prefix.
        public static readonly List<string> History = new List<string>();

        static void Write(string prefix, object message)
        {
            string line = prefix + (message == null ? "Null" : message.ToString());
            Console.Out.WriteLine(line);
            History.Add(line);
            if (History.Count > k_MaxHistory) History.RemoveRange(0, History.Count - k_MaxHistory);
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("WARNING: ", message); }
        public static void LogError(object message) { Write("ERROR: ", message); }
        public static void LogException(Exception exception) { Write("ERROR: ", exception); }

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}
