// Stand-in for the Google Mobile Ads banner service (GoogleMobileAds.Api): no network and no ads.
// A loaded banner shows and hides when told; Showing and OpenShown exist only here, so the host
// and tests can see the banner and tap it.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static string AppId { get; private set; }
        public static void Initialize(string appId) => AppId = appId;
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition { Top, Bottom }

    public class AdRequest
    {
        public readonly List<string> TestDevices = new List<string>();

        public class Builder
        {
            readonly AdRequest request = new AdRequest();

            public Builder AddTestDevice(string deviceId)
            {
                request.TestDevices.Add(deviceId);
                return this;
            }

            public AdRequest Build() => request;
        }
    }

    public class BannerView
    {
        static BannerView shown;
        AdRequest loaded;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }

        public event EventHandler<EventArgs> OnAdOpening;

        public void LoadAd(AdRequest request) => loaded = request;
        public void Show() => shown = loaded != null ? this : shown;
        public void Hide() => shown = shown == this ? null : shown;
        public void Destroy() => Hide();

        public static bool Showing => shown != null;

        // A tap on the banner that shows.
        public static void OpenShown() => shown?.OnAdOpening?.Invoke(shown, EventArgs.Empty);
    }
}
