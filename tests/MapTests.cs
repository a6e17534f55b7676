/*
 * Exercises the map screen through the game's code in the host's scenes. It covers zone unlocking
 * and its coin cost, the coin shop with store purchases, rewarded ads and their timing, map
 * panning and dragging, the leaderboard when sign-in fails, endless mode's stacked sub-scenes, and
 * a timed bonus challenge. Most tests start from BootWithCompleted, which marks levels completed
 * in the in-memory game data and reloads the menu so the map rebuilds from that progress. Tests
 * that check persistence keep the returned save path and boot again from it. Static switches on
 * the purchasing and ad classes choose whether the next purchase succeeds or an ad closes early,
 * and analytics events are read back from a recorded list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 7: the map's jobs (unlock a peak, shop and coins, bonus challenges, endless mountain, leaderboard) through the
// game's own code in the host's scenes, and the rules they rest on.
public class MapTests
{
    /// <summary>
    /// Read through P_GameManager.instance on each use, so after a second boot it is the data
    /// loaded from the save.
    /// </summary>
    static GameData Data { get { return P_GameManager.instance.m_GameData; } }

    static string TextOf(string path)
    {
        // A missing or inactive object makes this throw instead of returning an empty string.
        return GameObject.Find(path).GetComponent<Text>().text;
    }

    static bool Logged(string part)
    {
        return Debug.History.Any(line => line.Contains(part));
    }

    /// <summary>Boots to the map with the given levels completed (the last one just played), as a save holds them, and
    /// reloads the menu from the debug menu so the map updates from that progress.</summary>
    static string BootWithCompleted(params string[] levels)
    {
        // One second of frames runs before the game data is edited.
        string save = TestGame.Boot();
        EngineLoop.Advance(1f);
        foreach (string level in levels)
        {
            Data.m_LevelDataDict[level].m_Status = LevelStatus.Completed;
            Data.m_LevelDataDict[level].m_NumTimesCompletedLevel = 1;
        }
        // At least one level must be given: with none, the index would be -1 and the lookup would
        // throw.
        Data.m_LastCompletedLevelName = Data.m_LastPlayedLevelName = levels[levels.Length - 1];
        Host.Program.Run("press DebugMenu Button_ReloadMenu");
        // Four seconds lets the reloaded menu rebuild the map before the test reads it.
        EngineLoop.Advance(4f);
        return save;
    }

    /// <summary>Long waits in coarse frames (a quarter of a second), to keep the tests fast.</summary>
    static void Wait(float seconds)
    {
        // A 7 s wait takes 28 frames instead of 420. The 1/60 s set afterwards is the frame length
        // the other tests run at.
        EngineLoop.FrameDeltaTime = 0.25f;
        EngineLoop.Advance(seconds);
        EngineLoop.FrameDeltaTime = 1f / 60f;
    }

    /// <summary>
    /// Passed whole as the params array, this completes the first peak.
    /// </summary>
    static readonly string[] FirstPeak = { "BeginnerPass", "RockyStaircase", "TheZigZag" };

    [Fact]
    public void UnlockPeak_ShowsCostRefusesShortfallThenSpendsAndSaves()
    {
        string save = BootWithCompleted(FirstPeak);
        // Zone index 1 is the second peak, whose panel is named _2.
        Assert.Equal(ZoneStatus.Locked, Data.m_Zones[1].m_Status);
        Assert.Equal("200", TextOf("ZoneInfoPanel_PeakName_2/m_TextCreditsUnlockCostTopLeft"));
        // 120 is the 200 cost less the 80 credits held at the start.
        Assert.Equal("120", TextOf("ZoneInfoPanel_PeakName_2/m_TextCreditsValueLeftToGo"));

        // The first attempt, short of coins, opens the shop; closing the shop brings up the
        // shortfall dialogue.
        Host.Program.Run("press ZoneInfoPanel_PeakName_2 AttemptUnlockZone");
        Assert.True(GameObject.Find("UICurrencyShop").GetComponent<UIGroup>().m_GroupActive);
        Host.Program.Run("press UICurrencyShop SetActiveState False");
        Assert.True(GameObject.Find("UIDialogueBox").GetComponent<UIGroup>().m_GroupActive);
        Assert.Equal("You need 120 more coins", TextOf("UIDialogueBox/m_LocalizeInfoHeading"));
        Assert.Equal(ZoneStatus.Locked, Data.m_Zones[1].m_Status);
        Assert.Equal(80, Data.m_NumCredits);

        Host.Program.Run("press DebugMenu GiveExtraFunds");
        Host.Program.Run("press DebugMenu GiveExtraFunds");
        Host.Program.Run("press ZoneInfoPanel_PeakName_2 AttemptUnlockZone");
        // The unlock leaves 80 of the funds, so the two grants together came to the 200 the zone
        // cost.
        Assert.Equal(80, Data.m_NumCredits);
        Assert.Equal(ZoneStatus.Playable, Data.m_Zones[1].m_Status);
        // Only the first level of the newly unlocked peak becomes playable.
        Assert.Equal(LevelStatus.Playable, Data.m_LevelDataDict["SkiersPass"].m_Status);
        Assert.Equal(LevelStatus.Locked, Data.m_LevelDataDict["FreezingFalls"].m_Status);

        // Booting again from the save shows both the unlocked zone and the remaining credits were
        // stored.
        TestGame.Boot(save);
        Assert.Equal(ZoneStatus.Playable, Data.m_Zones[1].m_Status);
        Assert.Equal(80, Data.m_NumCredits);
    }

    [Fact]
    public void Shop_ListsPacksRefusesUnpaidPurchaseAndAdAwardsCoins()
    {
        BootWithCompleted(FirstPeak);
        // The shortfall attempt is used here only to open the shop.
        Host.Program.Run("press ZoneInfoPanel_PeakName_2 AttemptUnlockZone");
        string[] coins = { "+100", "+250", "+600", "+1500" };
        for (int i = 0; i < 4; i++)
        {
            Assert.Equal(coins[i], TextOf("m_CurrencyShopEntry" + (i + 1) + "/m_TextConsumableNumCoinsAwarded"));
            Assert.Equal("$0.99", TextOf("m_CurrencyShopEntry" + (i + 1) + "/m_TextConsumableCashCost"));
        }
        // No purchase was set to succeed, so buying the second pack fails and is logged.
        Host.Program.Run("click m_CurrencyShopEntry2/m_ButtonBuyConsumable");
        Assert.True(Logged("Purchase of product: com.vallanix.hangline.coinspackage2 failed"));
        Assert.Equal(80, Data.m_NumCredits);

        Host.Program.Run("press UICurrencyShop SetActiveState False");
        // The coin ad button on the shortfall dialogue; after the coarse 7 s wait the credits rise
        // from 80 to 130.
        Host.Program.Run("click AdButtonEarnExtraCoins(Clone)/m_Button");
        Wait(7f);
        Assert.Equal(130, Data.m_NumCredits);
        Assert.Equal(1, Data.m_NumCoinEarningAdsWatched);
        Assert.False(GameObject.Find("UIDialogueBox").GetComponent<UIGroup>().m_GroupActive);
        // Once the ad's reward is paid, the dialogue is closed and the zone panel is showing
        // again.
        Assert.True(GameObject.Find("ZoneInfoPanel_PeakName_2").GetComponent<UIGroup>().m_GroupActive);
    }

    [Fact]
    public void Shop_PaidPurchaseAddsThePacksCoinsCountsItSavesAndTheShopReportsIt()
    {
        string save = BootWithCompleted(FirstPeak);
        Host.Program.Run("press ZoneInfoPanel_PeakName_2 AttemptUnlockZone");
        // Makes the next store purchase succeed.
        UnityEngine.Purchasing.UnityPurchasing.NextPurchaseSucceeds = true;
        Host.Program.Run("click m_CurrencyShopEntry2/m_ButtonBuyConsumable");
        // The second pack is the +250 entry.
        Assert.Equal(80 + 250, Data.m_NumCredits);
        Assert.Equal(1, Data.m_NumPurchasesMade);

        // The shop recorded the purchase (OnPurchaseMadeSuccessfully) and reports it when closed.
        Host.Program.Run("press UICurrencyShop SetActiveState False");
        // The most recent ExitedShop event, raised when the shop is closed above.
        var exited = UnityEngine.Analytics.Analytics.RecordedEvents.Last(e => e.name == "ExitedShop").data;
        Assert.Equal("com.vallanix.hangline.coinspackage2", exited["LastProductPurchasedWhilstOpen"]);
        // The recorded price is 99, matching the $0.99 shown on the entry.
        Assert.Equal(99, exited["LastProductPurchasedWhilstOpenPrice"]);

        TestGame.Boot(save);
        Assert.Equal(80 + 250, Data.m_NumCredits);
        Assert.Equal(1, Data.m_NumPurchasesMade);
    }

    [Fact]
    public void Shop_OpenedBeforeTheStoreIsReadyShowsItsPricesOnceItIs()
    {
        // Reset rather than Boot, so the store can be told to initialize later before the scenes
        // start.
        TestGame.Reset();
        UnityEngine.Purchasing.UnityPurchasing.InitializeLater = true;
        Host.Scenes.Start();
        EngineLoop.Advance(1f);
        Host.Program.Run("press UICurrencyShop SetActiveState True");
        // Until the store has initialized, the entry shows N/A in place of a price.
        Assert.Equal("N/A", TextOf("m_CurrencyShopEntry2/m_TextConsumableCashCost"));
        Host.Program.Run("press UICurrencyShop SetActiveState False");

        UnityEngine.Purchasing.UnityPurchasing.CompleteInitialize();
        Host.Program.Run("press UICurrencyShop SetActiveState True");
        // Reopening the shop after initialization fills in the price and enables the buy button.
        Assert.Equal("$0.99", TextOf("m_CurrencyShopEntry2/m_TextConsumableCashCost"));
        Assert.True(GameObject.Find("m_CurrencyShopEntry2/m_ButtonBuyConsumable").GetComponent<Button>().enabled);
    }

    [Fact]
    public void Ads_ACoinVideoClosedBeforeItsRewardPaysNothing()
    {
        BootWithCompleted(FirstPeak);
        Host.Program.Run("press ZoneInfoPanel_PeakName_2 AttemptUnlockZone");
        Host.Program.Run("press UICurrencyShop SetActiveState False");
        // The next rewarded video closes before its reward is given.
        IronSource.NextRewardedVideoClosedEarly = true;
        Host.Program.Run("click AdButtonEarnExtraCoins(Clone)/m_Button");
        Wait(7f);
        Assert.Equal(80, Data.m_NumCredits);
    }

    [Fact]
    public void AdTiming_CoinAdOfferedOnlyWithAdsAndAMinuteAfterTheLast()
    {
        BootWithCompleted(FirstPeak);
        P_AdManager ads = P_AdManager.instance;
        Assert.True(ads.AllowOptionToWatchAdToGainCurrency());
        // The callback is empty; only the ad's effect on the timing is checked.
        ads.AttemptToPlayAd(delegate { }, AdType.CoinsAdded);
        Wait(7f);
        float finished = ads.m_TimeLastAdFinished;
        Assert.True(finished > 0f);
        Assert.False(ads.AllowOptionToWatchAdToGainCurrency());
        // Time.time is the current clock, so this waits until 60.5 s after the ad finished, half a
        // second past the minute.
        Wait(finished + 60.5f - Time.time);
        Assert.True(ads.AllowOptionToWatchAdToGainCurrency());
        // With no ads available, the offer is withheld even after the minute has passed.
        IronSource.AdsAvailable = false;
        Assert.False(ads.AllowOptionToWatchAdToGainCurrency());
    }

    [Fact]
    public void MapPan_ANewPanStopsTheOneStillRunningAndFinishesOnce()
    {
        TestGame.Boot();
        EngineLoop.Advance(4f);
        LevelMenu menu = Object.FindObjectOfType<LevelMenu>();
        Transform content = GameObject.Find("Content").transform;
        float start = content.position.y;
        int finished = 0;
        // Counts pan completions while the pans run.
        ScrollRectMover.ScrollRectMoverAction onFinished = () => finished++;
        ScrollRectMover.OnFinishedMovingToLocation += onFinished;
        try
        {
            // Towards peak 3, then, half way, back to peak 1, where the map started.
            menu.SendEventUpdatingMap(GameObject.Find("MapZone_3").transform.position, 2f);
            EngineLoop.Advance(1f);
            // Precision 1: after 1 s the map has clearly moved from its starting height.
            Assert.NotEqual(start, content.position.y, 1);
            menu.SendEventUpdatingMap(GameObject.Find("MapZone_1").transform.position, 2f);
            // At 2.5 s the first 2 s pan would have ended if it were still running, yet no
            // completion has been counted, so the second pan stopped it.
            EngineLoop.Advance(1.5f);
            Assert.Equal(0, finished);
            // At 3.5 s the second pan, started at 1 s and lasting 2 s, has finished.
            EngineLoop.Advance(1f);
        }
        finally
        {
            ScrollRectMover.OnFinishedMovingToLocation -= onFinished;
        }
        Assert.Equal(1, finished);
        Assert.Equal(start, content.position.y, 1);
    }

    [Fact]
    public void CostToNextUnlock_IsTheCheapestLockedPeakWhenLeavingTheMenu()
    {
        BootWithCompleted(FirstPeak);
        // Leaving the menu (the load itself follows a frame later) is when the economy takes the cost.
        P_GameManager.instance.LoadNormalGameLevel("SkiersPass", false);
        // Zone 1 is the cheapest locked zone, at 200.
        Assert.Equal(200, P_EconomyManager.instance.m_CostOfNextCheapestZoneUnlock);
        Data.m_Zones[1].m_Status = ZoneStatus.Completed;
        // With zone 1 completed and zone 2 locked, the cheapest lock becomes 400.
        Data.m_Zones[2].m_Status = ZoneStatus.Locked;
        P_GameManager.instance.LoadNormalGameLevel("SkiersPass", false);
        Assert.Equal(400, P_EconomyManager.instance.m_CostOfNextCheapestZoneUnlock);
        Data.m_Zones[2].m_Status = ZoneStatus.Playable;
        // With neither zone 1 nor zone 2 locked, the cost reads 0.
        P_GameManager.instance.LoadNormalGameLevel("SkiersPass", false);
        Assert.Equal(0, P_EconomyManager.instance.m_CostOfNextCheapestZoneUnlock);
    }

    [Fact]
    public void Leaderboard_NeverSignedInTakesTheNotLoggedInPath()
    {
        BootWithCompleted(FirstPeak);
        Host.Program.Run("press LevelMenu Button_ShowLeaderboard");
        // No sign-in has happened in the test host, and the attempted sign-in fails.
        Assert.False(LeaderboardManager.instance.GetLoggedInStatus());
        Assert.True(Logged("Not logged into social system, trying to sign in before showing leaderboard"));
        Assert.True(Logged("Could not log into social system, can't show leaderboard"));
        // The attempt to view is recorded in analytics even though the sign-in failed.
        Assert.Contains(UnityEngine.Analytics.Analytics.RecordedEvents, e => e.name == "AttemptViewLeaderboard");
    }

    [Fact]
    public void EndlessStages_StackSubScenesRaiseTheNextStageAndTidyUpWhatIsLeftBehind()
    {
        BootWithCompleted(FirstPeak);
        List<int> stages = new List<int>();
        // Records each stage number the manager announces.
        EndlessModeManager.EndlessModeStageAction onStage = stage => stages.Add(stage);
        EndlessModeManager.OnMovedToNextStage += onStage;
        try
        {
            P_GameManager.instance.LoadNormalGameLevel("EB_EndlessBase", false);
            EngineLoop.Advance(1f);
            EndlessModeManager endless = EndlessModeManager.instance;
            Assert.Equal(GameMode.Endless, LevelManager.instance.m_GameMode);
            Assert.Equal("EL_Easy1", endless.GetCurrentSubSceneName());
            // Sorted by height: the tops of the two sub-scenes loaded at the start.
            EndlessEndMarker[] markers = Object.FindObjectsOfType<EndlessEndMarker>().OrderBy(m => m.transform.position.y).ToArray();
            Assert.Equal(new[] { 75f, 115f }, markers.Select(m => m.transform.position.y));
            GameObject firstLooseRock = GameObject.Find("EL_Easy1/LooseRock");
            // The loose rock in the sub-scene being climbed is not marked for tidying.
            Assert.False(endless.ShouldThisObjectBeTidiedUp(firstLooseRock));

            // Stage 1 is both easy sub-scenes, stage 2 an easy one then the hard one (60 high), from 35 m up.
            string[] expected = { "EL_Easy2", "EL_Easy1", "EL_Hard1" };
            for (int i = 0; i < expected.Length; i++)
            {
                // Markers accumulate as sub-scenes load, so the i-th lowest is the top of the i-th
                // sub-scene climbed; triggering it moves the climb on.
                Object.FindObjectsOfType<EndlessEndMarker>().OrderBy(m => m.transform.position.y).ElementAt(i).GetComponent<Triggerable>().AttemptToTrigger();
                EngineLoop.Advance(0.2f);
                Assert.Equal(expected[i], endless.GetCurrentSubSceneName());
            }
            // Only the move into stage 2 raises the stage event.
            Assert.Equal(new[] { 2 }, stages);
            // Each easy sub-scene adds 40 (75 to 115 to 155), the hard one adds 60 (155 to 215),
            // and the next easy one reaches 255.
            Assert.Equal(new[] { 75f, 115f, 155f, 215f, 255f }, Object.FindObjectsOfType<EndlessEndMarker>().Select(m => m.transform.position.y).OrderBy(y => y));

            // Two sub-scenes below the current one is left behind: its loose rock went when the next one loaded; the
            // one just below, the base scene and the climber stay.
            Assert.True(firstLooseRock == null);
            // Three loose rocks remain after the first one was removed.
            Assert.Equal(3, Object.FindObjectsOfType<DynamicObject>().Count(o => o.name == "LooseRock"));
            Assert.False(endless.ShouldThisObjectBeTidiedUp(Object.FindObjectOfType<PlayerController>().gameObject));
            Assert.False(endless.ShouldThisObjectBeTidiedUp(GameObject.Find("Ground")));
        }
        finally
        {
            EndlessModeManager.OnMovedToNextStage -= onStage;
        }
    }

    static void TapWorld(float x, float y)
    {
        Input.SimulateTap(Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f)));
        // Three seconds per tap, unlike the level tests' 0.1 s, so each hold's pull can finish
        // before the next tap.
        EngineLoop.Advance(3f);
    }

    [Fact]
    public void Endless_UnlocksAfterFiveLevelsClimbsStagesBeatsBestAndSavesIt()
    {
        string save = BootWithCompleted("BeginnerPass", "RockyStaircase", "TheZigZag", "SkiersPass", "FreezingFalls");
        // Five completed levels unlock the endless mountain.
        Assert.True(Data.m_EndlessMountainUnlocked);
        // A previous best of 50 gives the climb below a height to beat.
        Data.m_EndlessModeMaxHeightClimbed = 50f;
        Host.Program.Run("press EndlessModeInfoPanel(Clone) Button_LoadEndlessMode");
        EngineLoop.Advance(9f);
        // The holds alternate between x -8 and -16 every 10 m from 40 m; sub-scene tops at 75, 115, 155.
        for (int y = 40; y <= 150; y += 10)
            TapWorld(y % 20 == 0 ? -8f : -16f, y);
        EndlessModeManager endless = EndlessModeManager.instance;
        // After these taps the climb is on EL_Easy1 as the current sub-scene.
        Assert.Equal("EL_Easy1", endless.GetCurrentSubSceneName());
        Assert.True(endless.m_MaxHeightReachedThisAttempt > 100f);
        Assert.True(Logged("now climbing sub-scene 2: EL_Easy1, stage 2"));
        Assert.Equal("Stage 2 reached!", TextOf("Hud/EndlessModeNewStageReached"));
        Assert.True(Logged("Beat previous best endless height of 50"));

        int credits = Data.m_NumCredits;
        Host.Program.Run("press DebugHud SkipToEndScreen");
        Wait(15f);
        // The best height saved is this attempt's maximum, and ending the run adds 10 credits.
        Assert.Equal(endless.m_MaxHeightReachedThisAttempt, Data.m_EndlessModeMaxHeightClimbed);
        Assert.Equal(credits + 10, Data.m_NumCredits);
        TestGame.Boot(save);
        Assert.True(Data.m_EndlessModeMaxHeightClimbed > 100f);
    }

    [Fact]
    public void Challenge_SetAfterCompletionsShownLaunchedFailsPastItsTimeLimitAndPaysWithinIt()
    {
        BootWithCompleted(FirstPeak);
        // A chance of 1 makes the challenge rebuilt by the menu reload a timed one.
        SceneFields.Set(ChallengeBuilder.instance, "m_ChanceOfTimeChallenge", 1f);
        Host.Program.Run("press DebugMenu Button_ReloadMenu");
        EngineLoop.Advance(4f);
        // Single throws unless exactly one level holds a challenge.
        LevelData level = Data.m_LevelDataDict.Values.Single(l => l.m_CurrentChallenge.m_ChallengeType != ChallengeType.None);
        // The level just completed is not the one given the challenge.
        Assert.NotEqual("TheZigZag", level.m_LevelName);
        Assert.Equal(ChallengeType.Timed, level.m_CurrentChallenge.m_ChallengeType);
        // The challenge marker group on that level's map button is showing.
        Assert.True(GameObject.Find("Button_" + level.m_LevelName + "/m_UIGroupBonusChallengeHider").GetComponent<UIGroup>().m_GroupActive);

        Host.Program.Run("click Button_" + level.m_LevelName + "/m_ButtonLevelSelect");
        Assert.Equal("Time limit: 40 Secs", TextOf("UILevelLauncher/m_TextChallengeCondition"));
        Assert.Equal("+50", TextOf("UILevelLauncher/m_TextChallengeReward"));
        Host.Program.Run("click UILevelLauncher/m_ButtonPlayLevel");
        EngineLoop.Advance(8f);
        Assert.Equal(40f, ChallengeManager.instance.m_CurrentChallenge.m_MaxTime);
        Assert.Equal("Reach the top within 40 seconds", TextOf("LevelObjective/Objective"));
        // The HUD timer starts at the 40-second limit.
        Assert.Equal("40", TextOf("Hud/m_TextLevelTimeBeforeDecimal"));

        EngineLoop.Advance(1f);
        TapWorld(-7f, 42f);
        Assert.Equal(GameState.Normal, LevelManager.instance.m_GameState);
        // Forty more seconds in coarse frames run the clock past the limit.
        Wait(40f);
        Assert.True(ChallengeManager.instance.m_FailedChallenge);
        Assert.Equal("Out of time", TextOf("FailMenu/m_TextChallengeFailReason"));

        // A retry finished within the limit (the peak's face, then the flag) pays the challenge's reward.
        int credits = Data.m_NumCredits;
        Host.Program.Run("press FailMenu Button_RestartLevel");
        EngineLoop.Advance(1f);
        // These taps are given in screen pixels, not world points.
        Host.Program.Run("tap 915 1215");
        EngineLoop.Advance(0.1f);
        Host.Program.Run("tap 878 1367");
        Wait(14f);
        Assert.False(ChallengeManager.instance.m_FailedChallenge);
        Text[] bonus = GameObject.Find("EndLevelScreen").GetComponentsInChildren<Text>().Where(t => t.name.StartsWith("m_Text_LevelBonus")).ToArray();
        Assert.Equal("Challenge complete", bonus[0].text);
        Assert.Equal("+ 50", bonus[1].text);
        // The credit gain adds the challenge's 50, a 39 time bonus and a 30 star bonus.
        Assert.Equal(credits + 50 + 39 + 30, Data.m_NumCredits);
    }

    [Fact]
    public void Drag_ScrollsTheMapFromTheMapOrALevelButtonWithoutAZoneTap()
    {
        // After a completed level, once the level menu's pans are over.
        TestGame.Boot();
        // Skips the title, finishes the first level from the HUD and returns to the map, then
        // waits 30 s for the map's pans to end.
        foreach (string command in new[] { "wait 4", "press TitleScreen Button_TappedToSkip", "wait 8", "press DebugHud SkipToEndScreen", "wait 10", "press EndLevelScreen Button_ContinueToMainMenu", "wait 30" })
            Host.Program.Run(command);
        Transform content = GameObject.Find("Content").transform;
        Transform peak = GameObject.Find("MapZone_1").transform;
        float contentY = content.position.y;
        // The intro pan's way back down to the first level ends at the map's bottom, the first peak where it started.
        Assert.Equal(0f, peak.position.y, 1);
        // From the first level's button (UIDraggable), then from the map itself: each moves the map and its peaks with
        // the finger (400 pixels are 400 * 130 / 1920 m under the map camera), the panels stay on their peaks, and the
        // zone under the finger takes no tap, so the launcher stays hidden.
        Host.Program.Run("drag 451 177 0 -100");
        // The two drags move the finger 100 + 300 = 400 pixels down in all, which makes the 27.08
        // m drop checked next.
        Host.Program.Run("drag 540 740 0 -300");
        Assert.Equal(contentY - 27.08f, content.position.y, 1);
        Assert.Equal(-27.08f, peak.position.y, 1);
        // The level button follows its marker down the map.
        Assert.Equal(GameObject.Find("LevelMarker_1_1").transform.position.y, GameObject.Find("Button_BeginnerPass").transform.position.y, 1);
        // The drag was not taken as a tap: the launcher stays hidden and the level button stays
        // enabled.
        Assert.False(TestGame.Shown("UILevelLauncher"));
        Assert.True(GameObject.Find("Button_BeginnerPass/m_ButtonLevelSelect").GetComponent<Button>().enabled);
    }
}
