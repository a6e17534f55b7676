/*
 * Checks that game progress survives the save format: MakeGameData fills a GameData with values
 * that differ from the defaults, GameDataSaveable.Initialise copies it into the saveable, and
 * ThroughFile writes that saveable with BinaryFormatter, reads it back and rebuilds a new GameData
 * from it. Other tests strip keys from the saveable's private dictionaries by reflection to stand
 * for saves written before those fields existed. The last test checks that ZoneData and Challenge
 * copies do not share state. The assembly attribute runs test classes one at a time, because these
 * tests reset and read static state such as EngineLoop, P_GameManager.instance and Debug.History.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Save data: GameData -> GameDataSaveable -> BinaryFormatter file -> GameData, and the rules of the data classes.
public class SaveDataTests
{
    /// <summary>
    /// Gives the tests known non-default values to look for: 123 credits, height 45.5, LevelB as
    /// last played, Completed with 2 stars and pickup 1 collected, and one Playable zone named
    /// PeakName_1 linked to zone 1. LevelA keeps only its defaults, so its status after loading
    /// shows whether defaults survive too.
    /// </summary>
    static GameData MakeGameData()
    {
        // The engine loop is reset and a P_EconomyManager is put into the scene before GameData is
        // built and given defaults.
        EngineLoop.Reset();
        new GameObject("Economy").AddComponent<P_EconomyManager>();
        GameData data = new GameData();
        data.SetDefaults();
        data.m_NumCredits = 123;
        data.m_EndlessModeMaxHeightClimbed = 45.5f;
        data.m_LastPlayedLevelName = "LevelB";
        data.m_LevelDataDict = new Dictionary<string, LevelData>();
        foreach (string name in new[] { "LevelA", "LevelB" })
        {
            LevelData level = new LevelData();
            // Each level gets its challenge object first, then default save data, then its name
            // and next-level name.
            level.m_CurrentChallenge = new Challenge();
            level.SetDefaultSaveData();
            level.SetStaticData(name, "next", 0);
            data.m_LevelDataDict.Add(name, level);
        }
        data.m_LevelDataDict["LevelB"].m_Status = LevelStatus.Completed;
        data.m_LevelDataDict["LevelB"].m_StarRating = 2;
        // Index 1 is the only pickup set, so GetNumPickupsCollected must count exactly 1 after
        // loading.
        data.m_LevelDataDict["LevelB"].m_PickupsCollected[1] = true;
        data.m_Zones = new ZoneData[] { new ZoneData() };
        data.m_Zones[0].SetDefaultSaveData();
        data.m_Zones[0].SetStaticData("PeakName_1", new int[] { 1 }, EnviroType.Cool);
        data.m_Zones[0].m_Status = ZoneStatus.Playable;
        return data;
    }

    /// <summary>
    /// The GUID in the file name keeps runs from writing to the same temporary file. The first
    /// using block closes the file before it is opened again, and the file is deleted once read.
    /// The result is a new GameData filled only from the deserialized saveable, so nothing can
    /// carry over from the object that was saved.
    /// </summary>
    static GameData ThroughFile(GameDataSaveable saveable)
    {
        string path = Path.Combine(Path.GetTempPath(), "save-" + System.Guid.NewGuid() + ".dat");
        using (FileStream file = File.Create(path))
            new BinaryFormatter().Serialize(file, saveable);
        GameDataSaveable loaded;
        using (FileStream file = File.Open(path, FileMode.Open))
            loaded = (GameDataSaveable)new BinaryFormatter().Deserialize(file);
        File.Delete(path);
        GameData result = new GameData();
        loaded.PopulateGameDataFromSaveable(result);
        return result;
    }

    [Fact]
    public void GameDataRoundTripsThroughTheSaveFile()
    {
        GameDataSaveable saveable = new GameDataSaveable();
        saveable.Initialise(MakeGameData());

        GameData loaded = ThroughFile(saveable);

        Assert.Equal(123, loaded.m_NumCredits);
        Assert.Equal(45.5f, loaded.m_EndlessModeMaxHeightClimbed);
        Assert.Equal("LevelB", loaded.m_LastPlayedLevelName);
        Assert.Equal(LevelStatus.Completed, loaded.m_LevelDataDict["LevelB"].m_Status);
        Assert.Equal(2, loaded.m_LevelDataDict["LevelB"].m_StarRating);
        Assert.Equal(1, loaded.m_LevelDataDict["LevelB"].GetNumPickupsCollected());
        // LevelA was never changed after its defaults, so Hidden here shows that the default
        // status comes back through the file.
        Assert.Equal(LevelStatus.Hidden, loaded.m_LevelDataDict["LevelA"].m_Status);
        Assert.Equal("PeakName_1", loaded.m_Zones[0].m_ZoneName);
        Assert.Equal(new int[] { 1 }, loaded.m_Zones[0].m_LinkedZones);
        Assert.Equal(ZoneStatus.Playable, loaded.m_Zones[0].m_Status);
    }

    [Fact]
    public void OlderSaveWithoutNewerKeysLoadsDefaults()
    {
        GameDataSaveable saveable = new GameDataSaveable();
        saveable.Initialise(MakeGameData());
        // m_CoreVariablesDict is private and keyed by field name. Removing two keys gives the
        // shape of a save written before those fields existed.
        var core = (Dictionary<string, object>)typeof(GameDataSaveable)
            .GetField("m_CoreVariablesDict", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(saveable);
        core.Remove("m_NumRecoveriesTakenEver");
        core.Remove("m_LastPlayedLevelName");

        GameData loaded = ThroughFile(saveable);

        // Both missing keys load as their defaults, 0 and "NoPlayedLevel", while the 123 credits
        // that were still in the dictionary load as saved.
        Assert.Equal(0, loaded.m_NumRecoveriesTakenEver);
        Assert.Equal("NoPlayedLevel", loaded.m_LastPlayedLevelName);
        Assert.Equal(123, loaded.m_NumCredits);
    }

    [Fact]
    public void OlderSaveWithoutALevelsPickupsOrAZonesLinksSavesAgain()
    {
        GameDataSaveable saveable = new GameDataSaveable();
        saveable.Initialise(MakeGameData());
        // The LevelB entry loses its pickups and zone 0 loses its links, as in a save from before
        // those keys were stored per level and per zone.
        System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        ((Dictionary<string, Dictionary<string, object>>)typeof(GameDataSaveable).GetField("m_LevelDataDicts", flags).GetValue(saveable))["LevelB"].Remove("m_PickupsCollected");
        ((Dictionary<int, Dictionary<string, object>>)typeof(GameDataSaveable).GetField("m_ZoneDataDicts", flags).GetValue(saveable))[0].Remove("m_LinkedZones");
        GameData loaded = new GameData();
        // The saveable is loaded directly, without a file, so the GameData starts from the partial
        // dictionaries.
        saveable.PopulateGameDataFromSaveable(loaded);
        loaded.m_LevelDataDict["LevelB"].m_PickupsCollected[2] = true;
        loaded.m_Zones[0].m_LinkedZones = new int[] { 1 };

        // The assertions after the file trip can only pass if storing writes the pickup and link
        // entries back, even though the loaded dictionaries no longer held those keys.
        saveable.StoreGameDataToSaveable(loaded);
        GameData again = ThroughFile(saveable);

        Assert.Equal(LevelStatus.Completed, again.m_LevelDataDict["LevelB"].m_Status);
        Assert.True(again.m_LevelDataDict["LevelB"].m_PickupsCollected[2]);
        Assert.Equal(new int[] { 1 }, again.m_Zones[0].m_LinkedZones);
    }

    [Fact]
    public void ZoneAndChallengeCopiesAreIndependent()
    {
        ZoneData zone = new ZoneData();
        zone.SetStaticData("PeakName_2", new int[] { 0, 2 }, EnviroType.Lava);
        zone.m_Status = ZoneStatus.Locked;
        ZoneData copy;
        // The element of the original array is changed after copying. The copy must still read {
        // 0, 2 }, so CopyZoneData has to give the copy an array of its own.
        zone.CopyZoneData(out copy);
        zone.m_LinkedZones[0] = 9;
        Assert.Equal(new int[] { 0, 2 }, copy.m_LinkedZones);
        Assert.Equal(ZoneStatus.Locked, copy.m_Status);

        Challenge challenge = new Challenge();
        challenge.SetDefaults();
        // A fresh challenge's default for m_MaxInjuries is -1.
        Assert.Equal(-1, challenge.m_MaxInjuries);
        challenge.m_ChallengeType = ChallengeType.Timed;
        challenge.m_MaxTime = 30f;
        Challenge other = new Challenge();
        // The call copies from the receiver into its argument: challenge is the source and other
        // is the target.
        challenge.CopyData(other);
        Assert.Equal(ChallengeType.Timed, other.m_ChallengeType);
        Assert.Equal(30f, other.m_MaxTime);
    }
}
