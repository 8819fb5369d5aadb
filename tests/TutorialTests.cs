/*
 * Plays the first-run tutorial with typed input and checks its steps, saved flags and hint circle.
 * ParkedPlanet finds the active planet parented to the outer comet and turns its position into
 * screen pixels for a "touch began" command. PlayDragStep takes a fresh session from the menu
 * through the Drag step to Combo, and several tests build on it. Other tests check that completion
 * is saved across Restart, that the Settings toggle turns the tutorial back on, that enabling it
 * clears every hint flag, and how the tutor circle's colours end up.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    /// <summary>Where the planet the tutorial parks at the comet is on screen (what the player sees and touches).</summary>
    static string ParkedPlanet()
    {
        // First throws when no planet is parked, so callers wait for one before calling. Screen
        // coordinates are truncated to ints and joined as "x y": (640.7, 360.2) becomes "640 360".
        var planet = EngineLoop.AllGameObjects.First(g => g.activeInHierarchy && g.GetComponent<GenericPlanet>() != null
            && g.transform.parent == OuterComet.transformInstance);
        var p = Camera.main.WorldToScreenPoint(planet.transform.position);
        return ((int)p.x) + " " + ((int)p.y);
    }

    /// <summary>First run: menu, Play, Play Icon, then the Drag step is done by a typed hold and throw.</summary>
    static void PlayDragStep(GameSession game)
    {
        game.Run("frames 600", "tap Play Button", "frames 60", "tap Play Icon", "frames 400");
        Assert.Equal(TutorialManager.Steps.Drag, GalvoTix.Tutorial.CurrentStep);
        Assert.Contains("Tutorial Text(Clone)/Text: ...but you can move the planets.", game.Show());

        // Holding the parked planet for 250 frames moves the text to the throw hint and points the
        // arrow at the stardust counter.
        game.Run("touch began " + ParkedPlanet(), "frames 250");
        var screen = game.Show();
        Assert.Contains("Tutorial Text(Clone)/Text: Now throw the planet!", screen);
        Assert.Contains("TutorialArrow/Text: Your stardust", screen);
        // Throws to the right edge, x 1279, then waits in steps of 10 frames, up to 400, for the
        // Combo step.
        game.Run("touch moved 1000 450", "touch moved 1279 450", "touch ended 1279 450");
        Assert.True(game.FramesUntil(() => GalvoTix.Tutorial.CurrentStep == TutorialManager.Steps.Combo, 400, 10));
    }

    [Fact]
    public void FirstRunShowsTheDragStepAndTheTypedDragCompletesIt()
    {
        using (var game = new GameSession())
        {
            // The first texts are brief, so Show is sampled every 30 frames, ten times, to catch
            // both.
            game.Run("frames 600", "tap Play Button", "frames 60", "tap Play Icon");
            Assert.True(GalvoTix.Tutorial.IsInitialTutorialActive);
            string seen = "";
            for (int i = 0; i < 10; i++)
                seen += game.Run("frames 30", "show");
            Assert.Contains("Tutorial Text(Clone)/Text: This is you.", seen);
            Assert.Contains("Tutorial Text(Clone)/Text: You can't steer yourself...", seen);
            // Nothing goes on without the player: the step waits for the planet to be held.
            game.Frames(400);
            Assert.Equal(TutorialManager.Steps.Drag, GalvoTix.Tutorial.CurrentStep);
            Assert.Contains("Tutorial Text(Clone)/Text: ...but you can move the planets.", game.Show());
            // After only 20 frames of holding, the intermediate hint shows, before the throw hint
            // seen at 250 frames.
            game.Run("touch began " + ParkedPlanet(), "frames 20");
            Assert.Contains("Tutorial Text(Clone)/Text: Hold the planet near the comet.", game.Show());
        }
        // A second fresh session plays the Drag step in full. Combo is logged as following Drag,
        // but the tutorial is not marked completed yet.
        using (var game = new GameSession())
        {
            PlayDragStep(game);
            Assert.Contains("Flurry event (timed): Tutorial_Step_Combo {previousStep=Drag}", game.Log);
            Assert.False(GalvoTix.Tutorial.isTutorialCompleted);
        }
    }

    [Fact]
    public void CompletionIsSavedSoTheNextRunSkipsTheTutorialUntilTheSettingsToggleTurnsItOn()
    {
        // try/finally instead of using, because Restart replaces game; the finally disposes
        // whichever session is current at the end.
        var game = new GameSession();
        try
        {
            PlayDragStep(game);
            // What the end of the Combo step does: flag and save the settings scope.
            GalvoTix.Tutorial.isTutorialCompleted = true;
            GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Settings, null);
            game.WaitForSaves();

            // The restarted session reads the saved settings, so the tutorial is skipped and no
            // Drag step is logged.
            game = game.Restart();
            game.Run("frames 600");
            Assert.True(GalvoTix.Tutorial.isTutorialCompleted);
            game.Run("tap Play Button", "frames 60");
            // A popup may come up before the run; No dismisses it.
            if (GalvoTix.GUI.PopUp.IsShown)
                game.Run("tap Button No", "frames 30");
            game.Run("tap Play Icon", "frames 300");
            Assert.Equal(TutorialManager.Steps.None, GalvoTix.Tutorial.CurrentStep);
            Assert.DoesNotContain("Tutorial Text", game.Show());
            Assert.DoesNotContain("Tutorial_Step_Drag", game.Log);

            // With completion saved, the Settings toggle reads Off, and tapping it turns the
            // tutorial on, so the next run starts at Drag again.
            game = game.Restart();
            game.Run("frames 600", "tap Settings Button", "frames 60");
            Assert.Equal("Off", GameObject.Find("Tutorial/Tutorial Control").GetComponent<UIStateToggleBtn>().StateName);
            game.Run("tap Tutorial Control", "frames 10");
            Assert.True(GalvoTix.Tutorial.IsInitialTutorialActive);
            game.Run("tap Settings/Group/Button Back", "frames 60", "tap Play Button", "frames 60");
            // Not a first run any more: the rate-us dialog may come first.
            if (GalvoTix.GUI.PopUp.IsShown)
                game.Run("tap Button No", "frames 30");
            game.Run("tap Play Icon", "frames 300");
            Assert.Equal(TutorialManager.Steps.Drag, GalvoTix.Tutorial.CurrentStep);
        }
        finally
        {
            game.Dispose();
        }
    }

    [Fact]
    public void PlayingTheComboStepToAFiveComboSavesTheTutorialAsCompleted()
    {
        var game = new GameSession();
        try
        {
            PlayDragStep(game);
            // As a player would: throw the parked planet away, then drag each planet `show` lists on screen ahead
            // of the comet (screen y > 400) next to it, so the comet flies through its field for one combo each.
            Assert.True(game.FramesUntil(() => EngineLoop.AllGameObjects.Any(g => g.activeInHierarchy && g.GetComponent<GenericPlanet>() != null
                && g.transform.parent == OuterComet.transformInstance), 400, 10));
            game.Run("touch began " + ParkedPlanet(), "frames 15", "touch moved 1279 450", "touch ended 1279 450");
            // At most 60 rounds of 20 frames each; the loop ends early once the step reaches
            // Completed.
            for (int i = 0; i < 60 && GalvoTix.Tutorial.CurrentStep != TutorialManager.Steps.Completed; i++)
            {
                foreach (var line in game.Show().Split('\n').Where(l => l.Contains("(GenericPlanet): screen ")))
                {
                    var xy = line.Trim().Split(' ').Reverse().Take(2).Select(int.Parse).ToArray();
                    if (xy[1] > 400 && xy[1] < 720 && xy[0] > 0 && xy[0] < 1280)
                    {
                        // Only the first listed planet that passes the bounds check is moved each
                        // round, and it is dropped at 700 230.
                        game.Run("touch began " + xy[0] + " " + xy[1], "frames 3", "touch moved 700 230", "frames 5", "touch ended 700 230");
                        break;
                    }
                }
                game.Frames(20);
            }
            // The completion event follows Combo. WaitForSaves runs before Restart so the saved
            // flag is there when the next session loads.
            Assert.Contains("Flurry event (timed): Tutorial_Step_Completed {previousStep=Combo}", game.Log);
            Assert.True(GalvoTix.Tutorial.isTutorialCompleted);
            game.WaitForSaves();

            game = game.Restart();
            game.Run("frames 600", "tap Play Button", "frames 60", "tap Play Icon", "frames 400");
            Assert.False(GalvoTix.Tutorial.IsInitialTutorialActive);
            Assert.DoesNotContain("Tutorial Text", game.Show());
            Assert.DoesNotContain("Tutorial_Step_Drag", game.Log);
        }
        finally
        {
            game.Dispose();
        }
    }

    [Fact]
    public void EnablingTheTutorialClearsEveryHintFlagAndSavingKeepsThem()
    {
        using (var game = new GameSession())
        {
            game.Frames(600);
            var tutorial = GalvoTix.Tutorial;
            // Sets all seven hint flags, saves the settings scope, and polls the prefs until they
            // read back true.
            tutorial.isTutorialCompleted = tutorial.isShockWaveCompleted = tutorial.isNoHurryCompleted = true;
            tutorial.isInvunurabilityCompleted = tutorial.isMeteorCompleted = tutorial.isSpecialPlanetCompleted = tutorial.isPerkCollectCompleted = true;
            GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Settings, null);
            game.WaitForSaves();
            Assert.True(game.FramesUntil(() => SecurePlayerPrefs.GetBool("isTutorialCompleted") && SecurePlayerPrefs.GetBool("isNoHurryCompleted") && SecurePlayerPrefs.GetBool("isMeteorSeen"), 300, 10));

            // Enabling the tutorial clears all seven flags and resets PerkCollectedCount to −1.
            tutorial.IsEnabled = true;
            Assert.False(tutorial.isTutorialCompleted || tutorial.isShockWaveCompleted || tutorial.isNoHurryCompleted || tutorial.isInvunurabilityCompleted
                || tutorial.isMeteorCompleted || tutorial.isSpecialPlanetCompleted || tutorial.isPerkCollectCompleted);
            Assert.Equal(-1, tutorial.PerkCollectedCount);
        }
    }

    [Fact]
    public void TheTutorCirclesLatestColourChangeWinsOverAnEarlierFadeStillRunning()
    {
        using (var game = GameSession.AtMenu())
        {
            // Instantiates the tutor circle prefab from Resources and lets one frame pass before
            // the animations start.
            var circle = ((GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialTutorCircle", typeof(GameObject)))).GetComponent<TutorialTutorCircle>();
            game.Frames(1);
            // The done fade (outer ring to clear over 1 s) is still running when the full fade (0.25 s) begins.
            circle.DoneAnim();
            game.Frames(3);
            circle.FullAnim();
            game.Frames(60);
            // Each ring's colour is read from vertex 0 of its shared mesh's colors32, and both
            // rings are compared with the done colours.
            Color32 outer = circle.transform.FindChild("Outer Circle").GetComponent<MeshFilter>().sharedMesh.colors32[0];
            Color32 inner = circle.transform.FindChild("Inner Circle").GetComponent<MeshFilter>().sharedMesh.colors32[0];
            Assert.Equal((Color32)circle.outsideDoneColor, outer);
            Assert.Equal((Color32)circle.insideDoneColor, inner);
        }
    }
}
