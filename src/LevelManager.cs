using UnityEngine;
using System.Collections;

/// <summary>
/// Runs the flow of one level scene: the wait and intro before play, climbing, death, revive, restart
/// and reaching the flag. Also holds the pause flag, the gameplay time scale, the play timer, the per
/// level counters and the level's shared tuning values. One per level scene; it is not kept between scenes.
/// </summary>
public class LevelManager : MonoBehaviour
{
    private const string m_EndlessBaseSceneName = "EB_EndlessBase";

    #region Level Setup
    [Header("Level Setup")]
    // Set to Endless on the endless base scene's LevelManager (Awake also forces it there).
    public GameMode m_GameMode = GameMode.Normal;
    public Transform m_PlayerSpawnPosition;
    public Transform m_CameraInitialPlayerFocusPos;
    [SerializeField]
    private float m_TimeToWaitBeforeStartSequence = 2.0f;
    #endregion

    #region Layers
    [Header("Layers")]
    // Plural names are masks, singular names are layer indices.
    public LayerMask m_LayersToIgnoreFromGrappleRaycasts;
    public LayerMask m_LayersToIgnoreFromCatAttackRaycast;
    public LayerMask m_LayersToIgnoreFromExplosionBlockingRaycast;
    public int m_LayerIgnoredFromGrappleRaycasts = 2;
    public int m_LayerUngrappleableSurface = 8;
    public int m_LayerSurfaceHardIce = 9;
    #endregion

    #region Physics Tuning
    [Header("Physics Tuning")]
    public float m_MassAboveWhichObjectConsideredHeavy = 10.0f;
    public float m_MassAboveWhichPlayHeavyImpactSounds = 10.0f;
    public float m_MassAboveWhichCollapserUseLargeAnim = 20.0f;
    // Heat per second; LavaPatch multiplies it by the fixed step.
    public float m_LavaPatchHeatTransferRate = 10.0f;
    #endregion

    #region Prefabs
    [Header("Prefabs")]
    public ParticleSystem m_Prefab_CollapserRubbleParticles;
    public ParticleSystem m_Prefab_IceCollapserRubbleParticles;
    public ParticleSystem m_Prefab_CollapsingPanelRubbleParticles;
    #endregion

    #region Fail Menu
    [Header("Fail Menu")]
    public float m_DistanceFromEndUnderWhichShowEncouragementMessage = 20.0f;
    public int m_SecondsToAllowPressRecoveryButton = 5;
    #endregion

    #region Debug
    [Header("Debug")]
    public bool m_DebugKeyCommandsAllowed = true;
    public bool m_DebugPreventEscapeFromCats = false;
    #endregion

    // Runtime state, counted per scene load.
    public GameState m_GameState { get; private set; }
    public int m_NumDeathsThisLevel { get; private set; }
    // A field, since the fail menu counts each offer with ++.
    [HideInInspector]
    public int m_NumRecoveriesOfferedThisLevel;
    public int m_NumRecoveriesTakenThisLevel { get; private set; }
    public int m_PlayerNumCollisionImpacts { get; private set; }
    public bool m_RecoveryUsedLastTimePlayerReset { get; private set; }
    /// <summary>
    /// The Time.time of the first hook onto the mountain in this attempt.
    /// </summary>
    public float m_TimeFirstFiredGrappleOntoMountain { get; private set; }

    private PlayerController m_Player;

    private bool m_GamePaused;
    private float m_GameplayTimeScale;

    private float m_TimeBeenPlayingLevel;
    private float m_TimeBeenPlayingLevelAtLastRecovery;

    private bool m_LevelLoadedEventSent;
    private bool m_SkipWaitBeforeStartSequenceRequested;

    // FPS is measured in real time, so pause and slow motion do not change it.
    [SerializeField]
    private float m_FPSMeasureInterval = 0.5f;
    private float m_RealTimeLastFrame;
    private float m_RealTimeStartedCountingFrames;
    private int m_NumFramesCounted;
    private float m_RealTimeStartedFPSInterval;
    private int m_NumFramesThisFPSInterval;
    private float m_CurrentFPS;

    // ****************** singleton ****************************
    private static LevelManager _instance = null;

    public static LevelManager instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }

        if (Util.GetCurrentSceneNameKey() == m_EndlessBaseSceneName)
        {
            m_GameMode = GameMode.Endless;
        }

        // The state is set here because the input manager may read it before Start.
        m_GameState = GameState.LevelWaitBeforeStartSequence;
        m_GamePaused = false;
        m_GameplayTimeScale = 1f;

        m_NumDeathsThisLevel = 0;
        m_NumRecoveriesOfferedThisLevel = 0;
        m_NumRecoveriesTakenThisLevel = 0;
        m_PlayerNumCollisionImpacts = 0;
        m_RecoveryUsedLastTimePlayerReset = false;
        m_TimeFirstFiredGrappleOntoMountain = -999f;
        m_TimeBeenPlayingLevel = 0f;
        m_TimeBeenPlayingLevelAtLastRecovery = 0f;
        m_LevelLoadedEventSent = false;
        m_SkipWaitBeforeStartSequenceRequested = false;

        ResetFPSCounters();
        m_CurrentFPS = 0f;

        m_Player = FindObjectOfType<PlayerController>();
        Util.WarnIfObjectNull(() => m_Player);
        Util.WarnIfObjectNull(() => m_PlayerSpawnPosition);
        Util.WarnIfObjectNull(() => m_CameraInitialPlayerFocusPos);

        Debug.Log("Level manager awake in scene " + Util.GetCurrentSceneNameKey() + ", game mode: " + m_GameMode);
    }

    void Start()
    {
        PlayerController.OnPlayerKilled += HandleEventPlayerKilled;
        PlayerController.OnPlayerInjuryCollision += HandleEventPlayerInjuryCollision;
        IntroSequence.OnFinishedIntroSequence += HandleEventFinishedIntroSequence;
        ChallengeManager.OnChallengeFailed += HandleEventChallengeFailed;
        LevelEnd.OnConnectedToEndMarker += HandleEventConnectedToEndMarker;
        LevelEnd.OnReachingEndMarker += HandleEventReachingEndMarker;
        FailMenu.OnContinueToEndOfLevelScreen += HandleEventContinueToEndOfLevelScreen;

        // Started by name so a restart can stop it.
        StartCoroutine("CR_LevelStartSequence");
    }

    void OnDestroy()
    {
        // The instance is left set: other scripts read the game mode in their own OnDestroy while the
        // scene unloads.
        PlayerController.OnPlayerKilled -= HandleEventPlayerKilled;
        PlayerController.OnPlayerInjuryCollision -= HandleEventPlayerInjuryCollision;
        IntroSequence.OnFinishedIntroSequence -= HandleEventFinishedIntroSequence;
        ChallengeManager.OnChallengeFailed -= HandleEventChallengeFailed;
        LevelEnd.OnConnectedToEndMarker -= HandleEventConnectedToEndMarker;
        LevelEnd.OnReachingEndMarker -= HandleEventReachingEndMarker;
        FailMenu.OnContinueToEndOfLevelScreen -= HandleEventContinueToEndOfLevelScreen;
    }

    void Update()
    {
        UpdateFPS();

        // Scaled time, so a pause adds nothing. Death and the end sequences leave the Normal state,
        // which freezes the timer.
        if (m_GameState == GameState.Normal)
        {
            m_TimeBeenPlayingLevel += Time.deltaTime;
        }
    }

    /// <summary>
    /// Waits one frame so every Start has run, announces the level, puts the player on the helicopter,
    /// then waits for the objective banner (or a tap) before the intro.
    /// </summary>
    private IEnumerator CR_LevelStartSequence()
    {
        yield return null;

        LevelLoaded();

        SendEventPlayerStartingLevel();

        float timeStartedWaiting = Time.time;
        while (!m_SkipWaitBeforeStartSequenceRequested && Time.time < timeStartedWaiting + m_TimeToWaitBeforeStartSequence)
        {
            yield return null;
        }

        BeginStartSequence();
    }

    private void LevelLoaded()
    {
        if (P_GameManager.instance != null)
        {
            P_GameManager.instance.m_GameData.m_LastPlayedLevelName = Util.GetCurrentSceneNameKey();

            if (m_GameMode == GameMode.Endless)
            {
                IncrementNumTimesAttemptedEndlessMountain();
            }
        }
        else
        {
            Debug.LogWarning("No game manager, so not storing the last played level");
        }

        // The average FPS covers the level from here on, leaving out the loading frame.
        ResetFPSCounters();

        m_LevelLoadedEventSent = true;
        Debug.Log("Level loaded: " + Util.GetCurrentSceneNameKey() + ", game mode: " + m_GameMode);
        SendEventLevelLoaded();
    }

    private void IncrementNumTimesAttemptedEndlessMountain()
    {
        P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain++;
        Debug.Log("Attempting endless mountain, num times attempted: " + P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain);
    }

    private void BeginStartSequence()
    {
        ChangeGameState(GameState.LevelStartSequence);

        IntroSequence introSequence = FindObjectOfType<IntroSequence>();

        if (introSequence == null)
        {
            Debug.LogWarning("No intro sequence in the level, so going straight to ready to start");
            FinishStartSequence();
        }
        else
        {
            introSequence.StartSequence();
        }
    }

    private void FinishStartSequence()
    {
        ChangeGameState(GameState.ReadyToStart);
        SendEventStartSequenceFinished();
    }

    private void ChangeGameState(GameState newState)
    {
        Debug.Log("Game state changing from " + m_GameState + " to " + newState);
        m_GameState = newState;
    }

    public void SkipWaitBeforeStartSequence()
    {
        if (m_GameState != GameState.LevelWaitBeforeStartSequence)
        {
            return;
        }

        Debug.Log("Skipping wait before start sequence");

        // Before the level is announced the wait cannot be cut short, so the coroutine ends it as
        // soon as it gets there.
        if (m_LevelLoadedEventSent)
        {
            StopCoroutine("CR_LevelStartSequence");
            BeginStartSequence();
        }
        else
        {
            m_SkipWaitBeforeStartSequenceRequested = true;
        }
    }

    public void StartedClimbingMountain()
    {
        if (m_GameState != GameState.ReadyToStart)
        {
            Debug.LogWarning("Started climbing mountain called but game state is " + m_GameState + ", not ReadyToStart - ignoring");
            return;
        }

        m_TimeFirstFiredGrappleOntoMountain = Time.time;
        ChangeGameState(GameState.Normal);

        Debug.Log("Started climbing mountain at time: " + m_TimeFirstFiredGrappleOntoMountain);
        SendEventStartedClimbingMountain();
    }

    /// <summary>
    /// Starts a fresh attempt from the helicopter. The intro is not replayed, and the per level counts
    /// of deaths and recoveries are kept.
    /// </summary>
    public void ReStartLevel()
    {
        Debug.Log("Restarting level");

        SetPauseState(false);
        ReturnToDefaultTimeScale();

        StopCoroutine("CR_LevelStartSequence");

        m_RecoveryUsedLastTimePlayerReset = false;
        m_TimeBeenPlayingLevel = 0f;
        m_TimeBeenPlayingLevelAtLastRecovery = 0f;
        m_PlayerNumCollisionImpacts = 0;

        if (m_GameMode == GameMode.Endless && P_GameManager.instance != null)
        {
            IncrementNumTimesAttemptedEndlessMountain();
        }

        ChangeGameState(GameState.ReadyToStart);

        SendEventPlayerStartingLevel();
        SendEventStartSequenceFinished();
    }

    /// <summary>
    /// Revive after the ad: the player goes back onto the helicopter at the last safe grapple point.
    /// The play timer, deaths and injuries carry on from before. The pause state is left as the ad
    /// manager restored it.
    /// </summary>
    public void ReStartLevelFromResurrection()
    {
        Debug.Log("Restarting level from resurrection");

        ReturnToDefaultTimeScale();

        m_NumRecoveriesTakenThisLevel++;
        m_RecoveryUsedLastTimePlayerReset = true;
        m_TimeBeenPlayingLevelAtLastRecovery = m_TimeBeenPlayingLevel;

        ChangeGameState(GameState.ReadyToStart);

        // Starting level puts the player on the spawn point first, then resurrecting moves the
        // helicopter to the last safe position.
        SendEventPlayerStartingLevel();
        SendEventPlayerResurrecting();
        SendEventStartSequenceFinished();
    }

    #region Pause and Time Scale
    public bool IsGamePaused()
    {
        return m_GamePaused;
    }

    public void SetPauseState(bool paused)
    {
        m_GamePaused = paused;

        if (m_GamePaused)
        {
            Time.timeScale = 0f;
        }
        else
        {
            Time.timeScale = m_GameplayTimeScale;
        }

        Debug.Log("Setting pause state to: " + m_GamePaused + ", time scale now: " + Time.timeScale);
    }

    public void TogglePauseState()
    {
        SetPauseState(!m_GamePaused);
    }

    public void SetTimeScale(float timeScale)
    {
        m_GameplayTimeScale = timeScale;

        // While paused the scale is only stored; unpausing applies it.
        if (!m_GamePaused)
        {
            Time.timeScale = m_GameplayTimeScale;
        }

        Debug.Log("Setting gameplay time scale to: " + m_GameplayTimeScale);
    }

    public void ReturnToDefaultTimeScale()
    {
        SetTimeScale(1f);
    }

    /// <summary>
    /// The gameplay time scale, whether or not the game is paused.
    /// </summary>
    public float GetTimeScale()
    {
        return m_GameplayTimeScale;
    }
    #endregion

    #region Timers and FPS
    /// <summary>
    /// Play time of this attempt: 0 until the first hook, it only runs while climbing and stops on
    /// death or at the flag. A revive carries on from the old value.
    /// </summary>
    public float GetTimeBeenPlayingLevel()
    {
        return m_TimeBeenPlayingLevel;
    }

    public float GetTimeSinceLastRecovery()
    {
        return GetTimeBeenPlayingLevel() - m_TimeBeenPlayingLevelAtLastRecovery;
    }

    /// <summary>
    /// Mean frames per second since the level was announced.
    /// </summary>
    public float GetAverageFPS()
    {
        float timeCounted = m_RealTimeLastFrame - m_RealTimeStartedCountingFrames;

        if (m_NumFramesCounted == 0 || timeCounted <= 0f)
        {
            return GetCurrentFPS();
        }

        return m_NumFramesCounted / timeCounted;
    }

    /// <summary>
    /// Frames per second over the last measuring interval.
    /// </summary>
    public float GetCurrentFPS()
    {
        return m_CurrentFPS;
    }

    private void ResetFPSCounters()
    {
        m_RealTimeLastFrame = Time.realtimeSinceStartup;
        m_RealTimeStartedCountingFrames = m_RealTimeLastFrame;
        m_NumFramesCounted = 0;
        m_RealTimeStartedFPSInterval = m_RealTimeLastFrame;
        m_NumFramesThisFPSInterval = 0;
    }

    private void UpdateFPS()
    {
        float timeNow = Time.realtimeSinceStartup;
        float frameDuration = timeNow - m_RealTimeLastFrame;
        m_RealTimeLastFrame = timeNow;

        m_NumFramesCounted++;
        m_NumFramesThisFPSInterval++;

        // Until the first interval completes, the last frame alone gives the value.
        if (m_CurrentFPS == 0f && frameDuration > 0f)
        {
            m_CurrentFPS = 1f / frameDuration;
        }

        float intervalDuration = timeNow - m_RealTimeStartedFPSInterval;
        if (intervalDuration >= m_FPSMeasureInterval && intervalDuration > 0f)
        {
            m_CurrentFPS = m_NumFramesThisFPSInterval / intervalDuration;
            m_RealTimeStartedFPSInterval = timeNow;
            m_NumFramesThisFPSInterval = 0;
        }
    }
    #endregion

    #region Event Handlers
    private void HandleEventPlayerKilled(CauseOfDeath causeOfDeath, float maxDistClimbedSoFar)
    {
        // The player controller already checks this; it also stops a second kill in the same frame.
        if (m_GameState != GameState.Normal)
        {
            return;
        }

        m_NumDeathsThisLevel++;
        ChangeGameState(GameState.DeathSequence);

        Debug.Log("Player killed, cause of death: " + causeOfDeath + ", max distance climbed: " + maxDistClimbedSoFar + ", num deaths this level: " + m_NumDeathsThisLevel);
        SendEventPlayerKilled(causeOfDeath);
    }

    private void HandleEventPlayerInjuryCollision(float collisionEnergy)
    {
        if (m_GameState != GameState.Normal)
        {
            return;
        }

        // Counted before the event so listeners read the new count.
        m_PlayerNumCollisionImpacts++;
        SendEventPlayerInjuryCollision(collisionEnergy);
    }

    private void HandleEventFinishedIntroSequence()
    {
        // A restart during the intro has already moved on to ReadyToStart or further.
        if (m_GameState != GameState.LevelStartSequence)
        {
            return;
        }

        FinishStartSequence();
    }

    private void HandleEventChallengeFailed(float maxDistClimbed)
    {
        Debug.Log("Challenge failed, killing player. Max distance climbed: " + maxDistClimbed);

        if (m_Player == null)
        {
            Debug.LogError("Challenge failed but there is no player to kill");
            return;
        }

        // Goes through the player's own kill so the usual death flow follows.
        m_Player.Kill(CauseOfDeath.ChallengeFailed);
    }

    private void HandleEventConnectedToEndMarker(Vector3 target)
    {
        if (m_GameState != GameState.Normal)
        {
            return;
        }

        ChangeGameState(GameState.SuckToEndMarkerSequence);
    }

    private void HandleEventReachingEndMarker()
    {
        if (m_GameState != GameState.Normal && m_GameState != GameState.SuckToEndMarkerSequence)
        {
            return;
        }

        ChangeGameState(GameState.LevelEndSequence);
        Debug.Log("Reached end marker, time playing level: " + m_TimeBeenPlayingLevel);
    }

    private void HandleEventContinueToEndOfLevelScreen()
    {
        // Endless has no flag, so the end of the run is where the interstitial gets requested.
        if (m_GameMode != GameMode.Endless)
        {
            return;
        }

        if (P_AdManager.instance == null)
        {
            Debug.LogWarning("No ad manager, so not requesting an interstitial ad");
            return;
        }

        // The next ad is prepared right after the request, as LevelEnd does.
        if (P_AdManager.instance.NeedToShowInterstitialAd())
        {
            SendEventInterAdRequested();

            P_AdManager.instance.PrepareInterstitialAd();
        }
    }
    #endregion

    #region Actions
    public delegate void LevelManagerAction();
    public delegate void LevelManagerKillAction(CauseOfDeath causeOfDeath);
    public delegate void LevelManagerCollisionAction(float collisionEnergy);

    public static event LevelManagerAction OnLevelLoaded;
    public static event LevelManagerAction OnPlayerStartingLevel;
    public static event LevelManagerAction OnStartSequenceFinished;
    public static event LevelManagerAction OnStartedClimbingMountain;
    public static event LevelManagerKillAction OnPlayerKilled;
    public static event LevelManagerCollisionAction OnPlayerInjuryCollision;
    public static event LevelManagerAction OnPlayerResurrecting;
    public static event LevelManagerAction OnInterAdRequested;

    public void SendEventLevelLoaded()
    {
        if (OnLevelLoaded != null)
        {
            OnLevelLoaded();
        }
    }

    public void SendEventPlayerStartingLevel()
    {
        if (OnPlayerStartingLevel != null)
        {
            OnPlayerStartingLevel();
        }
    }

    public void SendEventStartSequenceFinished()
    {
        if (OnStartSequenceFinished != null)
        {
            OnStartSequenceFinished();
        }
    }

    public void SendEventStartedClimbingMountain()
    {
        if (OnStartedClimbingMountain != null)
        {
            OnStartedClimbingMountain();
        }
    }

    public void SendEventPlayerKilled(CauseOfDeath causeOfDeath)
    {
        if (OnPlayerKilled != null)
        {
            OnPlayerKilled(causeOfDeath);
        }
    }

    public void SendEventPlayerInjuryCollision(float collisionEnergy)
    {
        if (OnPlayerInjuryCollision != null)
        {
            OnPlayerInjuryCollision(collisionEnergy);
        }
    }

    public void SendEventPlayerResurrecting()
    {
        if (OnPlayerResurrecting != null)
        {
            OnPlayerResurrecting();
        }
    }

    public void SendEventInterAdRequested()
    {
        if (OnInterAdRequested != null)
        {
            OnInterAdRequested();
        }
    }
    #endregion
}
