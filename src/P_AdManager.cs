using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class P_AdManager : MonoBehaviour
{
    [SerializeField] private bool m_IronsourceFullDebugOutput = true;
    [SerializeField] private string m_IronSourceAppKey_IOS = "YOUR_IRONSOURCE_IOS_APP_KEY";
    [SerializeField] private string m_IronSourceAppKey_Android = "YOUR_IRONSOURCE_ANDROID_APP_KEY";
    private bool m_GameRunningOnSupportedMobilePlatform = false;
    [SerializeField] private bool m_DebugForcePauseViaFakeAdScreenOnMobile = true;
    [SerializeField] private bool m_DebugForcePauseViaFakeAdScreenOnPc = true;
    [SerializeField] private float m_DebugWaitTimeForAdToCompleteMobile = 5.0f;
    [SerializeField] private float m_DebugWaitTimeForAdToCompleteOnPc = 2.0f;
    private bool m_PauseStateBeforeAdAttempted;
    private float m_SoundVolBeforeAdAttempted;
    private float m_MusicVolBeforeAdAttempted;
    private bool m_AttemptingToShowAd = false;
    private bool m_InterstitialAdReadyToBeShown = false;
    private bool m_AdFailedWarningMessageDismissed = false;
    private bool m_RewardedVideoRewarded = false;
    private string m_IronSourceAppKey;
    private DelOnAdFinished m_Delegate_ReturnControlAfterAd;
    [SerializeField] private float m_MinTimeToAllowNewResurrectionAd = 20.0f;
    [SerializeField] private float m_MinTimeToAllowNewEarnCoinsAd = 60.0f;
    [SerializeField] private float m_MinTimeBetweenInterAdsSecs = 3 * 60.0f;
    [SerializeField] private float m_NumMinutesLifeTimePlayTimeBeforeFirstInterAd = 15.0f;
    public int m_NumTimesToAllowResurrectEndlessMode = 1;
    /// <summary>
    /// This is the result the simulated path reports instead of a real ad outcome.
    /// </summary>
    [SerializeField] AdResult m_ResultOnAttemptingFakeAd;
    public float m_DistBeyondWhichShouldShowRecoveryAdFromStart = 80;
    public float m_DistBeyondWhichShouldShowRecoveryAdFromLastRecover = 40;
    public float m_GameplayTimeAfterWhichAlwaysGiveRecoveryOption = 30;
    // stats to track
    public int m_NumResurrectAdsPlayedThisLevel { get; private set; }
    /// <summary>
    /// This is in Time.time seconds since the app started.
    /// </summary>
    public float m_TimeLastAdFinished { get; private set; }

    // ****************** singleton ****************************
    private static P_AdManager _instance = null;

    public static P_AdManager instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        // The first instance is kept, and later copies destroy their own object.
        if (_instance == null)
            _instance = this;
        else if (_instance != this)
            Destroy(gameObject);

        // The manager survives scene loads, so its SDK subscriptions and the finish time span
        // levels.
        DontDestroyOnLoad(gameObject);

        // for testing in PC editor, just run Android mode
        m_IronSourceAppKey = m_IronSourceAppKey_Android;
        Debug.Log("Game running on Android, Iron Source app key set to: " + m_IronSourceAppKey);
        m_GameRunningOnSupportedMobilePlatform = true;
        Debug.Log("Game running on iphone or android, so setting m_GameRunningOnSupportedMobilePlatform to true");
    }


    // Use this for initialization
    void Start()
    {
        // Add the handlers for events we're interested in
        LevelManager.OnLevelLoaded += this.HandleEventGameLevelLoaded;
        UIWarningMessage.OnWarningMessageDismissed += this.HandleEventWarningMessageDismissed;
        // rewarded ads events
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent; // called after watched ad so granted reward
        IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent; // called after ad finishes (assuming ad will end of its own accord)
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent; // called if showRewardedVideo called but no ads were available/ready etc.
        // interstitial ads events
        IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent; // called when an ad has been pre-loaded by iron source behind the scenes and is ready to be shown
        IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent; // asked iron source to pre-load an interstitial ad but it said none in ready
        IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailedEvent; // called if showInterstitial called but no ads were available/ready etc.
        IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent; // called when player clicks on interstitial ad
        IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent; // called after ad finishes (assuming ad will end of its own accord)
        // Zero means no ad has finished yet. The coin and resurrection checks rely on this value.
        m_TimeLastAdFinished = 0; // never watched an ad


        // launch full release function
        if ((P_GameManager.instance.IsFullReleaseBuild() == false) && m_IronsourceFullDebugOutput)
        {
            Debug.Log("Setting iron source adaptor debug mode to true");
            IronSource.Agent.setAdaptersDebug(true); // logging helper
        }
        IronSource.Agent.init(m_IronSourceAppKey);

        if (P_GameManager.instance.IsFullReleaseBuild() == false)
        {
            Debug.Log("Not full release build so validating integration.... (iron source app key is " + m_IronSourceAppKey + ") ....");
            IronSource.Agent.validateIntegration();
        }

        Debug.Log("Result on attempting fake ad will be: " + m_ResultOnAttemptingFakeAd);
    }

    void OnDestroy()
    {
        LevelManager.OnLevelLoaded -= this.HandleEventGameLevelLoaded;
        UIWarningMessage.OnWarningMessageDismissed -= this.HandleEventWarningMessageDismissed;
        // rewarded ads events
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent; // called after watched ad so granted reward
        IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent; // called after ad finishes (assuming ad will end of its own accord)
        IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent; // called if showRewardedVideo called but no ads were available/ready etc.
        // interstitial ads events
        IronSourceEvents.onInterstitialAdReadyEvent -= InterstitialAdReadyEvent; // called when an ad has been pre-loaded by iron source behind the scenes and is ready to be shown
        IronSourceEvents.onInterstitialAdLoadFailedEvent -= InterstitialAdLoadFailedEvent; // asked iron source to pre-load an interstitial ad but it said none in ready
        IronSourceEvents.onInterstitialAdShowFailedEvent -= InterstitialAdShowFailedEvent; // called if showInterstitial called but no ads were available/ready etc.
        IronSourceEvents.onInterstitialAdClickedEvent -= InterstitialAdClickedEvent; // called when player clicks on interstitial ad
        IronSourceEvents.onInterstitialAdClosedEvent -= InterstitialAdClosedEvent; // called after ad finishes (assuming ad will end of its own accord)
    }
    
    void OnApplicationPause(bool isPaused)
    {
        if (isPaused == true)
        {
            Debug.Log("App was soft closed");
            AnalyticsEvent_AppSoftClosed();
        }
        else
        {
            Debug.Log("App was brought back after soft closing");
        }
        // ironSource expects the app's pause and resume to be forwarded to it.
        IronSource.Agent.onApplicationPause(isPaused);
    }

    void AnalyticsEvent_AppSoftClosed()
    {
        bool inGame = false;
        Vector2 lastGrappledPoint = new Vector2(0, 0);
        int numDeaths = 0;
        GameState gameState = GameState.Normal;
        // In the menu, the defaults above are what gets logged. In game, a missing LevelManager
        // still sends the event with zero deaths and the Normal state.
        if (P_GameManager.instance.AreWeInTheMainMenu() == false)
        {
            // is in game
            lastGrappledPoint = P_GameManager.instance.m_LastPlaceConnectedGrappleTo;
            inGame = true;

            if (LevelManager.instance != null)
            {
                numDeaths = LevelManager.instance.m_NumDeathsThisLevel;
                gameState = LevelManager.instance.m_GameState;
            }
            else
            {
                Debug.LogWarning("Trying to access level manager for analytic logging but it is null, even though we are not in main menu");
            }
        }




        P_AnalyticsManager.instance.MiscEvent("AppSoftClosed",
           new Dictionary<string, object>()
           {
               { "InGame", inGame },
               { "GameState", gameState },
               { "LastGrappledPoint", lastGrappledPoint },
               { "NumDeaths", numDeaths },
               { "SceneName", Util.GetCurrentSceneNameKey() },
               { "NumRecoveriesOfferedEver", P_GameManager.instance.m_GameData.m_NumRecoveriesOfferedEver },
               { "NumRecoveriesTakenEver", P_GameManager.instance.m_GameData.m_NumRecoveriesTakenEver },
               { "NumPermanentStarsCollected", P_GameManager.instance.m_GameData.m_NumPermanentPickupsCollected }
           });
    }

    public bool AreRewardedAdsAvailable()
    {
        bool adsAvailable = IronSource.Agent.isRewardedVideoAvailable();

        if (adsAvailable == false)
        {
            if (m_GameRunningOnSupportedMobilePlatform == true)
            {
                Debug.Log("Ironsource reports rewarded video ads are NOT available and we are on iOS or android, so not allowing ad button.");
                // status quo: adsAvailable = false
            }
            else
            {
                Debug.Log("Ironsource reports ads NOT available but we are running in editor or on PC build, so allowing ads via simulated mode");
                // Off mobile, ads are reported available so the simulated path can be tried.
                adsAvailable = true;
            }
        }
        else
        {
            Debug.Log("Ironsource reported rewarded video ads are available and good to go");
        }
        return adsAvailable;
    }

    public bool WasLastAnotherResurrectionAdWatchedRecently()
    {
        // As in the coin check, a zero finish time means no ad yet, so there is no wait.
        if (m_TimeLastAdFinished != 0 && Time.time < m_TimeLastAdFinished + m_MinTimeToAllowNewResurrectionAd)
        {
            Debug.Log("An ad was watched recently. Time last ad finished: " + m_TimeLastAdFinished + " plus min time between resurrect ads: " + m_MinTimeToAllowNewResurrectionAd + " is greater than current time: " + Time.time);
            return true;
        }
        return false;
    }

    public bool AllowOptionToWatchAdToGainCurrency()
    {
        if (AreRewardedAdsAvailable() == false)
        {
            return false;
        }

        // A zero finish time means no ad yet, so the wait is skipped. For example, if the last ad
        // finished at 100 with a 60 s wait, the option returns once Time.time reaches 160.
        if (m_TimeLastAdFinished != 0 && (Time.time < m_TimeLastAdFinished + m_MinTimeToAllowNewEarnCoinsAd))
        {
            Debug.Log("Time last ad finished: " + m_TimeLastAdFinished + " plus min time between earn coin ads: " + m_MinTimeToAllowNewEarnCoinsAd + " is greater than current time: " + Time.time + ". Not allowing ad option");
            return false;
        }

        return true;
    }

    public bool NeedToShowInterstitialAd()
    {
        // For example, 15 minutes gives 900 s of lifetime play before the first interstitial.
        float secsBeforeShowInter = m_NumMinutesLifeTimePlayTimeBeforeFirstInterAd * 60.0f;

        // Any purchase ever made switches interstitials off for good, and this is checked before
        // any timing.
        if (P_GameManager.instance.m_GameData.m_NumPurchasesMade > 0)
        {
            Debug.Log("Not showing any interstitial ad, user has previously made a purchase. Total num purchases: " + P_GameManager.instance.m_GameData.m_NumPurchasesMade);
            return false;
        }

        if (P_GameManager.instance.GetTotalLifeTimePlayTime() > secsBeforeShowInter)
        {
            // With no ad yet, the finish time is 0, so the first interstitial also needs Time.time
            // above 180 s of this run.
            if (Time.time > m_TimeLastAdFinished + m_MinTimeBetweenInterAdsSecs)
            {
                Debug.Log("Reporting that we SHOULD show interstitial ad after end screen, m_TimeLastAdFinished: " + m_TimeLastAdFinished + ", min num secs between interstitial ads is " + m_MinTimeBetweenInterAdsSecs + ", current time is " + Time.time + ". TotalLifeTimePlayTime: " + P_GameManager.instance.GetTotalLifeTimePlayTime());
                return true;
            }
            else
            {
                Debug.Log("Not showing any interstitial ad, m_TimeLastAdFinished is only: " + m_TimeLastAdFinished + ", and min num secs between interstitial ads is " + m_MinTimeBetweenInterAdsSecs + ", and current time is " + Time.time + ". TotalLifeTimePlayTime: " + P_GameManager.instance.GetTotalLifeTimePlayTime());
            }
        }
        else
        {
            Debug.Log("Not showing any interstitial ad, total life time play time is only: " + P_GameManager.instance.GetTotalLifeTimePlayTime() + ", and num secs before show first interstitial is " + secsBeforeShowInter);
        }

        return false;
    }

    public void PrepareInterstitialAd()
    {
        Debug.Log("Preparing interstitial ad in advance"); // ironSource recommend calling this some time in advance of needing to use the ad
        IronSource.Agent.loadInterstitial();
        // On mobile the flag is set only when InterstitialAdReadyEvent arrives. Elsewhere it is
        // set at once so the flow can be exercised.
        if (m_GameRunningOnSupportedMobilePlatform == false)
        {
            Debug.Log("Running on PC so setting the flag m_InterstitialAdReadyToBeShown to set ads as being ready to show.");
            m_InterstitialAdReadyToBeShown = true; // for testing only
        }
    }

    void AnalyticsEvent_AttemptedToPlayAd(AdType adType)
    {
        /// work out which ad we are attempting to play
        string sceneName = Util.GetCurrentSceneNameKey();
        ChallengeType challengeType = ChallengeType.None;
        GameMode gameMode = GameMode.Normal;

        string adOrigin = "Game";
        // The menu is recognised only by its scene name. Endless levels may be absent from the
        // level dictionary, leaving the challenge type as None.
        if (sceneName == ReadSceneNames.instance.m_MainMenuSceneName)
        {
            adOrigin = "Menu";
        }
        else
        {
            // get game mode etc
            if (LevelManager.instance == null)
            {
                Debug.LogError("Trying to log analytics event for playing ad and were not in the menu scene yet the LevelManager is null");
            }
            else
            {
                gameMode = LevelManager.instance.m_GameMode;
                LevelData currentLevelData;
                bool foundLevel = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(sceneName, out currentLevelData); //this level is already in the dictionary, get its data
                if (foundLevel == true)
                {
                    challengeType = currentLevelData.m_CurrentChallenge.m_ChallengeType;
                }
                else
                {
                    if (LevelManager.instance.m_GameMode != GameMode.Endless)
                    {
                        Debug.LogError("Trying to log analytics event on completing level yet it's not in the level dict and it's also not endless.");
                    }
                }
            }
        }

        P_AnalyticsManager.instance.MiscEvent("AttemptedToPlayAd",
           new Dictionary<string, object>()
           {
               { "AdType", adType.ToString() },
               { "AdOrigin", adOrigin },
               { "SceneName", sceneName },
               { "GameMode", gameMode },
               { "CurrentChallengeType", challengeType },
               { "NumPermanentStarsCollected", P_GameManager.instance.m_GameData.m_NumPermanentPickupsCollected },
               { "NumCoinEarningAdsWatched", P_GameManager.instance.m_GameData.m_NumCoinEarningAdsWatched }
           });
    }

    // before playing an ad, I want to be able to pause the game so client needs to give back its delegate function to return control to
    public void AttemptToPlayAd(DelOnAdFinished Delegate_ReturnControlAfterAd, AdType adType)
    {
        // A second request is answered at once and leaves the saved pause state, volumes and
        // delegate of the running ad untouched. Overwriting them would make the first ad restore
        // the wrong state or notify the wrong caller.
        if (m_AttemptingToShowAd == true)
        {
            Debug.LogWarning("Already currently trying to show an ad - did you call to AdManager twice?");
            Delegate_ReturnControlAfterAd(AdResult.FailedAdAlreadyPlaying);
            return;
        }

        // record stats
        AnalyticsEvent_AttemptedToPlayAd(adType);

        // Coin and resurrect counters go up on the attempt, before it is known whether the ad
        // plays, so failed attempts are counted too.
        if (adType == AdType.CoinsAdded || adType == AdType.CoinsMultiplied)
        {
            P_GameManager.instance.m_GameData.m_NumCoinEarningAdsWatched++;
        }

        if (adType == AdType.DoNotDieAndContinue)
        {
            m_NumResurrectAdsPlayedThisLevel++;
        }

        // pause game
        if (LevelManager.instance != null)
        {
            // The pause state is captured before forcing the pause so the return coroutine can put
            // back exactly what was there.
            m_PauseStateBeforeAdAttempted = LevelManager.instance.IsGamePaused();
            LevelManager.instance.SetPauseState(true);
        }

        // mute music - should resume where it was after ad
        m_SoundVolBeforeAdAttempted = P_GameManager.instance.m_VolumeSound;
        m_MusicVolBeforeAdAttempted = P_GameManager.instance.m_VolumeMusic;
        SoundManager.Instance.ChangeFXVolume(0);
        SoundManager.Instance.ChangeMusicVolume(0);

        // The busy flag and the stored delegate are both set before any show call. The not-ready
        // path below starts the return coroutine, which never yields when no warning is shown, so
        // it runs the whole way through and calls the delegate at once.
        m_AttemptingToShowAd = true;
        m_Delegate_ReturnControlAfterAd = Delegate_ReturnControlAfterAd;
        if (m_GameRunningOnSupportedMobilePlatform == true)
        {
            Debug.Log("Attempting to play ad on supported mobile platform");

            if (adType == AdType.Interstitial)
            {
                if (m_InterstitialAdReadyToBeShown == true)
                {
                    Debug.Log("running IronSource.Agent.showInterstitial");
                    IronSource.Agent.showInterstitial();
                    // The ready flag is consumed here, so another interstitial needs
                    // PrepareInterstitialAd and a fresh ready event.
                    m_InterstitialAdReadyToBeShown = false;
                }
                else
                {
                    Debug.LogWarning("Trying to show interstitial ad but one wasn't loaded and ready. Returning control to original function.");
                    // Passing false as the rewarded argument means no warning is shown.
                    // FailedInterstitialAdsNotReady has no case in the switch, so it only returns
                    // control and sets no cooldown.
                    StartCoroutine(CR_ReturnControlToFunctionThatRequestedAd(AdResult.FailedInterstitialAdsNotReady, false));
                }
            }
            else
            {
                Debug.Log("running IronSource.Agent.showRewardedVideo");
                m_RewardedVideoRewarded = false;
                IronSource.Agent.showRewardedVideo();
            }
        }
        else
        {
            Debug.Log("Attempting to play ad but running in editor or on PC build, so running simulated ad. Result defined in P_AdManager will be: " + m_ResultOnAttemptingFakeAd);
            bool isARewardedVideo = true;
            if (adType == AdType.Interstitial)
            {
                isARewardedVideo = false;
            }
            StartCoroutine(CR_ReturnControlToFunctionThatRequestedAd(m_ResultOnAttemptingFakeAd, isARewardedVideo));
        }

        Debug.Log("Finished running AttemptToPlayAd, control should return after ad");
    }

    IEnumerator CR_ReturnControlToFunctionThatRequestedAd(AdResult result, bool rewardedAd)
    {
        Debug.Log("Executing CR_ReturnControlToFunctionThatRequestedAd");

        string failureReason = "No failure reason set";
        bool showWarning = false;
        switch (result)
        {
            // Only Watched and Skipped stamp the finish time. Failed attempts start no cooldown,
            // so the player can retry straight away.
            case AdResult.Watched:
                m_TimeLastAdFinished = Time.time;
                bool showFakeAd = m_DebugForcePauseViaFakeAdScreenOnMobile;
                if (m_GameRunningOnSupportedMobilePlatform == false)
                {
                    showFakeAd = m_DebugForcePauseViaFakeAdScreenOnPc;
                }
                // This also runs on mobile after a real ad has closed whenever the mobile flag is
                // set, adding that extra wait before control returns.
                if (showFakeAd == true)
                {
                    float waitTime = m_DebugWaitTimeForAdToCompleteMobile;
                    if (m_GameRunningOnSupportedMobilePlatform == false)
                    {
                        waitTime = m_DebugWaitTimeForAdToCompleteOnPc;
                    }
                        SendEventFakeAdStarted(waitTime);
                    // needs wait for real seconds as game time is paused
                    float timeRemaining = waitTime;
                    // The countdown moves in whole seconds, so a fractional wait rounds up. For
                    // example, 2.5 takes three ticks: 2.5, 1.5, 0.5, then -0.5 ends the loop,
                    // about 3 s in all.
                    while (timeRemaining > 0)
                    {
                        yield return new WaitForSecondsRealtime(1);
                        timeRemaining -= 1;
                    }
                }

                break;

            case AdResult.Skipped:
                m_TimeLastAdFinished = Time.time;
                // do nothing
                break;

            case AdResult.FailedNoAdsAvailable:
                failureReason = ScriptLocalization.WarningMessage_AdFail_NoAdsAvailable;
                showWarning = true;
                break;

            case AdResult.FailedNoInternet:
                failureReason = ScriptLocalization.WarningMessage_AdFail_NoInternet;
                showWarning = true;
                break;

            case AdResult.FailedAdAlreadyPlaying:
            case AdResult.FailedServerResponseFailed:
            case AdResult.FailedPlacementLimitReached:
            case AdResult.FailedUnknownReason: // other failure reasons
                failureReason = ScriptLocalization.WarningMessage_AdFail_UnknownReason;
                showWarning = true;
                break;
        }

        if (showWarning == true && rewardedAd == true) // only show warning if rewarded ad because if its a didn't make it in the nick of time interstitial, just play the interstitial and if its the other types, they failed to show because there was no interstitial playing
        {
            string warningMessage = ScriptLocalization.WarningMessage_AdFail_FailedToShowAdvert + ": " + failureReason;
            // The flag is cleared before the request is sent so that an earlier dismissal cannot
            // end this wait early. Control, pause and volume are only restored after
            // UIWarningMessage raises its dismissed event.
            m_AdFailedWarningMessageDismissed = false;
            SendEventWarningMessageRequested(warningMessage);
            while (m_AdFailedWarningMessageDismissed == false)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // stop trying to show ad and return back to function that asked for ad to show
        m_AttemptingToShowAd = false;

        // resume game from paused state
        if (LevelManager.instance != null)
        {
            // This restores the pause state saved before the ad rather than unpausing. A game that
            // was already paused stays paused.
            LevelManager.instance.SetPauseState(m_PauseStateBeforeAdAttempted);
        }

        // resume volume state back to before ad
        SoundManager.Instance.ChangeFXVolume(m_SoundVolBeforeAdAttempted);
        SoundManager.Instance.ChangeMusicVolume(m_MusicVolBeforeAdAttempted);
        Debug.Log("Just returned music and sound volumes to what they were before the ad");


        // The delegate runs last, after pause and volume are back, so the caller sees the game in
        // its pre-ad state.
        m_Delegate_ReturnControlAfterAd(result);
    }


    AdResult GetAdResultFromError(IronSourceError error)
    {
        AdResult adResult;

        switch (error.getErrorCode())
        {
            case 509: // no ads to show
                Debug.LogWarning("Ad Fail – No ads to show");
                adResult = AdResult.FailedNoAdsAvailable;
                break;

            case 510: // Interstitial: Server response failed or Adapters loading failure
                Debug.LogWarning("Ad Fail – Interstitial: server response failed or Adapters loading failure");
                adResult = AdResult.FailedServerResponseFailed;
                break;

            case 520: // no internet connection
                Debug.LogWarning("Ad Fail – No internet connection");
                adResult = AdResult.FailedNoInternet;
                break;

            case 524: // Placement %@ has reached its limit as defined per pace
                Debug.LogWarning("Ad Fail – Placement %@ has reached its limit as defined per pace");
                adResult = AdResult.FailedPlacementLimitReached;
                break;

            // Any code not listed maps to FailedUnknownReason, which shows the generic warning for
            // rewarded ads.
            default: // failed to find ad or other reason
                Debug.LogWarning("Ad failed to show with unknown error code");
                adResult = AdResult.FailedUnknownReason;
                break;
        }
        return adResult;
    }

    // testing only
    public void ResetAdTimers()
    {
        Debug.Log("Debug: resetting all ad timers. Setting m_TimeLastAdFinished to -999 and setting requirement of m_NumMinutesLifeTimePlayTimeBeforeFirstInterAd to 0");
        m_NumMinutesLifeTimePlayTimeBeforeFirstInterAd = 0.0f;
        // A finish time of -999 means any wait up to 999 s minus the current time is already met.
        // For example, -999 + 180 = -819. The lifetime requirement stays 0 for the rest of the
        // run.
        m_TimeLastAdFinished = -999;
    }


    // ****************** event handlers ****************************
    private void HandleEventGameLevelLoaded()
    {
        // reset ad stats for new level
        m_NumResurrectAdsPlayedThisLevel = 0;
    }

    private void HandleEventWarningMessageDismissed()
    {
        m_AdFailedWarningMessageDismissed = true;
    }

    void InterstitialAdLoadFailedEvent(IronSourceError error)
    {
        Debug.Log("Ironsource event: interstitial ad load failed with error: " + error);
        // Only logged: no ad attempt waits on a load, and the ready flag keeps its value.
        AdResult failadResult = GetAdResultFromError(error);

        Debug.Log("AdResult from interstitial ad load failure is: " + failadResult);
    }
    
    void InterstitialAdReadyEvent()
    {
        Debug.Log("Ironsource event: interstitial ad loaded and ready");
        m_InterstitialAdReadyToBeShown = true;
    }

    void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
    {
        Debug.Log("Ironsource event: Rewarded Video successfully watched");
        m_RewardedVideoRewarded = true;
        // the function reporting back to the button that called the ad is called when the ad closes
    }

    void RewardedVideoAdClosedEvent()
    {
        Debug.Log("Ironsource event: Rewarded Video ad closed");
        // Watched only when the rewarded event above came first; a video closed before it is Skipped.
        StartCoroutine(CR_ReturnControlToFunctionThatRequestedAd(m_RewardedVideoRewarded ? AdResult.Watched : AdResult.Skipped, true));
    }

    //Invoked when the interstitial ad closed and the user goes back to the application screen.
    void InterstitialAdClosedEvent()
    {
        Debug.Log("Ironsource event: Player closed interstitial Ad");
        // Passing false means a closed or failed interstitial never raises a warning message.
        StartCoroutine(CR_ReturnControlToFunctionThatRequestedAd(AdResult.Watched, false));
    }

    //Invoked when the ad is clicked.
    void InterstitialAdClickedEvent()
    {
        Debug.Log("Ironsource event: Player clicked on interstitial Ad");
        // no function needed
    }

    void RewardedVideoAdShowFailedEvent(IronSourceError error)
    {
        Debug.Log("Ironsource event: Rewarded Ad failed to show. Error code: " + error.getErrorCode() + ", error desc: " + error.getDescription());
        AdResult failadResult = GetAdResultFromError(error);
        StartCoroutine(CR_ReturnControlToFunctionThatRequestedAd(failadResult, true));
    }

    void InterstitialAdShowFailedEvent(IronSourceError error)
    {
        Debug.Log("Ironsource event: Interstitial Ad failed to show. Error code: " + error.getErrorCode() + ", error desc: " + error.getDescription());
        AdResult failadResult = GetAdResultFromError(error);
        StartCoroutine(CR_ReturnControlToFunctionThatRequestedAd(failadResult, false));
    }
    // custom events
    public delegate void AdManagerAction(float waitTimeForAdToComplete);
    public static event AdManagerAction OnFakeAdStarting;
    public void SendEventFakeAdStarted(float waitTimeForAdToComplete)
    {
        if (OnFakeAdStarting != null) // never send a message if no one's listening!
        {
            OnFakeAdStarting(waitTimeForAdToComplete);
        }
    }


    public delegate void AdManagerMessageAction(string warningMessage);
    public static event AdManagerMessageAction OnWarningMessageRequested;
    public void SendEventWarningMessageRequested(string warningMessage)
    {
        if (OnWarningMessageRequested != null) // never send a message if no one's listening!
        {
            OnWarningMessageRequested(warningMessage);
        }
    }

    // delegate function definitions - need one to go back to function that requested the ad
    public delegate void DelOnAdFinished(AdResult result);
}
