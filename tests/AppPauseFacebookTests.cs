/*
 * Drives the player through typed commands to check three flows. A Facebook page like made while
 * the app is away credits the store's resource total once. Leaving mid-run lands in the pause
 * menu. After a quit and restart on the same data folder, the leaderboard lists the local user
 * with the best score from the earlier run.
 */
using Xunit;

public class AppPauseFacebookTests
{
    /// <summary>
    /// This is the start of the store's resource counter line in the show output; the test appends
    /// the expected total padded to six digits.
    /// </summary>
    const string Stardust = "Store/TopCenter/Resource/control_text: ×";

    [Fact]
    public void LikingThePageWhileAwayFromTheStoreDepositsTheFacebookItemsStardustOnce()
    {
        using (var game = GameSession.AtMenu())
        {
            SocialTests.OpenSocialGroup(game);
            game.Run("tap Facebook Button", "frames 30", "tap Shop Button", "frames 60", "tap + Button", "frames 60");
            game.Run("tap Facebook", "frames 60");      // signed in: asks about the like, finds none
            // The total is read after the first Facebook tap, so nothing that tap credits is
            // counted in before.
            int before = GalvoTix.Score.AvaibleTotalResourcesActual;

            Assert.DoesNotContain("error:", game.Run("leave", "like", "return", "frames 60"));
            Assert.Equal(before + 500, GalvoTix.Score.AvaibleTotalResourcesActual);
            // The "000000" format pads to six digits: if before is 1200, the line must contain
            // this prefix followed by 001700.
            Assert.Contains(Stardust + (before + 500).ToString("000000"), game.Show());
            // A second Facebook tap after the reward must leave the total unchanged at before +
            // 500.
            game.Run("tap Facebook", "frames 60");
            Assert.Equal(before + 500, GalvoTix.Score.AvaibleTotalResourcesActual);
        }
    }

    [Fact]
    public void LeavingTheAppDuringARunShowsThePauseMenu()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun();
            game.Run("leave", "return", "frames 30");
            Assert.Equal(GalvoTix.States.Paused, GalvoTix.instance.CurrentState);
            Assert.Contains("Pause Menu/Group/Button Resume/control_text: Resume", game.Show());
        }
    }

    [Fact]
    public void TheLeaderboardAfterANewStartShowsThePlayersBestScore()
    {
        using (var game = GameSession.AtMenu())
        {
            SocialTests.OpenSocialGroup(game);
            game.Run("tap Facebook Button", "frames 30");
            SocialTests.PlayARunToGameOver(game);
            int best = (int)GalvoTix.Score.HighScore;
            SocialTests.TapWhenShown(game, "Button Main Menu");

            // Restart waits for queued saves, quits and starts a session on the same data folder,
            // so the best score must come back from storage.
            using (var again = GameSession.AtMenu(game.Restart()))
            {
                SocialTests.TapWhenShown(again, "LeaderBoard Button");
                again.Frames(30);
                string row = "Leaderboard/Group/UIList/Mover/" + FacebookAndroid.LocalUserId + "/";
                string screen = again.Show();
                Assert.Contains(row + "Name: " + FacebookAndroid.LocalUserName, screen);
                Assert.Contains(row + "Score: " + best, screen);
            }
        }
    }
}
