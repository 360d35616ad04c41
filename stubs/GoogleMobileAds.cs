// Stand-in for the AdMob SDK: no network. A load with an empty unit id fails, any other loads at
// once; a shown ad stays up until the calls that stand for the viewer (WatchToEnd, Close).
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string deviceId) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs { }
    public class Reward : EventArgs { }
    public enum AdPosition { Bottom }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize { Height = 50 };
        internal int Height;
    }

    public class Ad
    {
        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        protected string unitId;
        bool loaded;

        protected void Load()
        {
            loaded = !string.IsNullOrEmpty(unitId);
            if (loaded) OnAdLoaded?.Invoke(this, EventArgs.Empty);
            else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs());
        }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Stand-in only: the viewer closes the ad.</summary>
        public void Close() => OnAdClosed?.Invoke(this, EventArgs.Empty);
    }

    public class InterstitialAd : Ad
    {
        public InterstitialAd(string adUnitId) { unitId = adUnitId; }
        public void LoadAd(AdRequest request) => Load();
        public void Destroy() { }
    }

    public class RewardBasedVideoAd : Ad
    {
        internal static RewardBasedVideoAd instance;
        public static RewardBasedVideoAd Instance => instance ??= new RewardBasedVideoAd();
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId) { unitId = adUnitId; Load(); }

        /// <summary>Stand-in only: the viewer watches the video to its end.</summary>
        public void WatchToEnd() => OnAdRewarded?.Invoke(this, new Reward());
    }

    public class BannerView : Ad
    {
        readonly AdSize size;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { unitId = adUnitId; size = adSize; }
        public void LoadAd(AdRequest request) => Load();
        public void Hide() { }
        public void Destroy() { }
        public float GetHeightInPixels() => size.Height;
    }
}
