// Stand-in for the Unity engine API (UnityEngine.SceneManagement: SceneManager, Scene, LoadSceneMode). A scene is
// built by a builder the host registers for its name (EngineLoop.RegisterSceneBuilder); LoadScene takes effect at the
// end of the frame: Single destroys everything not kept by DontDestroyOnLoad and makes the new scene active, then the
// builder runs (Awake/OnEnable after it returns) and sceneLoaded is raised.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>
    /// Unity's Scene also has members such as buildIndex, path, isLoaded, IsValid and the ==
    /// operator. This stub gives a scene only a name and its root objects.
    /// </summary>
    public struct Scene
    {
        internal int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        SceneManager.SceneRecord Record { get { return SceneManager.Find(m_Handle); } }

        public string name { get { SceneManager.SceneRecord r = Record; return r != null ? r.m_Name : null; } }

        /// <summary>
        /// A scene that is no longer loaded gives an empty array here, whereas Unity throws an
        /// ArgumentException.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in EngineLoop.s_GameObjects)
            {
                if (go.m_Transform.m_Parent == null && !go.m_Destroyed && !go.m_IsPrefab && go.m_SceneHandle == m_Handle) roots.Add(go);
            }
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        internal class SceneRecord
        {
            internal int m_Handle;
            internal string m_Name;
        }

        internal const int DontDestroyOnLoadHandle = -1;

        static Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static List<SceneRecord> s_Scenes = new List<SceneRecord>();
        static List<KeyValuePair<string, LoadSceneMode>> s_Pending = new List<KeyValuePair<string, LoadSceneMode>>();
        static int s_NextHandle = 1;
        static int s_ActiveHandle;
        static int s_BuildingHandle;

        /// <summary>
        /// Unity's SceneManager also raises sceneUnloaded and activeSceneChanged when a Single load
        /// replaces scenes. Only sceneLoaded exists in this stub.
        /// </summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            SceneRecord ddol = new SceneRecord();
            ddol.m_Handle = DontDestroyOnLoadHandle;
            ddol.m_Name = "DontDestroyOnLoad";
            s_Scenes.Add(ddol);
            SceneRecord untitled = NewRecord("Untitled");
            s_ActiveHandle = untitled.m_Handle;
            s_BuildingHandle = 0;
        }

        static SceneRecord NewRecord(string name)
        {
            SceneRecord r = new SceneRecord();
            r.m_Handle = s_NextHandle++;
            r.m_Name = name;
            s_Scenes.Add(r);
            return r;
        }

        internal static SceneRecord Find(int handle)
        {
            foreach (SceneRecord r in s_Scenes)
            {
                if (r.m_Handle == handle) return r;
            }
            return null;
        }

        // New GameObjects belong to the scene being built, else to the active scene.
        internal static int HandleForNewObjects { get { return s_BuildingHandle != 0 ? s_BuildingHandle : s_ActiveHandle; } }

        internal static void RegisterBuilder(string sceneName, Action builder)
        {
            s_Builders[sceneName] = builder;
        }

        public static Scene GetActiveScene() { return new Scene(s_ActiveHandle); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!s_Builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            s_Pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
        }

        // End of frame: performs the loads asked for during the frame. Returns whether any ran.
        internal static bool ProcessPendingLoads()
        {
            if (s_Pending.Count == 0) return false;
            while (s_Pending.Count > 0)
            {
                KeyValuePair<string, LoadSceneMode> load = s_Pending[0];
                s_Pending.RemoveAt(0);
                if (load.Value == LoadSceneMode.Single)
                {
                    foreach (GameObject go in EngineLoop.s_GameObjects.ToArray())
                    {
                        if (go.m_Transform.m_Parent == null && !go.m_Destroyed && !go.m_IsPrefab && go.m_SceneHandle != DontDestroyOnLoadHandle)
                        {
                            EngineLoop.DestroyGameObject(go);
                        }
                    }
                    s_Scenes.RemoveAll(r => r.m_Handle != DontDestroyOnLoadHandle);
                }
                SceneRecord record = NewRecord(load.Key);
                if (load.Value == LoadSceneMode.Single)
                {
                    s_ActiveHandle = record.m_Handle;
                }
                int previous = s_BuildingHandle;
                s_BuildingHandle = record.m_Handle;
                try
                {
                    EngineLoop.Build(s_Builders[load.Key]);
                }
                catch (Exception e)
                {
                    EngineLoop.ReportException(e);
                }
                finally
                {
                    s_BuildingHandle = previous;
                }
                Action<Scene, LoadSceneMode> handler = sceneLoaded;
                if (handler != null)
                {
                    foreach (Delegate d in handler.GetInvocationList())
                    {
                        try
                        {
                            ((Action<Scene, LoadSceneMode>)d)(new Scene(record.m_Handle), load.Value);
                        }
                        catch (Exception e)
                        {
                            EngineLoop.ReportException(e);
                        }
                    }
                }
            }
            return true;
        }
    }
}
