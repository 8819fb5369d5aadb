// Stands in for the Applifier Impact Unity plugin (rewarded video ads, "EveryPlay" in the game). There is no
// ad network: no campaign can be shown until a test makes one available. For tests only:
// MakeCampaignsAvailable() makes one video available, FinishVideo(skipped) ends the video being shown,
// Reset() forgets campaigns, videos and delegates.
using System;

public static class ApplifierImpactMobile
{
    public delegate void ApplifierImpactCampaignsAvailable();
    public delegate void ApplifierImpactCampaignsFetchFailed();
    public delegate void ApplifierImpactVideoCompleted(string rewardItemKey, bool skipped);

    static ApplifierImpactCampaignsAvailable campaignsAvailable;
    static ApplifierImpactVideoCompleted videoCompleted;
    static bool campaignReady;
    static bool videoShowing;

    public static void setCampaignsAvailableDelegate(ApplifierImpactCampaignsAvailable action)
    {
        campaignsAvailable = action;
    }

    // Nothing is fetched, so no fetch can fail.
    public static void setCampaignsFetchFailedDelegate(ApplifierImpactCampaignsFetchFailed action)
    {
    }

    public static void addVideoCompletedDelegate(ApplifierImpactVideoCompleted action)
    {
        videoCompleted += action;
    }

    public static void removeVideoCompletedDelegate(ApplifierImpactVideoCompleted action)
    {
        videoCompleted -= action;
    }

    public static bool canShowCampaigns()
    {
        return campaignReady;
    }

    public static bool canShowImpact()
    {
        return campaignReady && !videoShowing;
    }

    public static bool showImpact(string zoneId)
    {
        if (!canShowImpact())
            return false;
        campaignReady = false;
        videoShowing = true;
        Console.WriteLine("ApplifierImpact: showing video in zone " + zoneId);
        return true;
    }

    public static void MakeCampaignsAvailable()
    {
        campaignReady = true;
        if (campaignsAvailable != null)
            campaignsAvailable();
    }

    public static void FinishVideo(bool skipped)
    {
        if (!videoShowing)
            return;
        videoShowing = false;
        Console.WriteLine("ApplifierImpact: video finished, skipped = " + skipped);
        if (videoCompleted != null)
            videoCompleted(null, skipped);
    }

    public static void Reset()
    {
        campaignsAvailable = null;
        videoCompleted = null;
        campaignReady = false;
        videoShowing = false;
    }
}
