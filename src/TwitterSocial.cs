/*
 * Wraps the Twitter Android plugin. Awake initializes it and subscribes to its login success and
 * failure events, which keep a local logged-in flag. Posting a score while logged out stores the
 * score and a pending action, then starts login, and the success handler replays the post.
 */
using UnityEngine;

/// <summary>
/// Handling twitter API
/// </summary>
public class TwitterSocial : MonoBehaviour
{
    private enum Actions
    {
        none,
        postScore
    }

    private bool _isLoggedInLocal;
    private Actions _nextAction;
    private int _tempScore;
    private string _consumerKey;
    private string _consumerSecret;

    /// <summary>
    /// If we want to remember login state between sessions
    /// </summary>
    public bool IsLoggedInLocal
    {
        get { return _isLoggedInLocal; }
        set { _isLoggedInLocal = value; }
    }

    /// <summary>
    /// Asks the plugin directly, while IsLoggedInLocal only follows the login events and Logout.
    /// </summary>
    public bool isLoggedIn
    {
        get { return TwitterAndroid.isLoggedIn(); }
    }

    void Awake()
    {
        // Initialize the Twitter with your credentials. This can be found at: dev.twitter.com
        _consumerKey = "YOUR_CONSUMER_KEY";
        _consumerSecret = "YOUR_CONSUMER_SECRET";
        
        TwitterAndroid.init(_consumerKey, _consumerSecret);
        TwitterManager.loginSucceededEvent += LoginSuccess;
        TwitterManager.loginFailedEvent += LoginFailed;
    }

    public void Login()
    {
        if (!TwitterAndroid.isLoggedIn())
            TwitterAndroid.showLoginDialog();
    }


    public void Logout()
    {
        _isLoggedInLocal = false;
        TwitterAndroid.logout();
    }

    void LoginFailed(string result)
    {
        _isLoggedInLocal = false;
    }

    void LoginSuccess(string result)
    {
        _isLoggedInLocal = true;
        // If login failed earlier, the pending action stays set and runs after the next successful
        // login.
        if (_nextAction != Actions.none)
            OnNextAction();
    }

    private void OnNextAction()
    {
        if (_nextAction == Actions.postScore)
            PostScoreToTwitter(_tempScore);
        
        // Cleared after running, so a later login does not post the same score again.
        _nextAction = Actions.none;
    }

    public void PostScoreToTwitter(int score)
    {
        if (!isLoggedIn)
        {
            // Only one score is kept, so a second call before login finishes overwrites the first.
            _tempScore = score;
            _nextAction = Actions.postScore;
            Login();

            return;
        }

        // send a post to twitter
        TwitterAndroid.postStatusUpdate("I have just Scored " + score + "!");
    }
}
