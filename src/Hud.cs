/*
 * Drives the in-level heads-up display by reacting to static events from the level, pickup,
 * level-end and endless-mode managers and by polling game state every frame. Start subscribes each
 * handler and OnDestroy removes the same set. HandleEventPlayerStartingLevel decides which child
 * groups are visible for the current mode and challenge type, and it seeds the injury count that
 * Update later compares against. While the group is active, Update writes the endless-mode height,
 * or for normal levels the timed countdown or the injuries left. Handlers that need delays start
 * coroutines by name, and these sequence the fades, pops and pulses.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;

public class Hud : UIGroup {

    // ------ UI displays ------
    [SerializeField]
    private Text m_TextDebugFPS;

    [SerializeField]
    private UIGroup m_UIGroupTimer; // This is used in both Endless Mode and Timed Challenge Levels
    [SerializeField]
    private UIGroup m_UIGroupFinalWarningTimer; // This is used in both Endless Mode and Timed Challenge Levels
    [SerializeField]
    private Text m_TextFinalWarningTimer;
    [SerializeField]
    private Text m_TextLevelTimeBeforeDecimal;
    [SerializeField]
    private Text m_TextLevelTimeAfterDecimal;
    [SerializeField]
    private Text m_Text_HeightReached;
    [SerializeField]
    private Text m_TextNumInjuries;
    [SerializeField]
    private Text m_PickupCount;
    [SerializeField]
    private UIGroup m_UIGroupStarPickupDisplays;
    [SerializeField]
    private UIGroup m_UIGroupEndlessModeStarCount;
    [SerializeField]
    private UIGroup m_UIGroupFinalInjuryWarning;

    [SerializeField]
    private UIGroup m_UIGroup_Injuries;

    [SerializeField]
    private LevelStarRating m_LevelStarRating;

    /// <summary>
    /// Update compares the time left against this with a strict less-than and shows the ceiling of
    /// the time left, so 4.2 seconds left displays as "5".
    /// </summary>
    [SerializeField]
    private float m_SecondsLeftWhenFinalTimerWarningAppears = 5.9f;
    
    [SerializeField]
    private UIGroup m_UIGroup_HiddenPauseButton;

    [SerializeField]
    private UIGroup m_UIGroupEndlessModeNewStageReached;
    [SerializeField]
    private LocalizationParamsManager m_ParamEndlessModeNewStageReached;

    [SerializeField]
    private UIGroup m_UIGroupEndlessModeBeatBestHeight;
    [SerializeField]
    private Text m_TextEndlessModeBeatBestHeight;

    [SerializeField]
    private Color m_ColorWarningText;

    /// <summary>
    /// A cached copy of the endless-mode height, refreshed in Update only while the game state is
    /// Normal.
    /// </summary>
    private float m_CurrentHeight = 0f;
    /// <summary>
    /// Holds the last whole-second value shown in the final warning. It starts at 0, so the first
    /// value below the threshold always differs from it and triggers the scale pop.
    /// </summary>
    private int m_WarningTimerLastFrame = 0;

    /// <summary>
    /// Holds the injuries left as last seen by Update. HandleEventPlayerStartingLevel seeds it so
    /// that the first frame of a level does not count as a change.
    /// </summary>
    private int m_NumInjuriesLeftLastFrame = 0;

    /// <summary>
    /// Captured once in Awake so HandleEventPlayerStartingLevel can undo the warning colour applied
    /// when one injury is left.
    /// </summary>
    private Color m_OriginalTextColor;

    [SerializeField]
    private StarIcon m_Prefab_StarIcon;
    /// <summary>
    /// The parent for the single star icon that is instantiated in Awake for the endless-mode star
    /// count.
    /// </summary>
    [SerializeField]
    private Transform m_AnchorStarCountForEndlessMode;
    // This is the star icon that pops out of the 'pickup count' number when the player collects it
    private StarIcon m_StarIconForEndlessStarCount;

    // ------ Debug ------
    [SerializeField]
    private bool m_TurnOnFpsForPlayInEditor;

    /// <summary>
    /// Checks the inspector references, records the injury text's starting colour and builds the
    /// endless-mode star icon. All of this happens before any event handler can run.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        // The FPS text gets a hard error as well as the warning, because Update dereferences it
        // every active frame without a null check.
        if (m_TextDebugFPS == null) {
            Debug.LogError("Inspector: fps component has not been set");
        }

        Util.WarnIfObjectNull(() => m_TextDebugFPS);
        Util.WarnIfObjectNull(() => m_UIGroupTimer);
        Util.WarnIfObjectNull(() => m_UIGroupFinalWarningTimer);
        Util.WarnIfObjectNull(() => m_TextFinalWarningTimer);
        Util.WarnIfObjectNull(() => m_TextLevelTimeBeforeDecimal);
        Util.WarnIfObjectNull(() => m_TextLevelTimeAfterDecimal);
        Util.WarnIfObjectNull(() => m_TextNumInjuries);
        Util.WarnIfObjectNull(() => m_PickupCount);
        Util.WarnIfObjectNull(() => m_UIGroup_Injuries);
        Util.WarnIfObjectNull(() => m_Text_HeightReached);
        Util.WarnIfObjectNull(() => m_UIGroupStarPickupDisplays);
        Util.WarnIfObjectNull(() => m_UIGroupEndlessModeStarCount);
        Util.WarnIfObjectNull(() => m_LevelStarRating);
        Util.WarnIfObjectNull(() => m_UIGroup_HiddenPauseButton);
        Util.WarnIfObjectNull(() => m_UIGroupEndlessModeNewStageReached);
        Util.WarnIfObjectNull(() => m_ParamEndlessModeNewStageReached);
        Util.WarnIfObjectNull(() => m_UIGroupEndlessModeBeatBestHeight);
        Util.WarnIfObjectNull(() => m_TextEndlessModeBeatBestHeight);

        // This has to run before any injury warning recolours the text, or the warning colour
        // would be captured as the original.
        m_OriginalTextColor = m_TextNumInjuries.color;

        m_StarIconForEndlessStarCount = GameObject.Instantiate(m_Prefab_StarIcon);
        // Passing false keeps the prefab's local position, rotation and scale relative to the
        // anchor instead of its world placement.
        m_StarIconForEndlessStarCount.gameObject.transform.SetParent(m_AnchorStarCountForEndlessMode, false);
    }

    protected override void Start() {
        base.Start();

        // Every += here has a matching -= in OnDestroy. Adding an event in one place without the
        // other leaves a handler attached or missing.
        LevelManager.OnStartedClimbingMountain += HandleEventStartedClimbingMountain;
        Pickup.PickupCollected += HandleEventPickupCollected;
        PickupManager.AllPickupsCollected += HandleEventAllPickupsCollected;
        LevelManager.OnPlayerKilled += HandleEventPlayerKilled;
        LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;
        LevelManager.OnPlayerInjuryCollision += HandleEventPlayerInjuryCollision;

        LevelEnd.OnReachedEndOfLevelScreen += HandleEventEndScreenReached;

        EndlessModeManager.OnMovedToNextStage += HandleEventEndlessModeMovedToNextStage;
        EndlessModeManager.OnBeatPreviousHeight += HandleEventBeatPreviousHeight;

        // Several handlers dereference PickupManager.instance directly, so its absence is flagged
        // here.
        Util.WarnIfObjectNull(() => PickupManager.instance);
    }

    /// <summary>
    /// The events are static, so they keep references to this instance. Without these removals, a
    /// destroyed Hud would still be called after the scene unloads.
    /// </summary>
    private void OnDestroy() {
        LevelManager.OnStartedClimbingMountain -= HandleEventStartedClimbingMountain;
        Pickup.PickupCollected -= HandleEventPickupCollected;
        PickupManager.AllPickupsCollected -= HandleEventAllPickupsCollected;
        LevelManager.OnPlayerKilled -= HandleEventPlayerKilled;
        LevelManager.OnPlayerStartingLevel -= HandleEventPlayerStartingLevel;
        LevelManager.OnPlayerInjuryCollision -= HandleEventPlayerInjuryCollision;

        LevelEnd.OnReachedEndOfLevelScreen -= HandleEventEndScreenReached;

        EndlessModeManager.OnMovedToNextStage -= HandleEventEndlessModeMovedToNextStage;
        EndlessModeManager.OnBeatPreviousHeight -= HandleEventBeatPreviousHeight;
    }

    /// <summary>
    /// All work is skipped while the group is inactive, so a hidden HUD does not update its height,
    /// timer or injury displays.
    /// </summary>
    void Update() {
        if (m_GroupActive) {
            // The FPS text is only written while it is visible, and ToggleDebugDisplayFPS switches
            // that visibility.
            if (m_TextDebugFPS.gameObject.activeSelf) {
                m_TextDebugFPS.text = LevelManager.instance.GetCurrentFPS().ToString("F0");
            }

            // Display height in endless mode
            if (LevelManager.instance.m_GameMode == GameMode.Endless) {
                // Outside the Normal game state the height text keeps its last value.
                if (LevelManager.instance.m_GameState == GameState.Normal) {
                    m_CurrentHeight = EndlessModeManager.instance.m_CurrentHeight;

                    m_Text_HeightReached.text = m_CurrentHeight.ToString("F0") + "m";
                }
            }
            else {
                // Unlike HandleEventPlayerStartingLevel, this branch does not null-check
                // ChallengeManager.instance or its current challenge.
                switch (ChallengeManager.instance.m_CurrentChallenge.m_ChallengeType) {
                    case ChallengeType.None:
                        // Do nothing

                        break;
                    case ChallengeType.Timed:
                        float maxTime = ChallengeManager.instance.m_CurrentChallenge.m_MaxTime;
                        float timeNow = LevelManager.instance.GetTimeBeenPlayingLevel();
                        // This goes negative once the playing time passes the limit. The branches
                        // below clamp the main display but not the warning check.
                        float timeLeft = maxTime - timeNow;

                        // For example, a 60-second limit with 12.34 seconds played leaves 47.66,
                        // which takes the countdown branch.
                        if (timeNow <= maxTime) {
                            // Exactly 0 means the level clock has not advanced, so the full limit
                            // is shown, for example "60" and ".0".
                            if (timeNow == 0f) {
                                // Just started playing, don't bother lopping off the millisecond figure
                                m_TextLevelTimeBeforeDecimal.text = (maxTime).ToString("F0");
                                m_TextLevelTimeAfterDecimal.text = ".0";
                            }
                            else {
                                // Display time left
                                // (this will never count down to 0.0 and will cut off at 0.1 :) )
                                m_TextLevelTimeBeforeDecimal.text = Mathf.Floor(timeLeft).ToString("F0");
                                // With 47.66 left, Floor gives "47", and 47.66 % 1 is about 0.66,
                                // which formats as "0.7". Substring(1) removes the leading zero to
                                // leave ".7".
                                m_TextLevelTimeAfterDecimal.text = (timeLeft % 1).ToString("F1").Substring(1);
                            }
                        }
                        else {
                            // When time's up, don't display -0.1, keep it at 0
                            m_TextLevelTimeBeforeDecimal.text = "0";
                            // Once the limit has passed, the display stays at "0" and ".0" instead
                            // of showing a negative time.
                            m_TextLevelTimeAfterDecimal.text = ".0";
                        }

                        // This check has no lower bound, so it keeps running after the limit has
                        // passed.
                        if (timeLeft < m_SecondsLeftWhenFinalTimerWarningAppears) {
                            int timeLeftCeil = (int)Mathf.Ceil(timeLeft);
                            m_TextFinalWarningTimer.text = timeLeftCeil.ToString();

                            // The pop fires only when the whole-second value changes. Going from
                            // 4.9 to 4.2 leaves the value at 5 and causes no pop, while going from
                            // 4.0 to 3.9 moves it to 4 and pops again.
                            if (timeLeftCeil != m_WarningTimerLastFrame) {
                                // Only refresh this the first time it count's to 5, not every frame after
                                m_UIGroupFinalWarningTimer.SetActiveStateWithScale(true);
                            }

                            m_WarningTimerLastFrame = timeLeftCeil;
                        }

                        break;
                    case ChallengeType.Injury:
                        // For example, a limit of 3 with 2 impacts gives 1 left, which triggers
                        // the final warning below.
                        int injuriesLeft = ChallengeManager.instance.m_CurrentChallenge.m_MaxInjuries - LevelManager.instance.m_PlayerNumCollisionImpacts;
                        // HandleEventPlayerInjuryCollision writes the number text, and this block
                        // only adds the pop and warnings when the value differs from last frame's.
                        if (injuriesLeft != m_NumInjuriesLeftLastFrame) {
                            m_NumInjuriesLeftLastFrame = injuriesLeft;
                            m_UIGroup_Injuries.SetActiveState(false);
                            // The group is turned off immediately and then turned on with scale,
                            // so each change starts the scale-in from an inactive group.
                            m_UIGroup_Injuries.SetActiveStateWithScale(true);

                            // The warning colour set here stays until
                            // HandleEventPlayerStartingLevel restores the original colour for an
                            // Injury challenge.
                            if (injuriesLeft == 1) {
                                // This sound happens when you're one shot away from losing
                                SoundManager.Instance.PlayOneShotSound("event:/Music/AlarmSingle", this.transform);

                                m_UIGroupFinalInjuryWarning.SetActiveStateWithScale(true);
                                // The warning is scaled in and then immediately starts a 4-second
                                // fade-out, so it shows only briefly.
                                m_UIGroupFinalInjuryWarning.SetActiveStateWithFade(false, 4f);

                                m_TextNumInjuries.color = m_ColorWarningText;
                            }
                        }

                        break;
                    default:
                        break;
                }
            }
        }
    }

    public override void SetActiveState(bool switchOn) {
        base.SetActiveState(switchOn);
    }

    /// <summary>
    /// This only flips visibility, and Update stops writing the FPS value while it is hidden.
    /// </summary>
    public void ToggleDebugDisplayFPS() {
        if (m_TextDebugFPS.gameObject.activeSelf) {
            m_TextDebugFPS.gameObject.SetActive(false);
        }
        else {
            m_TextDebugFPS.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Flips P_GameManager's high frame rate mode to the opposite of its current value.
    /// </summary>
    public void ToggleDebugFPSMode() {
        if (P_GameManager.instance.m_HighFrameRateMode) {
            P_GameManager.instance.SetHighFrameRateModeActive(false);
        }
        else {
            P_GameManager.instance.SetHighFrameRateModeActive(true);
        }
    }

    /// <summary>
    /// Each press starts its own coroutine, so repeated presses each schedule a separate fade after
    /// 2 seconds.
    /// </summary>
    public void Button_ActivateHiddenPauseButton() {
        m_UIGroup_HiddenPauseButton.SetActiveState(true);
        StartCoroutine("CR_DeactivateHiddenPauseButton");
    }

    IEnumerator CR_DeactivateHiddenPauseButton() {
        // Handled light up for this group here because setting the parent to inactive and active would interrupt fade
        yield return new WaitForSeconds(2f);

        // The group stays fully visible for 2 seconds and then fades out over 1 second.
        m_UIGroup_HiddenPauseButton.SetActiveStateWithFade(false, 1f);
    }

    /// <summary>
    /// In endless mode this enables the height text, which HandleEventPlayerStartingLevel turned
    /// off, and writes the height at once. Normal levels instead seed the star rating with the
    /// pickups already collected.
    /// </summary>
    void HandleEventStartedClimbingMountain() {
        if (LevelManager.instance.m_GameMode == GameMode.Endless) {
            m_Text_HeightReached.enabled = true;

            m_Text_HeightReached.text = EndlessModeManager.instance.m_CurrentHeight.ToString("F0") + "m";
        }
        else {
            // Display any stars that have been collected previously (on the level)
            m_LevelStarRating.SetInitialStarRating(PickupManager.instance.m_NumLevelPickupsCollectedEver);
        }
    }

    /// <summary>
    /// Each pickup starts a separate coroutine, so pickups collected close together run overlapping
    /// fade sequences on the same group.
    /// </summary>
    void HandleEventPickupCollected(Pickup pickupCollected) {
        StartCoroutine("CR_SinglePickupCollected");
    }

    /// <summary>
    /// The timeline is: end of frame, a 0.3-second fade-in, the count update, a 3.5-second hold,
    /// then a 2.5-second fade-out.
    /// </summary>
    IEnumerator CR_SinglePickupCollected() {
        // Wait until next frame to get the actual total pickup count
        // It wasn't working on the very first pickup in testing without this
        yield return new WaitForEndOfFrame();

        m_UIGroupStarPickupDisplays.SetActiveStateWithFade(true, 0.3f);
        yield return new WaitForSeconds(0.3f);

        // Endless mode shows a running total next to a single star icon. Normal levels reveal the
        // star in the rating that matches the collected count.
        if (LevelManager.instance.m_GameMode == GameMode.Endless) {
            m_PickupCount.text = PickupManager.instance.m_NumLevelPickupsCollectedEver.ToString();
            m_StarIconForEndlessStarCount.MakeEarnedStarAppear(false, false, true);
        }
        else {
            int numPickupsCollected = PickupManager.instance.m_NumLevelPickupsCollectedEver;
            m_LevelStarRating.MakeStarAppear(numPickupsCollected, false, false, true);
        }

        yield return new WaitForSeconds(3.5f);
        m_UIGroupStarPickupDisplays.SetActiveStateWithFade(false, 2.5f);
    }

    void HandleEventAllPickupsCollected() {
        StartCoroutine("CR_EffectForAllPickupsCollected");
    }

    /// <summary>
    /// After a 1.5-second delay, the rating alternates between 1.3 times and its original scale
    /// every 0.5 seconds, four times each, and then ends at the original scale. For example, a
    /// scale of 1 goes 1.3, 1, 1.3, 1 and so on.
    /// </summary>
    IEnumerator CR_EffectForAllPickupsCollected() {
        yield return new WaitForSeconds(1.5f);

        // Make the star rating pulse to this enough, getting bigger and bigger with each pulse
        Vector3 originalSizeOfStarRating = m_LevelStarRating.transform.localScale;
        float maxSizeScale = 1.3f;
        float timeDelay = 0.5f;
        m_LevelStarRating.transform.localScale = originalSizeOfStarRating * maxSizeScale;
        yield return new WaitForSeconds(timeDelay);

        m_LevelStarRating.transform.localScale = originalSizeOfStarRating;
        yield return new WaitForSeconds(timeDelay);

        m_LevelStarRating.transform.localScale = originalSizeOfStarRating * maxSizeScale;
        yield return new WaitForSeconds(timeDelay);

        m_LevelStarRating.transform.localScale = originalSizeOfStarRating;
        yield return new WaitForSeconds(timeDelay);

        m_LevelStarRating.transform.localScale = originalSizeOfStarRating * maxSizeScale;
        yield return new WaitForSeconds(timeDelay);

        m_LevelStarRating.transform.localScale = originalSizeOfStarRating;
        yield return new WaitForSeconds(timeDelay);

        m_LevelStarRating.transform.localScale = originalSizeOfStarRating * maxSizeScale;
        yield return new WaitForSeconds(timeDelay);

        m_LevelStarRating.transform.localScale = originalSizeOfStarRating;
    }

    /// <summary>
    /// Hides the whole HUD at once, with no fade.
    /// </summary>
    void HandleEventPlayerKilled(CauseOfDeath causeOfDeath) {
        SetActiveState(false);
    }

    /// <summary>
    /// Fades the whole HUD in over 1 second. It then sets each child group for the current mode and
    /// challenge, so that leftovers from a previous run are reset.
    /// </summary>
    void HandleEventPlayerStartingLevel() {
        SetActiveStateWithFade(true, 1f);

        switch (LevelManager.instance.m_GameMode) {
            case GameMode.Normal:
                m_Text_HeightReached.enabled = false; // This HUD element only for endless mode

                // This is the only place that guards against a missing ChallengeManager. Update
                // and HandleEventPlayerInjuryCollision use it without checking.
                if (ChallengeManager.instance == null) {
                    Debug.LogError("We are in normal mode but there is no challenge manager, something went horribly wrong");
                }
                else {
                    switch (ChallengeManager.instance.m_CurrentChallenge.m_ChallengeType) {
                        case ChallengeType.None:
                            m_UIGroup_Injuries.SetActiveState(false);
                            m_UIGroupTimer.SetActiveState(false);
                            m_TextLevelTimeBeforeDecimal.enabled = false;
                            break;
                        case ChallengeType.Timed:
                            // A warning left showing from a previous timed run is hidden before
                            // the timer fades in.
                            m_UIGroupFinalWarningTimer.SetActiveState(false);
                            m_UIGroup_Injuries.SetActiveState(false);
                            m_UIGroupTimer.SetActiveStateWithFade(true, 1f);
                            m_TextLevelTimeBeforeDecimal.enabled = true;
                            break;
                        case ChallengeType.Injury:
                            // The final injury warning from a previous run is hidden here too.
                            m_UIGroupFinalInjuryWarning.SetActiveState(false);
                            m_UIGroup_Injuries.SetActiveStateWithFade(true, 1f);
                            m_UIGroupTimer.SetActiveState(false);
                            m_TextLevelTimeBeforeDecimal.enabled = false;

                            // For example, a limit of 5 with 0 impacts shows "5". Storing it as
                            // the last-frame value stops Update from popping the group on the
                            // first frame.
                            int numInjuriesLeft = ChallengeManager.instance.m_CurrentChallenge.m_MaxInjuries - LevelManager.instance.m_PlayerNumCollisionImpacts;
                            m_TextNumInjuries.text = numInjuriesLeft.ToString();
                            m_NumInjuriesLeftLastFrame = numInjuriesLeft;

                            // This undoes the warning colour that Update applies when one injury
                            // was left.
                            m_TextNumInjuries.color = m_OriginalTextColor;
                            break;
                        default:
                            break;
                    }
                }
                break;
            case GameMode.Endless:
                m_UIGroup_Injuries.SetActiveState(false);
                m_UIGroupTimer.SetActiveState(false);
                // The height text stays off until HandleEventPlayerStartingLevel's counterpart,
                // HandleEventStartedClimbingMountain, enables it.
                m_Text_HeightReached.enabled = false;
                break;
        }

        if (LevelManager.instance.m_GameMode == GameMode.Endless) {
            m_UIGroupEndlessModeStarCount.SetActiveState(true);
            m_LevelStarRating.SetActiveState(false);

            // The pickup display group starts hidden in both modes and only appears when
            // CR_SinglePickupCollected fades it in.
            m_UIGroupStarPickupDisplays.SetActiveState(false);
        }
        else {
            m_UIGroupEndlessModeStarCount.SetActiveState(false);
            m_LevelStarRating.SetActiveState(true);

            m_UIGroupStarPickupDisplays.SetActiveState(false);
        }

        m_UIGroupFinalWarningTimer.SetActiveState(false);

        // The count is seeded from the running total, so it is correct before any new pickup
        // arrives.
        m_PickupCount.text = PickupManager.instance.m_NumLevelPickupsCollectedEver.ToString();
    }

    void HandleEventEndScreenReached() {
        SetActiveState(false);
    }

    /// <summary>
    /// This writes only the number. The pop, alarm and warning colour come from Update when it sees
    /// the value change.
    /// </summary>
    void HandleEventPlayerInjuryCollision(float collisionEnergy) {
        if (LevelManager.instance.m_GameMode != GameMode.Endless) {
            int numInjuriesLeft = ChallengeManager.instance.m_CurrentChallenge.m_MaxInjuries - LevelManager.instance.m_PlayerNumCollisionImpacts;
            m_TextNumInjuries.text = numInjuriesLeft.ToString();
        }
    }

    /// <summary>
    /// The stage number is fed into the localisation parameter before the group fades in. The group
    /// then holds for 3 seconds and fades out over 0.5 seconds.
    /// </summary>
    IEnumerator CR_ShowStageReachedEndless(int stageNum) {
        // Then localize "stage ## reached!" and activate that group, countdown, deactivate that group

        m_ParamEndlessModeNewStageReached.SetParameterValue(Constants.m_LOC_Param_StageNum, stageNum.ToString(), true);
        m_UIGroupEndlessModeNewStageReached.SetActiveStateWithFade(true, 0.5f);

        yield return new WaitForSeconds(3f);

        m_UIGroupEndlessModeNewStageReached.SetActiveStateWithFade(false, 0.5f);
    }

    void HandleEventEndlessModeMovedToNextStage(int stageNum) {
        // The string overload of StartCoroutine passes stageNum as the coroutine's single
        // argument.
        StartCoroutine("CR_ShowStageReachedEndless", stageNum);
    }

    IEnumerator CR_BeatPreviousHeightNotice(float heightClimbed) {
        // For example, a height of 152.6 becomes the localised prefix followed by ": 153m".
        m_TextEndlessModeBeatBestHeight.text = ScriptLocalization.EndlessMode_BeatPreviousBestHeight + ": " + heightClimbed.ToString("F0") + "m";
        m_UIGroupEndlessModeBeatBestHeight.SetActiveStateWithFade(true, 0.5f);
        m_UIGroupEndlessModeBeatBestHeight.SetActiveStateWithScale(true);
        yield return new WaitForSeconds(0.8f);

        // Then make it flash a couple of times
        float flashTime = 0.3f;
        // The notice fades out and in twice, 0.3 seconds per step, holds for 1.5 seconds, and then
        // fades out over 0.5 seconds.
        m_UIGroupEndlessModeBeatBestHeight.SetActiveStateWithFade(false, flashTime);
        yield return new WaitForSeconds(flashTime);
        m_UIGroupEndlessModeBeatBestHeight.SetActiveStateWithFade(true, flashTime);
        yield return new WaitForSeconds(flashTime);
        m_UIGroupEndlessModeBeatBestHeight.SetActiveStateWithFade(false, flashTime);
        yield return new WaitForSeconds(flashTime);
        m_UIGroupEndlessModeBeatBestHeight.SetActiveStateWithFade(true, flashTime);
        yield return new WaitForSeconds(1.5f);

        m_UIGroupEndlessModeBeatBestHeight.SetActiveStateWithFade(false, 0.5f);
    }

    void HandleEventBeatPreviousHeight(float heightClimbed) {
        // The height is passed as the coroutine's single argument through the string overload.
        StartCoroutine("CR_BeatPreviousHeightNotice", heightClimbed);
    }
}
