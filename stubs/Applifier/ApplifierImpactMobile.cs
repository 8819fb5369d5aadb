// Stands in for the Applifier Impact Unity plugin (rewarded video ads, "EveryPlay" in the game). There is no
// ad network: no campaign can be shown. For tests only: Reset() forgets campaigns, videos and delegates.
using System;

public static class ApplifierImpactMobile
{
    public delegate void ApplifierImpactCampaignsAvailable();
    public delegate void ApplifierImpactCampaignsFetchFailed();
    public delegate void ApplifierImpactVideoCompleted(string rewardItemKey, bool skipped);

    static bool campaignReady;
    static bool videoShowing;

    // No campaign becomes available and no video plays, so these delegates are never called.
    public static void setCampaignsAvailableDelegate(ApplifierImpactCampaignsAvailable action)
    {
    }

    // Nothing is fetched, so no fetch can fail.
    public static void setCampaignsFetchFailedDelegate(ApplifierImpactCampaignsFetchFailed action)
    {
    }

    public static void addVideoCompletedDelegate(ApplifierImpactVideoCompleted action)
    {
    }

    public static void removeVideoCompletedDelegate(ApplifierImpactVideoCompleted action)
    {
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

    public static void Reset()
    {
        campaignReady = false;
        videoShowing = false;
    }
}
