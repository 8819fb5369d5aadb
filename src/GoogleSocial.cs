using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Handling Google API
/// </summary>
public class GoogleSocial : MonoBehaviour
{
    private Action<bool> _onLoginCompleted;
    private bool _isLoggedInLocal;

    /// <summary>
    /// If we want to remember login state between sessions
    /// </summary>
    public bool IsLoggedInLocal
    {
        get { return _isLoggedInLocal; }
        set { _isLoggedInLocal = value; }
    }


    public void Init()
    {
        // recommended for debugging:
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = false;
        
        // Activate the Google Play Games platform
        GooglePlayGames.PlayGamesPlatform.Activate();
    }
    
    /// <summary>
    /// Indicate if the user is logged in
    /// </summary>
    public bool isAuthenticated
    {
        get { return Social.localUser.authenticated; }
    }

    /// <summary>
    /// Keeps only the latest callback; calling Login again before the first result arrives replaces
    /// the earlier caller, which is then never notified.
    /// </summary>
    public void Login(Action<bool> onLoginCompleted)
    {
        _onLoginCompleted = onLoginCompleted;
        Social.localUser.Authenticate(OnLoginCompleted);
    }

    public void Logout()
    {
        _isLoggedInLocal = false;
        ((GooglePlayGames.PlayGamesPlatform) Social.Active).SignOut();
    }

    /// <summary>
    /// Records the result as the remembered login state, then clears the callback so a repeated
    /// platform result cannot invoke it twice.
    /// </summary>
    private void OnLoginCompleted(bool state)
    {
        _isLoggedInLocal = state;
        if (_onLoginCompleted != null)
            _onLoginCompleted(state);
        _onLoginCompleted = null;
    }

    public void UnlockAchievement(string objectiveKey, Action<bool> onUnlockAchievement)
    {
        // A progress of 100 completes the achievement in one report; the callback receives the
        // platform's success flag.
        Social.ReportProgress(objectiveKey, 100.0d, onUnlockAchievement);
    }
}
