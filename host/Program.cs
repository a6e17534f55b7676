// The host: does the engine's part for the game. Registers a scene builder for each scene the LevelNames data
// lists, loads the first scene, then runs frames and reads commands from standard input, one a line:
//   wait <seconds>             advance the game's time
//   tap <x> <y>                tap a screen point (pixels from the bottom left)
//   press <object> <method> [argument]   call the named method on the named object (a button's listener)
//   key <KeyCode>              send a key
//   text <object>              print the texts under an object
//   quit
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Scenes.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (!Run(line))
                    break;
            }
            return 0;
        }

        /// <summary>Runs one command; false on quit.</summary>
        public static bool Run(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                case "wait":
                    EngineLoop.Advance(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "tap":
                    Input.SimulateTap(new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0f));
                    EngineLoop.Advance(0.1f);
                    break;
                case "press":
                    Press(words[1], words[2], words.Length > 3 ? string.Join(" ", words, 3, words.Length - 3) : null);
                    EngineLoop.Advance(0.1f);
                    break;
                case "key":
                    Input.SimulateKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                    EngineLoop.Advance(0.1f);
                    break;
                case "text":
                    GameObject holder = GameObject.Find(words[1]);
                    if (holder == null)
                        Console.WriteLine("no object named " + words[1]);
                    else
                        foreach (UnityEngine.UI.Text text in holder.GetComponentsInChildren<UnityEngine.UI.Text>(true))
                            Console.WriteLine(text.name + ": " + text.text);
                    break;
                case "quit":
                    Scenes.Quit();
                    return false;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
            return true;
        }

        /// <summary>What a button's persistent listener does: calls the method on the object's components.</summary>
        public static void Press(string objectName, string method, string argument)
        {
            GameObject target = GameObject.Find(objectName);
            if (target == null)
            {
                Console.WriteLine("no object named " + objectName);
                return;
            }
            foreach (MonoBehaviour script in target.GetComponents<MonoBehaviour>())
            {
                foreach (MethodInfo info in script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    ParameterInfo[] parameters = info.GetParameters();
                    if (info.Name != method || parameters.Length != (argument == null ? 0 : 1))
                        continue;
                    object[] values = argument == null ? new object[0] : new object[] { Convert.ChangeType(argument, parameters[0].ParameterType, CultureInfo.InvariantCulture) };
                    info.Invoke(script, values);
                    return;
                }
            }
            Console.WriteLine("no method " + method + " on " + objectName);
        }
    }
}
