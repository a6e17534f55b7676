using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using GooglePlayGames.BasicApi;
using GoogleMobileAds.Api;

/// <summary>
/// Debug buttons for credits, progress, unlocks and test adverts; hidden in full release builds.
/// </summary>
public class DebugMenu : UIGroup
{
    public delegate void DebugMenuAction();
    public static event DebugMenuAction OnReloadToMenu;

    private P_AdManager.DelOnAdFinished Handler_OnDebugAdFinished;

    // Extra credits to give on super secret debug button
    [SerializeField]
    private int m_ExtraCreditsToAward = 100;

    #region Constructor

    protected override void Start()
    {
        base.Start();

        if (P_GameManager.instance.IsFullReleaseBuild())
        {
            // Only hidden; the button methods below can still be called.
            SetActiveState(false);
        }

        // Kept in a field so each debug ad request passes the same delegate instance.
        Handler_OnDebugAdFinished = new P_AdManager.DelOnAdFinished(DelegateOnDebugAdFinished);
    }

    #endregion

    #region Public functions

    public void GiveExtraFunds()
	{
		P_EconomyManager.instance.AwardCredits(m_ExtraCreditsToAward);
	}

	public void ResetAllProgress()
	{
		// Progress is cleared before the start scene reloads, so the menu rebuilds from the
		// cleared data.
		P_GameManager.instance.DebugClearAllLevelProgress();

		P_GameManager.instance.DebugLoadStartSceneNoFade();
	}

	/* DEBUG FUNCTIONS START */
	public void UnlockAllLevels()
	{
		P_GameManager.instance.DebugUnlockAllLevels();

        // reload the menu
		P_GameManager.instance.DebugLoadStartSceneNoFade();
	}

	public void UnlockNextLevel()
	{
		// find the current levelData of the level that was previously unlocked
		LevelData currentLevelData;
		// Unlocking follows the m_NextLevelName chain from the last unlocked level.
		bool succeeded = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(P_GameManager.instance.m_GameData.m_LastUnlockedLevelName, out currentLevelData);

		if (!succeeded)
		{
			Debug.LogError("Cannot find level that we unlocked last, name: " + P_GameManager.instance.m_GameData.m_LastUnlockedLevelName + " in DB, cannot unlock level after it");
			return;
		}

		// get it's next level name
		string nextLevelToUnlockName = currentLevelData.m_NextLevelName;

		Debug.Log("Attempting unlock. LastUnlockedLevelName: " + P_GameManager.instance.m_GameData.m_LastUnlockedLevelName + ", nextLevelToUnlockName: " + nextLevelToUnlockName);

		// retrieve the level data of the next level
		LevelData nextLevelData;
		succeeded = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(nextLevelToUnlockName, out nextLevelData);

		if (!succeeded)
		{
			Debug.LogError("Cannot find level that is meant to be next name: " + nextLevelToUnlockName + " in DB, cannot unlock it");
			return;
		}

		// Only a Locked level is unlocked; Hidden, Playable or Completed return silently.
		if (nextLevelData.m_Status != LevelStatus.Locked)
		{
			return;
		}

		LevelMarker nextLevelMarker = MapZoneManager.instance.m_MapZones[nextLevelData.m_ZoneIndex].GetLevelMarker(nextLevelData.m_LevelName);

		if (nextLevelMarker == null)
		{
			Debug.LogWarning("Could not find level marker so could not unlock level: " + nextLevelData.m_LevelName);
		}
		else
		{
			// change the level marker's status to playable, update the name we unlocked last name. Also make sure to set UnlockedLastTime
			nextLevelData.m_Status = LevelStatus.Playable;

			P_GameManager.instance.m_GameData.m_LastUnlockedLevelName = nextLevelData.m_LevelName;
			P_GameManager.instance.m_GameData.m_UnlockedLevelLastTimePlayed = true;
			
			nextLevelMarker.UpdateStateWithAnim(nextLevelData);

			Debug.Log("Unlocked! LastUnlockedLevelName: " + P_GameManager.instance.m_GameData.m_LastUnlockedLevelName + ", nextLevelToUnlockName: " + nextLevelToUnlockName +
				", set status to: " + nextLevelData.m_Status);
		}
	}

	public void Button_ReloadMenu()
	{
        SendEventReloadMenu();
    }

    #endregion

    #region Ads

    public void Button_ResetAdTimers()
    {
        P_AdManager.instance.ResetAdTimers();
    }

    /// <summary>
    /// Attempts to play a video ad, but calls the debug version of the OnAdFinishedFunction.
    /// Still calls on all other listeners that were added elsewhere
    /// </summary>
    public void Button_ShowRewardedVideoAd()
    {
        Debug.Log("Attempting to fake coins added ad");
        // AdType.CoinsAdded requests a rewarded ad; the result goes to the logging handler below.
        P_AdManager.instance.AttemptToPlayAd(Handler_OnDebugAdFinished, AdType.CoinsAdded);
    }

    /// <summary>
    /// Attempts to prepare a fullscreen ad.
    /// </summary>
    public void Button_PrepareInterstitialAd()
    {
        Debug.Log("Attempting to prepare interstitial ad");
        P_AdManager.instance.PrepareInterstitialAd();
    }

    /// <summary>
    /// Attempts to play an interstitial Ad using the debug version of the OnAdFinished delegate.
    /// </summary>
    public void Button_ShowInterstitial()
    {
        Debug.Log("Attempting to fake interstitial ad");
        P_AdManager.instance.AttemptToPlayAd(Handler_OnDebugAdFinished, AdType.Interstitial);
    }

    private void DelegateOnDebugAdFinished(AdResult result)
    {
        // This delegate runs for every ad, regardless of whether it was the video ad, or the interstitial.
        switch (result)
        {
            case AdResult.Watched:
                Debug.Log("DelegateOnDebugAdFinished: Player finished watching ad");
                break;
            case AdResult.Skipped:
                Debug.Log("DelegateOnDebugAdFinished: Player skipped ad");
                break;
            case AdResult.FailedAdAlreadyPlaying:
            case AdResult.FailedNoAdsAvailable:
            case AdResult.FailedNoInternet:
            case AdResult.FailedServerResponseFailed:
            case AdResult.FailedPlacementLimitReached:
            case AdResult.FailedUnknownReason:
                Debug.Log("DelegateOnDebugAdFinished: Ad failed to display. Reason: " + result);
                break;
        }
    }

    #endregion

    #region EventManagement

    public void SendEventReloadMenu()
	{
		if (OnReloadToMenu != null)
		{
			OnReloadToMenu();
		}
	}

	#endregion

	/* DEBUG FUNCTIONS END */
}
