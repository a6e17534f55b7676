/*
 * Drives one level end to end through the test host and checks what the game's own code does. Each
 * test boots the game and loads the level, advances the engine loop by simulated seconds, and
 * feeds taps, keys and UI commands. It then asserts on LevelManager's state and clock, the
 * climber, the grapple rope, saved game data and logged messages. StartLevel, TapWorld and
 * ClimbToFlag are the shared steps, and most tests build on them. Handlers added to static
 * LevelManager or DebugHud events are removed in finally blocks, so a failed assertion cannot
 * leave a handler counting in a later test.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 4: a level launched from the map and played through LevelManager and the level's scripts, in the host's
// level scene (Host.LevelScene). Taps are given in world points, mapped to the screen by the main camera.
public class LevelTests
{
    /// <summary>
    /// The scene and data key; the launcher and pause menu show the level under the spaced display
    /// name "Beginner Pass" instead.
    /// </summary>
    const string Level = "BeginnerPass";

    /// <summary>Boots the game, loads the first level as the launcher does and waits out the intro (ReadyToStart).</summary>
    static string StartLevel()
    {
        // The returned data path is where the save file is written, which the completion test
        // checks.
        string dataPath = TestGame.Boot();
        P_GameManager.instance.LoadNormalGameLevel(Level, false);
        // Eight seconds covers the load and the start sequence: the launch test sees the sequence
        // still running 3 s after the start click and over after 7 s.
        EngineLoop.Advance(8f);
        return dataPath;
    }

    /// <summary>
    /// The world point is projected through the main camera as it is at that moment, so the same
    /// world point lands on a different pixel once the camera has moved.
    /// </summary>
    static void TapWorld(Vector3 world)
    {
        Input.SimulateTap(Camera.main.WorldToScreenPoint(world));
        // One tenth of a second lets the tap be handled before the caller asserts.
        EngineLoop.Advance(0.1f);
    }

    /// <summary>The quick route of the README: a hook high on the peak's face, then the flag tapped on the way.</summary>
    static void ClimbToFlag()
    {
        // The 0.2 s between the taps and the 3 s after them give the hook and the pull to the flag
        // frames to run. The restart-before-end-screen test repeats these taps with only 2 s and
        // already sees LevelEndSequence.
        TapWorld(new Vector3(-1.2f, 57.7f, 0f));
        EngineLoop.Advance(0.2f);
        TapWorld(Host.LevelScene.FlagPosition);
        EngineLoop.Advance(3f);
    }

    static bool Logged(string text)
    {
        // Matches a substring anywhere in the captured log history, so it shows that a message was
        // logged at some point, not when.
        return Debug.History.Any(line => line.Contains(text));
    }

    /// <summary>Runs frames until the climber is killed (at most 10 s).</summary>
    static void FallUntilDead()
    {
        // At most 100 steps of 0.1 s, stopping early on DeathSequence; it does not assert the
        // death itself, so callers check the state afterwards.
        for (int i = 0; i < 100 && LevelManager.instance.m_GameState != GameState.DeathSequence; i++)
            EngineLoop.Advance(0.1f);
    }

    /// <summary>The climber let go beyond the floor's left end, so it falls out of the level.</summary>
    static void OffTheSide()
    {
        // Moves the rigidbody directly. Callers let go of the rope with key Q first, so the rope
        // cannot pull the climber back.
        Player.m_RigidBody.position = new Vector2(-45f, 30f);
    }

    /// <summary>
    /// Looked up afresh on each use so it finds whichever climber exists now; FindObjectOfType
    /// gives null when there is none.
    /// </summary>
    static PlayerController Player { get { return Object.FindObjectOfType<PlayerController>(); } }

    static string Texts(string objectName)
    {
        // The true argument includes inactive children. Each line reads "name: text", which is the
        // form the assertions match. GameObject.Find only finds active objects, so the named root
        // must be showing.
        return string.Join("\n", GameObject.Find(objectName).GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.name + ": " + t.text));
    }

    [Fact]
    public void Launch_FromTheMapMarkerLoadsTheLevelAndRunsTheStartSequence()
    {
        TestGame.Boot();
        EngineLoop.Advance(3.5f);
        // Selecting the marker opens the launcher, which the next line identifies by the level's
        // display name.
        Host.Program.Run("click Button_BeginnerPass/m_ButtonLevelSelect");
        Assert.Contains("Beginner Pass", Texts("UILevelLauncher"));
        int loaded = 0;
        // The delegate is kept in a variable so the same instance can be unsubscribed in finally.
        LevelManager.LevelManagerAction onLoaded = () => loaded++;
        LevelManager.OnLevelLoaded += onLoaded;
        try
        {
            Host.Program.Run("click Button_BeginnerPass/m_ButtonLevelStart");
            EngineLoop.Advance(3f);
            Assert.Equal(Level, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // Exactly one load event for one launch.
            Assert.Equal(1, loaded);
            Assert.Equal(GameState.LevelStartSequence, LevelManager.instance.m_GameState);
            EngineLoop.Advance(4f);
        }
        finally
        {
            LevelManager.OnLevelLoaded -= onLoaded;
        }
        Assert.Equal(GameState.ReadyToStart, LevelManager.instance.m_GameState);
        // Exact equality: the climber is placed on the spawn point itself.
        Assert.Equal(LevelManager.instance.m_PlayerSpawnPosition.position, Player.transform.position);
        // The launch is recorded in the game data as the last played level.
        Assert.Equal(Level, P_GameManager.instance.m_GameData.m_LastPlayedLevelName);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void Climb_TapsFireTheHookTheRopeBendsRefusalsPickupsAndTheFlag()
    {
        StartLevel();
        PlayerController player = Player;
        Vector3 start = player.transform.position;

        // Out of range and open air: refused, the climb has not started.
        TapWorld(start + new Vector3(60f, 5f, 0f));
        Assert.True(Logged("distance is greater than 50"));
        // A tap where the rope finds nothing leaves the hook unattached and the climb unstarted.
        TapWorld(Host.LevelScene.LedgePosition);
        Assert.False(player.m_Grapple.m_GrappleAttached);
        Assert.Equal(GameState.ReadyToStart, LevelManager.instance.m_GameState);

        // A hook on the slab just above the overhang's lip: connects, reels in, the rope bends round the lip.
        TapWorld(new Vector3(-9f, 40.5f, 0f));
        // The first accepted hook starts live play within the tap's own 0.1 s.
        Assert.Equal(GameState.Normal, LevelManager.instance.m_GameState);
        EngineLoop.Advance(1.5f);
        Assert.True(player.m_Grapple.m_GrappleAttached);
        // Index 0 is the hook point and index 1 the bend, which is expected within 0.1 m of the
        // lip at (-10, 40).
        Assert.Equal(2, player.m_Grapple.m_PivotList.Count);
        Assert.True(Vector2.Distance(player.m_Grapple.m_PivotList[1], new Vector2(-10f, 40f)) < 0.1f);
        Assert.True(player.transform.position.x > start.x + 4f);
        // The play clock started with the climb: 0.1 s from the tap plus 1.5 s of reeling.
        Assert.True(LevelManager.instance.GetTimeBeenPlayingLevel() > 1f);

        // Back on the helicopter (debug restart), then the quick route: pickups on the way, pulled to the flag.
        Host.Program.Run("key R");
        ClimbToFlag();
        // Three pickups lie on the quick route; the count is of pickups collected ever for the
        // level.
        Assert.Equal(3, PickupManager.instance.m_NumLevelPickupsCollectedEver);
        Assert.Equal(GameState.LevelEndSequence, LevelManager.instance.m_GameState);
        Assert.True(Vector3.Distance(player.transform.position, Host.LevelScene.FlagPosition) < 3f);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void Complete_EndScreenRewardsSavesAndContinueShowsTheMap()
    {
        string dataPath = StartLevel();
        ClimbToFlag();
        // Ten seconds lets the end sequence finish and the end screen award credits and save
        // before the checks.
        EngineLoop.Advance(10f);
        GameData data = P_GameManager.instance.m_GameData;
        LevelData level = data.m_LevelDataDict[Level];
        Assert.Equal(LevelStatus.Completed, level.m_Status);
        Assert.Equal(3, level.m_StarRating);
        // 80 to start, 10 for completing, 40 - ceil(0.28 s) time bonus, 3 stars of 10.
        Assert.Equal(80 + 10 + 39 + 30, data.m_NumCredits);
        // The final time as the end screen shows it, to one decimal place.
        Assert.Contains("m_TextFinalLevelTime: 0.3", Texts("EndLevelScreen"));
        Assert.True(File.Exists(Path.Combine(dataPath, "SaveData.dat")));

        Host.Program.Run("press EndLevelScreen Button_ContinueToMainMenu");
        EngineLoop.Advance(30f);
        Assert.Equal("StartScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // Unity's overloaded == treats a destroyed object as null, while Assert.Null would only
        // test the C# reference, so the check is written with ==.
        Assert.True(LevelManager.instance == null);
        // Completing the first level makes the second one playable.
        Assert.Equal(LevelStatus.Playable, data.m_LevelDataDict["RockyStaircase"].m_Status);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void Complete_RetryStartsAFreshAttempt()
    {
        StartLevel();
        ClimbToFlag();
        EngineLoop.Advance(10f);
        Host.Program.Run("press EndLevelScreen Button_RetryLevel");
        EngineLoop.Advance(1.5f);
        Assert.Equal(GameState.ReadyToStart, LevelManager.instance.m_GameState);
        // Retrying zeroes the play clock and puts the climber back on the spawn point.
        Assert.Equal(0f, LevelManager.instance.GetTimeBeenPlayingLevel());
        Assert.Equal(LevelManager.instance.m_PlayerSpawnPosition.position, Player.transform.position);
        // The end screen is hidden again for the new attempt.
        Assert.False(GameObject.Find("EndLevelScreen").GetComponent<EndLevelScreen>().m_GroupActive);
        // The rope of the new attempt reels in to its desired length, not all the way as it did to the flag.
        TapWorld(new Vector3(-9f, 40.5f, 0f));
        EngineLoop.Advance(1.5f);
        // 1.5 s after the new hook, the desired reel-in speed is already under 1.
        Assert.True(Player.m_Grapple.m_CurrentDesiredReelInSpeed < 1f);
    }

    [Fact]
    public void Complete_ARestartBeforeTheEndScreenCancelsIt()
    {
        StartLevel();
        // The same taps as ClimbToFlag, but only 2 s are advanced, so the restart below comes
        // during LevelEndSequence, before the end screen appears.
        TapWorld(new Vector3(-1.2f, 57.7f, 0f));
        EngineLoop.Advance(0.2f);
        TapWorld(Host.LevelScene.FlagPosition);
        EngineLoop.Advance(2f);
        Assert.Equal(GameState.LevelEndSequence, LevelManager.instance.m_GameState);
        Host.Program.Run("click PauseButton");
        // Restarting from the pause menu at this point must also stop the pending end screen.
        Host.Program.Run("click PauseMenu/ButtonRestart");
        EngineLoop.Advance(5f);
        Assert.False(GameObject.Find("EndLevelScreen").GetComponent<EndLevelScreen>().m_GroupActive);
        // The level's status stays Playable, so the interrupted completion was not recorded.
        Assert.Equal(LevelStatus.Playable, P_GameManager.instance.m_GameData.m_LevelDataDict[Level].m_Status);
    }

    [Fact]
    public void Pause_StopsTimeShowsTheLevelAndResumesRestartsOrExits()
    {
        StartLevel();
        TapWorld(new Vector3(-9f, 40.5f, 0f));
        EngineLoop.Advance(1f);
        // Opening the pause menu this way is what pauses the game.
        Host.Program.Run("press PauseMenu SetActiveState true");
        Assert.True(LevelManager.instance.IsGamePaused());
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("LevelName: Beginner Pass", Texts("PauseMenu"));
        float played = LevelManager.instance.GetTimeBeenPlayingLevel();
        Vector3 position = Player.transform.position;
        // A full second of frames while paused leaves the clock and the climber's position exactly
        // as they were.
        EngineLoop.Advance(1f);
        Assert.Equal(played, LevelManager.instance.GetTimeBeenPlayingLevel());
        Assert.Equal(position, Player.transform.position);

        Host.Program.Run("press PauseMenu SetActiveState false");
        // Closing the menu brings the time scale back to 1.
        Assert.Equal(1f, Time.timeScale);
        // The restart takes effect at once, without frames being advanced.
        Host.Program.Run("press PauseMenu RestartLevel");
        Assert.Equal(GameState.ReadyToStart, LevelManager.instance.m_GameState);
        Assert.Equal(0f, LevelManager.instance.GetTimeBeenPlayingLevel());

        Host.Program.Run("press PauseMenu ReturnToMenu");
        EngineLoop.Advance(6f);
        Assert.Equal("StartScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void Climb_SwungIntoTheRockTheClimberStaysOutsideWithOneBendAtTheLipAndLandsWhenLetGo()
    {
        StartLevel();
        TapWorld(new Vector3(-9f, 40.5f, 0f));
        // Five seconds of hanging lets the climber swing in against the rock below the lip.
        EngineLoop.Advance(5f);
        Assert.Equal(2, Player.m_Grapple.m_PivotList.Count);   // the hook and one bend round the lip
        Vector2 bend = Player.m_Grapple.m_CurrentActivePivot;
        Assert.True(Vector2.Distance(bend, new Vector2(-10f, 40f)) < 0.1f);
        // Inverting the grapple ignore mask tests every layer the rope can hit.
        Assert.Null(Physics2D.OverlapPoint(bend, ~Host.LevelScene.GrappleIgnoreMask));   // just outside the rock
        // Mask 1 selects only layer 0, so no collider on that layer may contain the climber's
        // position.
        Assert.Null(Physics2D.OverlapPoint(Player.transform.position, 1));
        Assert.False(Logged("Number of rope bends has hit the maximum"));

        Host.Program.Run("key Q");
        // After letting go with Q, 6 s is enough to fall and come to rest on the floor.
        EngineLoop.Advance(6f);
        Assert.True(Player.m_Alive);
        Assert.InRange(Player.transform.position.y, 0.55f, 0.65f);   // standing on the floor

        // A tap on nothing while standing still shunts the climber towards it: a hop, not a throw.
        float x = Player.transform.position.x;
        TapWorld(new Vector3(-16f, 20f, 0f));
        EngineLoop.Advance(0.1f);
        Assert.InRange(Player.m_RigidBody.velocity.magnitude, 1f, 10f);
        // The climber moved left, towards the tap at x -16.
        Assert.True(Player.transform.position.x < x);
    }

    [Fact]
    public void Death_FallingOutOfBoundsKillsAndTheAdRecoveryResurrectsAtTheLastSafeGrapple()
    {
        StartLevel();
        TapWorld(new Vector3(-22f, 0f, 0f));   // a hook on the floor: the safe point is on its top edge
        // The safe position is read after this wait and before letting go, so the resurrection
        // target is known before the fall.
        EngineLoop.Advance(31f);
        Vector2 safe = Player.m_Grapple.m_LastSafeGrapplePosition;
        Host.Program.Run("key Q");
        OffTheSide();
        FallUntilDead();
        Assert.True(Logged("Player killed, cause of death: OutOfLevelBounds"));
        Assert.Equal(GameState.DeathSequence, LevelManager.instance.m_GameState);
        FailMenu fail = GameObject.Find("FailMenu").GetComponent<FailMenu>();
        Assert.True(fail.m_GroupActive);
        // One recovery offer is counted for this death.
        Assert.Equal(1, LevelManager.instance.m_NumRecoveriesOfferedThisLevel);

        Host.Program.Run("press FailMenu Resurrect");
        EngineLoop.Advance(8f);
        Assert.Equal(1, LevelManager.instance.m_NumRecoveriesTakenThisLevel);
        Assert.Equal(GameState.ReadyToStart, LevelManager.instance.m_GameState);
        // Within 0.01 m of the safe point read before the fall.
        Assert.True(Vector2.Distance(safe, Player.transform.position) < 0.01f);
        Assert.False(fail.m_GroupActive);
        // Closing the fail menu after the recovery does not leave the game paused.
        Assert.False(LevelManager.instance.IsGamePaused());
        Assert.Empty(EngineLoop.Exceptions);

        // From the floor's edge a hook on the face reaches the face, not the floor under the climber's feet.
        TapWorld(new Vector3(-6.5f, 12f, 0f));
        EngineLoop.Advance(1f);
        Assert.True(Player.transform.position.y > 3f);
    }

    [Fact]
    public void Death_TheCameraTurnsToFaceTheClimber()
    {
        StartLevel();
        // A camera the scene sets with a tilt of its own.
        SceneFields.Set(Object.FindObjectOfType<CameraManager>(), "m_OriginalCameraRotation", new Vector3(10f, 0f, 0f));
        TapWorld(new Vector3(-9f, 40.5f, 0f));
        Host.Program.Run("key Q");
        OffTheSide();
        FallUntilDead();
        // Freezing the dead climber gives the camera a still target for the 4 s it has to turn.
        Player.m_RigidBody.isKinematic = true;
        Player.m_RigidBody.velocity = Vector2.zero;
        EngineLoop.Advance(4f);
        Transform camera = Camera.main.transform;
        // The camera's forward vector points within 1 degree of the direction to the climber.
        Assert.True(Vector3.Angle(camera.forward, Player.m_RigidBody.transform.position - camera.position) < 1f);
    }

    [Fact]
    public void Death_FailMenuRestartAndReturnToMap()
    {
        StartLevel();
        TapWorld(new Vector3(-9f, 40.5f, 0f));
        EngineLoop.Advance(0.5f);
        Host.Program.Run("key Q");
        OffTheSide();
        FallUntilDead();
        Assert.Equal(GameState.DeathSequence, LevelManager.instance.m_GameState);
        // Skipping the countdown comes before the restart button is pressed.
        Host.Program.Run("press FailMenu Button_SkipCountdown");
        Host.Program.Run("press FailMenu Button_RestartLevel");
        Assert.Equal(GameState.ReadyToStart, LevelManager.instance.m_GameState);
        // The restart keeps the death count of the first fall.
        Assert.Equal(1, LevelManager.instance.m_NumDeathsThisLevel);
        Assert.True(Player.m_Alive);

        // A second death, this time left by way of the fail menu's return to the map.
        TapWorld(new Vector3(-9f, 40.5f, 0f));
        Host.Program.Run("key Q");
        OffTheSide();
        FallUntilDead();
        Host.Program.Run("press FailMenu Button_ReturnToMenu");
        EngineLoop.Advance(6f);
        Assert.Equal("StartScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void DebugHud_ModesTimeScaleTogglesAndSkipToTheEndScreen()
    {
        StartLevel();
        DebugHud hud = DebugHud.instance;
        // Key D opens the HUD in its grapple mode.
        Host.Program.Run("key D");
        Assert.True(hud.m_GroupActive);
        Assert.Equal(DebugMode.Grapple, hud.m_DebugMode);
        TapWorld(new Vector3(-9f, 40.5f, 0f));
        EngineLoop.Advance(1.5f);
        // The HUD reports 2 rope joints, matching the hook plus one bend that the climb tests see.
        Assert.Contains("Number of joints in the rope : 2", Texts("DebugHud"));
        // Key Alpha3 switches the HUD to its camera mode.
        Host.Program.Run("key Alpha3");
        Assert.Equal(DebugMode.Camera, hud.m_DebugMode);

        Host.Program.Run("press DebugHud SetTimeScale 0.5");
        Assert.Equal(0.5f, Time.timeScale);
        Host.Program.Run("press DebugHud ToggleCameraFixedFollowMode");
        Assert.True(hud.m_ForceCameraToFollowExactly);
        Host.Program.Run("press DebugHud ToggleGrappleLineRender");
        Assert.False(Player.GetComponent<LineRenderer>().enabled);

        Host.Program.Run("press DebugHud SkipToEndScreen");
        EngineLoop.Advance(2f);
        // Skipping to the end screen puts the time scale back to 1 from the 0.5 set above.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(GameObject.Find("EndLevelScreen").GetComponent<EndLevelScreen>().m_GroupActive);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void DebugHud_PretendCompletedRaisesTheFakeCompleteThenSavesTheLevelAndReturnsToTheMap()
    {
        StartLevel();
        int fakeCompletes = 0;
        DebugHud.DebugHudAction onFakeComplete = () => fakeCompletes++;
        DebugHud.OnFakeLevelComplete += onFakeComplete;
        try
        {
            Host.Program.Run("press DebugHud PretendPlayerCompletedLevel");
            // Thirty seconds covers the pretend completion, the save and the return to the map.
            EngineLoop.Advance(30f);
        }
        finally
        {
            DebugHud.OnFakeLevelComplete -= onFakeComplete;
        }
        // The event fired exactly once.
        Assert.Equal(1, fakeCompletes);
        Assert.Equal(LevelStatus.Completed, P_GameManager.instance.m_GameData.m_LevelDataDict[Level].m_Status);
        Assert.Equal("StartScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LevelManager_StateOrderPauseTimeScaleRecoveriesAndRestart()
    {
        TestGame.Boot();
        System.Collections.Generic.List<string> events = new System.Collections.Generic.List<string>();
        // Each handler records its event together with the game state at the moment it fired, so
        // the expected list checks both order and state.
        LevelManager.LevelManagerAction loaded = () => events.Add("loaded " + LevelManager.instance.m_GameState);
        LevelManager.LevelManagerAction starting = () => events.Add("starting " + LevelManager.instance.m_GameState);
        LevelManager.LevelManagerAction finished = () => events.Add("intro done " + LevelManager.instance.m_GameState);
        LevelManager.LevelManagerAction climbing = () => events.Add("climbing " + LevelManager.instance.m_GameState);
        LevelManager.LevelManagerAction resurrecting = () => events.Add("resurrecting");
        LevelManager.OnLevelLoaded += loaded;
        LevelManager.OnPlayerStartingLevel += starting;
        LevelManager.OnStartSequenceFinished += finished;
        LevelManager.OnStartedClimbingMountain += climbing;
        LevelManager.OnPlayerResurrecting += resurrecting;
        try
        {
            P_GameManager.instance.LoadNormalGameLevel(Level, false);
            EngineLoop.Advance(8f);
            LevelManager manager = LevelManager.instance;
            Assert.Equal(0f, manager.GetTimeBeenPlayingLevel());
            TapWorld(new Vector3(-9f, 40.5f, 0f));
            // Load and start both fire while waiting, the intro ends in ReadyToStart, and the
            // first hook starts the climb in Normal.
            Assert.Equal(new[] { "loaded LevelWaitBeforeStartSequence", "starting LevelWaitBeforeStartSequence", "intro done ReadyToStart", "climbing Normal" }, events);

            // Pause stops the clock; the gameplay scale is kept and comes back on resume.
            manager.SetTimeScale(0.5f);
            manager.SetPauseState(true);
            Assert.Equal(0f, Time.timeScale);
            // The engine's time scale is 0 while paused, but the manager still reports the 0.5 set
            // for gameplay.
            Assert.Equal(0.5f, manager.GetTimeScale());
            // Toggling unpauses, and the kept 0.5 comes back.
            manager.TogglePauseState();
            Assert.Equal(0.5f, Time.timeScale);
            manager.ReturnToDefaultTimeScale();
            Assert.Equal(1f, Time.timeScale);

            // A death freezes the timer; a revive keeps it and counts; a restart zeroes it and keeps the counts.
            EngineLoop.Advance(2f);
            Player.Kill(CauseOfDeath.DeathZone);
            float atDeath = manager.GetTimeBeenPlayingLevel();
            EngineLoop.Advance(1f);
            Assert.Equal(atDeath, manager.GetTimeBeenPlayingLevel());
            // Cleared so that only the events of the resurrection are compared.
            events.Clear();
            manager.ReStartLevelFromResurrection();
            // The resurrection raises the start and intro-done events around its own event, with
            // ReadyToStart as the state for both.
            Assert.Equal(new[] { "starting ReadyToStart", "resurrecting", "intro done ReadyToStart" }, events);
            Assert.Equal(1, manager.m_NumRecoveriesTakenThisLevel);
            Assert.True(manager.m_RecoveryUsedLastTimePlayerReset);
            Assert.Equal(atDeath, manager.GetTimeBeenPlayingLevel());
            // The time since the last recovery restarts from 0.
            Assert.Equal(0f, manager.GetTimeSinceLastRecovery());
            manager.ReStartLevel();
            Assert.Equal(0f, manager.GetTimeBeenPlayingLevel());
            Assert.False(manager.m_RecoveryUsedLastTimePlayerReset);
            Assert.Equal(1, manager.m_NumDeathsThisLevel);
            Assert.Equal(1, manager.m_NumRecoveriesTakenThisLevel);
            // Kills outside live play are ignored.
            Player.Kill(CauseOfDeath.DeathZone);
            Assert.Equal(1, manager.m_NumDeathsThisLevel);
        }
        finally
        {
            LevelManager.OnLevelLoaded -= loaded;
            LevelManager.OnPlayerStartingLevel -= starting;
            LevelManager.OnStartSequenceFinished -= finished;
            LevelManager.OnStartedClimbingMountain -= climbing;
            LevelManager.OnPlayerResurrecting -= resurrecting;
        }
    }

    [Fact]
    public void EndScreen_NoNewStarsNoStarBonusAndASlowTimeNoTimeBonus()
    {
        StartLevel();
        GameData data = P_GameManager.instance.m_GameData;
        LevelData level = data.m_LevelDataDict[Level];
        // Pre-marking the level completed with 3 stars means this run can earn no new stars.
        level.m_StarRating = 3;
        level.m_Status = LevelStatus.Completed;
        // Hanging under the lip for 45 s, past the 40 s of the time bonus, then the skip to the end screen.
        TapWorld(new Vector3(-9f, 40.5f, 0f));
        EngineLoop.Advance(45f);
        int before = data.m_NumCredits;
        Host.Program.Run("press DebugHud SkipToEndScreen");
        EngineLoop.Advance(2f);
        // Only the 10 for completing is added: no time bonus after 45 s and no star bonus.
        Assert.Equal(before + 10, data.m_NumCredits);
        Assert.Equal(3, level.m_StarRating);
        // This run counts as the level's first completion.
        Assert.Equal(1, level.m_NumTimesCompletedLevel);
    }
}
