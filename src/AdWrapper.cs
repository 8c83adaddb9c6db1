/*
 * Builds Google Mobile Ads banner views and loads them with a request carrying a device location;
 * callers create the banner first, then call the extension method to start loading.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Android.Gms.Ads;

namespace ClockMaker
{
    public static class AdWrapper
    {
        public static AdView ConstructStandardBanner(Context con, AdSize adsize, string unitId)
        {
            return new AdView(con) { AdSize = adsize, AdUnitId = unitId };
        }

        public static AdView CustomBuild(this AdView ad, Android.Locations.Location location)
        {
            var adRequestBuilder = new AdRequest.Builder();

            adRequestBuilder.SetLocation(location);

            ad.LoadAd(adRequestBuilder.Build());
            // Returns the same view so creation and loading can be chained.
            return ad;
        }
    }
}
