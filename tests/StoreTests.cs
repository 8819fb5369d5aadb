/*
 * Drives the store, the customization preview and the resource market with GameSession's typed
 * commands ("tap", "frames", "touch", "key"). It checks the result through the GalvoTix
 * singletons, the text that Show prints, Flurry events and the session log. AtStore opens the
 * store with a given balance, Count counts matches in the log, and PackOfPooled tells which theme
 * pack a pooled planet was built from by comparing shared meshes. Tests that check persistence
 * start a new session with Restart and AtMenu and read the same values back.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StoreTests
{
    /// <summary>
    /// Show path prefix of the items in the store's tab list; the comet item and the market
    /// subtitle reached by swiping or with the arrows are printed under this same prefix.
    /// </summary>
    const string Perks = "Store/Group/Tab List/Mover/Tab(Clone)/UIList/Mover/";

    /// <summary>
    /// Deposits before tapping Shop, so the store opens with exactly that balance. The caller owns
    /// the returned session and disposes it through its using block.
    /// </summary>
    static GameSession AtStore(int resources)
    {
        var game = GameSession.AtMenu();
        GalvoTix.Score.DepositResources(resources);
        game.Run("tap Shop Button", "frames 60");
        Assert.Equal(GalvoTix.States.Store, GalvoTix.instance.CurrentState);
        return game;
    }

    /// <summary>
    /// Counts non-overlapping matches, because each search restarts just past the previous match:
    /// Count("aaaa", "aa") finds index 0, then index 2, and returns 2.
    /// </summary>
    static int Count(string text, string part)
    {
        int count = 0;
        for (int at = text.IndexOf(part); at >= 0; at = text.IndexOf(part, at + part.Length))
            count++;
        return count;
    }

    [Fact]
    public void BuyingAPerkLevelsItUpAtItsPriceAndTheNextLevelIsTooDear()
    {
        // Worked numbers: 300 held, level 1 of magnet costs 250, which leaves 50; the next level's
        // price reads 1,000.
        using (var game = AtStore(300))
        {
            game.Run("tap magnet/Icon Part", "frames 10");
            var shown = game.Show();
            Assert.Equal(1, GalvoTix.Shop.leveledItems["magnet"].Level);
            Assert.Equal(50, GalvoTix.Score.AvaibleTotalResourcesActual);
            Assert.Contains(Perks + "magnet/Icon Part/Price/control_text: 1,000", shown);
            Assert.Contains(Perks + "magnet/Desc Part/Desc: Pulls stardust toward you. Level 2 of 5.", shown);
            Assert.Equal(0, GalvoTix.Shop.leveledItems["rage"].Level);
            var bought = FlurryAgent.Events.Single(e => e.Key == "Transaction_Successful").Value;   // the price paid, not the next level's
            // The event records the price actually paid; here fullPrice and price both read 250.
            Assert.Equal(new[] { "magnet", "250", "250" }, new[] { bought["name"], bought["fullPrice"], bought["price"] });

            // With 50 left, the 1,000 level cannot be bought: the level and the balance stay the
            // same, and the popup asks for 1000 − 50 = 950 more.
            game.Run("tap magnet/Icon Part", "frames 10");
            shown = game.Show();
            Assert.Equal(1, GalvoTix.Shop.leveledItems["magnet"].Level);
            Assert.Equal(50, GalvoTix.Score.AvaibleTotalResourcesActual);
            Assert.Contains("Popup/MessageBox/Box/Desc: You need 950 more stardust. Get some now?", shown);

            // Tabs: a left swipe and the arrows move between perks, customization and the market.
            game.Run("tap Button No", "frames 10", "touch began 1000 360", "frames 1", "touch moved 600 360", "frames 1", "touch ended 300 360", "frames 40");
            // After No, one left swipe moves one tab on, to customization, where the comet entry
            // shows. The right arrow then reaches the market, and two left arrows come back to
            // perks.
            Assert.Contains(Perks + "comet/Desc Part/Title: Comet", game.Show());
            game.Run("tap Right Arrow", "frames 40");
            Assert.Contains(Perks + "Container/Subtitle/control_text: Free Stardust", game.Show());
            game.Run("tap Left Arrow", "frames 40", "tap Left Arrow", "frames 40");
            Assert.Contains(Perks + "magnet/Icon Part/Price/control_text: 1,000", game.Show());

            // Back returns to the main menu, and the perk object shows the level the shop
            // recorded.
            game.Run("tap Button Back", "frames 60");
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);
            Assert.Equal(1, GalvoTix.Perk.Magneto.Level);
        }
    }

    [Fact]
    public void AfterYesOnTheTooDearPopupBackLeavesTheStoreAndThePreview()
    {
        // With nothing held, any perk tap raises the too-dear popup, and Yes goes to the market;
        // one Escape from there returns straight to the main menu.
        using (var game = AtStore(0))
        {
            game.Run("tap magnet/Icon Part", "frames 10", "tap Button Yes", "frames 60", "key Escape", "frames 60");
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);

            // This second route reaches the market from the preview's Buy, so each Escape steps
            // back one screen: market, then preview, then store, then menu, in the order the loop
            // checks.
            game.Run("tap Shop Button", "frames 60", "tap Right Arrow", "frames 40", "tap comet/Icon Part", "frames 60",
                "tap Customization Preview/Group/TabButtons/Right Arrow", "tap Customization Preview/Group/TabButtons/Right Arrow", "frames 10",
                "tap Button Buy", "frames 10", "tap Button Yes", "frames 60");
            Assert.Equal(GalvoTix.States.ResourceMarket, GalvoTix.instance.CurrentState);
            foreach (var state in new[] { GalvoTix.States.CustomizationPreview, GalvoTix.States.Store, GalvoTix.States.MainMenu })
            {
                game.Run("key Escape", "frames 90");
                Assert.Equal(state, GalvoTix.instance.CurrentState);
            }
        }
    }

    /// <summary>
    /// Comets are identified by reference equality of the inner child's shared mesh, which
    /// instances share with the prefab they were made from.
    /// </summary>
    static Mesh InnerMesh(GameObject comet)
    {
        return comet.transform.FindChild("Inner Comet").GetComponent<MeshFilter>().sharedMesh;
    }

    [Fact]
    public void ABoughtAndSelectedCometStyleIsFlownInTheNextRunAndSaved()
    {
        // 1,000 held; the comet tile opens the preview on the classic style.
        using (var game = AtStore(1000))
        {
            game.Run("tap Right Arrow", "frames 40", "tap comet/Icon Part", "frames 60");
            Assert.Equal(GalvoTix.States.CustomizationPreview, GalvoTix.instance.CurrentState);
            Assert.Contains("Customization Preview/Group/Item Info/Name: Classic Comet", game.Show());

            // Browsing to a style too dear: the preview shows it, buying it asks for more, and going back keeps the old comet.
            game.Run("tap Customization Preview/Group/TabButtons/Right Arrow", "tap Customization Preview/Group/TabButtons/Right Arrow", "frames 10");
            // CometStyle follows the style being browsed, while SelectionComet keeps the chosen
            // one. The popup's 9000 more with 1,000 held implies a price of 10,000.
            Assert.Equal(CustomizationManager.CometStyles.cometSteamPunk, GalvoTix.Customize.CometStyle);
            game.Run("tap Button Buy", "frames 10");
            Assert.Contains("Popup/MessageBox/Box/Desc: You need 9000 more stardust. Get some now?", game.Show());
            game.Run("tap Button No", "frames 10", "tap Customization Preview/Group/Button Back", "frames 60");
            Assert.Equal(GalvoTix.States.Store, GalvoTix.instance.CurrentState);
            Assert.Equal(CustomizationManager.CometStyles.cometClassic, GalvoTix.Customize.SelectionComet);
            // Declining the purchase costs nothing: the balance is still 1,000.
            Assert.Equal(1000, GalvoTix.Score.AvaibleTotalResourcesActual);

            // One right arrow from classic reaches PanStarrs at ×1,000; buying with exactly 1,000
            // leaves 0 and marks it Selected.
            game.Run("tap comet/Icon Part", "frames 60", "tap Customization Preview/Group/TabButtons/Right Arrow", "frames 10");
            Assert.Contains("Customization Preview/Group/Item Info/Price: ×1,000", game.Show());
            game.Run("tap Button Buy", "frames 10");
            Assert.Contains("Customization Preview/Group/Button Buy/control_text: Selected", game.Show());
            Assert.True(GalvoTix.Shop.customizationItems["cometPanStarrs"].isBought);
            Assert.Equal(0, GalvoTix.Score.AvaibleTotalResourcesActual);

            // Leaves the preview and the store and starts a run, so the selected style is the one
            // actually spawned.
            game.Run("tap Customization Preview/Group/Button Back", "frames 60", "tap Store/Group/Button Back", "frames 60",
                "tap Play Button", "frames 60", "tap Play Icon", "frames 60");
            Assert.Equal(GalvoTix.States.Playing, GalvoTix.instance.CurrentState);
            Assert.Equal(CustomizationManager.CometStyles.cometPanStarrs, GalvoTix.Customize.CometStyle);
            var panStarrs = (GameObject)Resources.Load("Prefabs/Customization/Comets/cometPanStarrs/cometObject", typeof(GameObject));
            // The same shared mesh means the active comet was instantiated from the PanStarrs
            // prefab, and the next check means it is parented under the outer comet.
            Assert.Same(InnerMesh(panStarrs), InnerMesh(GalvoTix.Customize.ActiveComet));
            Assert.Same(OuterComet.transformInstance, GalvoTix.Customize.ActiveComet.transform.parent);

            // After a restart, the selection and the bought flag are read back from the save; the
            // steampunk style was only browsed, so it stays unbought.
            using (var again = GameSession.AtMenu(game.Restart()))
            {
                Assert.Equal(CustomizationManager.CometStyles.cometPanStarrs, GalvoTix.Customize.SelectionComet);
                Assert.True(GalvoTix.Shop.customizationItems["cometPanStarrs"].isBought);
                Assert.False(GalvoTix.Shop.customizationItems["cometSteamPunk"].isBought);
            }
        }
    }

    [Fact]
    public void MarketItemsAnswerUnpaidUntilTheBillingStandInIsToldToSucceedThenDepositOnceAndConsume()
    {
        // The + button on the menu's resource counter opens the market directly.
        using (var game = GameSession.AtMenu())
        {
            game.Run("tap Main Menu/TopCenter/Resource/+ Button", "frames 60");
            Assert.Equal(GalvoTix.States.ResourceMarket, GalvoTix.instance.CurrentState);

            game.Run("tap Item 1", "frames 10");
            // Without an armed success, a purchase reports failure and deposits nothing.
            Assert.Contains("Popup/MessageBox/Box/Title: Purchase Failed", game.Show());
            Assert.Equal(0, GalvoTix.Score.AvaibleTotalResourcesActual);
            game.Run("tap Button OK", "frames 10");

            // Arms a single success: Item 2 deposits 10,000, and the log shows its product
            // consumed exactly once.
            OnePF.OpenIAB.SucceedNextPurchase();
            game.Run("tap Item 2", "frames 10");
            Assert.Equal(10000, GalvoTix.Score.AvaibleTotalResourcesActual);
            Assert.Equal(1, Count(game.Log, "OpenIAB: consumed 10k.stardust"));
            Assert.DoesNotContain("Purchase Failed", game.Show());

            // Paid once: the next tap is unpaid again and deposits nothing more.
            game.Run("tap Item 2", "frames 10");
            // The armed success is used up, so this tap fails and the balance stays at 10,000.
            Assert.Contains("Popup/MessageBox/Box/Title: Purchase Failed", game.Show());
            game.Run("tap Button OK", "frames 10", "tap Store/Group/Button Back", "frames 60");
            Assert.Equal(10000, GalvoTix.Score.AvaibleTotalResourcesActual);
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);

            using (var again = GameSession.AtMenu(game.Restart()))
            {
                // The deposit survives a restart.
                Assert.Equal(10000, GalvoTix.Score.AvaibleTotalResourcesActual);
            }
        }
    }

    /// <summary>Takes a free planet of this name from the pool and tells which theme pack's prefab it was made from.</summary>
    static string PackOfPooled(string planet)
    {
        // The pooled object is placed far out at (500, 5, 500) and is recycled once its mesh has
        // been read, so the pool gets it back. The theme is the name up to the first '.', so
        // "Lava.Generic0" loads "Prefabs/Theme/<pack> Pack/Lava Theme/Lava.Generic0". A name
        // without '.' makes Substring throw. The first pack whose planet mesh is the same
        // reference is returned, and null if none matches.
        var pooled = GalvoTix.Pool.GetObjectForName(planet, true, new Vector3(500f, 5f, 500f), Quaternion.identity);
        Assert.NotNull(pooled);
        var mesh = pooled.transform.FindChild("Planet Model").GetComponent<MeshFilter>().sharedMesh;
        GalvoTix.Pool.Recycle(pooled);
        string theme = planet.Substring(0, planet.IndexOf('.'));
        foreach (var pack in new[] { "themeClassic", "themeSteamPunk", "themeAlien" })
        {
            var prefab = (GameObject)Resources.Load("Prefabs/Theme/" + pack + " Pack/" + theme + " Theme/" + planet, typeof(GameObject));
            if (prefab.transform.FindChild("Planet Model").GetComponent<MeshFilter>().sharedMesh == mesh)
                return pack;
        }
        return null;
    }

    [Fact]
    public void AThemeChangeRebuffersThePoolOnTheWayBackAndTheStoreReturnsThroughAReload()
    {
        // 18,000 held. The steampunk theme is bought and marked Selected in the preview, but the
        // active theme pack stays classic while the preview is open.
        using (var game = AtStore(18000))
        {
            Assert.Equal("themeClassic", PackOfPooled("Lava.Generic0"));
            game.Run("tap Right Arrow", "frames 40", "tap theme/Icon Part", "frames 60",
                "tap Customization Preview/Group/TabButtons/Right Arrow", "frames 10", "tap Button Buy", "frames 10");
            Assert.Contains("Customization Preview/Group/Item Info/Name: Steampunk Planets", game.Show());
            Assert.True(GalvoTix.Shop.customizationItems["themeSteamPunk"].isBought);
            Assert.Equal(CustomizationManager.ThemePack.themeClassic, GalvoTix.Customize.CurrentThemePack);

            // Tab 1 with one right arrow buys the PanStarrs tail, and the asserts below show the
            // tail selected; theme and tail together use up all 18,000. Back from the preview
            // applies the theme, and pooled planets already come from the steampunk pack.
            game.Run("tap Tab 1", "frames 10", "tap Customization Preview/Group/TabButtons/Right Arrow", "frames 10", "tap Button Buy", "frames 10",
                "tap Customization Preview/Group/Button Back", "frames 60");
            Assert.Equal(0, GalvoTix.Score.AvaibleTotalResourcesActual);
            Assert.Equal(CustomizationManager.ThemePack.themeSteamPunk, GalvoTix.Customize.CurrentThemePack);
            Assert.Equal("themeSteamPunk", PackOfPooled("Lava.Generic0"));
            Assert.Equal("themeSteamPunk", PackOfPooled("Electric.Generic2"));

            // Leaving the store after a theme change goes through a load; within 200 frames the
            // menu is back, rebufferNeeded is cleared, and a planet not checked before also comes
            // from the steampunk pack.
            game.Run("tap Store/Group/Button Back", "frames 5");
            Assert.True(GalvoTix.instance.IsLoading);
            game.Run("frames 200");
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);
            Assert.False(GalvoTix.instance.rebufferNeeded);
            Assert.Equal(CustomizationManager.TailStyles.tailPanStarrs, GalvoTix.Customize.TailStyle);
            Assert.Equal("themeSteamPunk", PackOfPooled("Toxic.Special"));
        }
    }
}
