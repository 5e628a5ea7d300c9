/*
 * Shows an interstitial ad held by an IInterstitialAdDisplayer. A fresh ad is loaded each time the
 * shown one is closed, so the next Show has one ready.
 */
using Android.Gms.Ads;

namespace CyvaRex.Helpers
{
    public interface IInterstitialAdDisplayer
    {
        InterstitialAd InterstitialAd { get; set; }
    }

    public interface IPersistentLicenseData
    {
        bool IsLicensed { get; set; }
    }

    public class AdListener : Android.Gms.Ads.AdListener
    {
        private readonly IInterstitialAdDisplayer displayer;

        public AdListener(IInterstitialAdDisplayer displayer)
        {
            this.displayer = displayer;
        }

        public void Show()
        {
            // Does nothing when there is no ad or it has not finished loading.
            if (displayer.InterstitialAd != null && displayer.InterstitialAd.IsLoaded)
            {
                displayer.InterstitialAd.Show();
            }
        }

        public override void OnAdClosed()
        {
            displayer.InterstitialAd.LoadAd(new AdRequest.Builder().Build());
        }
    }
}
