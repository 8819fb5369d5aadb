/*
 * Tests sign-in, leaderboard, sharing and rating flows for Facebook, Twitter and Google Play
 * Games. They inspect what the `FacebookAndroid`, `TwitterAndroid` and `AndroidClient` classes
 * recorded (dialogs, posts, unlocked achievements, the local user) together with the game's own
 * state. The internal helpers open the social group, wait for controls to appear and play a full
 * run to game over; they are internal so other test classes can reuse them. Saves are written on
 * worker threads, so tests poll frame by frame with `WaitAFrame` before quitting or restarting.
 */
using System.Collections.Generic;
using GooglePlayGames.Android;
using UnityEngine;
using Xunit;

public class SocialTests
{
    /// <summary>Opens the main menu's social group (it opens by itself a quarter of the time).</summary>
    internal static void OpenSocialGroup(GameSession game)
    {
        // The group is tapped only when its toggle's state is not already "Open", so it ends up
        // open in either case.
        if (GameObject.Find("Social Button").GetComponent<UIStateToggleBtn>().StateName != "Open")
            game.Run("tap Social Button", "frames 30");
    }

    /// <summary>Taps the control once it is shown (after the loading curtain, transitions and saves), then runs 30 frames.</summary>
    internal static void TapWhenShown(GameSession game, string name)
    {
        for (int i = 0; i < 600 && GalvoTix.instance.IsLoading; i++)
            WaitAFrame(game);                            // the loading curtain first
        // A tap whose output contains "error:" is retried up to 60 times, 10 frames apart, until
        // the control can be tapped.
        for (int i = 0; i < 60 && game.Run("tap " + name).Contains("error:"); i++)
            for (int f = 0; f < 10; f++)
                WaitAFrame(game);
        // The 30 frames after a successful tap must also run without errors.
        Assert.DoesNotContain("error:", game.Run("frames 30"));
    }

    /// <summary>A run played to its end: the first-run tutorial turned off in Settings, Play, some seconds of flight,
    /// then a planet put in the comet's path until it hits one; the game-over screen then counts up.</summary>
    internal static void PlayARunToGameOver(GameSession game)
    {
        game.StartRun(120);
        // At most 100 rounds of 30 frames each; the loop stops once GameOver is reached.
        for (int i = 0; i < 100 && GalvoTix.instance.CurrentState != GalvoTix.States.GameOver; i++)
        {
            if (GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
                GalvoTix.Pool.GetObjectForName("Classic.Generic0", false, OuterComet.transformInstance.position
                    + OuterComet.rigidBodyInstance.velocity.normalized * 2.5f, Quaternion.identity, null);
            // The achievements screen holds the game until "Next" is tapped; in any other state,
            // frames simply run.
            game.Run(GalvoTix.instance.CurrentState == GalvoTix.States.Achivements ? "tap Button Next" : "frames 30");
        }
        Assert.Equal(GalvoTix.States.GameOver, GalvoTix.instance.CurrentState);
        // These frames give the game-over screen time to count up.
        game.Frames(150);
    }

    /// <summary>One frame, after giving the save jobs' worker threads a moment.</summary>
    static void WaitAFrame(GameSession game)
    {
        // The short sleep lets save threads make progress between frames.
        System.Threading.Thread.Sleep(5);
        game.Frames(1);
    }

    [Fact]
    public void SignsInToFacebookTwitterAndGooglePlayFromTheMenuAndKeepsItSaved()
    {
        using (var game = GameSession.AtMenu())
        {
            OpenSocialGroup(game);
            game.Run("tap Facebook Button", "frames 30", "tap Twitter Button", "frames 30");
            // The second tap signs Play Games back in, so all three services end up signed in.
            game.Run("tap G+ Button", "frames 30");          // signed in at start: signs out
            Assert.Contains("Play Games: signed out", game.Log);
            game.Run("tap G+ Button", "frames 60");

            Assert.True(GalvoTix.Social.FacebookHelper.isLoggedIn && GalvoTix.Social.TwitterHelper.isLoggedIn && GalvoTix.Social.GoogleHelper.isAuthenticated);
            foreach (var objective in new[] { "connectFacebook", "connectTwitter", "connectGoogle" })
            {
                Assert.True(GalvoTix.Objectives.IsObjectiveCompleted(objective, 0), objective);
                // Each connect objective also unlocks its Play Games achievement, with the id
                // "ACHIEVEMENT_ID_" + objective + index 0.
                Assert.Contains("ACHIEVEMENT_ID_" + objective + "0", AndroidClient.UnlockedAchievements);
            }
            // The resource counter is printed with "×" and six zero-padded digits.
            Assert.Contains("Main Menu/TopCenter/Resource/control_text: ×001500", game.Show());
            // Up to 400 frames are polled until no save thread is running; restarting earlier
            // could lose the sign-in flags.
            for (int i = 0; i < 400 && GalvoTix.ThreadManager.IsAnyThreadRunning(); i++)
                WaitAFrame(game);                        // the saves are written once their worker threads finish

            using (var again = GameSession.AtMenu(game.Restart()))
            {
                // `IsLoggedInLocal` reads the saved sign-in state in the new session.
                Assert.True(GalvoTix.Social.FacebookHelper.IsLoggedInLocal);
                Assert.True(GalvoTix.Social.TwitterHelper.IsLoggedInLocal);
                Assert.True(GalvoTix.Social.GoogleHelper.IsLoggedInLocal);
            }
        }
    }

    [Fact]
    public void LeaderboardAfterARunShowsThePlayersScoreInARow()
    {
        using (var game = GameSession.AtMenu())
        {
            OpenSocialGroup(game);
            game.Run("tap Facebook Button", "frames 30");
            PlayARunToGameOver(game);
            double best = GalvoTix.Score.HighScore;
            Assert.True(best > 0);
            TapWhenShown(game, "Button Main Menu");
            TapWhenShown(game, "LeaderBoard Button");
            game.Frames(30);

            Assert.Equal(GalvoTix.States.LeaderBoard, GalvoTix.instance.CurrentState);
            // Leaderboard rows are named by user id under the list's Mover, so the player's row is
            // found by the local Facebook id.
            string row = "Leaderboard/Group/UIList/Mover/" + FacebookAndroid.LocalUserId + "/";
            string screen = game.Show();
            Assert.Contains(row + "Name: " + FacebookAndroid.LocalUserName, screen);
            Assert.Equal(best.ToString(), RowText(FacebookAndroid.LocalUserId, "Score"));   // the high score itself, over the whole points posted
            Assert.Contains(row + "Picture Box/Rank: 1", screen);
            Assert.DoesNotContain("Popup/MessageBox/Box/Title", screen);
        }
    }

    [Fact]
    public void GameOverSharesTheScoreOnFacebookAndTwitter()
    {
        using (var game = GameSession.AtMenu())
        {
            PlayARunToGameOver(game);
            int score = GalvoTix.Score.ActualScoreRounded;
            game.Run("tap Facebook", "frames 30", "tap Twitter", "frames 30");

            // The Facebook share text formats the score with the "n0" format, while the tweet uses
            // it unformatted; for example, 12345 becomes "12,345" in an en-US culture but "12345"
            // in the tweet.
            Assert.Contains(FacebookAndroid.Dialogs, d => d.StartsWith("share ") && d.Contains("Beat my score of " + score.ToString("n0") + " pts"));
            Assert.Equal(new[] { "I have just Scored " + score + "!" }, TwitterAndroid.Posts);
            Assert.DoesNotContain("Popup/MessageBox/Box/Title", game.Show());
        }
    }

    [Fact]
    public void FailedSignInsShowTheFailureDialogAndCompleteNothing()
    {
        using (var game = GameSession.AtMenu())
        {
            OpenSocialGroup(game);
            game.Run("tap G+ Button", "frames 30");          // sign out of the start-up sign-in
            // Each call fails only the next sign-in of its service; the taps below use them up one
            // each.
            FacebookAndroid.FailNextLogin();
            TwitterAndroid.FailNextLogin();
            GooglePlayGames.PlayGamesPlatform.FailNextLogin();
            foreach (var button in new[] { "Facebook Button", "Twitter Button", "G+ Button" })
            {
                game.Run("tap " + button, "frames 30");
                // Every failed sign-in shows the same "Connection failed" dialog, which "OK" must
                // close before the next button is tried.
                Assert.Contains("Popup/MessageBox/Box/Title: Connection failed", game.Show());
                game.Run("tap Button OK", "frames 30");
                Assert.DoesNotContain("Popup/MessageBox/Box/Title", game.Show());
            }
            Assert.False(GalvoTix.Social.FacebookHelper.IsLoggedInLocal || GalvoTix.Social.TwitterHelper.IsLoggedInLocal || GalvoTix.Social.GoogleHelper.IsLoggedInLocal);
            Assert.False(GalvoTix.Objectives.IsObjectiveCompleted("connectFacebook", 0));
            Assert.False(GalvoTix.Objectives.IsObjectiveCompleted("connectTwitter", 0));
            Assert.False(GalvoTix.Objectives.IsObjectiveCompleted("connectGoogle", 0));
        }
    }

    [Fact]
    public void RatingFromTheRateUsDialogOpensTheStorePageAndIsRemembered()
    {
        using (var game = GameSession.AtMenu())
        {
            GalvoTix.Game.isVirgin = false;              // a returning player: the dialog may come on the way to a run
            game.Run("tap Play Button", "frames 60");
            // Up to 20 round trips between the menu and the start of a run, until the rate-us
            // popup appears.
            for (int i = 0; i < 20 && !GalvoTix.GUI.PopUp.IsShown; i++)
                game.Run("tap Back Icon", "frames 60", "tap Play Button", "frames 60");
            Assert.Contains("Popup/MessageBox/Box/Title: Enjoying the game?", game.Show());
            game.Run("tap Button Yes", "frames 30");
            Assert.Contains("OpenURL: market://details?id=", game.Log);
            game.Run("tap Back Icon", "frames 60", "tap Exit Button", "frames 30", "tap Button Yes");  // quits once all is saved
            // Up to 200 frames are polled for the quit request, because the quit waits for the
            // saves.
            for (int i = 0; i < 200 && !EngineLoop.QuitRequested; i++)
                WaitAFrame(game);                        // the saving runs on worker threads
            Assert.True(EngineLoop.QuitRequested);

            using (var again = GameSession.AtMenu(game.Restart()))
            {
                Assert.True(GalvoTix.Social.isAppRated);
            }
        }
    }

    /// <summary>
    /// Builds one entry of a Graph scores answer: a "user" dictionary with id and name, plus the
    /// score.
    /// </summary>
    static Dictionary<string, object> ScoreRow(string id, string name, object score)
    {
        return new Dictionary<string, object>
        {
            { "user", new Dictionary<string, object> { { "id", id }, { "name", name } } },
            { "score", score },
        };
    }

    [Fact]
    public void LeaderboardRowsFromAGraphAnswerAreRankedWithThePlayersRowAdded()
    {
        using (var game = GameSession.AtMenu())
        {
            OpenSocialGroup(game);
            game.Run("tap Facebook Button", "frames 30");
            // The state is set directly; the first opening of the leaderboard loads it, and "Back"
            // leaves it again.
            GalvoTix.instance.CurrentState = GalvoTix.States.LeaderBoard;   // what the menu's button does
            game.Frames(60);
            game.Run("tap Button Back", "frames 60");

            // Ten friends, unordered, all above the player (who is not in the answer): the player's row, with the
            // high score, comes last, past the ten ranks the panel numbers.
            var data = new List<object>();
            for (int i = 1; i <= 10; i++)
                data.Add(ScoreRow("friend" + i, "Friend " + i, (i * 7 % 10 + 1) * 1000));
            GalvoTix.Score.HighScore = 523.6f;
            // The answer goes straight to the leaderboard callback, with a null error.
            GalvoTix.Social.FacebookHelper.OnLeaderboardComplete(null, new Dictionary<string, object> { { "data", data } });
            game.Frames(10);
            GalvoTix.instance.CurrentState = GalvoTix.States.LeaderBoard;   // reopened within 5 minutes: no download
            game.Frames(60);

            // Rows scrolled out of view are inactive, so they are read from the list itself.
            int[] byRank = { 7, 4, 1, 8, 5, 2, 9, 6, 3, 10 };               // friend i scored (7i % 10 + 1) * 1000
            for (int rank = 1; rank <= 10; rank++)
            {
                string friend = "friend" + byRank[rank - 1];
                Assert.Equal(rank.ToString(), RowText(friend, "Picture Box/Rank"));
                Assert.Equal("Friend " + byRank[rank - 1], RowText(friend, "Name"));
                Assert.Equal(((11 - rank) * 1000).ToString(), RowText(friend, "Score"));
            }
            // A row ranked beyond the tenth shows "10+" instead of a number.
            Assert.Equal("10+", RowText(FacebookAndroid.LocalUserId, "Picture Box/Rank"));
            Assert.Equal(FacebookAndroid.LocalUserName, RowText(FacebookAndroid.LocalUserId, "Name"));
            // The player's score keeps its fraction here, unlike the truncated high score in the
            // stats panel.
            Assert.Equal("523.6", RowText(FacebookAndroid.LocalUserId, "Score"));
            // An invite row named "Invite 11" follows the eleven score rows.
            Assert.Equal("Invite friends", RowText("Invite 11", "Name"));
            // The top row, friend 7, is in view, so `Show()` prints it as well.
            Assert.Contains("Leaderboard/Group/UIList/Mover/friend7/Name: Friend 7", game.Show());
        }
    }

    static string RowText(string row, string path)
    {
        // The Mover is looked up by its full path; `Transform.Find` under it then reaches rows
        // even while they are inactive.
        var mover = GameObject.Find("[]UI Camera/Panel Manager/Leaderboard/Group/UIList/Mover").transform;
        return mover.Find(row + "/" + path).GetComponent<SpriteText>().Text;
    }

    [Fact]
    public void SaveScorePostsTheBestOfTheStoredAndTheNewScore()
    {
        using (var game = GameSession.AtMenu())
        {
            OpenSocialGroup(game);
            game.Run("tap Facebook Button", "frames 30");
            var facebook = GalvoTix.Social.FacebookHelper;
            // A score of 5000 is stored directly through the Graph API before the helper reads it
            // back.
            Facebook.instance.graphRequest("me/scores", Prime31.HTTPVerb.POST, new Dictionary<string, object> { { "score", "5000" } }, (e, r) => { });
            facebook.GetMyInfo();                        // the stored score is read back: 5000

            // 120 is below the stored 5000, so 5000 stays; the later 9000 is higher and replaces
            // it.
            facebook.SaveScore(120);
            Assert.Equal("5000", StoredScore());
            facebook.SaveScore(9000);
            Assert.Equal("9000", StoredScore());

        }
    }

    [Fact]
    public void ScoresPostedWhileSignedOutGoOutOnceSignedInAndTheLeaderboardLoads()
    {
        using (var game = GameSession.AtMenu())
        {
            var facebook = GalvoTix.Social.FacebookHelper;
            facebook.SaveScore(700);                     // signs in, then posts the score asked for
            Assert.Equal("700", StoredScore());

            facebook.Logout();
            facebook.PostScoreToWall(300);               // signs in, then shares this score, not the stored best
            Assert.Contains(FacebookAndroid.Dialogs, d => d.StartsWith("share ") && d.Contains("Beat my score of 300 pts"));

            facebook.GetLeaderBoard();
            // With no friends' scores stored, the leaderboard's user list holds only the local
            // user.
            Assert.Equal(new[] { FacebookAndroid.LocalUserId }, facebook.userListIds);
        }
    }

    static string StoredScore()
    {
        string score = null;
        // The result is read inside the callback, so the returned value is set only if the
        // callback has run before `graphRequest` returns; otherwise the method returns null.
        Facebook.instance.graphRequest("me/scores", Prime31.HTTPVerb.GET, (error, result) =>
        {
            var data = (IList<object>)((IDictionary<string, object>)result)["data"];
            score = ((IDictionary<string, object>)data[0])["score"].ToString();
        });
        return score;
    }

    [Fact]
    public void ATwitterPostMadeWhileSignedOutWaitsForTheNextSignInAndGoesOutOnce()
    {
        using (var game = GameSession.AtMenu())
        {
            var twitter = GalvoTix.Social.TwitterHelper;
            TwitterAndroid.FailNextLogin();
            // The first sign-in fails, so the 700 post is held: nothing goes out, and the user
            // stays signed out.
            twitter.PostScoreToTwitter(700);
            Assert.Empty(TwitterAndroid.Posts);
            Assert.False(twitter.IsLoggedInLocal);

            // The next successful sign-in sends the held post.
            twitter.Login();
            Assert.Equal(new[] { "I have just Scored 700!" }, TwitterAndroid.Posts);

            // Signing out and in again leaves exactly one post, so the held post is cleared once
            // it has been sent.
            twitter.Logout();
            twitter.Login();
            Assert.Single(TwitterAndroid.Posts);
        }
    }
}
