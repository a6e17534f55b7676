// Builders of the endless base scene EB_EndlessBase and of the EL_ sub-scenes that EndlessModeManager loads
// additively and stacks on top of each other (issue 7).
using UnityEngine;

namespace Host
{
    public static class EndlessScenes
    {
        public static readonly Vector3 FirstSubScenePosition = new Vector3(0f, 35f, 0f);

        /// <summary>Height of each sub-scene's rock: its EndlessEndMarker stands at the top.</summary>
        public static float SubSceneHeight(string sceneName)
        {
            return sceneName.StartsWith("EL_Hard") ? 60f : 40f;
        }

        /// <summary>EB_EndlessBase: the level scene in endless mode (LevelManager's Awake sets Endless for this name)
        /// without a mountain or flag of its own, plus the EndlessModeManager with its level sets and stages: stage 1 is
        /// both easy sub-scenes, stage 2 one easy and the hard one (repeated past the last stage).</summary>
        public static void BuildBase()
        {
            GameObject root = LevelScene.BuildGameplay("EB_EndlessBase");

            // The ground the climb starts from, and bounds reaching far above it: only a fall back down to the ground ends
            // the run (OutOfBoundsCheck raises them by its endless offset, 65, when it starts: their bottom is then at 5).
            GameObject ground = new GameObject("Ground");
            ground.transform.SetParent(root.transform, false);
            ground.transform.position = new Vector3(0f, -5f, 0f);
            ground.AddComponent<BoxCollider2D>().size = new Vector2(80f, 10f);
            BoxCollider2D bounds = root.GetComponentInChildren<OutOfBoundsCheck>().GetComponent<BoxCollider2D>();
            bounds.transform.position = new Vector3(0f, 940f, 0f);
            bounds.size = new Vector2(120f, 2000f);

            // The first sub-scene starts just below the helicopter, so its first hold is within the climber's reach.
            GameObject first = new GameObject("FirstSubScenePosition");
            first.transform.SetParent(root.transform, false);
            first.transform.position = FirstSubScenePosition;

            GameObject managerObject = new GameObject("EndlessModeManager");
            managerObject.transform.SetParent(root.transform, false);
            EndlessModeManager manager = managerObject.AddComponent<EndlessModeManager>();
            EndlessLevelSet easy = new EndlessLevelSet();
            easy.m_LevelNames = new[] { "EL_Easy1", "EL_Easy2" };
            EndlessLevelSet hard = new EndlessLevelSet();
            hard.m_LevelNames = new[] { "EL_Hard1" };
            SceneFields.Set(manager, "m_LevelSets", new[] { easy, hard });
            SceneFields.Set(manager, "m_Stages", new[] { Stage(Config(0, 2)), Stage(Config(0, 1), Config(1, 1)) });
            SceneFields.Set(manager, "m_FirstSubScenePosition", first.transform);
        }

        static EndlessLevelConfig Config(int setIndex, int count)
        {
            EndlessLevelConfig config = new EndlessLevelConfig();
            config.m_SetToSpawnFromIndex = setIndex;
            config.m_NumLevelsToSpawn = count;
            return config;
        }

        static EndlessStage Stage(params EndlessLevelConfig[] configs)
        {
            EndlessStage stage = new EndlessStage();
            stage.m_EndlessLevelConfigs = configs;
            return stage;
        }

        /// <summary>An EL_ sub-scene, built with its bottom at the origin (the manager moves it onto the one below):
        /// a rock column on the grappleable Default layer with rock holds left of it every 10 m (alternately at x -8 and
        /// -16, starting 5 m up, so the pattern runs on across stacked sub-scenes), a loose rock (a DynamicObject, tidied
        /// up once left behind) and the EndlessEndMarker with its Triggerable and trigger collider at the top.</summary>
        public static void BuildSubScene(string sceneName)
        {
            float height = SubSceneHeight(sceneName);
            GameObject root = new GameObject(sceneName);

            GameObject rock = Child(root, "Rock", new Vector3(4f, height / 2f, 0f));
            rock.AddComponent<BoxCollider2D>().size = new Vector2(8f, height);
            for (int i = 0; i * 10f + 5f < height; i++)
            {
                GameObject hold = Child(root, "Hold" + (i + 1), new Vector3(i % 2 == 0 ? -8f : -16f, i * 10f + 5f, 0f));
                hold.AddComponent<BoxCollider2D>().size = new Vector2(3f, 1f);
            }

            GameObject loose = Child(root, "LooseRock", new Vector3(10f, height / 2f, 0f));
            loose.AddComponent<BoxCollider2D>();
            loose.AddComponent<DynamicObject>();

            GameObject marker = Child(root, "EndlessEndMarker", new Vector3(0f, height, 0f));
            marker.layer = LevelScene.TriggerLayer;
            BoxCollider2D trigger = marker.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(60f, 2f);
            SceneFields.FillBlanks(marker.AddComponent<Triggerable>());
            marker.AddComponent<EndlessEndMarker>();
        }

        static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }
    }
}
