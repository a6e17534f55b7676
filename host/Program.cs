// The host: does the engine's part for the game. Registers a scene builder for each scene the LevelNames data
// lists, loads the first scene, then runs frames and reads commands from standard input, one a line:
//   wait <seconds>             advance the game's time
//   tap <x> <y>                tap a screen point (pixels from the bottom left)
//   drag <x> <y> <dx> <dy>     press a screen point, move by (dx, dy) over a few frames and let go, as a finger does
//   press <object> <method> [argument]   call the named method on the named object (a button's listener)
//   click <object>             click the Button on the named object (path a/b allowed), as a tap on it does
//   key <KeyCode>              send a key
//   text <object>              print the texts under an object
//   shown <object>             print whether an object's UI group and the groups just inside it are showing
//   pos <object>               print an object's world position
//   prefs                      print the PlayerPrefs kept in the save folder
//   sounds                     print the FMOD events playing, with their volumes
//   background, foreground     send the app to the background and bring it back (OnApplicationPause)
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
                case "drag":
                    Input.SimulateDrag(new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0f),
                        new Vector3(float.Parse(words[3], CultureInfo.InvariantCulture), float.Parse(words[4], CultureInfo.InvariantCulture), 0f), 5);
                    EngineLoop.Advance(0.2f);
                    break;
                case "press":
                    Press(words[1], words[2], words.Length > 3 ? string.Join(" ", words, 3, words.Length - 3) : null);
                    EngineLoop.Advance(0.1f);
                    break;
                case "click":
                    Click(words[1]);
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
                case "shown":
                    GameObject root = GameObject.Find(words[1]);
                    if (root == null)
                        Console.WriteLine("no object named " + words[1]);
                    else
                        foreach (CanvasGroup group in root.GetComponentsInChildren<CanvasGroup>(true))
                            if (group.gameObject == root || group.transform.parent.GetComponentInParent<CanvasGroup>() == null
                                || group.transform.parent.GetComponentInParent<CanvasGroup>().gameObject == root)
                                Console.WriteLine(group.name + ": " + (group.alpha > 0f && group.gameObject.activeInHierarchy ? "shown" : "hidden"));
                    break;
                case "pos":
                    GameObject placed = GameObject.Find(words[1]);
                    Console.WriteLine(placed == null ? "no object named " + words[1] : words[1] + ": " + placed.transform.position);
                    break;
                case "prefs":
                    string prefsFile = System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                    if (System.IO.File.Exists(prefsFile))
                        foreach (string pref in System.IO.File.ReadAllLines(prefsFile))
                            Console.WriteLine(pref.Substring(pref.IndexOf('\t') + 1).Replace('\t', '='));
                    break;
                case "sounds":
                    foreach (FMOD.Studio.EventInstance sound in FMOD.Studio.EventInstance.Created)
                    {
                        FMOD.Studio.PLAYBACK_STATE state;
                        float volume, final;
                        sound.getPlaybackState(out state);
                        sound.getVolume(out volume, out final);
                        if (state == FMOD.Studio.PLAYBACK_STATE.PLAYING)
                            Console.WriteLine(sound.path + " volume " + volume.ToString(CultureInfo.InvariantCulture));
                    }
                    break;
                case "background":
                case "foreground":
                    EngineLoop.ApplicationPause(words[0] == "background");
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

        /// <summary>What the event system does when a button is tapped: raises its onClick if it is active and interactable.</summary>
        public static void Click(string objectName)
        {
            GameObject target = GameObject.Find(objectName);
            UnityEngine.UI.Button button = target == null ? null : target.GetComponent<UnityEngine.UI.Button>();
            if (button == null)
                Console.WriteLine("no button named " + objectName);
            else
                button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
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
