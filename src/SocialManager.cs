/*
 * Attaches the Facebook, Twitter and Google helpers as components on its own GameObject in Awake
 * and exposes them through read-only properties, so those properties return null until Awake has
 * run. It also shows translated connecting, failure and rate-us popups through the GalvoTix popup,
 * and checks the Android package list for an installed app. The rate prompt stores the caller's
 * callback, and RateUsDialog later reports which button was tapped through it. The public
 * isAppRated flag lowers how often the prompt appears.
 */
using System;
using UnityEngine;

/// <summary>
///  Handling Social functionality
/// </summary>
public class SocialManager : MonoBehaviour
{
    public bool isAppRated = false;
 

    private Action<bool> _onRateClosed;

    private FacebookSocial _facebookHelper;
    private TwitterSocial _twitterHelper;
    private GoogleSocial _googleHelper;

    void Awake()
    {
        _facebookHelper = gameObject.AddComponent<FacebookSocial>();
        _twitterHelper = gameObject.AddComponent<TwitterSocial>();
        _googleHelper = gameObject.AddComponent<GoogleSocial>();
    }

    public FacebookSocial FacebookHelper
    {
        get { return _facebookHelper; }
    }

    public TwitterSocial TwitterHelper
    {
        get { return _twitterHelper; }
    }

    public GoogleSocial GoogleHelper
    {
        get { return _googleHelper; }
    }

    public void ShowConnectingDialog()
    {
        GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("connecting"), null, null);
    }

    public void CloseDialog()
    {
        GalvoTix.GUI.PopUp.Close();
    }

    public void ShowFailedDialog()
    {
        // Closes whatever popup is open, such as the connecting dialog, so the failure message
        // replaces it instead of stacking on it.
        CloseDialog();
        GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("connectionFailed"),
            GalvoTix.Language.GetTranslation("connectionFailedDesc"), "OK", null);
    }

 
    /// <summary>
    /// Indicates if specific app installed by package name
    /// </summary>
    /// <param name="package">Package name</param>
    /// <returns>App Installed</returns>
    public bool IsAppInstalled(string package)
    {
        AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject packageManager = obj_Activity.Call<AndroidJavaObject>("getPackageManager");
        // Flag 0 asks for the plain package list. Each entry's packageName is compared with
        // CompareTo, returning true on the first match and false when nothing matches or the list
        // is empty.
        AndroidJavaObject appList = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);
        int packageCount = appList.Call<int>("size");

        for (int i = 0; i < packageCount; i++)
        {
            AndroidJavaObject appInfo = appList.Call<AndroidJavaObject>("get", i);
            string packageNew = appInfo.Get<string>("packageName");
            if (packageNew.CompareTo(package) == 0)
            {
                return true;
            }
        }

        return false;
    }

    public void ShowRateUsDialog(Action<bool> onRateClosed)
    {
        // Because && binds tighter than ||, the prompt shows with a 25% chance when the app is not
        // yet rated and a 10% chance once it is. Otherwise nothing is shown and onRateClosed is
        // never called.
        if(!isAppRated && UnityEngine.Random.Range(0.0f,1.0f) < 0.25f || isAppRated && UnityEngine.Random.Range(0.0f,1.0f) < 0.1f)
        {
            _onRateClosed = onRateClosed;
            GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("rateTitle"),GalvoTix.Language.GetTranslation("rateDesc"),
                GalvoTix.Language.GetTranslation("rateYes"), ":(", RateUsDialog);
        }
    }

    /// <summary>
    /// Acts only on tap events, choosing by the tapped object's name. Any other name or event
    /// leaves the popup open.
    /// </summary>
    void RateUsDialog(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            switch (ptr.hitInfo.transform.name)
            {
                case "Button No": //exit button
                    if (_onRateClosed != null)
                        _onRateClosed(false);

                    GalvoTix.GUI.PopUp.Close();
                    break;
                case "Button Yes":
                    if (_onRateClosed != null)
                        _onRateClosed(true);

                  

                    // Setting the flag before opening the store page drops later prompts to the
                    // 10% chance.
                    isAppRated = true;
                    GalvoTix.GUI.PopUp.Close();
                    Application.OpenURL("market://details?id=com.DorvoVan.SaveTheComet1");
                    break;
                            
            }
        }
    }

}
