/*
 * Tests for perks and the One Shot boost panel: buying and selling boosts, the popup when
 * resources run short, the HUD perk buttons, the resource-bar invulnerability, head start, random
 * perk spawns and magnet draining. Most tests enter the panel through `ToOneShot`, which sets the
 * tutorial flag and the resources before tapping Play. A boost bought in the panel is paid from
 * `AvaibleTotalResourcesActual`. It is refunded when the same icon is tapped again or when Back
 * leaves the panel. During a run the tests check perk state through `IsEnabled`/`IsActive`, the
 * HUD toggles' `StateNum`/`StateName` and the analytics lines in the log.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PerkTests
{
    static GameSession ToOneShot(int resources, bool tutorialDone = true)
    {
        var game = GameSession.AtMenu();
        // The flag is set before Play is tapped, because it decides whether a first-run tutorial
        // takes over.
        GalvoTix.Tutorial.isTutorialCompleted = tutorialDone;
        // Only a positive amount is deposited, so `ToOneShot(0)` leaves the total as the session
        // started it.
        if (resources > 0)
            GalvoTix.Score.DepositResources(resources);
        game.Run("tap Play Button", "frames 60");
        Assert.Equal(GalvoTix.States.OneShot, GalvoTix.instance.CurrentState);
        return game;
    }

    static UIStateToggleBtn Hud(string path)
    {
        return GalvoTix.GUI.InGameHud.transform.FindChild(path).GetComponent<UIStateToggleBtn>();
    }

    [Fact]
    public void OneShotItemIsBoughtSoldAgainAndBackSellsEverything()
    {
        using (var game = ToOneShot(3000))
        {
            // `Run`'s returned text is expected to stay empty for this tap. The total drops by the
            // price, 3000 − 750 = 2250.
            Assert.Equal("", game.Run("tap ouroburos/Icon Part", "frames 30"));
            Assert.Equal(2250, GalvoTix.Score.AvaibleTotalResourcesActual);
            Assert.True(GalvoTix.Perk.Ouroburos.IsEnabled);
            Assert.Contains("One Shot/TopCenter/Resource/control_text: ×002250", game.Show());

            // Tapping the bought icon again sells it back for the full 750.
            game.Run("tap ouroburos/Icon Part", "frames 30");
            Assert.Equal(3000, GalvoTix.Score.AvaibleTotalResourcesActual);
            Assert.False(GalvoTix.Perk.Ouroburos.IsEnabled);

            // Bought once at half price, it is sold back for what was paid.
            GalvoTix.Shop.oneShotItems["ouroburos"].ApplyFactorForOnce(0.5f);
            game.Run("tap ouroburos/Icon Part", "frames 30");
            // Half of 750 is 375, so 3000 − 375 = 2625. The factor applies to this one purchase
            // only.
            Assert.Equal(2625, GalvoTix.Score.AvaibleTotalResourcesActual);
            game.Run("tap ouroburos/Icon Part", "frames 30");
            Assert.Equal(3000, GalvoTix.Score.AvaibleTotalResourcesActual);

            game.Run("tap noHurry/Icon Part", "tap pinch/Icon Part", "frames 5");
            // Both boosts together cost 2500, which leaves 3000 − 2500 = 500.
            Assert.Equal(500, GalvoTix.Score.AvaibleTotalResourcesActual);
            Assert.True(GalvoTix.Perk.NoHurry.IsEnabled && GalvoTix.Perk.MosesOfTheUniverse.IsEnabled);
            // Fertility costs 1500; the 500 left are not enough, so nothing is bought.
            game.Run("tap fertility/Icon Part", "frames 15");
            Assert.False(GalvoTix.Perk.Fertility.IsEnabled);
            // This closes the popup left by the failed Fertility tap, so that Back below reaches
            // the panel.
            game.Run("tap Button No", "frames 30");

            int indecisive = GalvoTix.Objectives.Indecisive;
            // Leaving with Back refunds every bought boost, back to 3000. It also counts one
            // indecisive exit.
            game.Run("tap Back Icon", "frames 60");
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);
            Assert.Equal(3000, GalvoTix.Score.AvaibleTotalResourcesActual);
            Assert.False(GalvoTix.Perk.NoHurry.IsEnabled || GalvoTix.Perk.MosesOfTheUniverse.IsEnabled);
            Assert.Equal(indecisive + 1, GalvoTix.Objectives.Indecisive);
            Assert.DoesNotContain(GalvoTix.Shop.oneShotItems.Values, i => i.isBought);
        }
    }

    [Fact]
    public void FirstRunTapShowsYouArePoorWhoseYesLeadsToTheMarket()
    {
        // With no resources and the tutorial not done, the tap opens the shortage popup.
        using (var game = ToOneShot(0, tutorialDone: false))
        {
            game.Run("tap noHurry/Icon Part", "frames 30");
            var screen = game.Show();
            Assert.Contains("Popup/MessageBox/Box/Title: Not enough stardust", screen);
            Assert.Contains("You need 1000 more stardust", screen);
            Assert.False(GalvoTix.Perk.NoHurry.IsEnabled);
            // The icon's toggle stays "Normal", because nothing was bought.
            Assert.Equal("Normal", UnityEngine.GameObject.Find("Group/noHurry/Icon Part").GetComponent<UIStateToggleBtn>().StateName);

            // No closes the popup and leaves the panel as it was.
            game.Run("tap Button No", "frames 30");
            Assert.False(GalvoTix.GUI.PopUp.IsShown);
            Assert.Equal(GalvoTix.States.OneShot, GalvoTix.instance.CurrentState);

            // Yes in the same popup opens the resource market without spending anything.
            game.Run("tap noHurry/Icon Part", "frames 30", "tap Button Yes", "frames 60");
            Assert.Equal(GalvoTix.States.ResourceMarket, GalvoTix.instance.CurrentState);
            Assert.Equal(0, GalvoTix.Score.AvaibleTotalResourcesActual);

            // Back returns to the boosts, back again leaves them, and in the next run back pauses.
            game.Run("key Escape", "frames 90");
            Assert.Equal(GalvoTix.States.OneShot, GalvoTix.instance.CurrentState);
            game.Run("key Escape", "frames 60");
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);
            // Back pauses a run started from the menu, instead of going to the boost panel.
            game.StartRun(150);
            game.Run("key Escape", "frames 20");
            Assert.Equal(GalvoTix.States.Paused, GalvoTix.instance.CurrentState);
        }
    }

    [Fact]
    public void HudButtonsUseNoHurryAndSonicWaveWhichEndsInATimedInvulnerability()
    {
        using (var game = ToOneShot(3000))
        {
            game.Run("tap noHurry/Icon Part", "tap pinch/Icon Part", "tap Play Icon", "frames 150");
            Assert.Equal(GalvoTix.States.Playing, GalvoTix.instance.CurrentState);
            // The HUD toggle reads state 0 before the boost is used and 1 after.
            Assert.Equal(0, Hud("Bottom Left Panel/noHurry").StateNum);

            game.Run("tap noHurry", "frames 5");
            Assert.True(GalvoTix.Perk.NoHurry.IsActive);
            Assert.Equal(1, Hud("Bottom Left Panel/noHurry").StateNum);
            Assert.Contains("Flurry event (timed): Perk_NoHurry_Activated", game.Log);

            game.Run("tap sonicWave", "frames 2");
            Assert.True(GalvoTix.Perk.MosesOfTheUniverse.IsActive);
            // Input stays locked while the sonic wave runs and is released when it ends.
            Assert.True(GalvoTix.Input.IsLocked);
            game.Frames(20);
            // The wave lasts four 0.1 s sweeps, then hands over to a 2 s invulnerability.
            Assert.False(GalvoTix.Perk.MosesOfTheUniverse.IsActive);
            Assert.False(GalvoTix.Input.IsLocked);
            Assert.True(GalvoTix.Perk.Invulnurability.IsActive);
            Assert.Equal(1, Hud("Bottom Left Panel/sonicWave").StateNum);
            // Ninety more frames outlast the 2 s invulnerability. Its end and the wave's end are
            // both logged.
            game.Frames(90);
            Assert.False(GalvoTix.Perk.Invulnurability.IsActive);
            Assert.Contains("Flurry: end timed event Perk_Invulnurability_Activated", game.Log);
            Assert.Contains("Flurry: end timed event Perk_MosesOfTheUniverse_Activated", game.Log);
        }
    }

    [Fact]
    public void DoubleTapWithAFullResourceBarStartsInvulnerabilityThatEndsAndDrainsTheBar()
    {
        using (var game = ToOneShot(0))
        {
            game.Run("tap Play Icon", "frames 100");
            // A double tap before the bar is full does nothing.
            game.Run("touch began 640 600", "touch ended 640 600", "touch began 640 600", "touch ended 640 600", "frames 5");
            Assert.False(GalvoTix.Perk.Invulnurability.IsActive);

            var bar = GalvoTix.GUI.InGameHud.ResourceBar;
            // `AddProgress` is repeated until the bar locks, which is what enables
            // invulnerability.
            while (!bar.locked)
                bar.AddProgress(1f);
            Assert.True(GalvoTix.Perk.Invulnurability.IsEnabled);
            Assert.Equal("Active", bar.GetComponent<UIStateToggleBtn>().StateName);

            game.Run("touch began 640 600", "touch ended 640 600", "touch began 640 600", "touch ended 640 600", "frames 5");
            Assert.True(GalvoTix.Perk.Invulnurability.IsActive);
            game.Frames(200);
            Assert.False(GalvoTix.Perk.Invulnurability.IsActive);
            Assert.False(GalvoTix.Perk.Invulnurability.IsEnabled);
            // When invulnerability ends, the bar is empty again and its toggle is back to
            // "Normal".
            Assert.Equal(0f, bar.Value);
            Assert.Equal("Normal", bar.GetComponent<UIStateToggleBtn>().StateName);
        }
    }

    [Fact]
    public void DoubleTapInTheFirstSecondsStartsHeadStartOnlyWithItsPrice()
    {
        // 2500 is exactly the head start's price, so it is offered.
        using (var game = ToOneShot(2500))
        {
            // Twenty frames in, the run is still in its opening seconds, where a double tap starts
            // the head start.
            game.Run("tap Play Icon", "frames 20");
            Assert.True(GalvoTix.Perk.HeadStart.IsEnabled);
            game.Run("touch began 640 600", "touch ended 640 600", "touch began 640 600", "touch ended 640 600", "frames 5");
            Assert.True(GalvoTix.Perk.HeadStart.IsActive);
            Assert.False(GalvoTix.Perk.HeadStart.IsEnabled);
            Assert.Contains("Perk_HeadStart_Activated", game.Log);

            // A planet's field entered with the head start banks its whole score at once: nothing is left to give again.
            Vector3 side = Vector3.Cross(Vector3.up, OuterComet.rigidBodyInstance.velocity.normalized);
            // The planet is placed 1.4 units to the comet's side, so the comet is inside its
            // field.
            var planet = GalvoTix.Pool.GetObjectForName("Planet.Rich.Low", false, OuterComet.transformInstance.position + side * 1.4f, Quaternion.identity, null);
            var field = planet.GetComponentInChildren<TriggerField>();
            game.Frames(2);
            Assert.True(field.ScoreLeft <= 0f, "score left " + field.ScoreLeft);
        }
        // Below the 2500 price the head start is not offered.
        using (var game = ToOneShot(100))
        {
            game.Run("tap Play Icon", "frames 20");
            Assert.False(GalvoTix.Perk.HeadStart.IsEnabled);
            game.Run("touch began 640 600", "touch ended 640 600", "touch began 640 600", "touch ended 640 600", "frames 5");
            Assert.False(GalvoTix.Perk.HeadStart.IsActive);
        }
    }

    [Fact]
    public void SpawnRandomPerkTakesOnlyThePerkItStartsOutOfThePool()
    {
        using (var game = GameSession.AtMenu())
        {
            // Level 1 makes Magneto and Rage available alongside Rare.
            GalvoTix.Perk.Magneto.Level = 1;
            GalvoTix.Perk.Rage.Level = 1;
            game.Run("tap Play Button", "frames 60", "tap Play Icon", "frames 5");
            var names = new[] { "Magneto", "Rage", "Rare" };
            Assert.All(names, n => Assert.True(GalvoTix.Perk.IsPerkAvailable(n), n));
            // Each spawn makes exactly one of the three unavailable, so the count goes 2, 1, 0.
            for (int left = 2; left >= 0; left--)
            {
                GalvoTix.Perk.SpawnRandomPerk();
                Assert.Equal(left, names.Count(GalvoTix.Perk.IsPerkAvailable));
            }
        }
    }

    [Fact]
    public void MagnetoDrainsAFieldWithinItsComboChanceAndNoFurtherThanItsLastResource()
    {
        using (var game = GameSession.AtMenu())
        {
            // The multiplier level is set before `StartRun` so that the run uses it.
            GalvoTix.Shop.leveledItems["coinMulti"].Level = 5;
            game.StartRun();
            GalvoTix.Perk.Magneto.Level = 1;
            GalvoTix.Perk.Magneto.ActivatePerk();
            // Rich planets beside the comet, in the magnet's reach but clear of the comet, until one holds a diamond.
            Vector3 side = Vector3.Cross(Vector3.up, OuterComet.rigidBodyInstance.velocity.normalized);
            TriggerField field = null;
            // Rich planets are placed 7 units to the side, and each one without a diamond goes
            // back to the pool. There are at most 40 tries.
            for (int i = 0; i < 40 && (field == null || field.DiamondCount == 0); i++)
            {
                if (field != null)
                    GalvoTix.Pool.Recycle(field.transform.parent.gameObject);
                field = GalvoTix.Pool.GetObjectForName("Planet.Rich.Low", false, OuterComet.transformInstance.position + side * 7f, Quaternion.identity, null).GetComponentInChildren<TriggerField>();
            }
            Assert.Equal(1, field.DiamondCount);
            game.Frames(6);
            // Magneto level 1 has no combo chance.
            Assert.True(field.CanGiveCombo);

            // The field's resources are taken (as a rage kill does); a diamond stays for the comet only.
            int taken = field.ResourceLeft;
            // `TakeResources` returns the amount it took, here every resource the field held.
            Assert.Equal(taken, field.TakeResources(taken));
            Assert.Equal(0, field.ResourceLeft);
            int plundered = GalvoTix.Objectives.PlanetsPlundered;
            // Thirty frames under the magnet take nothing more, leave the diamond in place and
            // count no plunder.
            game.Frames(30);
            Assert.Equal(0, field.ResourceLeft);
            Assert.Equal(1, field.DiamondCount);
            Assert.Equal(plundered, GalvoTix.Objectives.PlanetsPlundered);
        }
    }
}
