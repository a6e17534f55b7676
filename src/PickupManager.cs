using UnityEngine;

/// <summary>
/// Counts the level's pickups. In a normal level the count includes the pickups the save file has
/// as collected in earlier runs, and m_LevelPickups is in the save file's pickup order. In endless
/// mode the count is just what this run has collected.
/// </summary>
public class PickupManager : MonoBehaviour
{
    private static PickupManager _instance = null;
    public static PickupManager instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Index i matches the saved flag LevelData.m_PickupsCollected[i], so the order must not change.
    /// </summary>
    [SerializeField] private Pickup[] m_Pickups;

    public Pickup[] m_LevelPickups
    {
        get
        {
            return m_Pickups;
        }
    }

    public int m_NumLevelPickupsCollectedEver { get; private set; }

    private bool[] m_PickupsCollectedInEarlierRuns;
    private int m_NumPickupsCollectedInEarlierRuns;
    private bool m_SentAllPickupsCollectedThisAttempt;

    public delegate void PickupManagerAction();
    public static event PickupManagerAction AllPickupsCollected;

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
    }

    private void Start()
    {
        Pickup.PickupCollected += HandleEventPickupCollected;
        LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;

        ReadPickupsCollectedInEarlierRuns();
        m_NumLevelPickupsCollectedEver = m_NumPickupsCollectedInEarlierRuns;
    }

    private void OnDestroy()
    {
        Pickup.PickupCollected -= HandleEventPickupCollected;
        LevelManager.OnPlayerStartingLevel -= HandleEventPlayerStartingLevel;
    }

    private bool IsEndlessMode()
    {
        return LevelManager.instance != null && LevelManager.instance.m_GameMode == GameMode.Endless;
    }

    /// <summary>
    /// Reads the level's saved pickup flags. Read again on every restart, since the end screen saves the
    /// pickups of a finished run.
    /// </summary>
    private void ReadPickupsCollectedInEarlierRuns()
    {
        m_PickupsCollectedInEarlierRuns = new bool[m_Pickups.Length];
        m_NumPickupsCollectedInEarlierRuns = 0;

        if (IsEndlessMode())
        {
            return;
        }

        if (P_GameManager.instance == null || P_GameManager.instance.m_GameData == null)
        {
            Debug.LogWarning("No game data, so treating all pickups on level: " + Util.GetCurrentSceneNameKey() + " as not collected before");
            return;
        }

        LevelData levelData;
        if (!P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(Util.GetCurrentSceneNameKey(), out levelData) || levelData.m_PickupsCollected == null)
        {
            Debug.LogWarning("No saved pickup data for level: " + Util.GetCurrentSceneNameKey() + ", treating all pickups as not collected before");
            return;
        }

        for (int i = 0; i < m_Pickups.Length && i < levelData.m_PickupsCollected.Length; i++)
        {
            if (levelData.m_PickupsCollected[i])
            {
                m_PickupsCollectedInEarlierRuns[i] = true;
                m_NumPickupsCollectedInEarlierRuns++;
            }
        }
    }

    public bool WasCollectedInEarlierRun(Pickup pickup)
    {
        // Read fresh, since pickups may ask before this manager hears of a restart.
        ReadPickupsCollectedInEarlierRuns();

        int index = System.Array.IndexOf(m_Pickups, pickup);
        if (index < 0 || m_PickupsCollectedInEarlierRuns == null || index >= m_PickupsCollectedInEarlierRuns.Length)
        {
            return false;
        }
        return m_PickupsCollectedInEarlierRuns[index];
    }

    private void HandleEventPickupCollected(Pickup pickup)
    {
        if (!IsEndlessMode() && System.Array.IndexOf(m_Pickups, pickup) < 0)
        {
            Debug.LogWarning("Pickup: " + pickup.name + " was collected but is not in the level's pickup list, so it is not counted");
            return;
        }

        m_NumLevelPickupsCollectedEver++;
        Debug.Log("Num pickups collected on level: " + m_NumLevelPickupsCollectedEver);

        if (!IsEndlessMode() && !m_SentAllPickupsCollectedThisAttempt && m_Pickups.Length > 0 && m_NumLevelPickupsCollectedEver >= m_Pickups.Length)
        {
            m_SentAllPickupsCollectedThisAttempt = true;
            SendEventAllPickupsCollected();
        }
    }

    private void HandleEventPlayerStartingLevel()
    {
        // A revive carries on the same attempt, keeping what it has collected.
        if (LevelManager.instance != null && LevelManager.instance.m_RecoveryUsedLastTimePlayerReset)
        {
            return;
        }

        ReadPickupsCollectedInEarlierRuns();
        m_NumLevelPickupsCollectedEver = m_NumPickupsCollectedInEarlierRuns;
        m_SentAllPickupsCollectedThisAttempt = false;
    }

    public void SendEventAllPickupsCollected()
    {
        if (AllPickupsCollected != null)
        {
            AllPickupsCollected();
        }
    }
}
