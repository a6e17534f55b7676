/// <summary>
/// What an advert is being shown for.
/// </summary>
public enum AdType
{
    CoinsAdded,
    CoinsMultiplied,
    DoNotDieAndContinue,
    Interstitial
}
