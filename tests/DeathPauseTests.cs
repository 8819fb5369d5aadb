/*
 * Plays runs into planets placed by the pool and follows the state machine. The paths run from
 * Playing through KillCam (and Achivements when something was completed) to GameOver. From there
 * they go to restart, quick restart or the main menu. They also cover what perks, leaving the app,
 * pausing and the countdown do to those paths. Each test waits on GalvoTix.instance.CurrentState
 * or the log's "State {previousState=...}" entries rather than on fixed times.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Death, kill-cam, achievements screen, game over, restart and back to the menu; pause, countdown and resume.</summary>
public class DeathPauseTests
{
    /// <summary>Puts a generic planet of the theme right in the comet's path.</summary>
    static void PlanetAhead()
    {
        // The velocity is normalized, so the planet lands 2.5 units ahead whatever the comet's
        // speed.
        var ahead = OuterComet.transformInstance.position + OuterComet.rigidBodyInstance.velocity.normalized * 2.5f;
        Assert.NotNull(GalvoTix.Pool.GetObjectForName("Classic.Generic0", false, ahead, Quaternion.identity, null));
    }

    static string Line(string shown, string path)
    {
        // Returns the first show line whose path is followed by ": ", or null when none matches.
        // Lines keep a trailing '\r' if the output used CRLF, so callers trim it.
        return shown.Split('\n').FirstOrDefault(l => l.Contains(path + ": "));
    }

    [Fact]
    public void PlayIntoAPlanetReadsGameOverRestartsThenGoesBackToTheMenuAndTheHighScoreStays()
    {
        // Both values are kept outside the first session so the second session, on the same data
        // folder, can check what was stored.
        string dataDir;
        float best;
        using (var game = new GameSession())
        {
            dataDir = game.DataDir;
            // This is typed in full rather than via AtMenu/StartRun: it leaves Settings with
            // Escape instead of Button Back.
            game.Run("frames 600", "tap Settings Button", "frames 30", "tap Tutorial Control", "frames 10", "key Escape", "frames 60",
                "tap Play Button", "frames 60", "tap Play Icon");
            // Polls 30 frames at a time, at most 100 times (3000 frames). It stops as soon as
            // GameOver is reached; no planet is placed for this first death.
            for (int i = 0; i < 100 && GalvoTix.instance.CurrentState != GalvoTix.States.GameOver; i++)
                game.Run("frames 30");
            Assert.Contains("Dead {killer=", game.Log);
            Assert.Contains("KillCam {previousState=Playing}", game.Log);
            game.Frames(90);
            var shown = game.Show();
            Assert.Contains("Game Over/Group/Title: Game Over", shown);
            // The "##,#" format groups thousands: 12345 shows as "12,345" under a culture whose
            // group separator is a comma.
            Assert.EndsWith(": " + GalvoTix.Score.ActualScoreRounded.ToString("##,#"), Line(shown, "Game Over/Group/Score/Box/control_text").TrimEnd('\r'));
            // The "#" format drops the fraction with rounding, e.g. 57.6 gives "58".
            Assert.EndsWith(": " + GalvoTix.Score.TotalDistance.ToString("#"), Line(shown, "Game Over/Group/Distance/Box/control_text").TrimEnd('\r'));
            Assert.True(GalvoTix.Score.TotalDistance > 10f);
            // On a fresh data folder the first score is also the high score, so the HiScore toggle
            // state is shown.
            Assert.Equal(GalvoTix.Score.ActualScore, GalvoTix.Score.HighScore);
            Assert.Equal("HiScore", GalvoTix.GUI.PanelManager.GetPanel((int)UIPanelManager.PanelName.GameOver).transform.FindChild("Group/Score/HiScore").GetComponent<UIStateToggleBtn>().StateName);
            Assert.Equal(1, GalvoTix.Objectives.DeathCount);

            // Restart must put the game back in OneShot with the distance zeroed. Play Icon is
            // then needed to reach Playing.
            game.Run("tap Button Restart", "frames 200");
            Assert.Equal(GalvoTix.States.OneShot, GalvoTix.instance.CurrentState);
            Assert.Equal(0f, GalvoTix.Score.TotalDistance);
            game.Run("tap Play Icon", "frames 30");
            Assert.Equal(GalvoTix.States.Playing, GalvoTix.instance.CurrentState);
            PlanetAhead();
            Assert.True(game.FramesUntil(GalvoTix.States.GameOver, 600));
            best = GalvoTix.Score.HighScore;

            game.Run("frames 60", "tap Button Main Menu", "frames 200");
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);
            Assert.Contains("Main Menu/TopCenter/Resource/control_text: ×", game.Show());
        }
        using (var game = new GameSession(dataDir))
        {
            game.Run("frames 600", "tap Stats Button", "frames 60");
            // Precision 0 compares the two values rounded to whole numbers.
            Assert.Equal(best, GalvoTix.Score.HighScore, 0);
            // The "N0" format gives group separators and no decimals, matching the Stats row.
            Assert.Contains("Stats/Group/UIList/Mover/hiScore/control_text: " + best.ToString("N0"), game.Show());
        }
    }

    [Fact]
    public void AnAchievementCompletedInTheRunShowsTheAchievementsScreenBeforeGameOver()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun();
            // Completing the achievement just before dying makes the death path stop at the
            // Achivements screen before GameOver.
            GalvoTix.Objectives.TryCompleteObjective("explorer", 20000f, ObjectivesManager.ObjectiveType.Achievement);
            PlanetAhead();
            Assert.True(game.FramesUntil(GalvoTix.States.KillCam, 100));
            Assert.True(game.FramesUntil(GalvoTix.States.Achivements, 600));
            game.Frames(120);
            Assert.Contains("Achievements/Group/UIList/Mover/explorer0/Desc Part/Title: Explorer I", game.Show());

            game.Run("tap Button Next", "frames 60");
            Assert.Equal(GalvoTix.States.GameOver, GalvoTix.instance.CurrentState);
            // After Next the pending achievements list is empty, so the screen is not shown again
            // for this death.
            Assert.Empty(GalvoTix.Objectives.achievements);
            Assert.Contains("Game Over/Group/Title: Game Over", game.Show());
        }
    }

    [Fact]
    public void ThickGlacierOuroburosAndInvulnerabilityKeepTheCometAliveUntilTheyAreUsedUp()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun();
            // The level is set before ActivatePerk is called.
            GalvoTix.Perk.ThickGlacier.Level = 1;
            GalvoTix.Perk.ThickGlacier.ActivatePerk();
            PlanetAhead();
            // No KillCam within 40 frames while ThickGlacier is active. It is deactivated so the
            // next planet tests Ouroburos alone.
            Assert.False(game.FramesUntil(GalvoTix.States.KillCam, 40));
            GalvoTix.Perk.ThickGlacier.DeactivatePerk();

            GalvoTix.Perk.Ouroburos.IsEnabled = true;
            PlanetAhead();
            // With Ouroburos enabled, the hit enters the Ouroburos state and returns to Playing.
            // The perk is then spent: IsEnabled is false.
            Assert.True(game.FramesUntil(GalvoTix.States.Ouroburos, 40));
            Assert.True(game.FramesUntil(GalvoTix.States.Playing, 300));
            Assert.False(GalvoTix.Perk.Ouroburos.IsEnabled);

            // The revive leaves the comet invulnerable for 3 s.
            Assert.True(GalvoTix.Perk.Invulnurability.IsActive);
            PlanetAhead();
            Assert.False(game.FramesUntil(GalvoTix.States.KillCam, 40));
            // Neither the glacier nor the revive counted a death.
            Assert.Equal(0, GalvoTix.Objectives.DeathCount);
            // Steps one frame at a time, up to 150 frames, until the invulnerability ends, so the
            // next planet meets an unprotected comet.
            for (int i = 0; i < 150 && GalvoTix.Perk.Invulnurability.IsActive; i++)
                game.Frames(1);

            PlanetAhead();
            Assert.True(game.FramesUntil(GalvoTix.States.KillCam, 40));
            Assert.Equal(1, GalvoTix.Objectives.DeathCount);
            // A real death switches the comet off and leaves a "shatterObject". The quick restart
            // test checks that both are undone.
            Assert.False(OuterComet.gameObjectInstance.activeSelf);
            Assert.NotNull(GameObject.Find("shatterObject"));
        }
    }

    [Fact]
    public void SkipEndsTheKillCamAndQuickRestartResetsTheRun()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun();
            game.Frames(150);
            PlanetAhead();
            Assert.True(game.FramesUntil(GalvoTix.States.KillCam, 40));
            // A new high score hides the quick restart: the game over screen is shown.
            Assert.Contains("error: no active UI control 'Button Quick Restart'", game.Run("frames 10", "tap Button Quick Restart"));
            // Skip ends the kill cam within 2 frames, straight into GameOver.
            game.Run("tap Button Skip", "frames 2");
            Assert.Equal(GalvoTix.States.GameOver, GalvoTix.instance.CurrentState);
            game.Run("frames 60", "tap Button Restart", "frames 150", "tap Play Icon", "frames 30");

            PlanetAhead();
            Assert.True(game.FramesUntil(GalvoTix.States.KillCam, 40));
            // The score is positive here, so the reset to 0 after Quick Restart is observable.
            Assert.True(GalvoTix.Score.ActualScore > 0f);
            game.Run("frames 10", "tap Button Quick Restart", "frames 150");

            Assert.Equal(GalvoTix.States.OneShot, GalvoTix.instance.CurrentState);
            Assert.Equal(0f, GalvoTix.Score.ActualScore);
            Assert.Equal(0f, GalvoTix.Score.TotalDistance);
            Assert.Equal(0, GalvoTix.Score.InGameResourcesActual);
            // Quick restart must restore normal time, clear the pause flag, bring the comet back
            // and remove the shatter pieces, while keeping HighScore.
            Assert.Equal(1f, Time.timeScale);
            Assert.False(GalvoTix.Game.IsPaused);
            Assert.True(OuterComet.gameObjectInstance.activeInHierarchy);
            Assert.Null(GameObject.Find("shatterObject"));
            Assert.True(GalvoTix.Score.HighScore > 0f);
            game.Run("tap Play Icon", "frames 30");
            Assert.Equal(GalvoTix.States.Playing, GalvoTix.instance.CurrentState);
        }
    }

    [Fact]
    public void LeavingTheAppDuringTheKillCamKeepsItAndADoubleTapOnRestartRestartsOnce()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun();
            PlanetAhead();
            Assert.True(game.FramesUntil(GalvoTix.States.KillCam, 40));
            // Leaving and returning during the kill cam must not switch to Paused; the kill cam
            // still runs on to GameOver.
            game.Run("leave", "return", "frames 1");
            Assert.Equal(GalvoTix.States.KillCam, GalvoTix.instance.CurrentState);
            Assert.True(game.FramesUntil(GalvoTix.States.GameOver, 600));

            // Both taps run with no frame between them. The log must then hold no Restarting entry
            // whose previous state was Restarting, meaning the second tap did not start another
            // restart.
            game.Run("frames 60", "tap Button Restart", "tap Button Restart", "frames 200");
            Assert.Equal(GalvoTix.States.OneShot, GalvoTix.instance.CurrentState);
            Assert.DoesNotContain("Restarting {previousState=Restarting}", game.Log);
        }
    }

    [Fact]
    public void PauseHoldsTheCometAndScoreAndResumeCountsDownBeforePlayingOn()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun();
            game.Run("frames 150", "tap Pause Panel", "frames 30");
            Assert.Equal(GalvoTix.States.Paused, GalvoTix.instance.CurrentState);
            Assert.True(GalvoTix.Game.IsPaused);
            var position = OuterComet.transformInstance.position;
            // The HUD score line is captured here to compare after 90 paused frames.
            var score = Line(game.Show(), "Top Left Panel/Score Text");
            Assert.Contains("Pause Menu/Group/Button Resume/control_text: Resume", game.Show());
            game.Frames(90);
            // While paused, neither the comet's position nor the score moves.
            Assert.Equal(position, OuterComet.transformInstance.position);
            Assert.Equal(score, Line(game.Show(), "Top Left Panel/Score Text"));

            game.Run("tap Button Resume", "frames 30");
            Assert.Equal(GalvoTix.States.Countdown, GalvoTix.instance.CurrentState);
            // The countdown shows 3, then 2 after 30 more frames, and the comet is still held in
            // place.
            Assert.Contains("Game HUD/Countdown/control_text: 3", game.Show());
            game.Frames(30);
            Assert.Contains("Game HUD/Countdown/control_text: 2", game.Show());
            Assert.Equal(position, OuterComet.transformInstance.position);
            Assert.True(game.FramesUntil(GalvoTix.States.Playing, 150));
            Assert.Contains("Playing {previousState=Countdown}", game.Log);
            game.Frames(30);
            Assert.False(GalvoTix.Game.IsPaused);
            // Once Playing again, the comet must have moved more than 1 unit along z.
            Assert.True(OuterComet.transformInstance.position.z > position.z + 1f);
        }
    }

    [Fact]
    public void BackKeyAndApplicationPausePauseTheRunWithSlowPhysicsAndResumeRestoresTheCometSpeed()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun();
            game.Frames(150);
            var velocity = OuterComet.rigidBodyInstance.velocity;
            game.Run("key Escape", "frames 20");
            Assert.Equal(GalvoTix.States.Paused, GalvoTix.instance.CurrentState);
            // While paused, fixedDeltaTime is 0.05 (0.02 in play) and timeScale stays 1, so
            // physics steps coarser rather than time stopping.
            Assert.Equal(0.05f, Time.fixedDeltaTime);
            Assert.Equal(1f, Time.timeScale);

            game.Run("tap Button Resume", "frames 1");
            Assert.Equal(GalvoTix.States.Countdown, GalvoTix.instance.CurrentState);
            Assert.True(game.FramesUntil(GalvoTix.States.Playing, 200));
            Assert.Equal(0.02f, Time.fixedDeltaTime);
            // Resuming restores the comet's velocity to within 0.5 of what it was before the
            // pause.
            Assert.True(Vector3.Distance(velocity, OuterComet.rigidBodyInstance.velocity) < 0.5f);

            game.Frames(10);
            // The message is handled at once: the state is Paused without running a frame.
            EngineLoop.SendToAll("OnApplicationPause", true);
            Assert.Equal(GalvoTix.States.Paused, GalvoTix.instance.CurrentState);
            Assert.True(GalvoTix.Game.IsPaused);
            game.Run("frames 30", "tap Pause Menu/Group/Button Objectives", "frames 60");
            Assert.Equal(GalvoTix.States.Objectives, GalvoTix.instance.CurrentState);
            // Escape from Objectives opened via the pause menu returns to Paused, not to play.
            game.Run("key Escape", "frames 60");
            Assert.Equal(GalvoTix.States.Paused, GalvoTix.instance.CurrentState);
            // Leaving to the main menu from the pause menu clears IsPaused.
            game.Run("tap Pause Menu/Group/Button Main Menu", "frames 200");
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);
            Assert.False(GalvoTix.Game.IsPaused);
        }
    }
}
