using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests
{
    /// <summary>Plays like a user: grabs a planet ahead and holds it beside the comet's path (the touch follows the
    /// planet's spot on the moving screen), so the comet swings round it; lets go when the comet heads for the
    /// pickup, if one is out, or after a swing. Every touch goes through the player's typed `touch` command.</summary>
    sealed class Pilot
    {
        readonly GameSession _game;
        GameObject _held;
        Vector3 _anchor;
        int _heldSteps;
        public readonly System.Text.StringBuilder Trace = new System.Text.StringBuilder();
        /// <summary>Steer for a pickup when one is out (else only swing round planets).</summary>
        public bool SeekPickup;

        public Pilot(GameSession game) { _game = game; }

        static bool Playing { get { return GalvoTix.instance.CurrentState == GalvoTix.States.Playing && OuterComet.gameObjectInstance.activeSelf; } }

        string Touch(string phase, Vector3 world)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(world);
            return string.Format(CultureInfo.InvariantCulture, "touch {0} {1:0} {2:0}", phase, p.x, p.y);
        }

        GameObject Find(string tagEnd, Func<Transform, bool> fit)
        {
            var spawned = GameObject.Find("[]SpawnedObjects");
            return spawned == null ? null : spawned.transform.Cast<Transform>()
                .Where(t => t.gameObject.activeSelf && t.tag.EndsWith(tagEnd, StringComparison.Ordinal) && fit(t))
                .OrderBy(t => (t.position - OuterComet.transformInstance.position).sqrMagnitude)
                .Select(t => t.gameObject).FirstOrDefault();
        }

        /// <summary>Flies `steps` steps of 2 frames, or until `until` holds.</summary>
        public void Fly(int steps, Func<bool> until = null)
        {
            for (int i = 0; i < steps && Playing && (until == null || !until()); i++)
            {
                Vector3 comet = OuterComet.transformInstance.position;
                Vector3 heading = OuterComet.rigidBodyInstance.velocity.normalized;
                Vector3 right = Vector3.Cross(Vector3.up, heading);
                var pickup = SeekPickup ? Find("Pickup", t => true) : null;
                var meteor = Find("Meteor", t => (t.position - comet).magnitude < 11f);
                if (meteor != null)
                {
                    // A touch on a meteor breaks it.
                    _game.Run(_held != null ? Touch("ended", _anchor) : "frames 0", Touch("began", meteor.transform.position));
                    _game.Frames(1);
                    _game.Run(Touch("ended", meteor.transform.position));
                    _held = null;
                }
                else if (_held != null && (!_held.activeSelf || _heldSteps > 90 || pickup != null && Vector3.Angle(heading, pickup.transform.position - comet) < 12f))
                {
                    // Throws the planet away behind the comet before letting go, so it pulls no more.
                    Vector3 away = _held.transform.position + (_held.transform.position - comet).normalized * 6f - heading * 6f;
                    _game.Run(Touch("moved", away));
                    _game.Frames(6);
                    _game.Run(Touch("ended", away));
                    _held = null;
                }
                else if (_held == null)
                {
                    var planet = Find("Planet", t =>
                    {
                        Vector3 to = t.position - comet;
                        return Vector3.Dot(to, heading) > 0.5f && to.magnitude < 12f;
                    });
                    if (planet != null)
                    {
                        Vector3 to = planet.transform.position - comet;
                        // A far planet goes to the pickup's side; a near one stays on its own side (never across the path).
                        float side = pickup != null && to.magnitude > 6f ? Mathf.Sign(Vector3.Dot(pickup.transform.position - comet, right)) : Mathf.Sign(Vector3.Dot(to, right) + 0.01f);
                        _held = planet;
                        _heldSteps = 0;
                        _anchor = comet + heading * 4f + right * side * 2.6f;
                        _game.Run(Touch("began", planet.transform.position));
                    }
                }
                else
                {
                    _heldSteps++;
                    _game.Run(Touch("moved", _anchor));
                }
                _game.Frames(2);
                Trace.AppendLine(i + " comet=" + comet + " head=" + heading + (_held ? " held=" + _held.name + "@" + _held.transform.position : "") + (pickup ? " pickup=" + pickup.name + "@" + pickup.transform.position : "")
                    + " score=" + GalvoTix.Score.ActualScoreRounded + " res=" + GalvoTix.Score.InGameResourcesActual + " combo=" + GalvoTix.Combo.Factor);
            }
        }
    }

    static string Line(string shown, string path)
    {
        return shown.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains(path + ": "));
    }

    static int ShownNumber(string shown, string path)
    {
        var line = Line(shown, path);
        return line == null ? 0 : int.Parse(new string(line.Substring(line.LastIndexOf(": ") + 2).Where(char.IsDigit).ToArray()));
    }

    [Fact]
    public void RunFromTheMenuPlundersPlanetsForScoreResourcesAndCombo()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun(2);
            Assert.Equal(0.02f, Time.fixedDeltaTime, 3);
            game.Frames(30);
            var before = game.Show();
            Assert.Contains("Game HUD/Top Right Panel/Resource Text/Text Container/Resource1: 0", before);

            var pilot = new Pilot(game);
            pilot.Fly(400, () => GalvoTix.Combo.Factor >= 2 && GalvoTix.Score.InGameResourcesActual > 0);
            game.Frames(60); // the thrown resources reach the gem
            var after = game.Show();

            Assert.True(GalvoTix.Combo.Factor >= 2, pilot.Trace.ToString());
            Assert.True(ShownNumber(after, "Top Left Panel/Score Text") > ShownNumber(before, "Top Left Panel/Score Text"), after);
            Assert.Matches(@"Combo Text Container: [2-9]X", after);
            int digits = Enumerable.Range(1, 4).Sum(i => ShownNumber(after, "Resource Text/Text Container/Resource" + i) * (int)Math.Pow(10, i - 1));
            Assert.True(digits > 0, after);
            Assert.Equal(GalvoTix.Score.InGameResourcesForShow % 10000, digits);
            Assert.True(GalvoTix.Score.TotalDistance > 0f);
            Assert.Contains("[]SpawnedObjects/Classic.Generic", after);
        }
    }

    [Fact]
    public void DistanceMovesSectionsAndLevelsAndTheSpawnerFollowsTheTheme()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun(2);
            OuterComet.instance.undead = true; // the comet's own debug switch: it flies through what it meets
            game.Frames(150);
            var spawned = GameObject.Find("[]SpawnedObjects").transform;
            Assert.Contains(spawned.Cast<Transform>(), t => t.gameObject.activeSelf && t.name.StartsWith("Classic.Generic", StringComparison.Ordinal));
            Assert.Equal(0, GalvoTix.Level.SectionOfLevel);

            // Short of the first checkpoint (250) nothing moves; past it the next section starts.
            GalvoTix.Score.TotalDistance = 230f;
            game.Frames(10);
            Assert.Equal(0, GalvoTix.Level.SectionOfLevel);
            GalvoTix.Score.TotalDistance = 251f;
            game.Frames(10);
            Assert.Equal(1, GalvoTix.Level.SectionOfLevel);

            // One section a tick, however far the distance jumps: the six Classic sections end at most 3150 in.
            GalvoTix.Score.TotalDistance = 3200f;
            for (int i = 0; i < 15 && GalvoTix.Level.SectionOfLevel == 1; i++)
                game.Frames(1);
            Assert.Equal(2, GalvoTix.Level.SectionOfLevel);
            for (int i = 0; i < 60 && GalvoTix.Level.IndexOfLevel == 0; i++)
                game.Frames(1);
            Assert.Equal(1, GalvoTix.Level.IndexOfLevel);
            Assert.Equal(0, GalvoTix.Level.SectionOfLevel);
            Assert.Equal(LevelManager.Theme.Lava, GalvoTix.Level.CurrentTheme);
            Assert.Contains("Game HUD/Level Change Text: Red Zone", game.Show());

            // New spawns take the theme's planets; the Classic ones left behind go back to the pool as the comet flies on.
            game.Frames(450);
            var names = spawned.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToList();
            Assert.Contains(names, n => n.StartsWith("Lava.", StringComparison.Ordinal));
            Assert.True(names.Count <= 15, string.Join(", ", names));
        }
    }

    [Fact]
    public void ComboOpensOnTheFirstHitRisesOnTheNextAndEndsWhenTheCooldownRunsOut()
    {
        using (var game = GameSession.AtMenu())
        {
            // Outside a run an increase is ignored.
            GalvoTix.Combo.IncreaseCombo();
            game.StartRun(2);
            GalvoTix.Combo.IncreaseCombo();
            Assert.Equal(1, GalvoTix.Combo.Factor);
            GalvoTix.Combo.IncreaseCombo();
            game.Frames(2);
            Assert.Equal(2, GalvoTix.Combo.Factor);
            Assert.Contains("Top Left Panel/Combo Text Container: 2X", game.Show());

            // Factor 6 (internal 5, the first untilLevel) is the first named level: "apogee" completes its achievement.
            GalvoTix.Combo.IncreaseCombo(4);
            game.Frames(2);
            Assert.Equal(6, GalvoTix.Combo.Factor);
            Assert.Equal("apogee", GalvoTix.Combo.CurrentComboText);
            Assert.True(GalvoTix.Objectives.IsObjectiveCompleted("apogee", 0, ObjectivesManager.ObjectiveType.Achievement));

            // The window (4 s at factor 1, shorter higher up) runs out without a hit: back to 1.
            game.Frames(30 * 5);
            Assert.Equal(1, GalvoTix.Combo.Factor);
            Assert.Equal(6, GalvoTix.Combo.HighestComboLevel);
        }
    }

    [Fact]
    public void AComboEndingWhileTheHudIsHiddenAddsTheSameBonusAndAThemeChangeAfterAResetStillBlends()
    {
        using (var game = GameSession.AtMenu())
        {
            // The first seconds of a run keep the HUD hidden: a combo of 200 at factor 3 still adds its bonus 400.
            game.StartRun(2);
            Assert.False(GalvoTix.GUI.InGameHud.IsHudActive);
            GalvoTix.Combo.IncreaseCombo();
            GalvoTix.Combo.IncreaseCombo(2);
            GalvoTix.Score.AddScore(200f);
            float score = GalvoTix.Score.ActualScore;
            GalvoTix.GUI.InGameHud.CumulativeBicik();
            GalvoTix.Combo.Reset();
            Assert.Equal(score + 400f, GalvoTix.Score.ActualScore);

            // A reset of the background in the middle of a blend leaves the next theme change blending.
            var material = GalvoTix.Map.blendMaterial;
            GalvoTix.Level.CurrentTheme = LevelManager.Theme.Lava;
            game.Frames(10);
            Assert.True(material.GetFloat("_Blend") > 0f);
            GalvoTix.Map.Reset();
            GalvoTix.Level.CurrentTheme = LevelManager.Theme.Toxic;
            game.Frames(10);
            Assert.True(material.GetFloat("_Blend") > 0f);
        }
    }

    [Fact]
    public void APickupInTheCometsWayIsGrabbedCollectedAndStartsItsPerk()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun(2);
            game.Frames(30);
            Assert.False(GalvoTix.Perk.Rage.IsActive);
            Vector3 ahead = OuterComet.transformInstance.position + OuterComet.rigidBodyInstance.velocity.normalized * 5f;
            var pickup = GalvoTix.Pool.GetObjectForName("Rage", true, ahead, Quaternion.identity, GameObject.Find("[]SpawnedObjects").transform);
            Assert.NotNull(pickup);
            for (int i = 0; i < 60 && pickup.activeSelf; i++)
                game.Frames(1);
            Assert.False(pickup.activeSelf);
            Assert.True(GalvoTix.Perk.Rage.IsActive);
            Assert.Contains("Perk_Rage_Activated", game.Log);
        }
    }

    [Fact]
    public void AnAsteroidFieldPaysEachCleanOnceAndTheLastWithTheFieldBonus()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun();
            var container = GameObject.Find("[]SpawnedObjects").transform;
            Vector3 away = OuterComet.transformInstance.position + new Vector3(0f, 0f, -15f);
            // Six rocks of one point each: no sum reaches 10, so the last clean pays what is pending.
            var field = GalvoTix.Pool.GetObjectForName("Classic.Asteroid", false, away, Quaternion.identity, container);
            float before = GalvoTix.Score.ActualScore;
            foreach (var rock in field.GetComponentsInChildren<Asteroid>())
                rock.DestructByUser();
            Assert.Equal(before + 6f + 500f, GalvoTix.Score.ActualScore);

            // Five points a rock: the sums reach 10 on the way, each rock still pays once.
            field = GalvoTix.Pool.GetObjectForName("Classic.Asteroid", false, away, Quaternion.identity, container);
            GalvoTix.Game.asteroidBonusPerAsteroid = 4;
            before = GalvoTix.Score.ActualScore;
            foreach (var rock in field.GetComponentsInChildren<Asteroid>())
                rock.DestructByUser();
            Assert.Equal(before + 30f + 500f, GalvoTix.Score.ActualScore);
        }
    }

    [Fact]
    public void APickupLeftBehindPastItsBehindRangeIsPooled()
    {
        using (var game = GameSession.AtMenu())
        {
            game.StartRun();
            // Far from the origin, where a pickup between it and the comet counts as behind.
            OuterComet.transformInstance.position += new Vector3(0f, 0f, 100f);
            Vector3 comet = OuterComet.transformInstance.position;
            // 35 units back: past maxDistanceBehind (875, squared) but within distance (3125).
            var pickup = GalvoTix.Pool.GetObjectForName("Magneto", true, comet - comet.normalized * 35f, Quaternion.identity, GameObject.Find("[]SpawnedObjects").transform);
            Assert.True(game.FramesUntil(() => !pickup.activeSelf, 75));
        }
    }
}
