using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs endless mode from the EB_EndlessBase scene. The mountain is built from EL_ sub-scenes,
/// loaded additively and stacked on top of each other: each one starts at the top of the one
/// below, and its highest EndlessEndMarker marks its top. Reaching a marker moves the player on to
/// the next sub-scene and loads another one ahead. Stages say which level sets the sub-scenes come
/// from and how many of each. Also tracks the height climbed this attempt.
/// </summary>
public class EndlessModeManager : MonoBehaviour
{
    private static EndlessModeManager _instance = null;
    public static EndlessModeManager instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// One planned or loaded sub-scene of this run, in climbing order.
    /// </summary>
    private class SubScene
    {
        public string m_Name;
        public int m_StageNum;
        public bool m_FirstInStage;
        public Vector3 m_BasePosition;
        public Vector3 m_TopPosition;
        public GameObject[] m_Roots;
    }

    [SerializeField] private EndlessLevelSet[] m_LevelSets;
    [SerializeField] private EndlessStage[] m_Stages;
    [SerializeField] private Transform m_FirstSubScenePosition;
    [SerializeField] private float m_MinHeightForBonus = 100.0f;
    [SerializeField] private int m_NumSubScenesToLoadAhead = 1;
    [SerializeField] private int m_NumSubScenesToKeepBelowCurrent = 1;

    public float m_CurrentHeight { get; private set; }
    public float m_MaxHeightReachedThisAttempt { get; private set; }

    private List<SubScene> m_SubScenes = new List<SubScene>();
    private int m_NumSubScenesLoaded;
    private int m_CurrentSubSceneIndex;
    private int m_NextStageNumToPlan = 1;
    private int[] m_InitialLevelSetIndices;

    private bool m_LoadInProgress;
    private string m_PendingSubSceneName;
    private bool m_DiscardPendingLoad;

    private PlayerController m_Player;
    private bool m_ClimbStarted;
    private float m_ClimbStartHeight;
    private bool m_RunInProgress;
    private bool m_SentBeatPreviousHeightThisAttempt;

    #region Events

    public delegate void EndlessModeStageAction(int stageNum);
    public static event EndlessModeStageAction OnMovedToNextStage;
    public void SendEventMovedToNextStage(int stageNum)
    {
        if (OnMovedToNextStage != null)
        {
            OnMovedToNextStage(stageNum);
        }
    }

    public delegate void EndlessModeHeightAction(float heightClimbed);
    public static event EndlessModeHeightAction OnBeatPreviousHeight;
    public void SendEventBeatPreviousHeight(float heightClimbed)
    {
        if (OnBeatPreviousHeight != null)
        {
            OnBeatPreviousHeight(heightClimbed);
        }
    }

    public delegate void EndlessModeSubSceneAction(string subSceneName);
    /// <summary>
    /// Sent once a sub-scene has been loaded and placed. Objects already in play check whether they
    /// have been left behind.
    /// </summary>
    public static event EndlessModeSubSceneAction OnSubSceneLoaded;
    public void SendEventSubSceneLoaded(string subSceneName)
    {
        if (OnSubSceneLoaded != null)
        {
            OnSubSceneLoaded(subSceneName);
        }
    }

    #endregion

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }

        // Each run starts from the same place in every level set.
        m_InitialLevelSetIndices = new int[m_LevelSets.Length];
        for (int i = 0; i < m_LevelSets.Length; i++)
        {
            m_InitialLevelSetIndices[i] = m_LevelSets[i].m_CurrentLevelIndex;
        }
    }

    private void Start()
    {
        EndlessEndMarker.OnReachedEnd += HandleEventReachedEnd;
        LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;
        LevelManager.OnStartedClimbingMountain += HandleEventStartedClimbingMountain;
        SceneManager.sceneLoaded += HandleEventSceneLoaded;

        m_Player = FindObjectOfType<PlayerController>();
        Util.WarnIfObjectNull(() => m_Player);

        PlanSubScenesUpTo(0);
        LoadNextSubSceneIfNeeded();
    }

    private void OnDestroy()
    {
        EndlessEndMarker.OnReachedEnd -= HandleEventReachedEnd;
        LevelManager.OnPlayerStartingLevel -= HandleEventPlayerStartingLevel;
        LevelManager.OnStartedClimbingMountain -= HandleEventStartedClimbingMountain;
        SceneManager.sceneLoaded -= HandleEventSceneLoaded;
    }

    private void Update()
    {
        if (!m_ClimbStarted || m_Player == null)
        {
            return;
        }

        m_CurrentHeight = Mathf.Max(0.0f, m_Player.transform.position.y - m_ClimbStartHeight);

        // Only live play counts towards the record, not falling after death.
        if (LevelManager.instance != null && LevelManager.instance.m_GameState == GameState.Normal &&
            m_CurrentHeight > m_MaxHeightReachedThisAttempt)
        {
            m_MaxHeightReachedThisAttempt = m_CurrentHeight;
            CheckIfBeatPreviousHeight();
        }
    }

    #region Heights

    /// <summary>
    /// Announces once per attempt that the saved best has been passed. A best of 0 means there has
    /// been no run before, so there is nothing to beat.
    /// </summary>
    private void CheckIfBeatPreviousHeight()
    {
        if (m_SentBeatPreviousHeightThisAttempt || P_GameManager.instance == null || P_GameManager.instance.m_GameData == null)
        {
            return;
        }

        float previousBest = P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed;
        if (previousBest > 0.0f && m_MaxHeightReachedThisAttempt > previousBest)
        {
            m_SentBeatPreviousHeightThisAttempt = true;
            Debug.Log("Beat previous best endless height of " + previousBest + " with height: " + m_MaxHeightReachedThisAttempt);
            SendEventBeatPreviousHeight(previousBest);
        }
    }

    /// <summary>
    /// Stores this attempt's height as the best if it beats it. Saving is left to the caller.
    /// </summary>
    public void StoreNewMaxHeightIfBeatBest()
    {
        GameData gameData = P_GameManager.instance.m_GameData;
        if (m_MaxHeightReachedThisAttempt > gameData.m_EndlessModeMaxHeightClimbed)
        {
            Debug.Log("Storing new best endless height: " + m_MaxHeightReachedThisAttempt + ", previous best was: " + gameData.m_EndlessModeMaxHeightClimbed);
            gameData.m_EndlessModeMaxHeightClimbed = m_MaxHeightReachedThisAttempt;
        }
    }

    public bool ShouldWeAwardBonusForReachingMinHeight()
    {
        return m_MaxHeightReachedThisAttempt >= m_MinHeightForBonus;
    }

    #endregion

    #region Sub-scenes

    public string GetCurrentSubSceneName()
    {
        if (m_CurrentSubSceneIndex < m_SubScenes.Count)
        {
            return m_SubScenes[m_CurrentSubSceneIndex].m_Name;
        }
        return "None";
    }

    /// <summary>
    /// Extends the run's plan a whole stage at a time until it holds the given index. Past the last
    /// stage the last one repeats, each time as a new stage number.
    /// </summary>
    private void PlanSubScenesUpTo(int index)
    {
        while (m_SubScenes.Count <= index)
        {
            int numPlannedBefore = m_SubScenes.Count;
            int stageIndex = Mathf.Min(m_NextStageNumToPlan - 1, m_Stages.Length - 1);
            EndlessStage stage = m_Stages[stageIndex];

            if (stage.m_EndlessLevelConfigs != null)
            {
                foreach (EndlessLevelConfig levelConfig in stage.m_EndlessLevelConfigs)
                {
                    EndlessLevelSet levelSet = m_LevelSets[levelConfig.m_SetToSpawnFromIndex];

                    for (int i = 0; i < levelConfig.m_NumLevelsToSpawn; i++)
                    {
                        // Levels come out of a set in order, going round again after the last one.
                        levelSet.m_CurrentLevelIndex = levelSet.m_CurrentLevelIndex % levelSet.m_LevelNames.Length;

                        SubScene subScene = new SubScene();
                        subScene.m_Name = levelSet.m_LevelNames[levelSet.m_CurrentLevelIndex];
                        subScene.m_StageNum = m_NextStageNumToPlan;
                        subScene.m_FirstInStage = (m_SubScenes.Count == numPlannedBefore);
                        m_SubScenes.Add(subScene);

                        levelSet.m_CurrentLevelIndex++;
                    }
                }
            }

            m_NextStageNumToPlan++;

            if (m_SubScenes.Count == numPlannedBefore)
            {
                Debug.LogError("Endless stage " + (m_NextStageNumToPlan - 1) + " has no levels to spawn, cannot build any more of the endless mountain");
                return;
            }
        }
    }

    /// <summary>
    /// Loads one sub-scene at a time until the current one and the set number above it are loaded.
    /// </summary>
    private void LoadNextSubSceneIfNeeded()
    {
        if (m_LoadInProgress)
        {
            return;
        }

        int numSubScenesWanted = m_CurrentSubSceneIndex + 1 + m_NumSubScenesToLoadAhead;
        if (m_NumSubScenesLoaded >= numSubScenesWanted)
        {
            return;
        }

        PlanSubScenesUpTo(m_NumSubScenesLoaded);
        if (m_NumSubScenesLoaded >= m_SubScenes.Count)
        {
            return;
        }

        m_LoadInProgress = true;
        m_PendingSubSceneName = m_SubScenes[m_NumSubScenesLoaded].m_Name;
        Debug.Log("Loading endless sub-scene " + m_NumSubScenesLoaded + ": " + m_PendingSubSceneName);
        SceneManager.LoadScene(m_PendingSubSceneName, LoadSceneMode.Additive);
    }

    private void HandleEventSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!m_LoadInProgress || mode != LoadSceneMode.Additive || scene.name != m_PendingSubSceneName)
        {
            return;
        }

        m_LoadInProgress = false;

        if (m_DiscardPendingLoad)
        {
            // Requested by a run that has since been restarted.
            m_DiscardPendingLoad = false;
            DestroyRoots(scene.GetRootGameObjects());
            LoadNextSubSceneIfNeeded();
            return;
        }

        int index = m_NumSubScenesLoaded;
        SubScene subScene = m_SubScenes[index];
        subScene.m_Roots = scene.GetRootGameObjects();
        PlaceSubScene(subScene, index);
        m_NumSubScenesLoaded++;

        Debug.Log("Loaded endless sub-scene " + index + ": " + subScene.m_Name + " (stage " + subScene.m_StageNum + ") at height " + subScene.m_BasePosition.y);

        // Objects of the new sub-scene have not started yet, so only the older ones check whether
        // they have been left behind.
        SendEventSubSceneLoaded(subScene.m_Name);

        LoadNextSubSceneIfNeeded();
    }

    /// <summary>
    /// Each sub-scene is built with its bottom at the origin. It is moved onto the top of the one
    /// below, and its top is its highest end marker.
    /// </summary>
    private void PlaceSubScene(SubScene subScene, int index)
    {
        if (index == 0)
        {
            subScene.m_BasePosition = (m_FirstSubScenePosition != null) ? m_FirstSubScenePosition.position : transform.position;
        }
        else
        {
            subScene.m_BasePosition = m_SubScenes[index - 1].m_TopPosition;
        }

        EndlessEndMarker highestMarker = null;
        foreach (GameObject root in subScene.m_Roots)
        {
            root.transform.position += subScene.m_BasePosition;

            EndlessEndMarker[] markers = root.GetComponentsInChildren<EndlessEndMarker>();
            foreach (EndlessEndMarker marker in markers)
            {
                if (highestMarker == null || marker.transform.position.y > highestMarker.transform.position.y)
                {
                    highestMarker = marker;
                }
            }
        }

        subScene.m_TopPosition = new Vector3(subScene.m_BasePosition.x, highestMarker.transform.position.y, subScene.m_BasePosition.z);
    }

    private void HandleEventReachedEnd()
    {
        m_CurrentSubSceneIndex++;
        PlanSubScenesUpTo(m_CurrentSubSceneIndex);

        if (m_CurrentSubSceneIndex < m_SubScenes.Count)
        {
            SubScene current = m_SubScenes[m_CurrentSubSceneIndex];
            Debug.Log("Reached end of endless sub-scene, now climbing sub-scene " + m_CurrentSubSceneIndex + ": " + current.m_Name + ", stage " + current.m_StageNum);

            if (current.m_FirstInStage && current.m_StageNum > 1)
            {
                SendEventMovedToNextStage(current.m_StageNum);
            }
        }

        LoadNextSubSceneIfNeeded();
    }

    /// <summary>
    /// -1 for objects that are not part of a loaded sub-scene, e.g. those of the base scene.
    /// </summary>
    private int GetSubSceneIndexOfObject(GameObject obj)
    {
        GameObject root = obj.transform.root.gameObject;
        for (int i = 0; i < m_NumSubScenesLoaded; i++)
        {
            if (m_SubScenes[i].m_Roots != null && System.Array.IndexOf(m_SubScenes[i].m_Roots, root) >= 0)
            {
                return i;
            }
        }
        return -1;
    }

    public bool IsObjectInSubScene(GameObject obj)
    {
        return GetSubSceneIndexOfObject(obj) >= 0;
    }

    /// <summary>
    /// True for sub-scene objects left behind: two or more sub-scenes below the current one, or
    /// fallen below the lowest sub-scene kept. The base scene is where every restart begins, so its
    /// objects are kept, as are the player, anything carrying the player and anything the grapple
    /// hangs on.
    /// </summary>
    public bool ShouldThisObjectBeTidiedUp(GameObject obj)
    {
        if (obj == null || obj.GetComponentInChildren<PlayerController>() != null)
        {
            return false;
        }

        DynamicObject dynamicObject = obj.GetComponent<DynamicObject>();
        if (dynamicObject != null && dynamicObject.m_IsGrappleAttachedToMe)
        {
            return false;
        }

        int oldestSubSceneKept = m_CurrentSubSceneIndex - m_NumSubScenesToKeepBelowCurrent;
        if (oldestSubSceneKept <= 0 || oldestSubSceneKept >= m_NumSubScenesLoaded)
        {
            return false;
        }

        int subSceneIndex = GetSubSceneIndexOfObject(obj);
        if (subSceneIndex < 0)
        {
            return false;
        }

        if (subSceneIndex < oldestSubSceneKept)
        {
            return true;
        }

        return obj.transform.position.y < m_SubScenes[oldestSubSceneKept].m_BasePosition.y;
    }

    private void DestroyRoots(GameObject[] roots)
    {
        if (roots == null)
        {
            return;
        }

        foreach (GameObject root in roots)
        {
            if (root != null)
            {
                Destroy(root);
            }
        }
    }

    /// <summary>
    /// Throws the climbed sub-scenes away and builds the mountain again from its first sub-scene.
    /// </summary>
    private void RestartRun()
    {
        Debug.Log("Restarting endless run, removing " + m_NumSubScenesLoaded + " loaded sub-scenes");

        for (int i = 0; i < m_NumSubScenesLoaded; i++)
        {
            DestroyRoots(m_SubScenes[i].m_Roots);
        }

        if (m_LoadInProgress)
        {
            m_DiscardPendingLoad = true;
        }

        m_SubScenes.Clear();
        m_NumSubScenesLoaded = 0;
        m_CurrentSubSceneIndex = 0;
        m_NextStageNumToPlan = 1;
        for (int i = 0; i < m_LevelSets.Length; i++)
        {
            m_LevelSets[i].m_CurrentLevelIndex = m_InitialLevelSetIndices[i];
        }

        PlanSubScenesUpTo(0);
        LoadNextSubSceneIfNeeded();
    }

    #endregion

    #region Level events

    private void HandleEventPlayerStartingLevel()
    {
        // A revive carries on the same attempt from where the player was.
        if (LevelManager.instance != null && LevelManager.instance.m_RecoveryUsedLastTimePlayerReset)
        {
            return;
        }

        m_CurrentHeight = 0.0f;
        m_MaxHeightReachedThisAttempt = 0.0f;
        m_ClimbStarted = false;
        m_SentBeatPreviousHeightThisAttempt = false;

        if (m_RunInProgress)
        {
            m_RunInProgress = false;
            RestartRun();
        }
    }

    private void HandleEventStartedClimbingMountain()
    {
        if (m_Player == null)
        {
            m_Player = FindObjectOfType<PlayerController>();
        }

        // Heights are measured from where the attempt's first climb began, which a revive keeps.
        if (!m_ClimbStarted && m_Player != null)
        {
            m_ClimbStarted = true;
            m_ClimbStartHeight = m_Player.transform.position.y;
        }

        m_RunInProgress = true;
    }

    #endregion
}
