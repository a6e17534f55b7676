// The scene builders the host registers, one for each scene name in the LevelNames data: the main menu
// (StartScene), one generic mountain level for every normal level, the endless base and its sub-scenes.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Scenes
    {
        /// <summary>The scene names of the LevelNames data (a 32-bit count, then length-prefixed strings).</summary>
        public static List<string> ReadLevelNames()
        {
            List<string> names = new List<string>();
            BinaryReader reader = new BinaryReader(new MemoryStream(Resources.Load<TextAsset>("LevelNames").bytes));
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                names.Add(reader.ReadString());
            return names;
        }

        /// <summary>Registers every builder. The first name is the main menu.</summary>
        public static void RegisterAll()
        {
            List<string> names = ReadLevelNames();
            for (int i = 0; i < names.Count; i++)
            {
                string name = names[i];
                if (i == 0)
                    EngineLoop.RegisterSceneBuilder(name, StartScene.Build);
                else if (name == "EB_EndlessBase")
                    EngineLoop.RegisterSceneBuilder(name, EndlessScenes.BuildBase);
                else if (name.StartsWith("EL_"))
                    EngineLoop.RegisterSceneBuilder(name, () => EndlessScenes.BuildSubScene(name));
                else
                    EngineLoop.RegisterSceneBuilder(name, () => LevelScene.Build(name));
            }
        }

        /// <summary>Boots the game as Unity does: loads the first scene and runs its first frames.</summary>
        public static void Start()
        {
            RegisterAll();
            SceneManager.LoadScene(ReadLevelNames()[0]);
            EngineLoop.Advance(0.5f);
        }

        public static void Quit()
        {
            Debug.Log("Host: quit");
        }
    }
}
