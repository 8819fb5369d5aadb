using UnityEngine;
using System.Collections.Generic;
#if UNITY_ANDROID || UNITY_IOS
using RevMobSDK;
#endif
	
public class RevmobWrapper : MonoBehaviour
#if UNITY_ANDROID || UNITY_IOS
	, IRevMobListener
#endif
{

#if UNITY_ANDROID || UNITY_IOS

	//-----App IDs----
	private static readonly Dictionary<string, string> appIds = new Dictionary<string, string>
	{
		{ "Android", "REVMOB_ANDROID_APP_ID"},
		{ "IOS",     ""},
	};

	//------Ad network objects------	
	private RevMob _revmob;
	private RevMobFullscreen _fullscreen;
	private RevMobPopup _popup;
	private RevMobLink _adLink;
	private RevMobBanner _banner;

	//-------Customization------
	public float fullScreenAdChance;

	//--------Internal State--------
	private bool _isAdReady = false;

	private enum AdTypes
	{
		None,
		FullScreen,
		Popup,
		AdLink,
		Banner,
	}

	private AdTypes _nextAd;

	public bool IsAdReady
	{
		get
		{
			return _isAdReady;
		}
	}

	public void Init()
	{
		_revmob = RevMob.Start(appIds, "Revmob");
	}

	public void CacheFullScreenAd(string placementId)
	{
		if (_fullscreen != null)
		{
			_fullscreen.Release();
		}
		_fullscreen = _revmob.CreateFullscreen(placementId);
	}

	public void CachePopupAd(string placementId)
	{
		if (_popup != null)
		{
			_popup.Release();
		}
		_popup = _revmob.CreatePopup(placementId);
	}

	public void CacheAdLinkAd(string placementId)
	{
		if (_adLink != null)
		{
			_adLink.Release();
		}
		_adLink = _revmob.CreateAdLink(placementId);
	}

	public void CacheBannerAd(RevMob.Position revmobPos, int x, int y, int w, int h)
	{
		if (_banner != null)
		{
			_banner.Release();
		}
		_banner = _revmob.CreateBanner(revmobPos, x, y, w, h);
	}

	public void CacheRandom(string placementId)
	{
		AdTypes type;

		if (Random.Range(0f, 1f) < fullScreenAdChance)
		{
			type = AdTypes.FullScreen;
		}
		else
		{
			type = AdTypes.Popup;
		}

		switch (type)
		{
			case AdTypes.FullScreen:
				CacheFullScreenAd(placementId);
				_nextAd = AdTypes.FullScreen;
				break;
			case AdTypes.Popup:
				CachePopupAd(placementId);
				_nextAd = AdTypes.Popup;
				break;
		}
	}

	public void ShowNext()
	{
		switch (_nextAd)
		{
			case AdTypes.FullScreen:
				_fullscreen.Show();
				break;
			case AdTypes.Popup:
				_popup.Show();
				break;
		}

	}

	#region RevMob Callbacks

	public void SessionIsStarted()
	{
		CacheRandom(null);
	}

	public void SessionNotStarted(string message)
	{
	}

	public void AdDidReceive(string revMobAdType)
	{
		_isAdReady = true;
	}

	public void AdDidFail(string revMobAdType)
	{
	}

	public void AdDisplayed(string revMobAdType)
	{
		_isAdReady = false;
		CacheRandom(null);
	}

	public void UserClickedInTheAd(string revMobAdType)
	{
	}

	public void UserClosedTheAd(string revMobAdType)
	{

	}

	public void InstallDidReceive(string message)
	{
	}

	public void InstallDidFail(string message)
	{
	}

	#endregion
#endif
}
