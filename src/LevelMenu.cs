/*
 * Drives the map screen shown between levels. Once game data is ready it spawns an endless-mode
 * panel, one panel per map zone and one panel per level marker under a shared popup group, then
 * links the markers and counts completed levels. A coroutine then decides what the map should show
 * after the last session: the endless result, a pan back to a quit level, unlocking the next level
 * or the linked zones, paying owed credits and saving. It ends with at most one follow-up popup or
 * the normal menu overlay. Camera pans are raised as static events and awaited through the shared
 * m_FinishedMovingCam flag. A load request sets m_SkippingToEndOfMapUpdate so the guarded waits
 * collapse, then loads once the update has finished.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using ArabicSupport;
using I2.Loc;

public class LevelMenu : MonoBehaviour
{
    #pragma warning disable 0414
    /// <summary>
    /// Instantiated once per level marker in Initialise and parented under
    /// m_UIGroupSpawnedUIPopups.
    /// </summary>
    [SerializeField]
    RectTransform m_Prefab_LevelInfoPanel;

    /// <summary>
    /// Instantiated once in Initialise; its EndlessModeInfoPanel component is kept in
    /// m_EndlessModeInfoPanel.
    /// </summary>
    [SerializeField]
    RectTransform m_Prefab_EndlessModeInfoPanel;

    /// <summary>
    /// Instantiated once per entry in MapZoneManager.instance.m_MapZones, and made to follow that
    /// zone's object.
    /// </summary>
    [SerializeField]
    RectTransform m_Prefab_ZoneInfoPanel;

    /// <summary>
    /// Parent of every spawned panel. It is made non-interactive at the start of the map update,
    /// made interactive again by BringUpMapMenuOverlay, and hidden while a sub menu is open.
    /// </summary>
    [SerializeField]
    UIGroup m_UIGroupSpawnedUIPopups;

    [SerializeField]
    CreditsDisplay m_CreditsDisplay;

    [SerializeField]
    Button m_SettingsButton;

    /// <summary>
    /// Activated at the end of the map update, but only once the endless max height climbed is
    /// above zero.
    /// </summary>
    [SerializeField]
    UIGroup m_UIGroupLeaderboardButton;

    /// <summary>
    /// Faded in by BringUpMapMenuOverlay, which runs when the map update ends with no popup, or
    /// when a UIInfoPopup closes.
    /// </summary>
    [SerializeField]
    UIGroup m_UIGroupMapMenuButtons;

    /// <summary>
    /// Hidden while a dialogue or the can't-afford zone state is up, and shown again only when a
    /// dialogue closes automatically.
    /// </summary>
    [SerializeField]
    UIGroup m_UIGroupMapScreenOverlays;

    /// <summary>
    /// Added to the panel position when centring the camera on a first-time unlock. With the
    /// default value, a panel at (5,20,0) gives a camera target of (5,33,0).
    /// </summary>
    [SerializeField]
    Vector3 m_OffsetForCameraForCenteredUnlock = new Vector3(0, 13, 0);

    /// <summary>
    /// Passed with m_InitialLongPanSpeedY to the custom pan event for the first-time intro pan
    /// only.
    /// </summary>
    [SerializeField]
    AnimationCurve m_InitialLongPanSpeedX;

    [SerializeField]
    AnimationCurve m_InitialLongPanSpeedY;

    /// <summary>
    /// Pan duration used when moving to a newly unlocked next level. It is forced to 0 while
    /// skipping.
    /// </summary>
    [SerializeField]
    float m_PanningTransitionDurationStandard = 0.8f;

    /// <summary>
    /// Pan duration used for linked zones and for the centred bonus-challenge and endless unlock
    /// targets.
    /// </summary>
    [SerializeField]
    float m_PanningTransitionDurationLonger = 1.6f;

    /// <summary>
    /// Offset added to m_PositionOfLastEndMarker to place the camera before the intro long pan
    /// starts.
    /// </summary>
    [SerializeField]
    Vector3 m_IntroPanInitialPosOffset = new Vector3(0, 30, 0);

    /// <summary>
    /// True only while the update branch of CR_UpdateMapBasedOnLastLevelPlayed runs, and cleared at
    /// its end. CR_SkipToEndOfMapUpdateAndLoadLevel waits on it before loading.
    /// </summary>
    bool m_UpdatingMapBasedOnLastLevelProgress = false;
    /// <summary>
    /// While true, CR_MakeMapMoveToNewLocation pans with zero duration and the guarded delays in
    /// the update are skipped. The intro sequence delays are not guarded.
    /// </summary>
    bool m_SkippingToEndOfMapUpdate = false;
    /// <summary>
    /// Set by ChallengeBuilder's first-time generation event. It selects the bonus-challenge popup
    /// branch at the end of the update.
    /// </summary>
    bool m_UnlockingChallengesForFirstTime = false;

    /// <summary>
    /// The most recent panel reported through LevelInfoPanel.OnSpawnedBonusChallenge, used as the
    /// camera target for the first-time challenge popup.
    /// </summary>
    LevelInfoPanel m_LevelInfoPanelLastSpawnedBonusChallenge;

    EndlessModeInfoPanel m_EndlessModeInfoPanel;

    /// <summary>
    /// Reset and recounted in Initialise. Only Completed levels add to it.
    /// </summary>
    int m_NumCompletedLevels = 0;
    
    /// <summary>
    /// Set when P_GameManager raises OnEnteringMainMenu. The update polls it each frame before any
    /// animation plays.
    /// </summary>
    bool m_ReadyToShowMapUpdate = false;
    /// <summary>
    /// One handshake flag shared by both pan coroutines. Whichever pan finishes first sets it,
    /// which releases every pan coroutine still waiting.
    /// </summary>
    bool m_FinishedMovingCam = false;

    /// <summary>
    /// Overwritten for each level found in Initialise, so it ends as the position of the last found
    /// level's marker in zone and marker order.
    /// </summary>
    Vector3 m_PositionOfLastEndMarker;
    #pragma warning restore 0414

    //EVENTS
    public delegate void LevelMenuAction();

    /// <summary>
    /// The flag is true when a sub menu opens and false when it closes.
    /// </summary>
    public delegate void LevelMenuStatusAction(bool activated);

    /// <summary>
    /// Carries the pan target and its duration. A duration of 0 is used for instant jumps.
    /// </summary>
    public delegate void LevelMenuPanAction(Vector3 location, float duration);

    public delegate void LevelMenuCustomPanAction(Vector3 location, float duration, AnimationCurve transitionSpeedX, AnimationCurve transitionSpeedY);

    /// <summary>
    /// Carries a heading, a message, a duration and whether to continue from the previous message,
    /// all passed through unchanged.
    /// </summary>
    public delegate void LevelMenuHintMessageAction(string headingText, string messageText, float duration, bool continueFromPrevious);

    public delegate void LevelMenuSpawnAction(LevelInfoPanel levelInfoPanel);

    public delegate void LevelMenuZoneAction(ZoneInfoPanel zoneInfoPanel);

    public delegate void LevelMenuEndlessModeAction(EndlessModeInfoPanel endlessModeInfoPanel);

    /// <summary>
    /// Raised once game data is initialised, immediately before Initialise spawns the panels.
    /// </summary>
    public static event LevelMenuAction OnReadyToSetupBonusChallenges;

    /// <summary>
    /// Every Send method checks for null, because raising an event that has no subscribers throws a
    /// NullReferenceException.
    /// </summary>
    public void SendEventReadyToSetupBonusChallenges()
    {
        if (OnReadyToSetupBonusChallenges != null)
        {
            OnReadyToSetupBonusChallenges();
        }
    }

    /// <summary>
    /// Raised on every path that reaches the end of the map update, before a follow-up popup is
    /// chosen.
    /// </summary>
    public static event LevelMenuAction OnReadyToShowBonusChallenges;

    public void SendEventReadyToShowBonusChallenges()
    {
        if (OnReadyToShowBonusChallenges != null)
        {
            OnReadyToShowBonusChallenges();
        }
    }

    /// <summary>
    /// Raised only when the update ends without any first-time popup, after the overlay has been
    /// brought up.
    /// </summary>
    public static event LevelMenuAction OnLevelMenuFinishedUpdating;

    public void SendEventLevelMenuFinishedUpdating()
    {
        if (OnLevelMenuFinishedUpdating != null)
        {
            OnLevelMenuFinishedUpdating();
        }
    }

    public static event LevelMenuAction OnShowLeaderboard;

    public void SendEventShowLeaderboard()
    {
        if (OnShowLeaderboard != null)
        {
            OnShowLeaderboard();
        }
    }

    /// <summary>
    /// Raised after the camera has finished panning to the last spawned bonus challenge panel.
    /// </summary>
    public static event LevelMenuSpawnAction OnShowBonusChallengeInfoPopup;

    public void SendEventShowBonusChallengeInfoPopup(LevelInfoPanel levelInfoPanel)
    {
        if (OnShowBonusChallengeInfoPopup != null)
        {
            OnShowBonusChallengeInfoPopup(levelInfoPanel);
        }
    }

    /// <summary>
    /// Receives the panel for zone index 1 the first time that zone becomes Locked and reachable.
    /// </summary>
    public static event LevelMenuZoneAction OnShowFirstPeakAvailableInfoPopup;

    public void SendEventFirstPeakAvailable(ZoneInfoPanel zoneInfoPanel)
    {
        if (OnShowFirstPeakAvailableInfoPopup != null)
        {
            OnShowFirstPeakAvailableInfoPopup(zoneInfoPanel);
        }
    }

    /// <summary>
    /// Raised when the endless mountain is unlocked but has never been climbed.
    /// </summary>
    public static event LevelMenuEndlessModeAction OnShowEndlessModeInfoPopup;

    public void SendEventShowEndlessModeInfoPopup(EndlessModeInfoPanel endlessModeInfoPanel)
    {
        if (OnShowEndlessModeInfoPopup != null)
        {
            OnShowEndlessModeInfoPopup(endlessModeInfoPanel);
        }
    }

    public static event LevelMenuStatusAction OnSubMenuStateChange;

    public void SendEventSubMenuStateChange(bool activated)
    {
        if (OnSubMenuStateChange != null)
        {
            OnSubMenuStateChange(activated);
        }
    }

    /// <summary>
    /// After raising this, CR_MakeMapMoveToNewLocation waits for
    /// ScrollRectMover.OnFinishedMovingToLocation before it continues.
    /// </summary>
    public static event LevelMenuPanAction OnMapUpdating;

    public void SendEventUpdatingMap(Vector3 location, float duration)
    {
        if (OnMapUpdating != null)
        {
            OnMapUpdating(location, duration);
        }
    }

    /// <summary>
    /// Same as OnMapUpdating, but also carries the speed curves. It is used by the intro long pan.
    /// </summary>
    public static event LevelMenuCustomPanAction OnUpdatingMapCustomPan;

    public void SendEventUpdatingMapCustomPan(Vector3 location, float duration, AnimationCurve transitionSpeedX, AnimationCurve transitionSpeedY)
    {
        if (OnUpdatingMapCustomPan != null)
        {
            OnUpdatingMapCustomPan(location, duration, transitionSpeedX, transitionSpeedY);
        }
    }

    public static event LevelMenuHintMessageAction OnShowHintMessage;

    public void SendEventShowHintMessage(string headingText, string messageText, float duration, bool continueFromPrevious)
    {
        if (OnShowHintMessage != null)
        {
            OnShowHintMessage(headingText, messageText, duration, continueFromPrevious);
        }
    }


    /// <summary>
    /// Logs a warning for each missing serialized reference in the list, before Start uses them.
    /// </summary>
    void Awake()
    {
        Util.WarnIfObjectNull(() => m_Prefab_LevelInfoPanel);
        Util.WarnIfObjectNull(() => m_Prefab_ZoneInfoPanel);
        Util.WarnIfObjectNull(() => m_Prefab_EndlessModeInfoPanel);
        Util.WarnIfObjectNull(() => m_CreditsDisplay);
        Util.WarnIfObjectNull(() => m_UIGroupLeaderboardButton);
        Util.WarnIfObjectNull(() => m_UIGroupMapMenuButtons);
        Util.WarnIfObjectNull(() => m_UIGroupMapScreenOverlays);
    }

    /// <summary>
    /// Subscribes to static events. Level load requests from three different sources all route to
    /// the same handler. The init coroutine then waits for game data before building the map.
    /// </summary>
    void Start()
    {
        P_GameManager.OnEnteringMainMenu += HandleEventEnteringMainMenu;
        LevelInfoPanel.OnLoadLevelRequest += HandleEventLoadLevelRequest;
        UILevelLauncher.OnLoadLevelRequest += HandleEventLoadLevelRequest;
        EndlessModeInfoPanel.OnLoadLevelRequest += HandleEventLoadLevelRequest;
        ChallengeBuilder.OnGeneratingChallengesForFirstTime += HandleEventUnlockingChallengesForFirstTime;
        LevelInfoPanel.OnSpawnedBonusChallenge += HandleEventSpawnedBonusChallenge;
        ScrollRectMover.OnFinishedMovingToLocation += HandleEventFinishedMovingCam;
        UIInfoPopup.OnPopupClosed += HandleEventBringUpMapMenuOverlay;
        UIDialogueBox.OnDialogueDisplayed += HandleEventDialogueDisplayed;
        UIDialogueBox.OnDialogueClosedAutomatically += HandleEventDialogueClosedAutomatically;
        ZoneInfoPanel.OnTryingToUnlockZoneCantAfford += HandleEventTryingToUnlockZoneCannotAfford;

        // Started by name, so the coroutine could also be stopped by name.
        StartCoroutine("CR_InitialiseOnceGameDataSetup");
    }

    /// <summary>
    /// Removes exactly the subscriptions made in Start. Static events would otherwise keep invoking
    /// this destroyed component, so both lists must be kept in step.
    /// </summary>
    void OnDestroy()
    {
        P_GameManager.OnEnteringMainMenu -= HandleEventEnteringMainMenu;
        LevelInfoPanel.OnLoadLevelRequest -= HandleEventLoadLevelRequest;
        UILevelLauncher.OnLoadLevelRequest -= HandleEventLoadLevelRequest;
        EndlessModeInfoPanel.OnLoadLevelRequest -= HandleEventLoadLevelRequest;
        ChallengeBuilder.OnGeneratingChallengesForFirstTime -= HandleEventUnlockingChallengesForFirstTime;
        LevelInfoPanel.OnSpawnedBonusChallenge -= HandleEventSpawnedBonusChallenge;
        ScrollRectMover.OnFinishedMovingToLocation -= HandleEventFinishedMovingCam;
        UIInfoPopup.OnPopupClosed -= HandleEventBringUpMapMenuOverlay;
        UIDialogueBox.OnDialogueDisplayed -= HandleEventDialogueDisplayed;
        UIDialogueBox.OnDialogueClosedAutomatically -= HandleEventDialogueClosedAutomatically;
        ZoneInfoPanel.OnTryingToUnlockZoneCantAfford -= HandleEventTryingToUnlockZoneCannotAfford;
    }

    #region SETUP

    /// <summary>
    /// Builds every map panel and marker link from the saved data, then starts the map update.
    /// Level markers are walked zone by zone in array order and paired with m_ScenesNormal in the
    /// same order, so the nth marker on the map shows the nth scene.
    /// </summary>
    void Initialise()
    {
        Debug.Log("Level Menu running initialise");

        // Seeds the credits display from the saved credit count.
        m_CreditsDisplay.Initialise(P_GameManager.instance.m_GameData.m_NumCredits);

        // SetParent with worldPositionStays false keeps the prefab's local layout under the popup
        // group. The anchored position is then zeroed.
        RectTransform endlessInfoPanel = Instantiate(m_Prefab_EndlessModeInfoPanel);
        endlessInfoPanel.SetParent(m_UIGroupSpawnedUIPopups.gameObject.transform, false);
        endlessInfoPanel.anchoredPosition = new Vector2(0, 0);

        // A missing component is only logged here, but later code dereferences
        // m_EndlessModeInfoPanel.
        m_EndlessModeInfoPanel = endlessInfoPanel.GetComponent<EndlessModeInfoPanel>();
        if (m_EndlessModeInfoPanel == null)
        {
            Debug.LogError("EndlessModeInfoPanel component not found on endlessInfoPanel prebab, game will explode");
        }

        //Setup Levels
        int sceneIndex = 0;
        // The shared sceneIndex counter runs across all zones. It is compared with this total so
        // that extra map markers are ignored.
        int totalScenes = ReadSceneNames.instance.m_ScenesNormal.Length;

        // Counts the markers that were paired with a scene, for the warning after the loop.
        int totalLevelMarkers = 0;

        // Stays null when there are fewer than two zones. The popup code at the end of the update
        // checks for this.
        ZoneInfoPanel zoneInfoPanelForFirstPeakAvailable = null;

        //setup peaks
        m_NumCompletedLevels = 0;

        // Each zone gets an info panel whatever its level count, even after the scenes have run
        // out.
        for (int zoneInd = 0; zoneInd < MapZoneManager.instance.m_MapZones.Length; zoneInd++)
        {
            RectTransform zoneInfo = Instantiate(m_Prefab_ZoneInfoPanel);
            zoneInfo.SetParent(m_UIGroupSpawnedUIPopups.gameObject.transform, false);
            zoneInfo.anchoredPosition = new Vector2(0, 0);

            // Makes the zone panel follow the zone's world object on the map.
            UIFollowWorldObject unlockObjFollowComponent = zoneInfo.GetComponent<UIFollowWorldObject>();
            unlockObjFollowComponent.m_WorldObjToFollow = MapZoneManager.instance.m_MapZones[zoneInd].gameObject;

            ZoneInfoPanel zoneInfoPanel = zoneInfo.GetComponent<ZoneInfoPanel>();
            zoneInfoPanel.InitialisePanel(MapZoneManager.instance.m_MapZones[zoneInd]);

            // Zone index 1 is the zone whose first availability gets its own popup at the end of
            // the update.
            if (zoneInd == 1)
            {
                zoneInfoPanelForFirstPeakAvailable = zoneInfoPanel;
            }

            //update zone visuals based on zone status
            MapZoneManager.instance.m_MapZones[zoneInd].UpdateZoneVisualsBasedOnZoneStatus();

            int numLevelsInZone = MapZoneManager.instance.m_MapZones[zoneInd].m_LevelMarkers.Length;
            LevelMarker[] levelMarkersInZone = MapZoneManager.instance.m_MapZones[zoneInd].m_LevelMarkers;

            // Markers are visited in their array order within each zone.
            for (int i = 0; i < numLevelsInZone; i++)
            {
                // Breaks only the inner loop. Later zones still get their panels, but each of them
                // breaks here immediately.
                if (sceneIndex >= totalScenes)
                {
                    //there are more levels marked on the map than are actually in our project
                    break;
                }

                string sceneName = ReadSceneNames.instance.m_ScenesNormal[sceneIndex];

                //spawn infoPanel
                RectTransform levelInfo = Instantiate(m_Prefab_LevelInfoPanel);
                levelInfo.SetParent(m_UIGroupSpawnedUIPopups.gameObject.transform, false);
                levelInfo.anchoredPosition = new Vector2(0, 0);

                UIFollowWorldObject followUI = levelInfo.GetComponent<UIFollowWorldObject>();

                followUI.m_WorldObjToFollow = levelMarkersInZone[i].gameObject;

                LevelInfoPanel levelInfoPanel = levelInfo.GetComponent<LevelInfoPanel>();

                LevelData levelData;
                // Levels are keyed by scene name in the save data.
                bool levelSuccessfullyFound = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(sceneName, out levelData);

                if (levelSuccessfullyFound)
                {
                    levelInfoPanel.IntialisePanel(levelData, levelMarkersInZone[i]);
                    //set level marker connections
                    switch (levelData.m_NextLevelName)
                    {
                        // These case labels are special values of m_NextLevelName, not scene
                        // names.
                        case "finalLevel":
                            levelMarkersInZone[i].SetAsLastInGame();
                            break;

                        case "lastLevelInZone":
                            levelMarkersInZone[i].SetAsLastInZone();
                            break;
                        
                        // Draws a connection to the next marker in this zone's array, while its
                        // availability is read from the level named in m_NextLevelName. A level
                        // that is not marked lastLevelInZone or finalLevel must therefore not be
                        // the last marker in its zone, because i + 1 would index past the array.
                        default:
                            LevelData nextLevelData;
                            bool nextLevelAvailable = false;
                            bool nextLevelFound = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(levelData.m_NextLevelName, out nextLevelData); 
                            if (nextLevelFound)
                            {
                                // The connection counts as available when the next level is
                                // Playable or Completed, but not Locked.
                                if (nextLevelData.m_Status == LevelStatus.Playable || nextLevelData.m_Status == LevelStatus.Completed)
                                {
                                    nextLevelAvailable = true;
                                }
                            }
                            levelMarkersInZone[i].FormConnection(levelMarkersInZone[i + 1], nextLevelAvailable);
                            break;
                    }

                    levelMarkersInZone[i].InitialiseMarker(levelData.m_LevelName);
                    levelMarkersInZone[i].SetInitialVisibleState(levelData);

                    // The completed animation is prepared only when this scene was both the last
                    // completed and the last played level, and only when the menu was reached from
                    // a level rather than at launch.
                    if (sceneName == P_GameManager.instance.m_GameData.m_LastCompletedLevelName && 
                        sceneName == P_GameManager.instance.m_GameData.m_LastPlayedLevelName && !Util.IsThisTheFirstSceneWeLoaded())
                    {
                        levelInfoPanel.PrepareForCompletedAnim();
                    }

                    // Only Completed levels are counted. The first-time intro check and the
                    // endless mountain threshold both depend on this count.
                    if (levelData.m_Status == LevelStatus.Completed)
                    {
                        m_NumCompletedLevels++;
                    }

                    // Overwritten each time a level is found, so only the final value is used, by
                    // the intro pan.
                    m_PositionOfLastEndMarker = levelMarkersInZone[i].transform.position;
                }
                else
                {
                    // Both counters still advance after this error, so later markers stay paired
                    // with the right scenes.
                    Debug.LogError("Level not found in DB - this should be impossible as we should have already setup DB entries from missing levels");
                }

                totalLevelMarkers++;
                sceneIndex++;                
            }
        }

        // sceneIndex never exceeds totalScenes, so this fires only when the map has fewer markers
        // than there are scenes.
        if (sceneIndex != totalScenes)
        {
            Debug.LogWarning("There are less level markers in the map (" + totalLevelMarkers + ") than there are playable levels in the DB (" + ReadSceneNames.instance.GetNumOfPlayableLevels() + ")");
        }        

        // StartCoroutine by name accepts exactly one argument, which here is the zone 1 panel or
        // null.
        StartCoroutine("CR_UpdateMapBasedOnLastLevelPlayed", zoneInfoPanelForFirstPeakAvailable);
    }

    /// <summary>
    /// Runs once per visit to the map. It classifies the last session and then either just
    /// positions the camera (intro, endless, quit or failed level) or plays the unlock flow for the
    /// last completed level. It always ends by choosing one follow-up: the first peak popup, the
    /// bonus challenge popup, the endless popup, or the plain overlay, in that priority order.
    /// </summary>
    IEnumerator CR_UpdateMapBasedOnLastLevelPlayed(ZoneInfoPanel zoneInfoPanelForFirstPeakAvailable)
    {
        //check if last level played and last level completed were the same:
        //if level quit, then don't run any updating or processing.
        bool firstZoneAvailableToUnlockForFirstTime = false;
        // skipMapUpdate suppresses the unlock flow. alreadySetInitialCamPos stops the update from
        // overriding an earlier camera jump.
        bool skipMapUpdate = false;
        bool alreadySetInitialCamPos = false;
        bool finishedFirstLevelForFirstTime = false;

        string lastLevelCompleted = P_GameManager.instance.m_GameData.m_LastCompletedLevelName;
        
        //disable submenus until we know if they need to be brought up
        m_UIGroupSpawnedUIPopups.SetInteractiveState(false);

        //if first time player played: skip map forward to initial pos and get ready to do an awesome fancy transition
        if (m_NumCompletedLevels == 1 && P_GameManager.instance.m_GameData.m_LastUnlockedLevelName == "NoUnlockedLevel")
        {
            // First-ever visit: exactly one completed level and the no-unlock value for the
            // unlocked level name. All zones are shown as Playable, the camera jumps above the
            // farthest marker, and the panels are hidden until the intro finishes.
            MapZoneManager.instance.OverrideAllZoneVisuals(ZoneStatus.Playable);
            // Not awaited. With a duration of 0 the jump is requested at once, and the coroutine
            // carries on.
            StartCoroutine(CR_MakeMapMoveToNewLocation(m_PositionOfLastEndMarker + m_IntroPanInitialPosOffset, 0));
            m_UIGroupSpawnedUIPopups.SetActiveState(false);
            finishedFirstLevelForFirstTime = true;
            alreadySetInitialCamPos = true;
        }

        //if we didn't actually finish a level last time, it means we quit to main menu, so don't do any updating
        if (lastLevelCompleted == "NoPlayedLevel")
        {
            // On a fresh start, having no completed level is expected, so the warning is skipped.
            if (!P_GameManager.instance.m_FreshStart)
            {
                Debug.LogWarning("No previously completed level, so not updating map. This should never be the case...");
            }

            skipMapUpdate = true;
        }

        //if we last played endless mode, we should skip normal map updating
        if (lastLevelCompleted == "EB_EndlessBase")
        {
            // The endless path shows only the endless panel result and skips the normal unlock
            // flow.
            Debug.Log("Endless mode was last level played, so not updating normal level info panels");
            // Waits a frame before reading the panel's position for the camera jump.
            yield return new WaitForEndOfFrame();
            StartCoroutine(CR_MakeMapMoveToNewLocation(m_EndlessModeInfoPanel.transform.position, 0));
            yield return new WaitForSeconds(0.5f);
            m_EndlessModeInfoPanel.UpdateState(false);     
            
            //play awesome improvement animation if new max height
            if (P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed > 
                P_GameManager.instance.m_HeightClimbedInEndlessModeBeforeLastLevel)
            {
                // fromHeight keeps the value from before ResetPreviousMaxHeightClimbed, but the
                // comparison on the next lines reads the field after that call has run.
                float fromHeight = P_GameManager.instance.m_HeightClimbedInEndlessModeBeforeLastLevel;
                
                P_GameManager.instance.ResetPreviousMaxHeightClimbed();

                if (P_GameManager.instance.m_HeightClimbedInEndlessModeBeforeLastLevel == 0)
                {
                    m_EndlessModeInfoPanel.PlayCompletedAnim(true, true, fromHeight);
                }
                else
                {
                    m_EndlessModeInfoPanel.PlayCompletedAnim(false, true, fromHeight);
                }
            }
            else
            {
                // No new record, so the animation runs from the current max height with both flags
                // false.
                m_EndlessModeInfoPanel.PlayCompletedAnim(false, false, P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed);
            }

            skipMapUpdate = true;
        }
        else
        {
            //otherwise carry on and do some updates
            //first, do we need to unlock the endless peak?
            if (!P_GameManager.instance.m_GameData.m_EndlessMountainUnlocked)
            {
                //see if we've completed enough levels to unlock it
                if (m_NumCompletedLevels >= P_EconomyManager.instance.m_NumLevelsToUnlockForImpossibleMoutainToAppear)
                {
                    // Only sets the flag here. The panel is revealed later by the endless popup
                    // branch, which requires a max height of 0. For example, with a threshold of
                    // 5, the fifth completion unlocks it.
                    P_GameManager.instance.m_GameData.m_EndlessMountainUnlocked = true;                    
                }
            }
            else
            {
                // Once the mountain is unlocked, the panel state is refreshed on every visit.
                m_EndlessModeInfoPanel.UpdateState(true);
            }

            //next, work out where the camera needs to pan to
            Debug.Log("LastlevelCompleted: " + lastLevelCompleted + ", last level played: " + P_GameManager.instance.m_GameData.m_LastPlayedLevelName);

            //if we failed the last level, pan back down to it
            if (lastLevelCompleted != P_GameManager.instance.m_GameData.m_LastPlayedLevelName)
            {
                // A mismatch means the last level played was quit or failed. The camera returns to
                // that level, and no unlocking happens.
                Debug.Log("Quitted back to menu: last level played is not last level completed");

                //make sure we should home in on it - it might not be the case that it was lost.
                LevelData levelDataLastLevelPlayed;
                bool levelDataExists = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(P_GameManager.instance.m_GameData.m_LastPlayedLevelName, out levelDataLastLevelPlayed);
                
                if (!levelDataExists)
                {
                    Debug.LogWarning("The last level played does not exist in the level dictionary: " + P_GameManager.instance.m_GameData.m_LastPlayedLevelName);
                }
                else
                {
                    // Waits a frame before reading the marker position, the same as the other jump
                    // paths.
                    yield return new WaitForEndOfFrame();
                    
                    // The saved zone index selects the zone, and the level name finds the marker
                    // within it.
                    LevelMarker levelMarker = MapZoneManager.instance.m_MapZones[levelDataLastLevelPlayed.m_ZoneIndex].GetLevelMarker(levelDataLastLevelPlayed.m_LevelName);
                    StartCoroutine(CR_MakeMapMoveToNewLocation(levelMarker.transform.position, 0));
                    alreadySetInitialCamPos = true;
                }
                
                skipMapUpdate = true;
            }
            else if (P_GameManager.instance.m_GameData.m_UnlockedLevelLastTimePlayed)
            {
                // The last session unlocked a level. The camera starts on that level, but
                // skipMapUpdate stays false, so the unlock flow below still runs for the last
                // completed level, without a pan to it.
                Debug.Log("m_UnlockedLevelLastTimePlayed is true, name is: " + P_GameManager.instance.m_GameData.m_LastUnlockedLevelName);
                
                LevelData levelDataPreviouslyUnlockedLevel;
                bool levelDataExists = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(P_GameManager.instance.m_GameData.m_LastUnlockedLevelName, out levelDataPreviouslyUnlockedLevel);

                if (!levelDataExists)
                {
                    Debug.LogWarning("Game thinks there was a level unlocked last time we played but it's name does exist in level dictionary: " + P_GameManager.instance.m_GameData.m_LastUnlockedLevelName);
                }
                else
                {
                    yield return new WaitForEndOfFrame();

                    //pan to and update level 
                    LevelMarker levelMarker = MapZoneManager.instance.m_MapZones[levelDataPreviouslyUnlockedLevel.m_ZoneIndex].GetLevelMarker(levelDataPreviouslyUnlockedLevel.m_LevelName);
                    StartCoroutine(CR_MakeMapMoveToNewLocation(levelMarker.transform.position, 0));

                    // The attention animation plays only at launch, not when returning from a
                    // level.
                    if (Util.IsThisTheFirstSceneWeLoaded())
                    {
                        levelMarker.PlayDrawAttentionAnim();
                    }

                    alreadySetInitialCamPos = true;
                }
            }
        }

        //do updates if skip is false
        if (!skipMapUpdate)
        {
            LevelData levelData;
            //check this is a level we know about (it might be the endless level, or something else if the game is in the early stages of development)
            bool levelDataExists = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(lastLevelCompleted, out levelData);

            // Covers cases such as the no-played-level value or any name missing from the level
            // dictionary.
            if (!levelDataExists)
            {
                //either we quit to menu, or last level completed doesn't exist, or it's the endless level which we handle differently
                Debug.LogWarning("Previously completed level: " + lastLevelCompleted + " does not exist in game data. Not updating map");
            }
            else
            {
                // Marks the update as busy. A load request waits until this is cleared at the end
                // of the coroutine.
                m_UpdatingMapBasedOnLastLevelProgress = true;

                // These two flags and earnedCredits decide whether the save file is written at the
                // end.
                bool zoneMadeAccessible = false;
                bool levelUnlocked = false;

                LevelMarker levelMarker = MapZoneManager.instance.m_MapZones[levelData.m_ZoneIndex].GetLevelMarker(levelData.m_LevelName);

                //pan to current level
                if (!alreadySetInitialCamPos)
                {
                    // An instant jump, not awaited, used only if no earlier branch has placed the
                    // camera.
                    StartCoroutine(CR_MakeMapMoveToNewLocation(levelMarker.transform.position, 0));
                }

                //wait for ui to be ready for update
                while (!m_ReadyToShowMapUpdate)
                {
                    yield return new WaitForEndOfFrame();
                }

                //do awesome intro transition
                if (finishedFirstLevelForFirstTime)
                {
                    // Intro timeline: after 0.2 s the first hint shows, after 0.5 s more the
                    // 15-second long pan starts without being awaited, then three 5-second waits
                    // cover the other hints and the rest of the pan. The skip flag does not
                    // shorten any of these waits.
                    m_CreditsDisplay.SetActiveState(false);

                    Debug.Log("About to move camera to make super long initial cam pan to first level");

                    yield return new WaitForSeconds(0.2f);
                    SendEventShowHintMessage(string.Empty, ScriptLocalization.MainMenu_HintMessage_IntroMessage1, 0, false);
                    yield return new WaitForSeconds(0.5f);
                    StartCoroutine(CR_MakeMapMoveWithLongPan(levelMarker.transform.position, 15));
                    yield return new WaitForSeconds(5f);
                    SendEventShowHintMessage(string.Empty, ScriptLocalization.MainMenu_HintMessage_IntroMessage2, 5f, false);
                    yield return new WaitForSeconds(5f);
                    SendEventShowHintMessage(string.Empty, ScriptLocalization.MainMenu_HintMessage_IntroMessage3, 5f, false);
                    yield return new WaitForSeconds(5f);
                    // After the intro, every zone is reset to Inaccessible except zone 0, and the
                    // hidden panels and credits fade back in.
                    MapZoneManager.instance.OverrideAllZoneVisuals(ZoneStatus.Inaccessible);
                    MapZoneManager.instance.m_MapZones[0].SetZoneVisuals(ZoneStatus.Playable);
                    m_UIGroupSpawnedUIPopups.SetActiveStateWithFade(true, 0.4f);
                    m_CreditsDisplay.SetActiveStateWithFade(true, 0.4f);
                }

                //trigger level completed transition animation
                if (!Util.IsThisTheFirstSceneWeLoaded())
                {
                    if (!m_SkippingToEndOfMapUpdate)
                    {
                        yield return new WaitForSeconds(0.2f);
                    }
                    
                    float totalAnimDuration = levelMarker.PlayLevelCompletedAnim(levelData);

                    if (!m_SkippingToEndOfMapUpdate)
                    {
                        yield return new WaitForSeconds(totalAnimDuration);
                    }
                }

                //work out where camera needs to pan to!
                if (levelData.m_NextLevelName == "lastLevelInZone")
                {
                    //make the zone(s) accessible and move the cam to the new location
                    int[] linkedZonesThatNeedUnlocking = P_GameManager.instance.m_GameData.m_Zones[levelData.m_ZoneIndex].m_LinkedZones;

                    // Each linked zone of the completed zone is processed in array order.
                    for (int i = 0; i < linkedZonesThatNeedUnlocking.Length; i++)
                    {
                        int zoneIndex = linkedZonesThatNeedUnlocking[i];
                        // Inaccessible zones are made accessible without a camera move, which
                        // marks that the save is needed.
                        if (P_GameManager.instance.m_GameData.m_Zones[zoneIndex].m_Status == ZoneStatus.Inaccessible)
                        {
                            zoneMadeAccessible = true;

                            MapZoneManager.instance.m_MapZones[zoneIndex].MakeAccessible();
                        }

                        // Checked separately from the case above, reading the zone's status again
                        // after any MakeAccessible call.
                        if (P_GameManager.instance.m_GameData.m_Zones[zoneIndex].m_Status == ZoneStatus.Locked)
                        {
                            // Only zone 1 sets the first-peak popup flag.
                            if (zoneIndex == 1)
                            {
                                firstZoneAvailableToUnlockForFirstTime = true;
                            }

                            // Awaited, so each linked zone's pan finishes before its simulated
                            // click and before the next zone is processed.
                            yield return StartCoroutine(CR_MakeMapMoveToNewLocation(MapZoneManager.instance.m_MapZones[zoneIndex].transform.position, m_PanningTransitionDurationLonger));
                            
                            Debug.Log("Moving cam to new zone: " + MapZoneManager.instance.m_MapZones[zoneIndex].name + ", at position: " + MapZoneManager.instance.m_MapZones[zoneIndex].transform.position);

                            //when you move the cam to a zone it gets unlocked.
                            MapZoneManager.instance.m_MapZones[zoneIndex].Handler_OnZoneClicked();
                        }
                    }
                }
                else if (levelData.m_NextLevelName == "finalLevel")
                {
                    // The final level has nothing to unlock, so only a log is written.
                    Debug.LogWarning("Completed last level of game! Yay!");
                }
                else
                {
                    //unlock the next level
                    LevelData nextLevelData;

                    //check it exists
                    bool nextLevelExists = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(levelData.m_NextLevelName, out nextLevelData);

                    if (!nextLevelExists)
                    {
                        Debug.LogError("Cannot find level that is meant to be next name: " + levelData.m_NextLevelName + " in DB, cannot unlock it");
                    }
                    else
                    {
                        //check it's not already unlocked
                        if (nextLevelData.m_Status == LevelStatus.Locked)
                        {
                            // The marker is looked up through the next level's own zone index, so
                            // the next level may sit in another zone.
                            LevelMarker nextLevelMarker = MapZoneManager.instance.m_MapZones[nextLevelData.m_ZoneIndex].GetLevelMarker(nextLevelData.m_LevelName);

                            //check that we actually found a level to unlock
                            if (nextLevelMarker == null)
                            {
                                Debug.LogWarning("Could not find level marker so could not unlock level: " + nextLevelData.m_LevelName);
                            }
                            else
                            {
                                //update level DB
                                nextLevelData.m_Status = LevelStatus.Playable;
                                // Records the unlock, so the next visit takes the
                                // previously-unlocked branch and starts the camera on this level.
                                P_GameManager.instance.m_GameData.m_LastUnlockedLevelName = nextLevelData.m_LevelName;
                                P_GameManager.instance.m_GameData.m_UnlockedLevelLastTimePlayed = true;
                                levelUnlocked = true;

                                //make cam pan to new marker
                                yield return StartCoroutine(CR_MakeMapMoveToNewLocation(nextLevelMarker.transform.position, m_PanningTransitionDurationStandard));

                                //update visual state
                                nextLevelMarker.UpdateStateWithAnim(nextLevelData);

                                //lastly, update level connections
                                bool nextLevelAvailable = nextLevelData.m_Status == LevelStatus.Playable || nextLevelData.m_Status == LevelStatus.Completed;
                                // nextLevelAvailable is always true at this point, because the
                                // status was just set to Playable.
                                levelMarker.FormConnection(nextLevelMarker, nextLevelAvailable);

                                if (!m_SkippingToEndOfMapUpdate)
                                {
                                    yield return new WaitForSeconds(0.6f);
                                }
                            }
                        }
                    }
                }

                bool earnedCredits = false;

                // The owed credits are zeroed straight after being awarded, so a later visit finds
                // zero and pays nothing again.
                if (P_GameManager.instance.m_GameData.m_CreditsOwedFromPlayingLevel > 0)
                {
                    P_EconomyManager.instance.AwardCredits(P_GameManager.instance.m_GameData.m_CreditsOwedFromPlayingLevel);
                    P_GameManager.instance.m_GameData.m_CreditsOwedFromPlayingLevel = 0;
                    earnedCredits = true;
                }

                // The save is written only if this visit changed a level, a zone or the credits.
                if (levelUnlocked || zoneMadeAccessible || earnedCredits)
                {
                    P_GameManager.instance.SaveAllDataToFile();
                }
            }
        }

        //if the player has climbed in endless mode, show the leaderboard button
        if (P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed > 0)
        {            
            m_UIGroupLeaderboardButton.SetActiveState(true);
        }

        // Reached on every path, whether or not the map was updated.
        SendEventReadyToShowBonusChallenges();

        //show to player now that menu has updated
        if (firstZoneAvailableToUnlockForFirstTime)
        {
            // The panel is null when there are fewer than two zones.
            if (zoneInfoPanelForFirstPeakAvailable == null)
            {
                Debug.LogError("ZoneInfoPanel for first level available should have been setup but it wasn't");
            }
            else
            {
                Debug.Log("First time peak is being made available to player - showing info popup");
                yield return new WaitForEndOfFrame();
                // Waits a frame before raising the popup event.
                SendEventFirstPeakAvailable(zoneInfoPanelForFirstPeakAvailable);
            }
        }
        else if (m_UnlockingChallengesForFirstTime)
        {
            yield return new WaitForEndOfFrame();
            // Assumes a bonus challenge panel has been reported through
            // HandleEventSpawnedBonusChallenge. The pan is awaited, and then the popup is raised
            // on that panel.
            yield return StartCoroutine(CR_MakeMapMoveToNewLocation(m_LevelInfoPanelLastSpawnedBonusChallenge.transform.position + m_OffsetForCameraForCenteredUnlock, m_PanningTransitionDurationLonger));
            SendEventShowBonusChallengeInfoPopup(m_LevelInfoPanelLastSpawnedBonusChallenge);
        }
        else if (P_GameManager.instance.m_GameData.m_EndlessMountainUnlocked && P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed == 0)
        {
            // Covers a mountain that is newly or previously unlocked but never climbed, so the
            // panel is revealed and explained.
            yield return new WaitForEndOfFrame();
            yield return StartCoroutine(CR_MakeMapMoveToNewLocation(m_EndlessModeInfoPanel.transform.position + m_OffsetForCameraForCenteredUnlock, m_PanningTransitionDurationLonger));
            m_EndlessModeInfoPanel.UpdateState(true);
            SendEventShowEndlessModeInfoPopup(m_EndlessModeInfoPanel);
        }
        else
        {
            // The popup branches skip this. For them, the overlay comes back through
            // HandleEventBringUpMapMenuOverlay when a UIInfoPopup closes.
            BringUpMapMenuOverlay();
            SendEventLevelMenuFinishedUpdating();
        }

        // Cleared on every path that reaches here, including paths that never set it.
        m_UpdatingMapBasedOnLastLevelProgress = false;
    }

    /// <summary>
    /// Raises a pan request and polls each frame until the finished-moving event sets
    /// m_FinishedMovingCam. If that event never comes, this coroutine never ends.
    /// </summary>
    IEnumerator CR_MakeMapMoveToNewLocation(Vector3 location, float duration)        
    {
        if (m_SkippingToEndOfMapUpdate)
        {
            duration = 0.0f;
        }

        // The flag must be cleared before raising the event, in case the listener finishes within
        // the same call.
        m_FinishedMovingCam = false;
        SendEventUpdatingMap(location, duration);

        while (!m_FinishedMovingCam)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Like CR_MakeMapMoveToNewLocation, but it sends the long-pan curves and ignores the skip
    /// flag.
    /// </summary>
    IEnumerator CR_MakeMapMoveWithLongPan(Vector3 location, float duration)
    {
        m_FinishedMovingCam = false;
        SendEventUpdatingMapCustomPan(location, duration, m_InitialLongPanSpeedX, m_InitialLongPanSpeedY);

        while (!m_FinishedMovingCam)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    #endregion

    #region EVENTS   

    void HandleEventUnlockingChallengesForFirstTime()
    {
        m_UnlockingChallengesForFirstTime = true;
    }

    void HandleEventSpawnedBonusChallenge(LevelInfoPanel levelInfoPanel)
    {
        m_LevelInfoPanelLastSpawnedBonusChallenge = levelInfoPanel;
    }

    /// <summary>
    /// Runs on each load request. It speeds up any update in progress by setting the skip flag,
    /// waits until the busy flag clears, then logs analytics and loads. With no update running, the
    /// loop is skipped and the load happens within the StartCoroutine call.
    /// </summary>
    IEnumerator CR_SkipToEndOfMapUpdateAndLoadLevel(string levelName)
    {
        m_SkippingToEndOfMapUpdate = true;

        while (m_UpdatingMapBasedOnLastLevelProgress)
        {
            yield return new WaitForEndOfFrame();
        }

        // The skip flag is cleared before loading, so it stays set only while waiting.
        m_SkippingToEndOfMapUpdate = false;

        AnalyticsEvent_LoadLevel(levelName);
        P_GameManager.instance.LoadNormalGameLevel(levelName, true);
    }

    /// <summary>
    /// Logs a start event for the requested level. Normal and challenge levels are read from the
    /// level dictionary, and the endless base is recognised by its name.
    /// </summary>
    void AnalyticsEvent_LoadLevel(string levelName)
    {
        string lastUnlockedPeakName;

        // The no-peak value is logged as it is. Any real peak name is passed through localisation
        // first.
        if (P_GameManager.instance.m_GameData.m_LastUnlockedPeakName == "NoUnlockedPeak")
        {
            lastUnlockedPeakName = P_GameManager.instance.m_GameData.m_LastUnlockedPeakName;
        }
        else
        {
            lastUnlockedPeakName = ScriptLocalization.Get(P_GameManager.instance.m_GameData.m_LastUnlockedPeakName);
        }

        LevelData levelData = null;

        bool levelFound = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(levelName, out levelData);

        if (levelFound)
        {
            // Only None, Timed and Injury challenge types produce an event. Any other type logs
            // nothing.
            switch (levelData.m_CurrentChallenge.m_ChallengeType)
            {
                case ChallengeType.None:
                    P_AnalyticsManager.instance.MiscEvent(
                        "StartedLevelNormal",
                        new Dictionary<string, object>() {
                            { "LevelName", levelName },
                            { "LastUnlockedPeak", lastUnlockedPeakName },
                            { "NumTimesCompletedLevelBefore", levelData.m_NumTimesCompletedLevel },
                            { "NumStarsPreviouslyCollectedOnLevel", levelData.GetNumPickupsCollected() },
                            { "NumPermanentStarsCollectedTotal", P_GameManager.instance.m_GameData.m_NumPermanentPickupsCollected},
                            { "NumTimesAttemptedEndlessMountain", P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain},
                            { "NumTimesLoadedChallengeLevel", P_GameManager.instance.m_GameData.m_NumTimesLoadedAnyChallengeLevel},
                            { "NumCoinEarningAdsWatched", P_GameManager.instance.m_GameData.m_NumCoinEarningAdsWatched}                            
                        });
                    break;

                // Timed and Injury share one event, which also records the challenge type and
                // difficulty.
                case ChallengeType.Timed:
                case ChallengeType.Injury:
                    P_AnalyticsManager.instance.MiscEvent(
                        "StartedLevelChallenge",
                        new Dictionary<string, object>() {
                            { "LevelName", levelName },
                            { "LastUnlockedPeak", lastUnlockedPeakName },
                            { "NumStarsPreviouslyCollectedOnLevel", levelData.GetNumPickupsCollected() },
                            { "NumPermanentStarsCollectedTotal", P_GameManager.instance.m_GameData.m_NumPermanentPickupsCollected},
                            { "NumTimesAttemptedEndlessMountain", P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain},
                            { "NumCoinEarningAdsWatched", P_GameManager.instance.m_GameData.m_NumCoinEarningAdsWatched},
                            { "ChallengeType", levelData.m_CurrentChallenge.m_ChallengeType },
                            { "ChallengeDifficulty", levelData.m_CurrentChallenge.m_Difficulty}                            
                        });
                    break;
            }
        }
        else if(levelName == "EB_EndlessBase")
        {
            P_AnalyticsManager.instance.MiscEvent(
                        "StartedLevelEndless",
                        new Dictionary<string, object>() {
                            { "NumCredits", P_GameManager.instance.m_GameData.m_NumCredits },
                            { "LastUnlockedPeak", lastUnlockedPeakName },
                            { "NumPermanentStarsCollectedTotal", P_GameManager.instance.m_GameData.m_NumPermanentPickupsCollected},
                            { "NumTimesAttemptedEndlessMountain", P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain},
                            { "NumTimesLoadedChallengeLevel", P_GameManager.instance.m_GameData.m_NumTimesLoadedAnyChallengeLevel},
                            { "NumCoinEarningAdsWatched", P_GameManager.instance.m_GameData.m_NumCoinEarningAdsWatched}
                        });
        }
        else
        {
            Debug.LogError("Trying to log analytics event for loading level: " + levelName + " yet it's supposed to be the endless level and it's not");
        }
    }

    /// <summary>
    /// Polls each frame until the game manager reports its data initialised, then raises the bonus
    /// challenge setup event before building the map.
    /// </summary>
    IEnumerator CR_InitialiseOnceGameDataSetup()
    {
        while (!P_GameManager.instance.m_GameDataInitialised)
        {
            yield return new WaitForEndOfFrame();
        }

        SendEventReadyToSetupBonusChallenges();
        Initialise();
    }

    #endregion

    #region MAP UPDATING AND UNLOCK BORDER

    /// <summary>
    /// Restores the menu buttons and re-enables interaction on the panels that were disabled at the
    /// start of the update.
    /// </summary>
    void BringUpMapMenuOverlay()
    {
        m_UIGroupMapMenuButtons.SetActiveStateWithFade(true, 1);
        m_UIGroupSpawnedUIPopups.SetInteractiveState(true);
    }

    /// <summary>
    /// Hides the spawned panels and tells listeners that a sub menu is open.
    /// </summary>
    public void SubMenuActivated()
    {
        m_UIGroupSpawnedUIPopups.SetActiveState(false);
        SendEventSubMenuStateChange(true);      
    }

    /// <summary>
    /// The reverse of SubMenuActivated: the panels are shown again and listeners are told the sub
    /// menu closed.
    /// </summary>
    public void SubMenuDeActivated()
    {
        m_UIGroupSpawnedUIPopups.SetActiveState(true);
        SendEventSubMenuStateChange(false);
    }

    #endregion

    #region HANLDE EVENTS

    /// <summary>
    /// Completes the handshake that both pan coroutines poll.
    /// </summary>
    void HandleEventFinishedMovingCam()
    {
        m_FinishedMovingCam = true;
    }

    void HandleEventEnteringMainMenu()
    {
        m_ReadyToShowMapUpdate = true;
    }

    /// <summary>
    /// Starts a separate skip-and-load coroutine for each request it receives.
    /// </summary>
    void HandleEventLoadLevelRequest(string levelId)
    {
        StartCoroutine("CR_SkipToEndOfMapUpdateAndLoadLevel", levelId);
    }

    void HandleEventBringUpMapMenuOverlay()
    {
        BringUpMapMenuOverlay();
    }

    /// <summary>
    /// A displayed dialogue hides both the panels and the map overlays.
    /// </summary>
    void HandleEventDialogueDisplayed()
    {
        SubMenuActivated();
        m_UIGroupMapScreenOverlays.SetActiveState(false);
    }

    /// <summary>
    /// Only an automatic close restores the panels and overlays here.
    /// </summary>
    void HandleEventDialogueClosedAutomatically()
    {
        SubMenuDeActivated();
        m_UIGroupMapScreenOverlays.SetActiveState(true);
    }

    /// <summary>
    /// Treated as opening a sub menu, with the map overlays hidden.
    /// </summary>
    void HandleEventTryingToUnlockZoneCannotAfford(ZoneInfoPanel zoneInfoPanel)
    {
        m_UIGroupMapScreenOverlays.SetActiveState(false);
        SubMenuActivated();
    }

    #endregion   

    #region BUTTONS

    /// <summary>
    /// Analytics are logged before the event, so the attempt is recorded even when no listener
    /// shows anything.
    /// </summary>
    public void Button_ShowLeaderboard()
    {
        AnalyticsEvent_AttemptToShowLeaderboard();
        SendEventShowLeaderboard();
    }

    /// <summary>
    /// Logs a leaderboard view attempt. The logged-in status is reported as false when no
    /// LeaderboardManager instance exists.
    /// </summary>
    void AnalyticsEvent_AttemptToShowLeaderboard()
    {
        bool loggedIntoSocialSystem = false;

        if (LeaderboardManager.instance == null)
        {
            Debug.LogError("Leaderboard instance is null, cannot get logged in status");            
        }
        else
        {
            loggedIntoSocialSystem = LeaderboardManager.instance.GetLoggedInStatus();
        }     

        P_AnalyticsManager.instance.MiscEvent(
           "AttemptViewLeaderboard",
            new Dictionary<string, object>() {
                { "LoggedIntoSocialSystem", loggedIntoSocialSystem },
                { "EndlessModeMaxHeightClimbed", P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed },
                { "NumTimesAttemptedEndlessMountain", P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain},
                { "NumPermanentStarsCollected", P_GameManager.instance.m_GameData.m_NumPermanentPickupsCollected}
            }
        );
    }
    #endregion
}
