// Stand-in for Google Mobile Ads (Android.Gms.Ads): ads load at once and only record that they were shown.
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Gms.Ads
{
    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded() { }
        public virtual void OnAdClosed() { }
    }

    [Register("com/google/android/gms/ads/AdView")]
    public class AdView : View
    {
        public AdView(Context context) : base(context) { }

        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request) { IsLoaded = true; }
    }

    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context) { }

        // How many interstitials this run has shown
        public static int Shown { get; internal set; }

        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request)
        {
            IsLoaded = true;
            AdListener?.OnAdLoaded();
        }

        // Shown, then closed by the user
        public void Show()
        {
            if (!IsLoaded) return;
            IsLoaded = false;
            Shown++;
            AdListener?.OnAdClosed();
        }
    }
}
