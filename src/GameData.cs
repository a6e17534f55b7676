using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's progress at run time, held by P_GameManager. It is not written to file itself:
/// GameDataSaveable copies each field into and out of the save, unboxing each one as exactly the
/// type declared here, so the field types must not change.
/// </summary>
[System.Serializable]
public class GameData
{
    public int m_NumPermanentPickupsCollected;
    public int m_NumCredits;
    public float m_EndlessModeMaxHeightClimbed;
    public string m_LastPlayedLevelName;
    public string m_LastCompletedLevelName;
    public string m_LastUnlockedLevelName;
    public string m_LastUnlockedPeakName;
    public bool m_UnlockedLevelLastTimePlayed;
    public int m_CreditsOwedFromPlayingLevel;
    public bool m_BonusChallengeModeUnlocked;
    public bool m_EndlessMountainUnlocked;
    public float m_TotalLifeTimePlayTimeLastSave;
    public int m_NumPurchasesMade;
    public int m_NumTimesAttemptedEndlessMountain;
    public int m_NumCoinEarningAdsWatched;
    public int m_NumTimesLoadedAnyChallengeLevel;
    public int m_NumTimesOpenedShopScreen;
    public int m_NumRecoveriesOfferedEver;
    public int m_NumRecoveriesTakenEver;

    /// <summary>
    /// Keyed by scene name, the same key as Util.GetCurrentSceneNameKey().
    /// </summary>
    public Dictionary<string, LevelData> m_LevelDataDict;
    /// <summary>
    /// Indexed by zone index, the same index as MapZoneManager.m_MapZones.
    /// </summary>
    public ZoneData[] m_Zones;

    public GameData()
    {
        // Empty collections rather than null, so a save that fails to load still leaves something
        // the setup code can walk and expand.
        m_LevelDataDict = new Dictionary<string, LevelData>();
        m_Zones = new ZoneData[0];
        SetDefaults();
    }

    /// <summary>
    /// Resets every value to a new game's. The level dictionary and the zone array are left as
    /// they are; callers replace or reset them themselves.
    /// </summary>
    public void SetDefaults()
    {
        m_NumPermanentPickupsCollected = 0;
        if (P_EconomyManager.instance != null)
        {
            m_NumCredits = P_EconomyManager.instance.m_StartingFunds;
        }
        else
        {
            Debug.LogWarning("No P_EconomyManager to get the starting funds from, starting with 0 credits");
            m_NumCredits = 0;
        }
        m_EndlessModeMaxHeightClimbed = 0f;
        // These sentinel names are checked by the menus, e.g. "NoUnlockedLevel" with one completed
        // level means the intro has not been shown yet.
        m_LastPlayedLevelName = "NoPlayedLevel";
        m_LastCompletedLevelName = "NoPlayedLevel";
        m_LastUnlockedLevelName = "NoUnlockedLevel";
        m_LastUnlockedPeakName = "NoUnlockedPeak";
        m_UnlockedLevelLastTimePlayed = false;
        m_CreditsOwedFromPlayingLevel = 0;
        m_BonusChallengeModeUnlocked = false;
        m_EndlessMountainUnlocked = false;
        m_TotalLifeTimePlayTimeLastSave = 0f;
        m_NumPurchasesMade = 0;
        m_NumTimesAttemptedEndlessMountain = 0;
        m_NumCoinEarningAdsWatched = 0;
        m_NumTimesLoadedAnyChallengeLevel = 0;
        m_NumTimesOpenedShopScreen = 0;
        m_NumRecoveriesOfferedEver = 0;
        m_NumRecoveriesTakenEver = 0;
    }
}
