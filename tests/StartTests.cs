/*
 * Drives the start scene as the host builds it. TestGame.Boot starts the game and returns its save
 * directory. Program.Run sends commands of the form "press <object> <method> [argument]",
 * EngineLoop.Advance moves time forward, and state is read through P_GameManager.instance. Passing
 * the returned path back to Boot restarts the game over the same files, which is how saving,
 * settings persistence and damaged-file recovery are checked. Later tests call lower-level methods
 * directly: the growth of the zone array, language validation, and the split of scene names.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Host;

// Issue 3: the start scene as the host builds it. Boot, save and restore, settings, debug menu; then the rules
// they rest on (zone array growth, the language check, the level-name split).
public class StartTests
{
    /// <summary>
    /// This is a property, not a cached field, so after a second Boot it returns the new game
    /// manager's data instead of the data from the instance that was replaced.
    /// </summary>
    static GameData Data { get { return P_GameManager.instance.m_GameData; } }

    static LevelStatus Level(string name) { return Data.m_LevelDataDict[name].m_Status; }

    [Fact]
    public void BootCreatesFreshDataShowsTitleAndMapThenTapStartsTheIntro()
    {
        // With no path argument Boot uses a directory with no save file, so the game has to build
        // fresh data.
        string path = TestGame.Boot();
        Assert.False(File.Exists(Path.Combine(path, "SaveData.dat")));
        Assert.True(P_GameManager.instance.m_FreshStart);
        // Fresh data opens only the first of the three zones, and inside it only the first level
        // is Playable. TheZigZag is Locked and a level in the last zone is Hidden.
        Assert.Equal(new[] { ZoneStatus.Playable, ZoneStatus.Inaccessible, ZoneStatus.Inaccessible }, System.Array.ConvertAll(Data.m_Zones, z => z.m_Status));
        Assert.Equal(LevelStatus.Playable, Level("BeginnerPass"));
        Assert.Equal(LevelStatus.Locked, Level("TheZigZag"));
        Assert.Equal(LevelStatus.Hidden, Level("HellsGate"));
        Assert.True(TestGame.Logged("Level: 1 Name is: RockyStaircase Completed status is: Locked"));

        // The title screen has only appeared after four seconds of game time.
        EngineLoop.Advance(4f);
        Assert.True(TestGame.Shown("TitleScreen"));
        Assert.Equal("Tap to continue", GameObject.Find("TitleScreen/m_TextTapToContinue").GetComponent<UnityEngine.UI.Text>().text);
        // The map behind the title: the first level's panel shows, locked ones do not.
        Assert.True(TestGame.Shown("Button_BeginnerPass"));
        Assert.False(TestGame.Shown("Button_RockyStaircase"));

        // A tap on the second peak reaches MapZone.OnMouseUp through the main camera: its panel says inaccessible.
        Input.SimulateTap(Camera.main.WorldToScreenPoint(new Vector3(0f, StartScene.ZoneSpacing, 0f)));
        EngineLoop.Advance(0.1f);
        Assert.True(TestGame.Shown("ZoneInfoPanel_PeakName_2"));
        Assert.True(TestGame.Shown("ZoneInfoPanel_PeakName_2/m_GroupInaccessible"));

        // On a fresh start the title's tap starts the game's intro: the first level.
        Program.Run("press TitleScreen Button_TappedToSkip");
        EngineLoop.Advance(1f);
        Assert.Equal("BeginnerPass", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ProgressIsSavedRestoredAndADamagedFileStartsFresh()
    {
        string path = TestGame.Boot();
        // Fresh data has 80 credits (see the damaged-file check below) and the press leaves 180,
        // so GiveExtraFunds adds 100.
        Program.Run("press DebugMenu GiveExtraFunds");
        Program.Run("press DebugMenu UnlockAllLevels");
        // The save is written explicitly here, and the file must exist before the restart below
        // reads it.
        P_GameManager.instance.SaveAllDataToFile();
        Assert.True(File.Exists(Path.Combine(path, "SaveData.dat")));

        // Booting over the same path acts as a restart. Loaded data clears m_FreshStart, and the
        // credits and unlocks come back from the file.
        TestGame.Boot(path);
        Assert.False(P_GameManager.instance.m_FreshStart);
        Assert.Equal(180, Data.m_NumCredits);
        Assert.Equal(LevelStatus.Completed, Level("HellsGate"));
        // Not fresh: the title's tap fades the title out onto the map.
        EngineLoop.Advance(1f);
        Program.Run("press TitleScreen Button_TappedToSkip");
        EngineLoop.Advance(1.5f);
        Assert.False(TestGame.Shown("TitleScreen"));
        Assert.Equal("StartScene", SceneManager.GetActiveScene().name);

        // Plain text in the save file cannot be deserialized. The game logs a warning and falls
        // back to fresh data, seen from the 80 credits and the Locked RockyStaircase.
        File.WriteAllText(Path.Combine(path, "SaveData.dat"), "not a save");
        TestGame.Boot(path);
        Assert.True(TestGame.Logged("WARNING: Failed to read save file"));
        Assert.True(P_GameManager.instance.m_FreshStart);
        Assert.Equal(80, Data.m_NumCredits);
        Assert.Equal(LevelStatus.Locked, Level("RockyStaircase"));
    }

    [Fact]
    public void SettingsChangeLanguageSoundBatteryResolutionAndLastAcrossARestart()
    {
        string path = TestGame.Boot();
        Program.Run("press SettingsMenu ChangeLanguage fr-FR");
        Assert.Equal("Langue", GameObject.Find("SettingsMenu/Text_Language").GetComponent<UnityEngine.UI.Text>().text);
        // An unknown code is logged as an error and leaves the current language at fr-FR. The next
        // press sets the same code again before the other settings change.
        Program.Run("press SettingsMenu ChangeLanguage xx-XX");
        Assert.True(TestGame.Logged("ERROR: Trying to change language to: xx-XX but it doesn't exist in localization manager"));
        Assert.Equal("fr-FR", I2.Loc.LocalizationManager.CurrentLanguageCode);
        Program.Run("press SettingsMenu ChangeLanguage fr-FR");
        Program.Run("press SoundOptions ToggleSound");
        Program.Run("press SoundOptions ToggleMusic");
        // Battery saving shows up after the restart as a frame rate of 30.
        Program.Run("press SettingsMenu ToggleBatterySavingMode");
        // Low resolution mode sets the screen height to 1280 at once, and again after the restart.
        Program.Run("press GameManager SetLowResolutionMode True");
        Assert.Equal(1280, Screen.height);
        Program.Run("press SettingsMenu Button_RestorePurchases");
        Assert.True(TestGame.Logged("Restore purchases finished, success: True"));

        // Each setting changed above is checked after this restart: language code and translated
        // label, both volumes at 0, frame rate, resolution, and the sound-off image shown in the
        // UI.
        TestGame.Boot(path);
        Assert.Equal("fr-FR", I2.Loc.LocalizationManager.CurrentLanguageCode);
        Assert.Equal("Langue", GameObject.Find("SettingsMenu/Text_Language").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(0f, P_GameManager.instance.m_VolumeSound);
        Assert.Equal(0f, P_GameManager.instance.m_VolumeMusic);
        Assert.Equal(30, P_GameManager.instance.m_CurrentFrameRate);
        Assert.True(P_GameManager.instance.m_LowResolutionMode);
        Assert.Equal(1280, Screen.height);
        Assert.True(GameObject.Find("SoundOptions/m_ImageSoundOff").GetComponent<UnityEngine.UI.Image>().enabled);

        Program.Run("press SettingsMenu ChangeLanguage en-US");
        Program.Run("press SoundOptions ToggleMusic");
        Assert.Equal("Language", GameObject.Find("SettingsMenu/Text_Language").GetComponent<UnityEngine.UI.Text>().text);
        // Toggling music once more brings its volume back to 1, and the value is read from
        // PlayerPrefs under "MusicVolume".
        Assert.Equal(1f, PlayerPrefs.GetFloat("MusicVolume"));
    }

    [Fact]
    public void DebugMenuFundsUnlocksResetReloadAndAds()
    {
        string path = TestGame.Boot();
        EngineLoop.Advance(1f);
        Program.Run("press DebugMenu GiveExtraFunds");
        Assert.Equal(180, Data.m_NumCredits);

        // Nothing unlocked yet: the debug unlock has no last-unlocked level to follow.
        Program.Run("press DebugMenu UnlockNextLevel");
        // m_LastUnlockedLevelName still holds its default, "NoUnlockedLevel", so there is no level
        // to unlock after. Once it names BeginnerPass, the next level, RockyStaircase, becomes
        // Playable and its map button shows.
        Assert.True(TestGame.Logged("Cannot find level that we unlocked last, name: NoUnlockedLevel"));
        Data.m_LastUnlockedLevelName = "BeginnerPass";
        Program.Run("press DebugMenu UnlockNextLevel");
        Assert.Equal(LevelStatus.Playable, Level("RockyStaircase"));
        Assert.True(TestGame.Shown("Button_RockyStaircase"));

        // The menu is kept from before the reload. Unity's overloaded == reports a destroyed
        // object as null, so this check, rather than Assert.Null, shows that the old menu was
        // destroyed and a new one built.
        LevelMenu menu = Object.FindObjectOfType<LevelMenu>();
        Program.Run("press DebugMenu Button_ReloadMenu");
        EngineLoop.Advance(1f);
        Assert.True(menu == null);
        Assert.NotNull(Object.FindObjectOfType<LevelMenu>());

        // Unlocking everything completes every level and zone, down to the third zone and
        // HellsGate.
        Program.Run("press DebugMenu UnlockAllLevels");
        EngineLoop.Advance(1f);
        Assert.Equal(LevelStatus.Completed, Level("HellsGate"));
        Assert.Equal(ZoneStatus.Completed, Data.m_Zones[2].m_Status);
        Assert.True(TestGame.Shown("Button_HellsGate"));

        Program.Run("press DebugMenu Button_ShowRewardedVideoAd");
        // Six seconds of game time lets the simulated ads finish and log their callbacks.
        EngineLoop.Advance(6f);
        Assert.True(TestGame.Logged("DelegateOnDebugAdFinished: Player finished watching ad"));
        Program.Run("press DebugMenu Button_ResetAdTimers");
        Program.Run("press DebugMenu Button_PrepareInterstitialAd");
        Program.Run("press DebugMenu Button_ShowInterstitial");
        EngineLoop.Advance(6f);
        Assert.True(TestGame.Logged("Ironsource event: interstitial ad loaded and ready"));

        // A save is written first, so the reset has a file to delete. Afterwards statuses match a
        // fresh boot: first level Playable, second Locked, first zone Playable, second
        // Inaccessible.
        P_GameManager.instance.SaveAllDataToFile();
        Program.Run("press DebugMenu ResetAllProgress");
        EngineLoop.Advance(1f);
        Assert.False(File.Exists(Path.Combine(path, "SaveData.dat")));
        Assert.Equal(LevelStatus.Playable, Level("BeginnerPass"));
        Assert.Equal(LevelStatus.Locked, Level("RockyStaircase"));
        Assert.Equal(ZoneStatus.Playable, Data.m_Zones[0].m_Status);
        Assert.Equal(ZoneStatus.Inaccessible, Data.m_Zones[1].m_Status);
    }

    [Fact]
    public void BackgroundSendsAppSoftClosedAndForegroundBringsTheAppBack()
    {
        TestGame.Boot();
        Program.Run("background");
        // The event's InGame flag is false because the app was sent to the background from the
        // start scene, not from inside a level.
        Assert.Contains(UnityEngine.Analytics.Analytics.RecordedEvents, e => e.name == "AppSoftClosed" && !(bool)e.data["InGame"]);
        Program.Run("foreground");
        Assert.True(TestGame.Logged("App was brought back after soft closing"));
    }

    [Fact]
    public void AnOlderSaveWithFewerZonesGrowsTheZoneArray()
    {
        string path = TestGame.Boot();
        // Zone 0 is marked Completed and the array cut to two zones before saving, so the file
        // holds the two-zone data of an older build with one piece of real progress.
        Data.m_Zones[0].m_Status = ZoneStatus.Completed;
        Data.m_Zones = new ZoneData[] { Data.m_Zones[0], Data.m_Zones[1] };
        // The save an older build with two zones wrote.
        GameDataSaveable old = new GameDataSaveable();
        old.Initialise(Data);
        using (FileStream file = File.Create(Path.Combine(path, "SaveData.dat")))
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, old);

        TestGame.Boot(path);
        // On load the array grows from 2 to 3. The stored zone keeps its Completed status, the new
        // third zone takes its name from the scene, and zone 1 ends up linked to index 2, the
        // added zone.
        Assert.True(TestGame.Logged("Num zones in DB (2) is less than num zones in scene file (3)"));
        Assert.Equal(3, Data.m_Zones.Length);
        Assert.Equal(ZoneStatus.Completed, Data.m_Zones[0].m_Status);
        Assert.Equal("PeakName_3", Data.m_Zones[2].m_ZoneName);
        Assert.Equal(new[] { 2 }, Data.m_Zones[1].m_LinkedZones);
    }

    [Fact]
    public void LanguageMustExistAndTheSameCodeIsIgnored()
    {
        TestGame.Boot();
        P_GameManager game = P_GameManager.instance;
        // The log length is noted so the next call can be shown to log nothing: setting the
        // language already in use is ignored.
        int lines = Debug.History.Count;
        game.SetLanguage("en-US");
        Assert.Equal(lines, Debug.History.Count);
        // de-DE is not a known language, so it is rejected and en-US stays. fr-FR is accepted and
        // also stored in PlayerPrefs under "Language".
        game.SetLanguage("de-DE");
        Assert.True(TestGame.Logged("ERROR: Trying to change language to: de-DE"));
        Assert.Equal("en-US", I2.Loc.LocalizationManager.CurrentLanguageCode);
        game.SetLanguage("fr-FR");
        Assert.Equal("fr-FR", I2.Loc.LocalizationManager.CurrentLanguageCode);
        Assert.Equal("fr-FR", PlayerPrefs.GetString("Language"));
    }

    [Fact]
    public void SceneNamesSplitIntoMenuNormalAndEndless()
    {
        TestGame.Boot();
        ReadSceneNames names = ReadSceneNames.instance;
        Assert.Equal("StartScene", names.m_MainMenuSceneName);
        // The normal levels keep the order of the scene list, and endless scenes are the ones
        // named with the EL_ prefix.
        Assert.Equal(new[] { "BeginnerPass", "RockyStaircase", "TheZigZag", "SkiersPass", "FreezingFalls", "TheStick", "FieryCrack", "BurningSummit", "HellsGate" }, names.m_ScenesNormal);
        Assert.Equal(new[] { "EL_Easy1", "EL_Easy2", "EL_Hard1" }, names.m_ScenesEndless);

        // The first entry is always the menu, whatever its name; the endless base is neither kind.
        typeof(ReadSceneNames).GetMethod("ExtractDifferentSceneTypes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(names, new object[] { new[] { "EL_Menu", "B", "EL_2", "EB_EndlessBase", "A" } });
        Assert.Equal(new[] { "B", "A" }, names.m_ScenesNormal);
        Assert.Equal(new[] { "EL_2" }, names.m_ScenesEndless);
        Assert.Equal("B", names.GetNameFirstPlayableLevel());
    }
}
