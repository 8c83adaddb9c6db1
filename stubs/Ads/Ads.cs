// Stand-in for Google Mobile Ads (Android.Gms.Ads): plain views and requests that are kept and never
// filled, so no ad is ever shown and the interstitial never loads.
using Android.Content;
using Android.Views;

namespace Android.Gms.Ads
{
    public class AdSize : Java.Lang.Object
    {
        AdSize(string name) { Name = name; }
        public string Name { get; }
        public static readonly AdSize SmartBanner = new AdSize("SMART_BANNER");
    }

    public class AdRequest : Java.Lang.Object
    {
        AdRequest(Android.Locations.Location location) { Location = location; }
        public Android.Locations.Location Location { get; }

        public class Builder : Java.Lang.Object
        {
            Android.Locations.Location _location;
            public Builder SetLocation(Android.Locations.Location location) { _location = location; return this; }
            public AdRequest Build() => new AdRequest(_location);
        }
    }

    public class AdView : ViewGroup
    {
        public AdView(Context context) : base(context) { }
        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdRequest Request { get; private set; }
        public void LoadAd(AdRequest request) => Request = request;
        public void Pause() { }
        public void Resume() { }
    }

    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context) { }
        public string AdUnitId { get; set; }
        public AdRequest Request { get; private set; }
        /// <summary>
        /// Fixed at false even after LoadAd, where Google's InterstitialAd reports true once a
        /// requested ad has arrived.
        /// </summary>
        public bool IsLoaded => false;
        public void LoadAd(AdRequest request) => Request = request;
        public void Show() { }
    }
}
