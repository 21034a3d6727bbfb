/*
 * Wraps Unity Ads for rewarded video: it initializes the service one second after start, shows
 * placements on request and limits viewing to a run of ads followed by a cooldown. Each finished
 * ad increments a counter, and once the counter reaches adCountInARow the cooldown's end is stored
 * as Unix seconds in the player's data. IsReady clears the counter after that time passes and
 * reports an ad as available only while the counter is below the limit and the placement is
 * loaded.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System;

public class AdManager : MonoBehaviour
{
    [Header("General Settings")]
    public int adCountInARow;
    [Tooltip("Cooldown in seconds after watching N ads in a row")]
    public int cooldown;

    [Header("Store IDs")]
    public string googlePlayStoreID;
    public string appleAppStoreID;


    #region delegates
    public static event Action OnAdShown;
    #endregion

    private string gameId;
    private int adsShownCount = 0;
    private PlayerDataManager playerDataManager;


    #region Unity API functions
    private void Start()
    {
        playerDataManager = FindObjectOfType<PlayerDataManager>();
        // Invoke finds the method by its string name, so renaming InitAds silently stops
        // initialization.
        Invoke("InitAds", 1f);
    }
    #endregion

    #region private functions
    private void InitAds()
    {
        gameId = googlePlayStoreID;
        Advertisement.Initialize(gameId);
    }
    #endregion

    #region public functions
    public void ShowAd(string placementID)
    {
        ShowOptions options = new ShowOptions();
        // The result arrives later through this callback, not as a return value of Show.
        options.resultCallback = HandleShowResult;
        Advertisement.Show(placementID, options);
    }
    void HandleShowResult(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            adsShownCount++;

            // Example: with adCountInARow 3 and cooldown 600, the third finished ad sets the next
            // allowed time to now plus 600 seconds.
            if (adsShownCount >= adCountInARow)
            {
                playerDataManager.Data.NextRewardedVideoTime = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + cooldown;
            }

            // Raised only for finished ads, so skipped or failed views give no reward.
            OnAdShown();
        }
        else if (result == ShowResult.Skipped)
        {
            Debug.LogWarning("Video was skipped - Do NOT reward the player");
        }
        else if (result == ShowResult.Failed)
        {
            Debug.LogError("Video failed to show");
        }
    }

    public bool IsReady(string placementID)
    {
        // get UTC timestamp
        int currentTimestamp = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

        // if its time to show ads again
        if (adsShownCount >= adCountInARow && currentTimestamp >= playerDataManager.Data.NextRewardedVideoTime)
        {
            // The counter is cleared only after the limit was reached and the stored cooldown time
            // has passed.
            adsShownCount = 0;
        }


        // Both checks are needed: the run limit, and the ad service having content loaded for this
        // placement.
        if (adsShownCount < adCountInARow && Advertisement.IsReady(placementID))
        {
            return true;
        }

        return false;
    }
    #endregion


}
