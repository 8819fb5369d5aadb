// Stands in for Prime31's Facebook Android plugin (FacebookAndroid, Facebook, FacebookManager and the session
// enums, global namespace). One local player signs in when asked; Graph requests are answered from the scores
// and likes posted, in the dictionary/list shape of a parsed Graph response; share dialogs and app requests are
// recorded in Dialogs and printed. What Facebook keeps on its side (the session, the scores and the likes) is
// kept in Facebook.txt under Application.persistentDataPath, read back at init. For the player:
// Facebook.instance.LikeAskedPage() is the user liking, in the Facebook app, the page the game last asked about
// (me/likes/<page>). For tests only: FacebookAndroid.FailNextLogin() makes the next login fail
// (loginFailedEvent); FacebookAndroid.Reset() ends the session and forgets scores, likes, dialogs and event
// handlers (in memory; a fresh data folder has no file).
using System;
using System.Collections.Generic;
using System.IO;
using Prime31;

public enum FacebookSessionLoginBehavior { SSO_ONLY }

public enum FacebookSessionDefaultAudience { Everyone }

public static class FacebookManager
{
    public static event Action sessionOpenedEvent;
    public static event Action<P31Error> loginFailedEvent;
    public static event Action reauthorizationSucceededEvent;
    public static event Action<Dictionary<string, object>> shareDialogSucceededEvent;
    public static event Action<P31Error> shareDialogFailedEvent;

    internal static void SessionOpened() { if (sessionOpenedEvent != null) sessionOpenedEvent(); }
    internal static void LoginFailed(P31Error error) { if (loginFailedEvent != null) loginFailedEvent(error); }
    internal static void ReauthorizationSucceeded() { if (reauthorizationSucceededEvent != null) reauthorizationSucceededEvent(); }
    internal static void ShareDialogSucceeded(Dictionary<string, object> result) { if (shareDialogSucceededEvent != null) shareDialogSucceededEvent(result); }
    internal static void ShareDialogFailed(P31Error error) { if (shareDialogFailedEvent != null) shareDialogFailedEvent(error); }

    internal static void Clear()
    {
        sessionOpenedEvent = null;
        loginFailedEvent = null;
        reauthorizationSucceededEvent = null;
        shareDialogSucceededEvent = null;
        shareDialogFailedEvent = null;
    }
}

public static class FacebookAndroid
{
    public const string LocalUserId = "100000000000001";
    public const string LocalUserName = "Local Player";

    public static readonly List<string> Dialogs = new List<string>();

    static bool sessionValid;
    static bool failNextLogin;
    static readonly List<string> permissions = new List<string>();

    static string FilePath { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "Facebook.txt"); } }

    /// <summary>
    /// printKeyHash is ignored; instead of restoring a cached Facebook session, this reads the
    /// session with its permissions, the scores and the likes back from the file.
    /// </summary>
    public static void init(bool printKeyHash)
    {
        if (!File.Exists(FilePath))
            return;
        foreach (string[] line in Array.ConvertAll(File.ReadAllLines(FilePath), l => l.Split('\t')))
        {
            if (line[0] == "session")
            {
                sessionValid = true;
                Grant(line[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
            else if (line[0] == "score")
                Facebook.instance.scores[line[1]] = long.Parse(line[2]);
            else if (line[0] == "like" && !Facebook.instance.likes.Contains(line[1]))
                Facebook.instance.likes.Add(line[1]);
        }
    }

    /// <summary>Writes the session, the scores and the likes to the file.</summary>
    internal static void Save()
    {
        var lines = new List<string>();
        if (sessionValid)
            lines.Add("session\t" + string.Join(",", permissions));
        foreach (KeyValuePair<string, long> score in Facebook.instance.scores)
            lines.Add("score\t" + score.Key + "\t" + score.Value);
        foreach (string page in Facebook.instance.likes)
            lines.Add("like\t" + page);
        File.WriteAllLines(FilePath, lines);
    }

    public static bool isSessionValid()
    {
        return sessionValid;
    }

    /// <summary>
    /// Empty here, so the chosen behavior has no effect; the plugin uses it to choose how the login
    /// is shown.
    /// </summary>
    public static void setSessionLoginBehavior(FacebookSessionLoginBehavior behavior)
    {
    }

    /// <summary>
    /// No login screen: the session opens at once with exactly the permissions asked for, and
    /// sessionOpenedEvent fires before this returns, unless FailNextLogin was called.
    /// </summary>
    public static void loginWithReadPermissions(string[] readPermissions)
    {
        if (failNextLogin)
        {
            failNextLogin = false;
            Console.WriteLine("Facebook: login failed");
            FacebookManager.LoginFailed(new P31Error("Facebook login failed"));
            return;
        }
        sessionValid = true;
        Grant(readPermissions);
        Save();
        Console.WriteLine("Facebook: " + LocalUserName + " logged in");
        FacebookManager.SessionOpened();
    }

    /// <summary>
    /// The audience is ignored, and with no session the call does nothing and raises no event.
    /// </summary>
    public static void reauthorizeWithPublishPermissions(string[] publishPermissions, FacebookSessionDefaultAudience audience)
    {
        if (!sessionValid)
            return;
        Grant(publishPermissions);
        Save();
        FacebookManager.ReauthorizationSucceeded();
    }

    public static List<object> getSessionPermissions()
    {
        return new List<object>(permissions);
    }

    public static void logout()
    {
        sessionValid = false;
        permissions.Clear();
        Save();
        Console.WriteLine("Facebook: logged out");
    }

    public static void showFacebookShareDialog(Dictionary<string, object> parameters)
    {
        if (!sessionValid)
        {
            FacebookManager.ShareDialogFailed(new P31Error("No active Facebook session"));
            return;
        }
        // No dialog is shown: the share is recorded and succeeds at once, with a made-up post id
        // built from the user id and the dialog count.
        Record("share " + Utils.ToText(parameters));
        var result = new Dictionary<string, object>();
        result["postId"] = LocalUserId + "_" + Dialogs.Count;
        FacebookManager.ShareDialogSucceeded(result);
    }

    public static void showDialog(string dialogType, Dictionary<string, string> options)
    {
        // Only recorded; no dialog is shown and no FacebookManager event fires.
        Record(dialogType + " " + Utils.ToText(options));
    }

    public static void FailNextLogin()
    {
        failNextLogin = true;
    }

    public static void Reset()
    {
        sessionValid = false;
        failNextLogin = false;
        permissions.Clear();
        Dialogs.Clear();
        Facebook.instance.Clear();
        FacebookManager.Clear();
    }

    static void Grant(string[] granted)
    {
        foreach (string permission in granted)
            if (!permissions.Contains(permission))
                permissions.Add(permission);
    }

    static void Record(string dialog)
    {
        Dialogs.Add(dialog);
        Console.WriteLine("Facebook dialog: " + dialog);
    }
}

public class Facebook
{
    public static readonly Facebook instance = new Facebook();

    internal readonly Dictionary<string, long> scores = new Dictionary<string, long>();
    internal readonly List<string> likes = new List<string>();
    string askedPage;

    public string accessToken
    {
        // A fixed string while the session is valid, not a real access token.
        get { return FacebookAndroid.isSessionValid() ? "local-access-token" : null; }
    }

    public void extendAccessToken(string appId, string appSecret, Action<DateTime?> completionHandler)
    {
        // No request goes to Facebook: the handler runs at once, and appId and appSecret are
        // ignored.
        completionHandler(FacebookAndroid.isSessionValid() ? DateTime.Now.AddDays(60) : (DateTime?)null);
    }

    public void graphRequest(string graphPath, Action<string, object> completionHandler)
    {
        graphRequest(graphPath, HTTPVerb.GET, null, completionHandler);
    }

    public void graphRequest(string graphPath, HTTPVerb httpMethod, Action<string, object> completionHandler)
    {
        graphRequest(graphPath, httpMethod, null, completionHandler);
    }

    // Paths answered: me/scores, me/likes[/<page>] (GET, POST, DELETE) and <app>/scores[?limit=N] (GET, DELETE).
    public void graphRequest(string graphPath, HTTPVerb httpMethod, Dictionary<string, object> parameters, Action<string, object> completionHandler)
    {
        string error = null;
        object result = null;
        // Answered from local data at once, with no network call; the handler runs before
        // graphRequest returns.
        string[] parts = graphPath.Split('?')[0].Trim('/').Split('/');
        bool me = parts[0] == "me" || parts[0] == FacebookAndroid.LocalUserId;
        if (!FacebookAndroid.isSessionValid())
            error = "No active Facebook session";
        else if (parts.Length == 2 && parts[1] == "scores")
            result = Scores(me, graphPath, httpMethod, parameters, out error);
        else if (me && parts.Length >= 2 && parts[1] == "likes")
            result = Likes(parts.Length > 2 ? parts[2] : null, httpMethod);
        else
            error = "Unsupported Graph request: " + httpMethod + " " + graphPath;
        if (error == null && httpMethod != HTTPVerb.GET)
            FacebookAndroid.Save();
        Console.WriteLine("Facebook Graph: " + httpMethod + " " + graphPath + " -> " + (error ?? Utils.ToText(result)));
        completionHandler(error, result);
    }

    /// <summary>The user likes, in the Facebook app, the page the game last asked about; that page, or null if none.</summary>
    public string LikeAskedPage()
    {
        if (askedPage != null && !likes.Contains(askedPage))
        {
            likes.Add(askedPage);
            FacebookAndroid.Save();
            Console.WriteLine("Facebook: " + FacebookAndroid.LocalUserName + " likes page " + askedPage);
        }
        return askedPage;
    }

    internal void Clear()
    {
        scores.Clear();
        likes.Clear();
        askedPage = null;
    }

    object Scores(bool me, string graphPath, HTTPVerb httpMethod, Dictionary<string, object> parameters, out string error)
    {
        error = null;
        if (httpMethod == HTTPVerb.POST)
        {
            long score;
            if (!me || parameters == null || !parameters.ContainsKey("score") || !long.TryParse(parameters["score"].ToString(), out score))
            {
                error = "A score must be posted to me/scores";
                return null;
            }
            scores[FacebookAndroid.LocalUserId] = score;
            return true;
        }
        if (httpMethod == HTTPVerb.DELETE)
        {
            if (me)
                scores.Remove(FacebookAndroid.LocalUserId);
            else
                scores.Clear();
            return true;
        }
        int limit = int.MaxValue;
        int query = graphPath.IndexOf("?limit=");
        if (query >= 0)
            int.TryParse(graphPath.Substring(query + 7), out limit);
        var data = new List<object>();
        var ranked = new List<KeyValuePair<string, long>>(scores);
        ranked.Sort((a, b) => b.Value.CompareTo(a.Value));
        foreach (KeyValuePair<string, long> entry in ranked)
        {
            if (data.Count >= limit || (me && entry.Key != FacebookAndroid.LocalUserId))
                continue;
            var user = new Dictionary<string, object>();
            user["id"] = entry.Key;
            // Every row has the local player's name, whatever the id.
            user["name"] = FacebookAndroid.LocalUserName;
            var row = new Dictionary<string, object>();
            row["user"] = user;
            row["score"] = entry.Value;
            data.Add(row);
        }
        return Data(data);
    }

    object Likes(string page, HTTPVerb httpMethod)
    {
        if (httpMethod == HTTPVerb.GET && page != null)
            askedPage = page;
        if (httpMethod == HTTPVerb.POST && page != null && !likes.Contains(page))
            likes.Add(page);
        if (httpMethod == HTTPVerb.DELETE)
            likes.Remove(page);
        if (httpMethod != HTTPVerb.GET)
            return true;
        var data = new List<object>();
        foreach (string liked in likes)
        {
            if (page != null && liked != page)
                continue;
            var row = new Dictionary<string, object>();
            row["id"] = liked;
            data.Add(row);
        }
        return Data(data);
    }

    static Dictionary<string, object> Data(List<object> data)
    {
        var result = new Dictionary<string, object>();
        result["data"] = data;
        return result;
    }
}
