/*
 * Plays the game headless through GameSession scripts of frames, taps and key presses, then checks
 * what the ad and analytics code leaves behind: events recorded by FlurryAgent, lines in the
 * session log, shop and perk state, and StatisticsCollector screen times. The tests drive ad
 * availability by hand. AdColony.MakeVideoAvailable and FinishVideo stand for a video becoming
 * ready and then ending watched or unshown, and RevMob.MakeAdAvailable makes a full-screen ad
 * ready; without these calls no ad is available. Each test opens its own session in a using block.
 * It starts either at the menu or from a fresh session run for 600 frames, and sets an ad chance
 * to 1 where that path must be taken.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class AdsAnalyticsTests
{
    /// <summary>
    /// True when any recorded Flurry event has this key, whatever its parameters.
    /// </summary>
    static bool Logged(string eventId)
    {
        return FlurryAgent.Events.Any(e => e.Key == eventId);
    }

    [Fact]
    public void ARunsAnalyticsEventsAndTheGameOverAdPathAreSeenInTheOutput()
    {
        using (var game = GameSession.AtMenu())
        {
            GalvoTix.AdManager.gameOverAdChance = 1f;     // the game-over ad is asked for every time (not one in five)
            // These taps open the shop, try the magnet with too little stardust, decline the offer
            // and back out of the store, which gives the Store, Transaction_Failed and
            // You_Are_Poor_NO entries checked below.
            foreach (var name in new[] { "Shop Button", "magnet/Icon Part", "Button No", "Store/Group/Button Back" })
                SocialTests.TapWhenShown(game, name);
            // A run played to game over supplies the OneShot, Playing, KillCam and GameOver states
            // and the Dead event, and with the chance at 1 it asks for the game-over ad.
            SocialTests.PlayARunToGameOver(game);
            foreach (var name in new[] { "Button Main Menu", "Settings Button", "Tutorial Control", "Settings/Group/Button Back", "Play Button", "Play Icon" })
                SocialTests.TapWhenShown(game, name);     // a run with the tutorial back on
            // Thirty more frames in the tutorial run, then quit, before the events and log are
            // read.
            game.Run("frames 30", "quit");

            // Tutorial step events must carry the step they came from.
            Assert.Contains(FlurryAgent.Events, e => e.Key.StartsWith("Tutorial_Step_") && e.Value.ContainsKey("previousStep"));
            foreach (var state in new[] { "MainMenu", "Store", "OneShot", "Playing", "KillCam", "GameOver" })
                Assert.Contains("Flurry event (timed): " + state + " {previousState=", game.Log);
            Assert.Contains("Flurry event: Dead {killer=", game.Log);
            Assert.Contains("Flurry event: Transaction_Failed {name=magnet", game.Log);
            Assert.Contains("Flurry event: You_Are_Poor_NO", game.Log);
            Assert.True(Logged("Session Started") && Logged("Session_End"));
            // No ad network is present, so asking for the game-over ad must neither start a RevMob
            // session nor show anything.
            Assert.Contains("RevMob: session not started (no ad network)", game.Log);
            Assert.DoesNotContain("RevMob: showing", game.Log);
            Assert.DoesNotContain("LogManager", game.Log);   // the FPS/heap overlay ran every frame without an exception
            // avgFps is a string parameter, so NaN is checked as text.
            Assert.True(FlurryAgent.Events.Single(e => e.Key == "Session_End").Value["avgFps"] != "NaN");
            // Line endings are normalized so the check matches on any platform. The MainMenu timed
            // event must end on the line just before the Store event starts, and Store must name
            // MainMenu as its previous state.
            Assert.Contains("Flurry: end timed event MainMenu\nFlurry event (timed): Store {previousState=MainMenu}", game.Log.Replace("\r", ""));
        }
    }

    [Fact]
    public void TheFrameRateAndScreenTimesLeaveOutTimePaused()
    {
        using (var game = GameSession.AtMenu())
        {
            // Three frames with zero deltaTime come first; the average fps collected afterwards
            // must still be a number.
            Time.timeScale = 0f;                         // paused: frames without delta time
            game.Frames(3);
            Time.timeScale = 1f;
            game.Frames(40);
            GalvoTix.Log.CollectPerformanceInfo();       // the session's average fps
            Assert.NotEqual("NaN", FlurryAgent.Events.Last(e => e.Key == "Session_End").Value["avgFps"]);

            // 1 s running, 2 s paused, 1 s running (30 frames a second): 2 s stayed, 2 s delayed.
            StatisticsCollector.StartTimer("Pause,Resume");
            StatisticsCollector.StartTimer("Pause,Reset");
            StatisticsCollector.StartTimer("Pause,Stop");
            // Trace for Pause,Resume: 30 frames running give 1 s stayed, 60 paused frames give 2 s
            // delayed, and 30 more running frames give another 1 s stayed, so the totals are 2 s
            // and 2 s.
            game.Frames(30);
            foreach (var key in new[] { "Pause,Resume", "Pause,Reset", "Pause,Stop" })
                StatisticsCollector.PauseTimer(key, true);
            game.Frames(60);
            StatisticsCollector.PauseTimer("Pause,Resume", false);
            StatisticsCollector.PauseTimer("Pause,Reset", false);
            game.Frames(30);
            StatisticsCollector.StopTimer("Pause,Resume");
            // ResetTimer must record the same 2 s stayed and 2 s delayed as StopTimer does for the
            // same timeline.
            StatisticsCollector.ResetTimer("Pause,Reset");
            StatisticsCollector.StopTimer("Pause,Stop");   // stopped while still paused: 1 s stayed, 3 s delayed
            foreach (var (key, stay, delay) in new[] { ("Pause,Resume", 2f, 2f), ("Pause,Reset", 2f, 2f), ("Pause,Stop", 1f, 3f) })
            {
                // Fields 1 and 2 of the first ScreenTime entry hold the seconds stayed and
                // delayed, compared to two decimal places.
                string[] fields = StatisticsCollector.GetDataValue(key, StatisticsCollector.StatType.ScreenTime)[0].Split(',');
                Assert.Equal(stay, float.Parse(fields[1]), 2);
                Assert.Equal(delay, float.Parse(fields[2]), 2);
            }
        }
    }

    [Fact]
    public void ARewardedVideoMadeAvailableAndWatchedPaysForTheItemOnce()
    {
        using (var game = new GameSession())
        {
            // From a fresh session, 600 frames reach the menu, and Play leads to the screen where
            // the ouroburos icon is tapped.
            game.Run("frames 600", "tap Play Button", "frames 60");
            AdColony.MakeVideoAvailable("ADCOLONY_ZONE_ID");
            // With a video available and too little stardust, tapping the item brings the offer to
            // get the missing 750.
            game.Run("tap ouroburos/Icon Part", "frames 10");
            string offer = game.Show();
            Assert.Contains("Popup/MessageBox/Box/Title: Not enough stardust", offer);
            Assert.Contains("Popup/MessageBox/Box/Desc: You need 750 more stardust. Get some now?", offer);

            // Accepting starts the video and replaces the offer with a waiting popup.
            game.Run("tap Button Yes", "frames 10");
            Assert.Contains("AdColony: showing video in zone ADCOLONY_ZONE_ID", game.Log);
            Assert.Contains("Popup/MessageBox/Box/Title: Preparing your StarDusts", game.Show());

            // FinishVideo(true) is a video watched to the end: the missing stardust is granted,
            // the item is bought with it and the popup closes.
            AdColony.FinishVideo(true);
            game.Frames(30);
            Assert.True(GalvoTix.Shop.oneShotItems["ouroburos"].isBought);
            Assert.True(GalvoTix.Perk.Ouroburos.IsEnabled);
            Assert.Equal(0, GalvoTix.Score.AvaibleTotalResourcesActual);   // the price was granted and spent on the item
            Assert.Null(AdColony.OnVideoFinished);                          // the reward handler is gone: no second grant
            Assert.DoesNotContain("Popup/MessageBox", game.Show());
            // Parameters are strings, so the accepted flag is compared as "True".
            Assert.Contains(FlurryAgent.Events, e => e.Key == "Video_Offer" && e.Value["offeredFor"] == "StarDust" && e.Value["isAccepted"] == "True");
        }
    }

    [Fact]
    public void AVideoOfferDeclinedOrEndedUnshownHandsTheBackKeyBackToTheBoosts()
    {
        using (var game = GameSession.AtMenu())
        {
            AdColony.MakeVideoAvailable("ADCOLONY_ZONE_ID");
            // Declining the offer, then pressing Escape, must reach the main menu, so the declined
            // popup no longer holds the back key.
            game.Run("tap Play Button", "frames 60", "tap ouroburos/Icon Part", "frames 10", "tap Button No", "frames 10", "key Escape", "frames 60");
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);

            game.Run("tap Play Button", "frames 60", "tap ouroburos/Icon Part", "frames 10", "tap Button Yes", "frames 10");
            // FinishVideo(false) is a video that ended unshown. The waiting popup must close, the
            // handler must be cleared, nothing may be bought, and Escape must reach the menu
            // again.
            AdColony.FinishVideo(false);
            game.Frames(10);
            Assert.DoesNotContain("Popup/MessageBox", game.Show());
            Assert.Null(AdColony.OnVideoFinished);
            Assert.False(GalvoTix.Shop.oneShotItems["ouroburos"].isBought);
            game.Run("key Escape", "frames 60");
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);
        }
    }

    [Fact]
    public void AHeadStartVideoThatEndsUnshownResumesTheRunWithoutTheHeadStart()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun();
            AdColony.MakeVideoAvailable("ADCOLONY_ZONE_ID");
            // With the chance at 1 and a video available, the head-start offer is made for sure
            // and OfferHeadStart returns true.
            GalvoTix.AdManager.headStartAdChance = 1f;
            Assert.True(GalvoTix.AdManager.OfferHeadStart());
            game.Run("frames 10", "tap Button Yes", "frames 10");
            Assert.Contains("AdColony: showing video in zone ADCOLONY_ZONE_ID", game.Log);

            // The video ends unshown, so the run must go on unpaused without the head start.
            AdColony.FinishVideo(false);
            game.Frames(10);
            Assert.False(GalvoTix.Game.IsPaused);
            Assert.False(GalvoTix.Perk.HeadStart.IsActive);
            Assert.Null(AdColony.OnVideoFinished);
            Assert.DoesNotContain("Popup/MessageBox", game.Show());
        }
    }

    [Fact]
    public void WithNoAdAvailableTheOffersAndTheGameOverAdFallToTheirNoAdPaths()
    {
        using (var game = new GameSession())
        {
            // No video is made available here, yet the stardust offer is still shown.
            game.Run("frames 600", "tap Play Button", "frames 60", "tap ouroburos/Icon Part", "frames 10");
            string poor = game.Show();
            Assert.Contains("Popup/MessageBox/Box/Desc: You need 750 more stardust. Get some now?", poor);
            Assert.DoesNotContain("Preparing", poor);
            Assert.False(GalvoTix.Shop.oneShotItems["ouroburos"].isBought);
            game.Run("tap Button No", "frames 10", "tap Play Icon", "frames 60");

            // Without a video there is no head-start offer, and the run is not paused for one.
            Assert.False(GalvoTix.AdManager.OfferHeadStart());
            Assert.False(GalvoTix.Game.IsPaused);
            GalvoTix.AdManager.gameOverAdChance = 1f;
            // Even with the game-over ad chance at 1, none of the three networks shows anything
            // while no ad is available.
            GalvoTix.AdManager.ShowFullScreen(null);
            Assert.DoesNotContain("RevMob: showing", game.Log);
            Assert.DoesNotContain("AdColony: showing", game.Log);
            Assert.DoesNotContain("ApplifierImpact: showing", game.Log);

            RevMobSDK.RevMob.MakeAdAvailable();          // once there is an ad, the same call shows it
            GalvoTix.AdManager.ShowFullScreen(null);
            Assert.Contains("RevMob: showing", game.Log);
        }
    }

    [Fact]
    public void TheBetaExpiryCheckCannotReachItsServerSoItRefusesAndTheGameQuits()
    {
        using (var game = new GameSession())
        {
            game.Frames(600);
            SecurePlayerPrefs.SetString("activatedOn", DateTime.Now.AddDays(-2).ToString("D"));  // activated two days ago
            game.Frames(10);
            // A new collector runs the expiry check for the activation date set above; the check
            // cannot reach its server.
            var collector = new GameObject("Statistics Collector").AddComponent<StatisticsCollector>();
            collector.CheckForExpireDate();
            game.Frames(30);

            string refusal = game.Show();
            Assert.Contains("Popup/MessageBox/Box/Title: We are Sorry :(", refusal);
            Assert.DoesNotContain("Information", refusal);
            // The refusal popup alone does not quit; only tapping OK requests the quit.
            Assert.False(EngineLoop.QuitRequested);
            game.Run("tap Button OK");
            Assert.True(EngineLoop.QuitRequested);
        }
    }
}
