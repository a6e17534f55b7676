// Stand-in for the Google Mobile Ads Unity plugin (GoogleMobileAds.Api): only imported by the game, never used; ads go
// through IronSource. One placeholder type so the namespace exists.
namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
    }
}
