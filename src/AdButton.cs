/*
 * Offers the player a rewarded ad after a level, either for a fixed coin bonus or for a multiplier
 * on the coins earned that level, and broadcasts the extra coins once the ad is watched.
 * Initialise decides whether the button shows and which reward type it offers, then fills the
 * matching label. A click hides the button and hands the chosen type plus a stored callback to the
 * ad manager, and DelegateAdFinished turns the result into a coin amount or shows the button
 * again. Start must run before the first click, since that is where the callback is created.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdButton : UIGroup
{
    private AdType m_AdType;

    /// <summary>
    /// Set only when the multiplier reward is chosen, and read only by the multiplier branch of
    /// DelegateAdFinished.
    /// </summary>
    private int m_NumCreditsEarnedOnLevelBeforeAd;

    /// <summary>
    /// Created once in Start and passed to the ad manager on every click, so the ad result comes
    /// back to DelegateAdFinished.
    /// </summary>
    private P_AdManager.DelOnAdFinished Handler_AdFinished;

    [SerializeField]
    private Button m_Button;

    [SerializeField]
    private UIGroup m_UIGroupMultiplierOnCoins;

    [SerializeField]
    private UIGroup m_UIGroupAdditionalCoins;

    [SerializeField]
    private Text m_TextNumAdditionalCoinsCanEarn;

    [SerializeField]
    private Text m_TextCoinMultiplier;

    public delegate void AdButtonAction(int numCoinsEarned);

    /// <summary>
    /// Static, so subscribers hear from every AdButton instance; the payload is the extra coins
    /// gained, not a new total.
    /// </summary>
    public static event AdButtonAction OnCoinEarnAdFinishedSuccessfully;

    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();

        Util.WarnIfObjectNull(() => m_UIGroupMultiplierOnCoins);
        Util.WarnIfObjectNull(() => m_UIGroupAdditionalCoins);
        Util.WarnIfObjectNull(() => m_TextNumAdditionalCoinsCanEarn);
        Util.WarnIfObjectNull(() => m_TextCoinMultiplier);

        m_Button.onClick.AddListener(()=> Button_Execute());
    }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();

        Handler_AdFinished = new P_AdManager.DelOnAdFinished(DelegateAdFinished);
    }

    public void Initialise(int numCreditsEarnedThisLevel)
    {
        if (P_AdManager.instance.AllowOptionToWatchAdToGainCurrency())
        {
            SetActiveState(true);
        }
        else
        {
            SetActiveState(false);
        }

        // The fixed bonus is the default. The multiplier is rolled for only when this level's
        // earnings exceed the threshold; e.g. threshold 50, earned 80, chance 0.3 and a roll of
        // 0.2 gives the multiplier.
        m_AdType = AdType.CoinsAdded;

        if (numCreditsEarnedThisLevel > P_EconomyManager.instance.m_MinNumCreditsToAvoidAdMultiplierOption)
        {
            float f = Util.Random(0.0f, 1.0f);

            if (f < P_EconomyManager.instance.m_ChanceOfMultiplier)
            {
                m_AdType = AdType.CoinsMultiplied;
                m_NumCreditsEarnedOnLevelBeforeAd = numCreditsEarnedThisLevel;
            }
        }

        switch (m_AdType)
        {
            case AdType.CoinsAdded:
                
                m_UIGroupAdditionalCoins.SetActiveState(true);
                m_UIGroupMultiplierOnCoins.SetActiveState(false);

                m_TextNumAdditionalCoinsCanEarn.text = P_EconomyManager.instance.m_WatchAdCoinAdditional.ToString();

                break;
            
            case AdType.CoinsMultiplied:

                m_UIGroupAdditionalCoins.SetActiveState(false);
                m_UIGroupMultiplierOnCoins.SetActiveState(true);

                m_TextCoinMultiplier.text = "X" + (P_EconomyManager.instance.m_WatchAdCoinMultiplierFactor).ToString();

                break;
        }
    }

    public void Button_Execute()
    {
        // Hidden at once so it cannot be pressed again while the ad plays; the failure results in
        // DelegateAdFinished show it again.
        SetActiveState(false);

        P_AdManager.instance.AttemptToPlayAd(Handler_AdFinished, m_AdType);
    }

    public void DelegateAdFinished(AdResult result)
    {
        switch(result)
        {
            case AdResult.Watched:

                SetActiveState(false);

                int numCoinsEarned = 0;

                switch (m_AdType)
                {
                    case AdType.CoinsAdded:

                        numCoinsEarned = P_EconomyManager.instance.m_WatchAdCoinAdditional;

                        break;

                    case AdType.CoinsMultiplied:

                        // One is subtracted because the level's own coins were already counted;
                        // e.g. 40 coins with factor 3 gives 80 extra, 120 in all.
                        numCoinsEarned = m_NumCreditsEarnedOnLevelBeforeAd * (P_EconomyManager.instance.m_WatchAdCoinMultiplierFactor - 1);

                        break;

                    default:

                        Debug.LogWarning("Ad type: " + m_AdType + " not supported from ad button");

                        break;
                }

                SendEventCoinEarnAdFinishedSuccessfully(numCoinsEarned);

                break;

            case AdResult.Skipped:

                // No coins are sent here and the button stays hidden.
                Debug.LogWarning("Delegate reporting that ad was skipped but rewarded video ads should never be skippable");

                break;

            case AdResult.FailedAdAlreadyPlaying:
            case AdResult.FailedNoAdsAvailable:
            case AdResult.FailedPlacementLimitReached:
            case AdResult.FailedNoInternet:
            case AdResult.FailedServerResponseFailed:
            case AdResult.FailedUnknownReason:

                // Any failure to play the ad shows the button again so the player can retry.
                SetActiveState(true);

                break;
        }
    }

    public void SendEventCoinEarnAdFinishedSuccessfully(int numCoinsEarned)
    {
        if (OnCoinEarnAdFinishedSuccessfully != null)
        {
            OnCoinEarnAdFinishedSuccessfully(numCoinsEarned);
        }
    }
}
