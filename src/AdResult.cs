/// <summary>
/// How an attempt to show an advert ended. Stored in scenes, so new values go at the end.
/// </summary>
public enum AdResult
{
    Watched,
    Skipped,
    FailedAdAlreadyPlaying,
    FailedNoAdsAvailable,
    FailedNoInternet,
    FailedServerResponseFailed,
    FailedPlacementLimitReached,
    FailedUnknownReason,
    FailedInterstitialAdsNotReady
}
