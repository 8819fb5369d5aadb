// Stands in for Prime31's Twitter Android plugin (TwitterAndroid, TwitterManager, global namespace): one local
// player signs in when asked; status updates are recorded in Posts and printed. For tests only:
// TwitterAndroid.FailNextLogin() makes the next login fail (loginFailedEvent); TwitterAndroid.Reset() ends the
// session and forgets posts and event handlers.
using System;
using System.Collections.Generic;

public static class TwitterManager
{
    public static event Action<string> loginSucceededEvent;
    public static event Action<string> loginFailedEvent;
    public static event Action<object> requestDidFinishEvent;
    public static event Action<string> requestDidFailEvent;

    internal static void LoginSucceeded(string username) { if (loginSucceededEvent != null) loginSucceededEvent(username); }
    internal static void LoginFailed(string error) { if (loginFailedEvent != null) loginFailedEvent(error); }
    internal static void RequestDidFinish(object result) { if (requestDidFinishEvent != null) requestDidFinishEvent(result); }
    internal static void RequestDidFail(string error) { if (requestDidFailEvent != null) requestDidFailEvent(error); }

    internal static void Clear()
    {
        loginSucceededEvent = null;
        loginFailedEvent = null;
        requestDidFinishEvent = null;
        requestDidFailEvent = null;
    }
}

public static class TwitterAndroid
{
    public const string LocalUserName = "LocalPlayer";

    public static readonly List<string> Posts = new List<string>();

    static bool loggedIn;
    static bool failNextLogin;

    /// <summary>
    /// Both keys are ignored and nothing is set up.
    /// </summary>
    public static void init(string consumerKey, string consumerSecret)
    {
    }

    public static bool isLoggedIn()
    {
        return loggedIn;
    }

    /// <summary>
    /// No dialog appears: the fixed local player logs in at once, and loginSucceededEvent fires
    /// before this returns, unless FailNextLogin was called.
    /// </summary>
    public static void showLoginDialog()
    {
        if (failNextLogin)
        {
            failNextLogin = false;
            Console.WriteLine("Twitter: login failed");
            TwitterManager.LoginFailed("Twitter login failed");
            return;
        }
        loggedIn = true;
        Console.WriteLine("Twitter: " + LocalUserName + " logged in");
        TwitterManager.LoginSucceeded(LocalUserName);
    }

    public static void logout()
    {
        loggedIn = false;
        Console.WriteLine("Twitter: logged out");
    }

    public static void postStatusUpdate(string status)
    {
        if (!loggedIn)
        {
            TwitterManager.RequestDidFail("Not logged in to Twitter");
            return;
        }
        Posts.Add(status);
        Console.WriteLine("Twitter post: " + status);
        // The reply carries only the text, not the full tweet object that Twitter returns.
        var result = new Dictionary<string, object>();
        result["text"] = status;
        TwitterManager.RequestDidFinish(result);
    }

    public static void FailNextLogin()
    {
        failNextLogin = true;
    }

    public static void Reset()
    {
        loggedIn = false;
        failNextLogin = false;
        Posts.Clear();
        TwitterManager.Clear();
    }
}
