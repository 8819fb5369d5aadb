/*
 * Drives the running game through scripted touch, key and frame commands and checks what its UI
 * shows or refuses. Each test opens a GameSession, disposes it through using, and reads results
 * from game.Show(), the text game.Run returns, and the game's current state.
 */
using UnityEngine;
using Xunit;

/// <summary>UI input through the game's panels: scroll lists dragged with touch, input blocked while a panel moves, taps stopped by the Input Block.</summary>
public class UIInputTests
{
    /// <summary>
    /// Presses at y 150, drags 500 pixels up to y 650 and releases, with a frame between steps and
    /// five frames afterwards; Run takes it split on '|'.
    /// </summary>
    const string DragUp = "touch began 640 150|frames 1|touch moved 640 650|frames 1|touch ended 640 650|frames 5";

    [Fact]
    public void DraggingTheStoreAndObjectivesListsBringsTheirLaterRowsIntoView()
    {
        using (var game = GameSession.AtMenu())
        {
            GalvoTix.Score.DepositResources(300);
            game.Run("tap Shop Button", "frames 60");
            Assert.DoesNotContain("rage/Desc Part/Title: Rage", game.Show());
            // The row starts off screen, so a tap on its icon is refused until the drag brings it
            // into view.
            Assert.Contains("was not delivered", game.Run("tap rage/Icon Part"));

            game.Run(DragUp.Split('|'));
            Assert.Contains("rage/Desc Part/Title: Rage", game.Show());
            game.Run("tap rage/Icon Part", "frames 10");
            // The 300 deposited resources pay for this first level.
            Assert.Equal(1, GalvoTix.Shop.leveledItems["rage"].Level);

            game.Run("tap Store/Group/Button Back", "frames 60", "tap Objectives Button", "frames 90");
            const string last = "Objectives/Group/UIList/Mover/dieMyDarling2/Container/Title";
            Assert.DoesNotContain(last, game.Show());
            // At most 20 drags, stopping once the last row shows, so a list that never scrolls
            // fails the assert instead of looping forever.
            for (int i = 0; i < 20 && !game.Show().Contains(last); i++)
                game.Run(DragUp.Split('|'));
            Assert.Contains(last, game.Show());
        }
    }

    [Fact]
    public void BackKeyTwiceInARunCountsDownBeforePlayingAgain()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun(150);
            game.Run("key Escape", "frames 30");
            Assert.Equal(GalvoTix.States.Paused, GalvoTix.instance.CurrentState);

            game.Run("key Escape", "frames 2");
            // The second Escape leads into the countdown rather than straight into play, and the
            // state stays Countdown while it shows 1.
            Assert.Equal(GalvoTix.States.Countdown, GalvoTix.instance.CurrentState);
            Assert.True(game.FramesUntil(() => game.Show().Contains("Game HUD/Countdown/control_text: 1"), 150));
            Assert.Equal(GalvoTix.States.Countdown, GalvoTix.instance.CurrentState);
            Assert.True(game.FramesUntil(GalvoTix.States.Playing, 150));
        }
    }

    [Fact]
    public void MainMenuTapsAreStoppedByTheInputBlockWhileTheGameLoads()
    {
        using (var game = new GameSession())
        {
            Assert.True(game.FramesUntil(() => GalvoTix.instance != null && GalvoTix.instance.CurrentState == GalvoTix.States.MainMenu && !GalvoTix.GUI.UiManager.blockInput, 600));
            // The menu is up and blockInput is already false, yet the game is still loading, and
            // the tap below is refused during that time.
            Assert.True(GalvoTix.instance.IsLoading);
            Assert.Contains("was not delivered", game.Run("tap Stats Button", "frames 60"));
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);

            Assert.True(game.FramesUntil(() => !GalvoTix.instance.IsLoading, 300));
            game.Run("tap Stats Button", "frames 60");
            Assert.Equal(GalvoTix.States.Stats, GalvoTix.instance.CurrentState);
        }
    }
}
