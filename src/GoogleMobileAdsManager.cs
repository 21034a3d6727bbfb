using UnityEngine;
using GoogleMobileAds.Api;
using System;

public class GoogleMobileAdsManager : MonoBehaviour
{
    [Header("Testing")]
    public bool testMode;
    public string testDeviceId;

    [Header("General Settings")]
    public int adClicksInARow;
    public int cooldown;

    public AdPosition adPosition;
    public AdSize adSize;

    [Header("Andoid Ad Settings")]
    public string androidAppId;
    public string androidAdUnitId;

    [Header("iPhone Ad Settings")]
    public string iphoneAppId;
    public string iphoneAdUnitId;

    private PlayerDataManager playerDataManager;
    
    private int adClickedCount;

    private BannerView bannerView;

    string testAppId = "YOUR_TEST_APP_ID";
    string testUnitId = "YOUR_TEST_AD_UNIT_ID";

    public void Start()
    {
        playerDataManager = FindObjectOfType<PlayerDataManager>();

#if UNITY_IOS
        string appId = iphoneAppId;
#else
        string appId = androidAppId;
#endif

        MobileAds.Initialize(testMode ? testAppId : appId);

        RequestBanner();

        bannerView.OnAdOpening += HandleOnAdOpened;
    }
    private void OnDestroy()
    {
        bannerView.Destroy();
    }
    private void HandleOnAdOpened(object sender, EventArgs e)
    {
        Debug.Log("HandleAdOpened event received");

        adClickedCount++;
        // After adClicksInARow banner openings, the banner is hidden and held back until the
        // cooldown ends.
        if (adClickedCount >= adClicksInARow)
        {
            // Unix seconds at which the banner may show again, saved with the player data.
            playerDataManager.Data.NextAdTime = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds + cooldown;
            Hide();
        }
    }
    public void Show()
    {
        if (isReady())
        {
            bannerView.Show();
        }
    }
    public void Hide()
    {
        bannerView.Hide();
    }
    /// <summary>
    /// Has a side effect: once the cooldown is over, the click count is reset so that banners are
    /// allowed again.
    /// </summary>
    public bool isReady()
    {
        int currentTime = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
        if (adClickedCount >= adClicksInARow && currentTime >= playerDataManager.Data.NextAdTime)
        {
            adClickedCount = 0;
        }

        // The saved cooldown also holds after a restart, when the click count starts again at 0.
        if (adClickedCount < adClicksInARow && currentTime >= playerDataManager.Data.NextAdTime)
        {
            return true;
        }
        return false;
    }
    private void RequestBanner()
    {
#if UNITY_IOS
        string adUnitId = iphoneAdUnitId;
#else
        string adUnitId = androidAdUnitId;
#endif

        // SmartBanner is always used, so the adSize field has no effect here.
        bannerView = new BannerView(testMode ? testUnitId : adUnitId, AdSize.SmartBanner, adPosition);

        AdRequest request;

        if (testMode)
        {
            request = new AdRequest.Builder()
            .AddTestDevice(testDeviceId)
            .Build();
        }
        else
        {
            request = new AdRequest.Builder().
            Build();
        }

        bannerView.LoadAd(request);

        Show();
    }
}
