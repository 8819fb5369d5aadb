// Stands in for the AdColony Unity plugin (rewarded video ads). There is no ad network: no zone has a video
// until a test makes one available. For tests only: MakeVideoAvailable(zone) makes a zone's video available
// (reported through OnAdAvailabilityChange), FinishVideo(shown) ends the video being shown (OnVideoFinished),
// Reset() forgets zones, videos and handlers.
using System;
using System.Collections.Generic;

public static class AdColony
{
    public delegate void AdAvailabilityChangeDelegate(bool available, string zoneId);
    public delegate void VideoFinishedDelegate(bool adWasShown);

    public static AdAvailabilityChangeDelegate OnAdAvailabilityChange;
    public static VideoFinishedDelegate OnVideoFinished;

    static readonly List<string> availableZones = new List<string>();
    static bool videoShowing;

    public static void Configure(string appVersion, string appId, params string[] zoneIds)
    {
        Console.WriteLine("AdColony: configured " + appId + " zones [" + string.Join(", ", zoneIds ?? new string[0]) + "]");
    }

    // A null zone means any zone.
    public static bool IsVideoAvailable()
    {
        return availableZones.Count > 0;
    }

    public static bool IsVideoAvailable(string zoneId)
    {
        return zoneId == null ? IsVideoAvailable() : availableZones.Contains(zoneId);
    }

    public static string StatusForZone(string zoneId)
    {
        return IsVideoAvailable(zoneId) ? "active" : "off";
    }

    public static void ShowVideoAd()
    {
        ShowVideoAd(null);
    }

    public static void ShowVideoAd(string zoneId)
    {
        if (!IsVideoAvailable(zoneId))
            return;
        string zone = zoneId ?? availableZones[0];
        availableZones.Remove(zone);
        videoShowing = true;
        Console.WriteLine("AdColony: showing video in zone " + zone);
        if (OnAdAvailabilityChange != null)
            OnAdAvailabilityChange(false, zone);
    }

    public static void MakeVideoAvailable(string zoneId)
    {
        if (availableZones.Contains(zoneId))
            return;
        availableZones.Add(zoneId);
        if (OnAdAvailabilityChange != null)
            OnAdAvailabilityChange(true, zoneId);
    }

    public static void FinishVideo(bool shown)
    {
        if (!videoShowing)
            return;
        videoShowing = false;
        Console.WriteLine("AdColony: video finished, shown = " + shown);
        if (OnVideoFinished != null)
            OnVideoFinished(shown);
    }

    public static void Reset()
    {
        availableZones.Clear();
        videoShowing = false;
        OnAdAvailabilityChange = null;
        OnVideoFinished = null;
    }
}
