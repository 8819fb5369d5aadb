/*
 * Runs rewarded video offers and full-screen ads for the game through AdColony, Applifier
 * (labelled EveryPlay) and a Revmob wrapper. Initialize must run first, because it configures the
 * SDKs and creates the zone list and wrapper that later calls read. An offer method checks which
 * platform has a video, rolls a chance and shows a yes/no pop-up, recording the chosen platform
 * and zone in _nextAdPlatform and _nextAdLocation. Tapping yes hooks a finish handler and starts a
 * coroutine that polls each frame until the ad is ready, then plays it. The finish handler grants
 * the reward, unhooks itself and forwards the result to _onVideoFinishedEvent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class AdManager : MonoBehaviour
{

	/// <summary>
	/// None marks that no video ad is pending, and every offer path that fails resets
	/// _nextAdPlatform to it.
	/// </summary>
	public enum AdPlatform
	{
		None,
		AdColony,
		EveryPlay,
		Revmob}

	;

	public enum FullScreenType
	{
		Interstitial,
		MoreApps}

	;
	
	/// <summary>
	/// Passed to AdColony.Configure in Initialize, and its length sets the starting capacity of the
	/// available-zone list.
	/// </summary>
	public string[] adColonyZoneIds;



	/// <summary>
	/// Roll threshold for OfferHeadStart: with 0.1, a roll of 0.05 shows the offer and a roll of
	/// 0.3 does not.
	/// </summary>
	public float headStartAdChance = 0.1f;

	/// <summary>
	/// Roll threshold for ShowFullScreen: with 0.2, a roll of 0.15 shows an ad and 0.5 does not.
	/// </summary>
	public float gameOverAdChance = 0.2f;

	public bool isAdsEnabled = false;
	
	/// <summary>
	/// Roll threshold for both OfferStartDust overloads; with 1, every roll below 1 passes, so only
	/// a roll of exactly 1 fails.
	/// </summary>
	public float youArePoorOfferChance = 1f;

	/// <summary>
	/// OfferStartDust declines when the shortfall is larger than this: with 2500, missing 2500 is
	/// offered and missing 2501 is not.
	/// </summary>
	public int maxYouArePoorLoanAmount = 2500;

	/// <summary>
	/// Zone passed to ApplifierImpactMobile.showImpact whenever an EveryPlay video is played.
	/// </summary>
	public string everyplayZoneId = "14173-default";
	#region ShopManager
	/// <summary>
	/// The item to buy once a "you are poor" video is watched; the finish handlers check the
	/// ShopItem before the LeveledItem and null whichever one they use.
	/// </summary>
	ShopManager.LeveledItem youArePoorLeveledItem;
	ShopManager.ShopItem youArePoorItem;
	#endregion
	/// <summary>
	/// AdColony zones currently reported as having a video, kept without duplicates by the
	/// availability callback.
	/// </summary>
	List<string> _availableZoneIds;
	/// <summary>
	/// Shared between the offer methods, dialog delegates and the waiting coroutine; a null
	/// location means any AdColony zone.
	/// </summary>
	string _nextAdLocation;
	AdPlatform _nextAdPlatform;
	FullScreenType _nextFullScreenType;
	/// <summary>
	/// Invoked by all four finish handlers with true only when the ad was shown or not skipped.
	/// </summary>
	AdColony.VideoFinishedDelegate _onVideoFinishedEvent;
	
	RevmobWrapper _revmob;
	
	/// <summary>
	/// Hooks the AdColony availability callback before configuring; until this runs the zone list
	/// and Revmob wrapper are null, so AdColony availability checks and Revmob calls fail.
	/// </summary>
	public void Initialize ()
	{
		AdColony.OnAdAvailabilityChange = AdColonyAdAvailabilityChangeDelegate;
		AdColony.Configure (
			"version:1.0,store:google",
			"ADCOLONY_APP_ID",
			adColonyZoneIds);

		_availableZoneIds = new List<string> (adColonyZoneIds.Length);

		// Requires a child object named "Revmob" that carries a RevmobWrapper.
		_revmob = transform.FindChild("Revmob").GetComponent<RevmobWrapper>();
		_revmob.Init();


		#region Everyplay
		Debug.LogWarning ("Load Applifier");
		// Both callbacks have empty bodies; EveryPlay readiness is polled with canShowCampaigns
		// and canShowImpact instead.
		ApplifierImpactMobile.setCampaignsAvailableDelegate (EveryplayAdAvailable);
		ApplifierImpactMobile.setCampaignsFetchFailedDelegate (EveryplayAdFetchFailed);
		#endregion
	}

	#region Event Delegate
	public void DidFailToLoadInterstitialEvent (string reason)
	{
		Debug.LogError("Intersitial Failed : " + reason);

	}
	
	public void DidFailToLoadMoreAppsEvent ()
	{
		Debug.LogError("More Apps Failed");
	}
	#endregion
	
	/// <summary>
	/// Only Revmob pre-caches; the AdColony case does nothing.
	/// </summary>
	public void CacheNextFullScreenApp (AdPlatform platform)
	{
		
		switch (platform) {
		case AdPlatform.AdColony:
			break;
			
		case AdPlatform.Revmob:
			_revmob.CacheRandom(null);
			break;
		}
	}
	/// <summary>
	/// Rolls gameOverAdChance first, and only the Revmob case then shows anything; the other
	/// platforms do nothing even when the roll passes.
	/// </summary>
	public void ShowFullScreen (string locationID, AdPlatform platform = AdPlatform.Revmob)
	{
		if (Random.Range(0f, 1f) < gameOverAdChance) {
			switch (platform) {
			case AdPlatform.Revmob:
				_revmob.ShowNext();
				break;
			case AdPlatform.AdColony:
				break;
			case AdPlatform.EveryPlay:
				break;
			default:
				break;
			}
		}
	}
	
	/// <summary>
	/// Started by name from PlayVideoWhenItIsReady and reads the shared _nextAdPlatform and
	/// _nextAdLocation on each check, so changing them while it waits changes what it waits for.
	/// </summary>
	IEnumerator WaitForAdToBeReady ()
	{
		switch (_nextAdPlatform) {
		case AdPlatform.AdColony:
			Debug.LogWarning ("Waiting for AdColony ad to load.");
			// A null location means any zone, as in IsVideoAvailable.
			while (_nextAdLocation == null ? !AdColony.IsVideoAvailable () : !AdColony.StatusForZone (_nextAdLocation).Equals ("active"))
				yield return new WaitForEndOfFrame ();
			// Picks the overload that matches how readiness was checked, either any zone or one
			// specific zone.
			if (_nextAdLocation == null)
				PlayVideoAd (_nextAdPlatform);
			else
				PlayVideoAd (_nextAdLocation, _nextAdPlatform);
			StopCoroutine ("WaitForAdToBeReady");
			break;
		case AdPlatform.EveryPlay:
			Debug.LogWarning ("Waiting for Everyplay ad to load.");
			// Both conditions must hold, the same pair IsVideoAvailable tests for EveryPlay.
			while (!ApplifierImpactMobile.canShowCampaigns() || !ApplifierImpactMobile.canShowImpact())
				yield return new WaitForEndOfFrame ();
			ApplifierImpactMobile.showImpact (everyplayZoneId);
			StopCoroutine ("WaitForAdToBeReady");
			break;
		// For None or Revmob it yields one frame and ends without playing.
		default:
			yield return null;
			break;
		}
	}
	
	/// <summary>
	/// Adds to the local multicast; the finish handlers call it after each video.
	/// </summary>
	public void RegisterAdColonyOnVideoFinishedEvent (AdColony.VideoFinishedDelegate method)
	{
		_onVideoFinishedEvent += method;
	}
	
	public void DeregisterAdColonyOnVideoFinishedEvent (AdColony.VideoFinishedDelegate method)
	{
		_onVideoFinishedEvent -= method;
	}
	
	/// <summary>
	/// Forwards straight to the Applifier delegate list, so it is separate from
	/// _onVideoFinishedEvent.
	/// </summary>
	public void RegisterEveryPlayOnVideoFinishedEvent (ApplifierImpactMobile.ApplifierImpactVideoCompleted method)
	{
		ApplifierImpactMobile.addVideoCompletedDelegate (method);
	}
	
	public void DeregisterEveryPlayOnVideoFinishedEvent (ApplifierImpactMobile.ApplifierImpactVideoCompleted method)
	{
		ApplifierImpactMobile.removeVideoCompletedDelegate (method);
	}

	/// <summary>
	/// Raised when "Button No" is tapped in either the StarDust or the HeadStart dialog.
	/// </summary>
	System.Action onDeclineEvent;
	
	public void RegisterOnDeclineEvent (System.Action method)
	{
		onDeclineEvent += method;
	}
	
	public void DeregisterOnDeclineEvent (System.Action method)
	{
		onDeclineEvent -= method;
	}

	/// <summary>
	/// Returns false for None and Revmob.
	/// </summary>
	public bool IsVideoAvailable (string locationID, AdPlatform platform = AdPlatform.EveryPlay)
	{
		switch (platform) {
		case AdPlatform.AdColony:
			// Any zone in the list returns true before locationID is consulted; only an empty list
			// falls through to the SDK query.
			if(_availableZoneIds.Count > 0)
				return true;
			
			if(locationID == null)
				return AdColony.IsVideoAvailable();
			else
				return AdColony.IsVideoAvailable(locationID);
			
		case AdPlatform.EveryPlay:
			return ApplifierImpactMobile.canShowImpact() && ApplifierImpactMobile.canShowCampaigns();
			
		default:
			break;
		}
		
		return false;
	}

	
	
	void EveryplayAdAvailable ()
	{
	}
	
	void EveryplayAdFetchFailed ()
	{
	}
	


/// <summary>
/// Adds a zone once when AdColony reports it available and removes it otherwise; removing a zone
/// not in the list does nothing.
/// </summary>
private void AdColonyAdAvailabilityChangeDelegate (bool available, string locationID)
{
	if (available) {
		if(!_availableZoneIds.Contains(locationID))
			_availableZoneIds.Add(locationID);
	} else {
		_availableZoneIds.Remove(locationID);
	}
}

/// <summary>
/// Returns true only when the pop-up was shown; on false, the pending state is reset unless an
/// early check returned first.
/// </summary>
public bool OfferStartDust(int missing, ShopManager.LeveledItem itemKey, AdPlatform platform = AdPlatform.EveryPlay)
{

	// Falls back to the other platform when the requested one has no video: an EveryPlay request
	// with only AdColony ready becomes AdColony. A Revmob request with AdColony ready stays Revmob
	// and ends in the default case.
	if (platform == AdPlatform.EveryPlay && !IsVideoAvailable (null, AdPlatform.EveryPlay)) {
		if (IsVideoAvailable (null, AdPlatform.AdColony))
			platform = AdPlatform.AdColony;
		else
			return false;
	} else if (platform != AdPlatform.EveryPlay && !IsVideoAvailable (null, AdPlatform.AdColony)) {
		if (IsVideoAvailable (null, AdPlatform.EveryPlay))
			platform = AdPlatform.EveryPlay;
		else
			return false;
	}

	// Example: with the default 2500, missing 3000 returns false here, before any pop-up or state
	// change.
	if (missing > maxYouArePoorLoanAmount && missing > 0) {
		return false;
	}
	// Stored before the roll, so it stays set even when this call then returns false.
	youArePoorLeveledItem = itemKey;
		switch (platform) {
		case AdPlatform.EveryPlay:
			
			// The EveryPlay check ignores the location argument.
			if (Random.Range (0f, 1f) < youArePoorOfferChance && IsVideoAvailable (_nextAdLocation, AdPlatform.EveryPlay)) {

			GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("youArePoor"), String.Format(GalvoTix.Language.GetTranslation("youArePoorDesc"), missing), 
								GalvoTix.Language.GetTranslation("yes"), GalvoTix.Language.GetTranslation("no"), 
								StarDustDialogDelegate);

				_nextAdPlatform = AdPlatform.EveryPlay;
				return true;
			} else {
				_nextAdLocation = null;
				_nextAdPlatform = AdPlatform.None;
				return false;
			}
			
		case AdPlatform.AdColony:
			// Chooses a random reported zone; the integer Random.Range excludes its max, so with 3
			// zones the index is 0, 1 or 2.
			if (_availableZoneIds.Count == 0)
				_nextAdLocation = null;
			else
				_nextAdLocation = _availableZoneIds [Random.Range (0, _availableZoneIds.Count)];
			
			// For a chosen zone, this checks only that zone through the SDK, because the list was
			// non-empty and the shortcut in IsVideoAvailable returns true.
			if (Random.Range (0f, 1f) < youArePoorOfferChance && IsVideoAvailable (_nextAdLocation, AdPlatform.AdColony)) {
					GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("youArePoor"), String.Format(GalvoTix.Language.GetTranslation("youArePoorDesc"), missing), 
								GalvoTix.Language.GetTranslation("yes"), GalvoTix.Language.GetTranslation("no"), 
								StarDustDialogDelegate);
				_nextAdPlatform = AdPlatform.AdColony;
				return true;
			} else {
				_nextAdLocation = null;
				_nextAdPlatform = AdPlatform.None;
				return false;
			}
		default:
			_nextAdLocation = null;
			_nextAdPlatform = AdPlatform.None;
			return false;
		}
}

/// <summary>
/// Same flow as the LeveledItem overload, but it stores a ShopItem, which the finish handlers
/// prefer.
/// </summary>
public bool OfferStartDust(int missing, ShopManager.ShopItem itemKey, AdPlatform platform = AdPlatform.EveryPlay)
{
	
	if (platform == AdPlatform.EveryPlay && !IsVideoAvailable (null, AdPlatform.EveryPlay)) {
		if (IsVideoAvailable (null, AdPlatform.AdColony))
			platform = AdPlatform.AdColony;
		else
			return false;
	} else if (platform != AdPlatform.EveryPlay && !IsVideoAvailable (null, AdPlatform.AdColony)) {
		if (IsVideoAvailable (null, AdPlatform.EveryPlay))
			platform = AdPlatform.EveryPlay;
		else
			return false;
	}
	
	if (missing > maxYouArePoorLoanAmount && missing > 0) {
		return false;
	}
	youArePoorItem = itemKey;
	switch (platform) {
	case AdPlatform.EveryPlay:
		
		if (Random.Range (0f, 1f) < youArePoorOfferChance && IsVideoAvailable (_nextAdLocation, AdPlatform.EveryPlay)) {
			
			GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("youArePoor"), String.Format(GalvoTix.Language.GetTranslation("youArePoorDesc"), missing), 
								GalvoTix.Language.GetTranslation("yes"), GalvoTix.Language.GetTranslation("no"), 
								StarDustDialogDelegate);
			_nextAdPlatform = AdPlatform.EveryPlay;
			return true;
		} else {
			_nextAdLocation = null;
			_nextAdPlatform = AdPlatform.None;
			return false;
		}
		
	case AdPlatform.AdColony:
		if (_availableZoneIds.Count == 0)
			_nextAdLocation = null;
		else
			_nextAdLocation = _availableZoneIds [Random.Range (0, _availableZoneIds.Count)];
		
		if (Random.Range (0f, 1f) < youArePoorOfferChance && IsVideoAvailable (_nextAdLocation, AdPlatform.AdColony)) {
			GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("youArePoor"), String.Format(GalvoTix.Language.GetTranslation("youArePoorDesc"), missing), 
								GalvoTix.Language.GetTranslation("yes"), GalvoTix.Language.GetTranslation("no"), 
								StarDustDialogDelegate);
			_nextAdPlatform = AdPlatform.AdColony;
			return true;
		} else {
			_nextAdLocation = null;
			_nextAdPlatform = AdPlatform.None;
			return false;
		}
	default:
		_nextAdLocation = null;
		_nextAdPlatform = AdPlatform.None;
		return false;
	}
}
/// <summary>
/// Uses the same platform fallback as OfferStartDust, then refuses during the initial tutorial or
/// while its own dialog is showing.
/// </summary>
public bool OfferHeadStart (AdPlatform platform = AdPlatform.EveryPlay){
	

	if (platform == AdPlatform.EveryPlay && !IsVideoAvailable (null, AdPlatform.EveryPlay)) {
		if (IsVideoAvailable (null, AdPlatform.AdColony))
			platform = AdPlatform.AdColony;
		else
			return false;
	} else if (platform != AdPlatform.EveryPlay && !IsVideoAvailable (null, AdPlatform.AdColony)) {
		if (IsVideoAvailable (null, AdPlatform.EveryPlay))
			platform = AdPlatform.EveryPlay;
		else
			return false;
	}
	
	if (GalvoTix.Tutorial.IsInitialTutorialActive) {
		Debug.LogWarning ("Can't show while tutorial is active.");
		return false;
	}
	// Prevents a second head-start pop-up from stacking on an open one.
	if(GalvoTix.GUI.PopUp.IsShown && GalvoTix.GUI.PopUp.IsDialogMine("headStart")) {
		Debug.LogWarning ("Can't show while an active headstart dialog exists.");
		return false;
	}

	switch (platform) {
	case AdPlatform.EveryPlay:
		
		if (Random.Range (0f, 1f) < headStartAdChance && IsVideoAvailable (_nextAdLocation, AdPlatform.EveryPlay)) {
			GalvoTix.GUI.PopUp.Show("Wanna go Faster!", "You can get a free HeadStart if you watch a video for us!", 
		                  "YES", "no", 
		                  HeadStartDialogDelegate);
			// The game and the comet stay paused until "Button No" is tapped or a head-start
			// finish handler runs.
			GalvoTix.Game.IsPaused = true;
			OuterComet.instance.Pause(true);
			_nextAdPlatform = AdPlatform.EveryPlay;
			return true;
		} else {
			_nextAdLocation = null;
			_nextAdPlatform = AdPlatform.None;
			return false;
		}
		
	case AdPlatform.AdColony:
		if (_availableZoneIds.Count == 0)
			_nextAdLocation = null;
		else
			_nextAdLocation = _availableZoneIds [Random.Range (0, _availableZoneIds.Count)];
		
		if (Random.Range (0f, 1f) < headStartAdChance && IsVideoAvailable (_nextAdLocation, AdPlatform.AdColony)) {
			GalvoTix.GUI.PopUp.Show("Wanna go Faster!", "You can get a free HeadStart if you watch a video for us!", 
		                  "YES", "no", 
		                  HeadStartDialogDelegate);
			GalvoTix.Game.IsPaused = true;
			OuterComet.instance.Pause(true);
			_nextAdPlatform = AdPlatform.AdColony;
			return true;
		} else {
			_nextAdLocation = null;
			_nextAdPlatform = AdPlatform.None;
			return false;
		}
	default:
		_nextAdLocation = null;
		_nextAdPlatform = AdPlatform.None;
		return false;
	}
}
	
	/// <summary>
	/// Acts only on taps, and picks the button by its transform name.
	/// </summary>
	void StarDustDialogDelegate (ref POINTER_INFO ptr)
	{
		
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			switch (ptr.hitInfo.transform.name) {
			case "Button No":
				if(onDeclineEvent != null)
					onDeclineEvent();
				GalvoTix.GUI.PopUp.Close();
				GalvoTix.Flurry.VideoAdOfferedEvent("StarDust", false);
				break;
			// The finish handler is hooked before playback starts, so the video's completion is
			// never missed.
			case "Button Yes":
				switch (_nextAdPlatform) {
				case AdPlatform.AdColony:
					AdColony.OnVideoFinished += OnAdColonyYouArePoorVideoFinished;
					break;
				case AdPlatform.EveryPlay:
					RegisterEveryPlayOnVideoFinishedEvent(OnEveryPlayYourArePoorVideoFinished);
					break;
				}
				GalvoTix.GUI.PopUp.Close();
				// The loading pop-up has no delegate; the finish handler closes it.
				GalvoTix.GUI.PopUp.Show("Preparing your StarDusts","Loading Ad",null);
			switch (_nextAdPlatform) {
			case AdPlatform.None:
				break;
			case AdPlatform.Revmob:
				break;
			case AdPlatform.AdColony:
				// Passing _nextAdLocation as the argument lets PlayVideoWhenItIsReady revalidate
				// the zone the offer picked.
				PlayVideoWhenItIsReady (_nextAdLocation, _nextAdPlatform);
				GalvoTix.Flurry.VideoAdOfferedEvent("StarDust", true);
				break;
			case AdPlatform.EveryPlay:
				PlayVideoWhenItIsReady (_nextAdLocation, _nextAdPlatform);
				GalvoTix.Flurry.VideoAdOfferedEvent("StarDust", true);
				break;
			default:
				break;
			}
			break;
			}
			
		}
	}

	/// <summary>
	/// Same structure as StarDustDialogDelegate, with the extra step of undoing the head-start
	/// pause.
	/// </summary>
	void HeadStartDialogDelegate (ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			switch (ptr.hitInfo.transform.name) {
			case "Button No":
				if(onDeclineEvent != null)
					onDeclineEvent();
				// Declining resumes spawning and unpauses the game and comet that OfferHeadStart
				// paused.
				GalvoTix.Spawn.ResumeSpawn();
				GalvoTix.GUI.PopUp.Close();
				OuterComet.instance.Pause(false);
				GalvoTix.Game.IsPaused = false;
				GalvoTix.Flurry.VideoAdOfferedEvent("HeadStart", false);
			break;
			case "Button Yes":
				switch (_nextAdPlatform) {
				case AdPlatform.AdColony:
					AdColony.OnVideoFinished += OnAdColonyHeadStartVideoFinished;
				break;
				case AdPlatform.EveryPlay:
					RegisterEveryPlayOnVideoFinishedEvent(OnEveryPlayHeadStartVideoFinished);
					break;
				}
				GalvoTix.GUI.PopUp.Close();
				GalvoTix.GUI.PopUp.Show("Preparing your HeadStart","Loading Ad",null);
				switch (_nextAdPlatform) {
			case AdPlatform.None:
				break;
			case AdPlatform.Revmob:
				break;
			case AdPlatform.AdColony:
				PlayVideoWhenItIsReady (_nextAdLocation, _nextAdPlatform);
				GalvoTix.Flurry.VideoAdOfferedEvent("HeadStart", true);
				break;
			case AdPlatform.EveryPlay:
				PlayVideoWhenItIsReady (_nextAdLocation, _nextAdPlatform);
				GalvoTix.Flurry.VideoAdOfferedEvent("HeadStart", true);
				break;
			default:
				break;
			}
			break;
			}
		}
	}
	
	/// <summary>
	/// Returns true once the waiting coroutine has started; EveryPlay always starts it. AdColony
	/// starts it only if a video is available now, treating an empty location like null.
	/// </summary>
	public bool PlayVideoWhenItIsReady (string locationID, AdPlatform platform)
    {
        switch (platform) {
        case AdPlatform.EveryPlay:
            _nextAdLocation = null;
            _nextAdPlatform = AdPlatform.EveryPlay;
            // Stopping by name before starting keeps only one waiting loop alive; the string form
            // of StartCoroutine is what lets StopCoroutine find it by name.
            StopCoroutine ("WaitForAdToBeReady");
            StartCoroutine ("WaitForAdToBeReady");
            return true;

        case AdPlatform.AdColony:
            if (string.IsNullOrEmpty (locationID)) {
                if (AdColony.IsVideoAvailable ()) {
                    _nextAdLocation = null;
                    _nextAdPlatform = AdPlatform.AdColony;
                    StopCoroutine ("WaitForAdToBeReady");
                    StartCoroutine ("WaitForAdToBeReady");
                    return true;
                }
            } else {
                if (AdColony.IsVideoAvailable (locationID)) {
                    _nextAdLocation = locationID;
                    _nextAdPlatform = AdPlatform.AdColony;
                    StopCoroutine ("WaitForAdToBeReady");
                    StartCoroutine ("WaitForAdToBeReady");
                    return true;
                }
            }
            // If no AdColony video is available, the pending state is reset and nothing waits.
            _nextAdLocation = null;
            _nextAdPlatform = AdPlatform.None;
            break;

        default:
            _nextAdLocation = null;
            _nextAdPlatform = AdPlatform.None;
            break;
        }
        return false;
    }
	
	/// <summary>
	/// Rechecks availability at play time; if the check fails, the call silently does nothing.
	/// </summary>
	void PlayVideoAd (string locationID, AdPlatform platform)
	{
		switch (platform) {
		case AdPlatform.EveryPlay:
			if (IsVideoAvailable (null, AdPlatform.EveryPlay)) {
				Debug.Log("Play EveryPlay Video");
				ApplifierImpactMobile.showImpact (everyplayZoneId);
			}
			break;
		case AdPlatform.AdColony:
			if (AdColony.IsVideoAvailable (locationID))
				AdColony.ShowVideoAd (locationID);
			break;
		default:
			return;
		}
	}
	
	/// <summary>
	/// Plays from any AdColony zone; WaitForAdToBeReady uses this when _nextAdLocation is null.
	/// </summary>
	void PlayVideoAd (AdPlatform platform)
	{
		switch (platform) {
		case AdPlatform.EveryPlay:
			if (IsVideoAvailable (null, AdPlatform.EveryPlay))
			{
				Debug.Log("Play EveryPlay Video");
				ApplifierImpactMobile.showImpact (everyplayZoneId);
			}
			break;
		case AdPlatform.AdColony:
			if (AdColony.IsVideoAvailable ())
			{
				Debug.Log("Play AdColony Video");
				AdColony.ShowVideoAd ();
			}
			else
			{
				Debug.Log("Video Not Available for null");
			}
			break;
		default:
			Debug.LogWarning ("Platform can not be None for VideoAds");
			return;
		}
	}
	
	/// <summary>
	/// Always unpauses and resumes spawning, but grants the head start only when the video was not
	/// skipped.
	/// </summary>
	void OnEveryPlayHeadStartVideoFinished (string rewardKey, bool isSkipped)
	{
		StopCoroutine ("WaitForAdToBeReady");
		GalvoTix.GUI.PopUp.Close();
		GalvoTix.Game.IsPaused = false;
		OuterComet.instance.Pause(false);
		if(!isSkipped)
			GalvoTix.Perk.HeadStart.ActivatePerk();
		GalvoTix.Spawn.ResumeSpawn ();
		// Unhooks itself so a later video does not trigger the head start again.
		ApplifierImpactMobile.removeVideoCompletedDelegate (OnEveryPlayHeadStartVideoFinished);
		if(_onVideoFinishedEvent != null)
			_onVideoFinishedEvent(!isSkipped);
	}
	
	/// <summary>
	/// The reward calls SetResources with the item's price and then Buy, but only when the video
	/// was not skipped.
	/// </summary>
	void OnEveryPlayYourArePoorVideoFinished (string rewardKey, bool isSkipped)
	{
		StopCoroutine ("WaitForAdToBeReady");
		GalvoTix.GUI.PopUp.Close();
		if (!isSkipped) {
			// When both items are set, the ShopItem wins and the LeveledItem remains for a later
			// reward.
			if (youArePoorItem != null) {
				GalvoTix.Score.SetResources(youArePoorItem.Price);
				youArePoorItem.Buy();
				youArePoorItem = null;
			}
			else if(youArePoorLeveledItem != null)
			{
				GalvoTix.Score.SetResources(youArePoorLeveledItem.Price);
				youArePoorLeveledItem.Buy();
				youArePoorLeveledItem = null;
			}
		}
		ApplifierImpactMobile.removeVideoCompletedDelegate (OnEveryPlayYourArePoorVideoFinished);
		if(_onVideoFinishedEvent != null)
			_onVideoFinishedEvent(!isSkipped);
	}
	
	/// <summary>
	/// Mirrors the EveryPlay head-start handler, using AdColony's ad_was_shown in place of
	/// !isSkipped.
	/// </summary>
	void OnAdColonyHeadStartVideoFinished (bool ad_was_shown)
	{
		// An ad that was not shown still unpauses the game but grants no head start.
		StopCoroutine ("WaitForAdToBeReady");

		GalvoTix.GUI.PopUp.Close();
		GalvoTix.Game.IsPaused = false;
		OuterComet.instance.Pause(false);
		if (ad_was_shown)
			GalvoTix.Perk.HeadStart.ActivatePerk();
		GalvoTix.Spawn.ResumeSpawn ();
		AdColony.OnVideoFinished -= OnAdColonyHeadStartVideoFinished;
		if(_onVideoFinishedEvent != null)
			_onVideoFinishedEvent(ad_was_shown);
	}
	void OnAdColonyYouArePoorVideoFinished (bool ad_was_shown)
	{
		// Same rule as the head-start handler: nothing is granted unless the ad was shown.
		StopCoroutine ("WaitForAdToBeReady");
		GalvoTix.GUI.PopUp.Close();
		if (ad_was_shown) {
			if (youArePoorItem != null) {
				GalvoTix.Score.SetResources(youArePoorItem.Price);
				youArePoorItem.Buy();
				youArePoorItem = null;
			}
			else if(youArePoorLeveledItem != null)
			{
				GalvoTix.Score.SetResources(youArePoorLeveledItem.Price);
				youArePoorLeveledItem.Buy();
				youArePoorLeveledItem = null;
			}
		}
		// Unhooks from AdColony.OnVideoFinished, which the StarDust dialog subscribed to on
		// "Button Yes".
		AdColony.OnVideoFinished -= OnAdColonyYouArePoorVideoFinished;
		if(_onVideoFinishedEvent != null)
			_onVideoFinishedEvent(ad_was_shown);
	}
}
