/*
 * Tests for objectives, played through a live game session: paying for objectives, saving them,
 * listing them, keeping them across a restart, and moving between the objective screens. Each test
 * either drives the menus with `Run`'s typed tap, key and frame commands, or calls
 * `TryCompleteObjective` directly. It then checks the resource total, the log, `SecurePlayerPrefs`
 * and the text that `Show` dumps. The achievements list, the prefs and the resource total are what
 * the tests share. Prefs are written on worker threads, so a prefs check must come after
 * `WaitForSavedPrefs`.
 */
using Xunit;

public class ObjectivesTests
{
    /// <summary>Runs frames until the SecurePlayerPrefs write jobs (thread pool) have reached PlayerPrefs.</summary>
    internal static void WaitForSavedPrefs(GameSession game)
    {
        game.WaitForSaves();
        // This assert makes sure `WaitForSaves` came back only after every worker had finished.
        // Without it, a later `GetBool` could read a value from before the write.
        Assert.False(GalvoTix.ThreadManager.IsAnyThreadRunning());
    }

    [Fact]
    public void ObjectiveCompletedInARunIsPaidAndMarkedInThePauseList()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun(200);
            int before = GalvoTix.Score.AvaibleTotalResourcesActual;

            // What PlanetGravity reports after the comet has orbited a planet for 200 degrees.
            GalvoTix.Objectives.TryCompleteObjective("spinner", 200f, ObjectivesManager.ObjectiveType.Achievement);

            // The value 200 pays 50 and completes only level 0. That is why the list below shows
            // Spinner II dimmed and the run's achievements list has one entry.
            Assert.Equal(before + 50, GalvoTix.Score.AvaibleTotalResourcesActual);
            Assert.Contains("Play Games: achievement unlocked ACHIEVEMENT_ID_spinner0", game.Log);
            Assert.Single(GalvoTix.Objectives.achievements);

            // The list is reached from the pause panel, and the waits give the panels time to
            // animate before `Show` reads their text.
            game.Run("tap Pause Panel", "frames 60", "tap Button Objectives", "frames 90");
            string list = game.Show();
            // Removing `\r` lets the `\n` in the expected text match on any line ending. The `\n`
            // also proves that the title has no " (dimmed)" after it.
            Assert.Contains("Mover/spinner0/Container/Title/control_text: Spinner I\n", list.Replace("\r", ""));
            Assert.Contains("Mover/spinner1/Container/Title/control_text: Spinner II (dimmed)", list);

            game.Run("tap Button Back", "frames 90");
            // Back goes to the screen the list was opened from, which is Paused here.
            Assert.Equal(GalvoTix.States.Paused, GalvoTix.instance.CurrentState);
        }
    }

    [Fact]
    public void LogoOpensSecretsCompletingYouFoundItWhichStaysAfterARestart()
    {
        // There is no `using` block because `Restart` replaces `game`. The `finally` disposes
        // whichever session is current at the end.
        GameSession game = GameSession.AtMenu();
        try
        {
            game.Run("tap Logo", "frames 90");
            Assert.Equal(GalvoTix.States.Secrets, GalvoTix.instance.CurrentState);
            Assert.True(GalvoTix.Objectives.IsObjectiveCompleted("youFoundIt", 0, ObjectivesManager.ObjectiveType.Secret));
            Assert.Contains("Mover/youFoundIt0/Container/Title/control_text: You Found It\n", game.Show().Replace("\r", ""));
            game.Run("tap Button Back", "frames 60");
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);
            // Exit, then Yes, asks the engine to quit. The session has to be quit before it is
            // restarted.
            game.Run("tap Exit Button", "frames 30", "tap Button Yes");
            game.WaitForQuit();
            Assert.True(UnityEngine.EngineLoop.QuitRequested);

            game = game.Restart();
            game.Frames(600);
            // The secret and its 150 resources are still there after a restart, so both were
            // saved.
            Assert.True(GalvoTix.Objectives.IsObjectiveCompleted("youFoundIt", 0, ObjectivesManager.ObjectiveType.Secret));
            Assert.Contains("Main Menu/TopCenter/Resource/control_text: ×000150", game.Show());
            game.Run("tap Logo", "frames 90");
            Assert.Contains("Mover/youFoundIt0/Container/Title/control_text: You Found It\n", game.Show().Replace("\r", ""));
            // Opening the secrets again leaves the total at 150, so `youFoundIt` is not paid a
            // second time.
            Assert.Equal(150, GalvoTix.Score.AvaibleTotalResourcesActual);
        }
        finally
        {
            game.Dispose();
        }
    }

    [Fact]
    public void GameOverObjectiveButtonListsAndBackReturnsToGameOver()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun(200);
            // The wait is bounded at 20 × 100 frames. If the run has not ended by then, the next
            // assert fails instead of the test hanging.
            for (int i = 0; i < 20 && GalvoTix.instance.CurrentState != GalvoTix.States.GameOver; i++)
                game.Frames(100);
            Assert.Equal(GalvoTix.States.GameOver, GalvoTix.instance.CurrentState);

            game.Run("tap Objective Button", "frames 90");
            Assert.Equal(GalvoTix.States.Objectives, GalvoTix.instance.CurrentState);
            Assert.Contains("Objectives/Group/Title: Objectives", game.Show());
            game.Run("tap Button Back", "frames 90");
            // Back returns to GameOver, which is where the list was opened from.
            Assert.Equal(GalvoTix.States.GameOver, GalvoTix.instance.CurrentState);
        }
    }

    [Fact]
    public void TryCompleteObjectiveCompletesEveryLevelReachedAndOnlyThatLevelWhenOneIsNamed()
    {
        using (var game = GameSession.AtMenu())
        {
            var objectives = GalvoTix.Objectives;
            // Without a level, the call completes every level that the value 3 reaches, here 0 and
            // 1, and leaves level 2 open.
            objectives.TryCompleteObjective("repeat", 3f);
            Assert.True(objectives.IsObjectiveCompleted("repeat", 0));
            Assert.True(objectives.IsObjectiveCompleted("repeat", 1));
            Assert.False(objectives.IsObjectiveCompleted("repeat", 2));

            // The level form checks that level alone, even when the value would reach a lower one.
            objectives.TryCompleteObjective("shopper", 1f, 2);
            Assert.True(objectives.IsObjectiveCompleted("shopper", 2));
            Assert.False(objectives.IsObjectiveCompleted("shopper", 0));
            objectives.TryCompleteObjective("explorer", 9999f, 0);
            Assert.False(objectives.IsObjectiveCompleted("explorer", 0));

            // An unknown name is not guarded, so the lookup throws `KeyNotFoundException`.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => objectives.TryCompleteObjective("noSuchObjective", 1f));
        }
    }

    [Fact]
    public void TheFirstRunsTutorialHoldsObjectivesBackWhileTheLevelFormIgnoresIt()
    {
        using (var game = GameSession.AtMenu())
        {
            // A new session has not finished the tutorial, so the first run starts it.
            game.Run("tap Play Button", "frames 60", "tap Play Icon", "frames 200");
            Assert.True(GalvoTix.Tutorial.IsInitialTutorialActive);
            Assert.Equal(GalvoTix.States.Playing, GalvoTix.instance.CurrentState);

            // While the tutorial is active, the value form does nothing, even with 720.
            GalvoTix.Objectives.TryCompleteObjective("spinner", 720f);
            Assert.False(GalvoTix.Objectives.IsObjectiveCompleted("spinner", 0));

            // The level form completes the objective while the tutorial is active.
            GalvoTix.Objectives.TryCompleteObjective("psychoKiller", 5f, 0);
            Assert.True(GalvoTix.Objectives.IsObjectiveCompleted("psychoKiller", 0));
        }
    }

    [Fact]
    public void APrizeIsPaidSavedAndReportedOnceAndListedForTheRunOnlyWhilePlaying()
    {
        using (var game = GameSession.AtMenu())
        {
            int before = GalvoTix.Score.AvaibleTotalResourcesActual;
            GalvoTix.Objectives.TryCompleteObjective("comboLevel", 80f);
            // The second call with the same value pays nothing more and reports nothing more.
            // Levels 0 and 1 pay 250 + 500 only once.
            GalvoTix.Objectives.TryCompleteObjective("comboLevel", 80f);
            WaitForSavedPrefs(game);

            Assert.Equal(before + 250 + 500, GalvoTix.Score.AvaibleTotalResourcesActual);
            // Each completed level is saved under its name followed by its level number.
            Assert.True(SecurePlayerPrefs.GetBool("comboLevel0"));
            Assert.True(SecurePlayerPrefs.GetBool("comboLevel1"));
            Assert.False(SecurePlayerPrefs.GetBool("comboLevel2"));
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(game.Log, "achievement unlocked ACHIEVEMENT_ID_comboLevel1"));
            // Completed in the menu: paid, but not shown on the run's achievements screen.
            Assert.Empty(GalvoTix.Objectives.achievements);
            Assert.Contains("Achievement Popup/Container/control_text: Combo", game.Show());
        }
    }

    [Fact]
    public void SecretsWaitForYouFoundItAndTriesBeforeItAreDropped()
    {
        using (var game = GameSession.AtMenu())
        {
            var objectives = GalvoTix.Objectives;
            // Before `youFoundIt` is unlocked, the Settings visit and the "No" at Exit complete
            // nothing and pay nothing.
            game.Run("tap Settings Button", "frames 60", "tap Button Back", "frames 60");
            Assert.False(objectives.IsObjectiveCompleted("visitSettings", 0, ObjectivesManager.ObjectiveType.Secret));
            game.Run("tap Exit Button", "frames 30", "tap Button No", "frames 30");
            Assert.False(objectives.IsObjectiveCompleted("stayWithUs", 0, ObjectivesManager.ObjectiveType.Secret));
            Assert.Equal(0, GalvoTix.Score.AvaibleTotalResourcesActual);

            // Opening the secrets pays 150, but the earlier tries are not remembered.
            game.Run("tap Logo", "frames 90", "tap Button Back", "frames 60");
            Assert.False(objectives.IsObjectiveCompleted("visitSettings", 0, ObjectivesManager.ObjectiveType.Secret));

            game.Run("tap Settings Button", "frames 60", "tap Button Back", "frames 60", "tap Exit Button", "frames 30", "tap Button No", "frames 30");
            Assert.True(objectives.IsObjectiveCompleted("visitSettings", 0, ObjectivesManager.ObjectiveType.Secret));
            Assert.True(objectives.IsObjectiveCompleted("stayWithUs", 0, ObjectivesManager.ObjectiveType.Secret));
            // The total is 150 for `youFoundIt` plus 300 for the two secrets completed just
            // before.
            Assert.Equal(450, GalvoTix.Score.AvaibleTotalResourcesActual);

            // Indecisive: five times Play and back without choosing.
            for (int i = 0; i < 5; i++)
                game.Run("tap Play Button", "frames 60", "tap Back Icon", "frames 60");
            Assert.True(objectives.IsObjectiveCompleted("indecisive", 0, ObjectivesManager.ObjectiveType.Secret));
        }
    }
}
