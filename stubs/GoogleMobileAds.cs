// Stand-in for Google Mobile Ads, an ad service that can't be had here: it loads at once and reports the ad it shows.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class InterstitialAd
    {
        private readonly string adUnitId;
        private bool loaded;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            loaded = true;
        }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            Console.WriteLine("interstitial ad " + adUnitId + " shown");
            loaded = false;
        }

        public void Destroy()
        {
            loaded = false;
        }
    }
}
