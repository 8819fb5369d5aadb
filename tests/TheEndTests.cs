using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 18: the ending LevelManager loads when a run passes its fourth level. The distance a run
/// needs (some 25 000 units) is handed to the ScoreManager at once, and the comet is kept alive with
/// the game's own invulnerability perk, so LevelManager's SlowUpdate walks the four levels in a few
/// hundred frames; the rest is typed.
/// </summary>
public class TheEndTests
{
    const string TheEndName = "[]TheEnd(Clone)";

    /// <summary>Typed: tutorial off in Settings, Play, Play Icon; then a shield, the flight (the comet carried
    /// 5 units a frame, some 150 a second, for flownFrames) and the run's distance.</summary>
    static void StartLongRun(GameSession game, int flownFrames = 0)
    {
        game.StartRun();
        Assert.False(GalvoTix.Tutorial.IsInitialTutorialActive);
        GalvoTix.Perk.Invulnurability.ActivatePerk(1000);
        for (int i = 0; i < flownFrames; i++)
        {
            OuterComet.transformInstance.position += OuterComet.transformInstance.forward * 5f;
            game.Frames(1);
        }
        GalvoTix.Score.TotalDistance = 200000;
    }

    static TheEnd FindTheEnd()
    {
        var go = GameObject.Find(TheEndName);
        return go != null ? go.GetComponent<TheEnd>() : null;
    }

    /// <summary>The letters `show` prints for one story line, put back together in order.</summary>
    static string ShownLine(string shown, int line)
    {
        string prefix = TheEndName + "/Line " + line + "/";
        var letters = new SortedDictionary<int, string>();
        foreach (var row in shown.Split('\n'))
        {
            if (!row.StartsWith(prefix)) continue;
            int colon = row.IndexOf(": ", prefix.Length);
            int index;
            if (colon > 0 && int.TryParse(row.Substring(prefix.Length, colon - prefix.Length), out index))
                letters[index] = row.Substring(colon + 2).TrimEnd('\r');
        }
        return string.Concat(letters.Values);
    }

    [Fact]
    public void PassingTheFourthLevelPlaysTheEndWhoseSpunPlanetTellsTheStoryAndCompletesIt()
    {
        using (var game = GameSession.AtMenu())
        {
            StartLongRun(game);
            Assert.True(game.FramesUntil(() => GalvoTix.Level.TotalLevelsPassed == 3, 600, 10));
            Assert.Null(FindTheEnd());

            Assert.True(game.FramesUntil(() => GalvoTix.Level.TotalLevelsPassed == 4, 300, 10));
            var theEnd = FindTheEnd();
            Assert.NotNull(theEnd);
            Assert.True(theEnd.enabled);
            Assert.False(GalvoTix.Level.enabled);
            // The pass that shows the ending keeps the fourth level's theme.
            Assert.Equal(LevelManager.Theme.Electric, GalvoTix.Level.CurrentTheme);

            // Typed: the planet is spun with the arrow keys while the screen is looked at.
            var shown = new StringBuilder();
            string story0 = GalvoTix.Language.GetTranslation("theEnd00").Replace(" ", "");
            bool storyShown = false;
            int resourcesBefore = GalvoTix.Score.AvaibleTotalResourcesActual;
            for (int i = 0; i < 250 && FindTheEnd() != null; i++)
            {
                string now = game.Run("key RightArrow", "frames 10", "show");
                shown.Append(now);
                storyShown |= ShownLine(now, 0) == story0;
            }
            Assert.Null(FindTheEnd());
            Assert.Contains(TheEndName + "/Line 0: ", shown.ToString());
            Assert.Contains(" years ago", shown.ToString());
            Assert.True(storyShown, "the first story line was never shown whole");

            Assert.True(GalvoTix.Objectives.IsObjectiveCompleted("theEnd", 0, ObjectivesManager.ObjectiveType.Achievement));
            Assert.Contains(FlurryAgent.Events, e => e.Key == "Objective_Completed" && e.Value["name"] == "theEnd0" && e.Value["prize"] == "2500");
            string title = GalvoTix.Language.GetTranslation(GalvoTix.Objectives.Objectives["theEnd"][0], false);
            Assert.Contains("Achievement Popup/Container/control_text: " + title, shown + game.Run("frames 5", "show"));
            Assert.True(GalvoTix.Score.AvaibleTotalResourcesActual - resourcesBefore >= 2500);

            // Back to play: the comet is shown and followed, the level manager and spawning run again.
            Assert.Equal(GalvoTix.States.Playing, GalvoTix.instance.CurrentState);
            Assert.True(OuterComet.gameObjectInstance.activeSelf);
            Assert.Same(OuterComet.gameObjectInstance, GalvoTix.CameraManager.Target);
            Assert.True(GalvoTix.Level.enabled);
            game.Frames(60);
            Assert.Contains(GameObject.Find("[]SpawnedObjects").GetComponentsInChildren<Transform>(), t => t.CompareTag("GenericPlanet"));
        }
    }

    [Fact]
    public void AfterALongFlightTheFloorStillLiesUnderTheCometAndTheEndTakesItsMaterial()
    {
        using (var game = GameSession.AtMenu())
        {
            StartLongRun(game, 1200);
            var comet = OuterComet.transformInstance.position;
            Assert.Contains(Object.FindObjectsOfType(typeof(TileSpawner)).Cast<TileSpawner>(), t =>
            {
                var offset = t.transform.position - comet;
                return Mathf.Abs(offset.x) < 150f && Mathf.Abs(offset.z) < 150f;
            });

            Assert.True(game.FramesUntil(() => FindTheEnd() != null, 900, 10));
            game.Frames(30);
            Assert.DoesNotContain("at TheEnd.", game.Log);
        }
    }

    [Fact]
    public void WithTheEndAlreadyCompletedTheFourthLevelLoadsNothingAndTakesTheNextTheme()
    {
        using (var game = GameSession.AtMenu())
        {
            GalvoTix.Objectives.TryCompleteObjective("theEnd", 1, ObjectivesManager.ObjectiveType.Achievement);
            StartLongRun(game);
            Assert.True(game.FramesUntil(() => GalvoTix.Level.TotalLevelsPassed == 4, 900, 10));
            game.Frames(10);
            Assert.Null(FindTheEnd());
            Assert.True(GalvoTix.Level.enabled);
            Assert.Equal(LevelManager.Theme.Classic, GalvoTix.Level.CurrentTheme);
        }
    }

    [Fact]
    public void ADeathDuringTheEndLeavesItDisabledAndPlayRestored()
    {
        using (var game = GameSession.AtMenu())
        {
            StartLongRun(game);
            Assert.True(game.FramesUntil(() => FindTheEnd() != null, 900, 10));
            var theEnd = FindTheEnd();

            // The shield drops and a planet lands on the comet before the ending has cleared the sky.
            GalvoTix.Perk.Invulnurability.DeactivatePerk();
            GalvoTix.Pool.GetObjectForName("Classic.Generic0", false, OuterComet.transformInstance.position, Quaternion.identity,
                GameObject.Find("[]SpawnedObjects").transform);
            game.Frames(10);

            Assert.Equal(GalvoTix.States.KillCam, GalvoTix.instance.CurrentState);
            Assert.False(theEnd.enabled);
            // TheEnd.OnDisable hands back what OnEnable took.
            Assert.True(GalvoTix.Level.enabled);
            Assert.False(GalvoTix.Objectives.IsObjectiveCompleted("theEnd", 0, ObjectivesManager.ObjectiveType.Achievement));
            game.Frames(300);
            Assert.False(theEnd.enabled);
        }
    }
}
