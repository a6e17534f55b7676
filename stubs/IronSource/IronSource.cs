// Stand-in for the ironSource Unity SDK (IronSource, IronSourceEvents, IronSourceError, IronSourcePlacement):
// an ad is always available unless a test sets IronSource.AdsAvailable = false (NextRewardedVideoClosedEarly: the
// next rewarded video is closed before its reward); every answer the SDK would give (ready, rewarded, closed,
// load/show failed) is raised on a later frame through the engine's player loop.
using System;
using System.Collections;
using UnityEngine;

public class IronSourceError
{
    private readonly int m_Code;
    private readonly string m_Description;

    public IronSourceError(int errorCode, string errorDescription)
    {
        m_Code = errorCode;
        m_Description = errorDescription;
    }

    public int getErrorCode() { return m_Code; }
    public string getDescription() { return m_Description; }

    public override string ToString() { return m_Code + " : " + m_Description; }
}

public class IronSourcePlacement
{
    private readonly string m_Name, m_RewardName;
    private readonly int m_RewardAmount;

    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        m_Name = placementName; m_RewardName = rewardName; m_RewardAmount = rewardAmount;
    }

    public override string ToString() { return m_Name + " : " + m_RewardName + " : " + m_RewardAmount; }
}

public static class IronSourceEvents
{
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action onInterstitialAdReadyEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
    public static event Action onInterstitialAdClickedEvent;
    public static event Action onInterstitialAdClosedEvent;

    internal static void RaiseRewardedVideoAdClosed() { if (onRewardedVideoAdClosedEvent != null) onRewardedVideoAdClosedEvent(); }
    internal static void RaiseRewardedVideoAdRewarded(IronSourcePlacement p) { if (onRewardedVideoAdRewardedEvent != null) onRewardedVideoAdRewardedEvent(p); }
    internal static void RaiseRewardedVideoAdShowFailed(IronSourceError e) { if (onRewardedVideoAdShowFailedEvent != null) onRewardedVideoAdShowFailedEvent(e); }
    internal static void RaiseInterstitialAdReady() { if (onInterstitialAdReadyEvent != null) onInterstitialAdReadyEvent(); }
    internal static void RaiseInterstitialAdLoadFailed(IronSourceError e) { if (onInterstitialAdLoadFailedEvent != null) onInterstitialAdLoadFailedEvent(e); }
    internal static void RaiseInterstitialAdShowFailed(IronSourceError e) { if (onInterstitialAdShowFailedEvent != null) onInterstitialAdShowFailedEvent(e); }
    internal static void RaiseInterstitialAdClosed() { if (onInterstitialAdClosedEvent != null) onInterstitialAdClosedEvent(); }
}

public class IronSource
{
    public const int ErrorCodeNoAdsToShow = 509;

    // Test hook: when false no ad is available, loads and shows fail with error 509.
    public static bool AdsAvailable = true;
    // Test hook: the player closes the next rewarded video before it rewards (then the flag clears).
    public static bool NextRewardedVideoClosedEarly;

    private static IronSource s_Agent;
    private static IronSourceEventRunner s_Runner;
    private string m_AppKey;
    private bool m_InterstitialReady;

    public static IronSource Agent
    {
        get
        {
            if (s_Agent == null) s_Agent = new IronSource();
            return s_Agent;
        }
    }

    public void setAdaptersDebug(bool enabled) { }

    public void init(string appKey)
    {
        m_AppKey = appKey;
        Debug.Log("[IronSource stand-in] init with app key " + m_AppKey);
    }

    public void validateIntegration() { }

    public void onApplicationPause(bool isPaused) { }

    public bool isRewardedVideoAvailable() { return AdsAvailable; }

    public void loadInterstitial()
    {
        if (AdsAvailable)
            Later(delegate { m_InterstitialReady = true; IronSourceEvents.RaiseInterstitialAdReady(); });
        else
            Later(delegate { IronSourceEvents.RaiseInterstitialAdLoadFailed(NoAdsError()); });
    }

    public void showInterstitial()
    {
        if (AdsAvailable && m_InterstitialReady)
        {
            m_InterstitialReady = false;
            Later(IronSourceEvents.RaiseInterstitialAdClosed);
        }
        else
            Later(delegate { IronSourceEvents.RaiseInterstitialAdShowFailed(NoAdsError()); });
    }

    public void showRewardedVideo()
    {
        if (AdsAvailable)
        {
            bool closedEarly = NextRewardedVideoClosedEarly;
            NextRewardedVideoClosedEarly = false;
            Later(delegate
            {
                if (!closedEarly)
                    IronSourceEvents.RaiseRewardedVideoAdRewarded(new IronSourcePlacement("DefaultRewardedVideo", "Virtual Item", 1));
                IronSourceEvents.RaiseRewardedVideoAdClosed();
            });
        }
        else
            Later(delegate { IronSourceEvents.RaiseRewardedVideoAdShowFailed(NoAdsError()); });
    }

    /// <summary>Test hook: forget loaded ads, make ads available again.</summary>
    public static void ResetForTests()
    {
        AdsAvailable = true; NextRewardedVideoClosedEarly = false; s_Agent = null;
    }

    static IronSourceError NoAdsError() { return new IronSourceError(ErrorCodeNoAdsToShow, "No ads to show"); }

    // Runs the action on a later frame, on a hidden object kept across scene loads.
    static void Later(Action action)
    {
        if (s_Runner == null)
        {
            GameObject go = new GameObject("IronSourceEvents (stand-in)");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_Runner = go.AddComponent<IronSourceEventRunner>();
        }
        s_Runner.StartCoroutine(CR_Later(action));
    }

    static IEnumerator CR_Later(Action action)
    {
        // End of this frame, then the next frame: never inside the caller's frame.
        yield return new WaitForEndOfFrame();
        yield return null;
        action();
    }
}

// Stand-in helper for the ironSource SDK's native callbacks: the MonoBehaviour whose coroutines deliver them.
public class IronSourceEventRunner : MonoBehaviour
{
}
