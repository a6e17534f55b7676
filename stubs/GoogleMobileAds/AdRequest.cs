// Stand-in for the Google Mobile Ads Unity plugin (GoogleMobileAds.Api): only imported by the game, never used; ads go
// through IronSource. The namespace alone, so the import resolves.
namespace GoogleMobileAds.Api
{
}
