// Stands in for the main scene's menu panels under "[]UI Camera/Panel Manager" (children and paths the panel classes look up).
using System;
using UnityEngine;

public static partial class SceneUI
{
    /// <summary>The 13 panels, as children in UIPanelManager.PanelName order (the manager indexes its children).</summary>
    static void BuildPanels(Transform manager)
    {
        // Built once and handed to both the Objectives and Secrets panels, so the two panels share
        // one row prefab and a change to it shows up in both.
        var objectiveItem = ObjectiveItemPrefab();
        // The same icon prefab goes to the Store, Customization Preview and One Shot panels, which
        // each clone it and pick the item key's state.
        var icon = IconPrefab();

        // The calls below must stay in this order, because each one appends the next child under
        // the manager. Swapping two of them would swap those two panels' positions among the
        // manager's children.
        ObjectivesLike<ObjectivesPanel>("Objectives", manager, objectiveItem);
        Settings(manager);
        Stats(manager);
        Info(manager);
        // LeaderboardPanel satisfies the ObjectivesPanel constraint, so it reuses the shared list
        // layout but gets its own row prefab instead of the objective row.
        var leaderboard = ObjectivesLike<LeaderboardPanel>("Leaderboard", manager, LeaderboardItemPrefab());
        // ObjectivesLike sets only itemPrefab, so the leaderboard's extra material is assigned on
        // the returned panel afterwards.
        leaderboard.profilePictureMaterial = Art.Material("Profile Picture");
        ObjectivesLike<SecretsPanel>("Secrets", manager, objectiveItem);
        Store(manager, icon);
        CustomizationPreview(manager, icon);
        OneShot(manager, icon);
        MainMenu(manager);
        GameOver(manager);
        Pause(manager);
        Achievements(manager);

        // Both components go on only after every panel child exists. Moving these lines above the
        // panel calls would add them to a manager that has no children yet.
        Make.Add<UIPanelManager>(manager.gameObject);
        Make.Add<UIPanelsHiddenAtStart>(manager.gameObject);
    }

    /// <summary>A panel object with its UIPanel and game panel class (added last, with the transition sound).</summary>
    static T Panel<T>(GameObject go, Action<T> init = null, int bringInSteps = 1) where T : BasePanel
    {
        // The transition length is fixed at 0.4 for every panel. bringInSteps is 1 for all panels
        // except Achievements, which passes 3.
        Make.Add<UIPanel>(go, p => p.transitions = PanelTransitions(0.4f, bringInSteps));
        return Make.Add<T>(go, p =>
        {
            // The sound is set before the caller's init runs, so an init that assigns
            // transitionSound would override it.
            p.transitionSound = Art.Clip("Panel Transition");
            // With a null init, the panel gets only its transition sound.
            if (init != null)
                init(p);
        });
    }

    static Transform Group(GameObject panel)
    {
        // Most panels hang their controls under this default node. One Shot instead builds its own
        // "Group" with a depth offset.
        return Node("Group", panel.transform).transform;
    }

    static void BackButton(Transform group, string name = "Button Back")
    {
        // Bottom-left at (-6.5, -4.2). Achievements puts its "Button Next" at the mirrored (6.5,
        // -4.2) and has no back button.
        Button(name, group, -6.5f, -4.2f);
    }

    /// <summary>"TopCenter/Resource" with the resource counter "control_text" and the "+ Button" (to the resource market).</summary>
    static Transform ResourceCounter(GameObject panel)
    {
        // The TopCenter node is returned, not Resource, so callers can add siblings to it. Main
        // Menu puts its Logo at x -2.5, opposite the counter at +2.5.
        var top = Node("TopCenter", panel.transform, 0f, 4.3f);
        var resource = Node("Resource", top.transform, 2.5f, 0f);
        Text("control_text", resource.transform, 0f, 0f, 0.5f);
        // Placed 2 units right of the counter text inside the same Resource node.
        Button("+ Button", resource.transform, 2f, 0f, 0.7f, 0.7f);
        return top.transform;
    }

    /// <summary>
    /// Objectives, Leaderboard and Secrets all share this layout: back button, title, a 13 by 7
    /// vertical list, and a list camera.
    /// </summary>
    static T ObjectivesLike<T>(string name, Transform manager, GameObject item) where T : ObjectivesPanel
    {
        var go = Node(name, manager);
        var group = Group(go);
        BackButton(group);
        Title(group);
        List<BatchInsertUIScrollList>("UIList", group, 0f, -0.3f, UIScrollList.ORIENTATION.VERTICAL, 13f, 7f);
        // Objectives-like panels pass false here, while Store passes true.
        ListCamera(go.transform, false);
        return Panel<T>(go, p => p.itemPrefab = item);
    }

    static void Settings(Transform manager)
    {
        var go = Node("Settings", manager);
        var group = Group(go);
        BackButton(group);
        Title(group);

        var audio = Node("Audio", group, -4f, 1.5f).transform;
        Text("Title", audio, 0f, 1.5f);
        var music = Node("Music", audio, 0f, 0.5f).transform;
        // This toggle has a single "Normal" state.
        Toggle("Music Text Button", music, -2.5f, 0f, "Normal");
        Slider("Music Slider", music, 1f, 0f);
        var sfx = Node("SFX", audio, 0f, -0.5f).transform;
        Toggle("SFX Text Button", sfx, -2.5f, 0f, "Normal");
        Slider("SFX Slider", sfx, 1f, 0f);

        var game = Node("Game", group, 4f, 1.5f).transform;
        Text("Title", game, 0f, 1.5f);
        var sensivity = Node("Sensivity", game, 0f, 0.5f).transform;
        Text("Text", sensivity, -2.5f, 0f);
        Slider("Sensivity Slider", sensivity, 1f, 0f);
        var tutorial = Node("Tutorial", game, 0f, -0.5f).transform;
        Text("Text", tutorial, -2.5f, 0f);
        // "On" is listed first, so it is state 0.
        Toggle("Tutorial Control", tutorial, 1f, 0f, "On", "Off");
        var camera = Node("Camera", game, 0f, -1.5f).transform;
        Text("Text", camera, -2.5f, 0f);
        // The states are the enum's names in declaration order, so adding a camera mode adds a
        // state at the matching position.
        Toggle("Camera Control", camera, 1f, 0f, Enum.GetNames(typeof(CameraManager.GameCameraMode)));
        // SettingsPanel.Start names one state after each language (except None) and parses the name on tap.
        var language = Node("Language", game, 0f, -2.5f).transform;
        Text("Text", language, -2.5f, 0f);
        Toggle("Language Control", language, 1f, 0f, Array.FindAll(Enum.GetNames(typeof(LanguageManager.Languages)), n => n != "None"));

        var ads = Node("Ads", group, -4f, -2.5f).transform;
        Text("Title", ads, 0f, 0.8f);
        // The inner node reuses the name "Ads", so the row's path is "Ads/Ads" under the group.
        var adsRow = Node("Ads", ads, 0f, -0.2f).transform;
        Text("Text", adsRow, -2.5f, 0f);
        Toggle("Ads Control", adsRow, 1f, 0f, "On", "Off");

        Panel<SettingsPanel>(go);
    }

    static void Stats(Transform manager)
    {
        var go = Node("Stats", manager);
        var group = Group(go);
        BackButton(group);
        Title(group);
        List<BatchInsertUIScrollList>("UIList", group, 0f, -0.3f, UIScrollList.ORIENTATION.VERTICAL, 13f, 7f);
        // Unlike the objective row, this row prefab is built here and used only by Stats: a 7-wide
        // title button at x -2 and its value text at x 4.
        var item = ListItemPrefab("Stat Item");
        Button("Title", item.transform, -2f, 0f, 7f, 0.8f);
        Text("control_text", item.transform, 4f, 0f);
        Panel<StatsPanel>(go, p => p.itemPrefab = item);
    }

    static void Info(Transform manager)
    {
        var go = Node("Info", manager);
        var group = Group(go);
        BackButton(group);
        Title(group);
        List<BatchInsertUIScrollList>("UIList", group, 0f, -0.3f, UIScrollList.ORIENTATION.VERTICAL, 13f, 7f);

        var item = ListItemPrefab("Team Item");
        var container = Button("Container", item.transform, 0f, 0.2f, 10f, 0.6f);
        // The job line sits 0.6 below the container's centre in smaller text (0.35).
        Text("job_text", container.transform, 0f, -0.6f, 0.35f);

        // InfoPanel copies "special_text" once per name, 0.5 below the previous one; the block keeps the prefab's name.
        var thanks = ListItemPrefab("Special Thanks");
        Text("control_text", thanks.transform, 0f, 0.5f);
        Text("special_text", thanks.transform, 0f, 0f, 0.35f);

        Panel<InfoPanel>(go, p =>
        {
            p.itemPrefab = item;
            p.specialThanksPrefab = thanks;
            // All three entries are marked as names.
            p.specialThanksList = new[]
            {
                new InfoPanel.SpecialThanksItem { thanksTo = "Our Families", isName = true },
                new InfoPanel.SpecialThanksItem { thanksTo = "Our Friends", isName = true },
                new InfoPanel.SpecialThanksItem { thanksTo = "All Playtesters", isName = true },
            };
            p.translators = new[] { "Elif Kaya", "Lucie Martin", "Marco Rossi", "Lena Schmidt", "Pablo Garcia" };
        });
    }

    static void Store(Transform manager, GameObject icon)
    {
        var go = Node("Store", manager);
        var group = Group(go);
        BackButton(group);
        Title(group);
        // The tabs scroll horizontally in a 14 by 7.5 list. Each tab from StoreTabPrefab holds its
        // own vertical list, so rows scroll inside tabs that scroll sideways.
        List<BatchInsertUIScrollList>("Tab List", group, 0f, -0.5f, UIScrollList.ORIENTATION.HORIZONTAL, 14f, 7.5f);
        // The arrows sit 2 units either side of this node, below the tab list.
        var tabButtons = Node("TabButtons", group, 0f, -4.3f).transform;
        Button("Left Arrow", tabButtons, -2f, 0f, 0.8f, 0.8f);
        Button("Right Arrow", tabButtons, 2f, 0f, 0.8f, 0.8f);
        ResourceCounter(go);
        ListCamera(go.transform, true);

        Panel<StoreNewPanel>(go, p =>
        {
            p.tabSlideSound = Art.Clip("Tab Slide");
            p.tabPrefab = StoreTabPrefab();
            p.subtitlePrefab = SubtitlePrefab();
            // The same builder makes both row kinds. Only the leveled one gets the five-mark
            // "Level Bar", and its title uses plain text instead of dynamic sizing.
            p.leveledItemPrefab = ShopItemPrefab("Leveled Item", true);
            p.ItemPrefab = ShopItemPrefab("Shop Item", false);
            p.resourceTab = ResourceTabPrefab();
            p.tabDot = TabDotPrefab();
            p.iconPreFab = icon;
        });
    }

    static void CustomizationPreview(Transform manager, GameObject icon)
    {
        var go = Node("Customization Preview", manager);
        var group = Group(go);
        BackButton(group);
        Button("Title", group, 0f, 4f, 5f, 0.9f);
        Toggle("Button Buy", group, 5.5f, -4.2f, "Idle", "Selected");
        var info = Node("Item Info", group, 5.5f, -3f).transform;
        Text("Name", info, 0f, 0.4f);
        Text("Price", info, 0f, -0.3f, 0.4f);
        // Arrow positions are relative to this node at x -6.5. Local x values 4 and 9 put them at
        // -2.5 and 2.5 in the group, both at y -3.
        var tabButtons = Node("TabButtons", group, -6.5f, 0f).transform;
        Button("Left Arrow", tabButtons, 4f, -3f, 0.8f, 0.8f);
        Button("Right Arrow", tabButtons, 9f, -3f, 0.8f, 0.8f);
        ResourceCounter(go);

        // The tab button prefab is built here rather than among the shared prefabs. Its two states
        // are "Normal" and "Selected".
        var tab = Make.Prefab("Tab Button", null, UILayer);
        Make.Add<UIStateToggleBtn>(tab, b => b.states = new[] { new ToggleStateInfo("Normal"), new ToggleStateInfo("Selected") });

        Panel<CustomizationPreviewPanel>(go, p =>
        {
            p.tabButton = tab;
            p.iconPreFab = icon;
            p.tabSlideSound = Art.Clip("Tab Slide");
        });
    }

    static void OneShot(Transform manager, GameObject icon)
    {
        var go = Node("One Shot", manager);
        // This panel builds "Group" directly, with a depth of -0.5, instead of calling Group, and
        // hangs no controls under it.
        Node("Group", go.transform, 0f, 0f, -0.5f);
        ResourceCounter(go);
        // Play and Back sit at x 6.5 and -6.5 and share the "Normal"/"Loop" state pair.
        Toggle("Play Icon", go.transform, 6.5f, 0f, 0f, false, new[] { "Normal", "Loop" });
        Toggle("Back Icon", go.transform, -6.5f, 0f, 0f, false, new[] { "Normal", "Loop" });

        // One row per one-shot item; OneShotPanel names it after the item key and parents the icon under "Icon Part".
        var item = Make.Prefab("One Shot Item", null, UILayer);
        var iconPart = Toggle("Icon Part", item.transform, -3f, 0f, 0f, false, new[] { "Normal", "Selected" });
        Text("Price Value", Node("Price", iconPart.transform, 0f, -0.7f).transform, 0f, 0f, 0.35f);
        var desc = Node("Desc Part", item.transform, 1.5f, 0f).transform;
        Text("Title", desc, 0f, 0.35f);
        // maxWidth 7 limits the line width of the description text.
        Text("Desc", desc, 0f, -0.35f, 0.3f).maxWidth = 7f;

        Panel<OneShotPanel>(go, p =>
        {
            p._oneShotItem = item;
            p.iconPreFab = icon;
        });
    }

    static void MainMenu(Transform manager)
    {
        var go = Node("Main Menu", manager);
        var social = Node("Social Button Group", go.transform, 6.5f, -4f).transform;
        Toggle("Social Button", social, 0f, 0f, 0f, false, new[] { "Close", "Open" });
        // These five states are shared by the three service buttons below, which start hidden.
        // They stack at y 1, 2 and 3 above the social toggle at 0.
        string[] socialStates = { "Reset", "Close", "Open", "Close Active", "Open Active" };
        Toggle("Facebook Button", social, 0f, 1f, 0f, false, socialStates).Hide(true);
        Toggle("Twitter Button", social, 0f, 2f, 0f, false, socialStates).Hide(true);
        Toggle("G+ Button", social, 0f, 3f, 0f, false, socialStates).Hide(true);

        var bottomRight = Node("Bottom Right Button Set", go.transform, 4f, -4f).transform;
        // The buttons sit at x -1, 0 and 1 in a set placed at (4, -4), which puts them at x 3, 4
        // and 5 on the panel.
        Button("Settings Button", bottomRight, -1f, 0f, 0.9f, 0.9f);
        Button("Stats Button", bottomRight, 0f, 0f, 0.9f, 0.9f);
        // Its state follows the Facebook sign-in (set by code); the tap handler reads it, so a tap must not advance it.
        Toggle("LeaderBoard Button", bottomRight, 1f, 0f, 0f, false, new[] { "InActive", "Active" }).advanceOnTap = false;

        Button("Info Button", go.transform, -7.5f, -4f, 0.9f, 0.9f);
        Button("Exit Button", go.transform, -7.5f, 4f, 0.9f, 0.9f);

        var top = ResourceCounter(go);
        Button("Logo", top, -2.5f, 0f, 4f, 1.2f);

        // Only the middle set goes under "Group". The other Main Menu controls are direct children
        // of the panel.
        var middle = Node("Middle Button Set", Group(go), 0f, 0f).transform;
        var play = Button("Play Button", middle, 0f, 0.5f, 2f, 2f);
        // A depth of -0.1 places the icon just in front of its play button.
        Toggle("Play Icon", play.transform, 0f, 0f, -0.1f, false, new[] { "Normal", "Loop" });
        Button("Objectives Button", middle, -2.5f, -1.5f, 2f, 1f);
        Button("Shop Button", middle, 2.5f, -1.5f, 2f, 1f);

        Panel<MainMenuPanel>(go);
    }

    static void GameOver(Transform manager)
    {
        var go = Node("Game Over", manager);
        // The count-up sound sits on the panel object itself, not on any child.
        Make.Sound(go, Art.Clip("Count Up"));
        var group = Group(go);
        Title(group);

        var score = Node("Score", group, 0f, 2f).transform;
        var box = Button("Box", score, 0f, 0f, 6f, 1.2f);
        Button("Facebook", box.transform, 3.8f, 0.3f, 0.7f, 0.7f);
        Button("Twitter", box.transform, 3.8f, -0.4f, 0.7f, 0.7f);
        Toggle("Score", score, -2f, 1f, "Normal", "HiScore");
        Toggle("HiScore", score, 2f, 1f, "Normal", "HiScore");

        // Rows step down by 0.9: Distance at 0.3, Combo at -0.6, Resources at -1.5. The buttons
        // below start at -3.2.
        float y = 0.3f;
        foreach (var row in new[] { "Distance", "Combo", "Resources" })
        {
            var line = Node(row, group, 0f, y).transform;
            Button("Line", line, -2f, 0f, 4f, 0.7f);
            Button("Box", line, 2.5f, 0f, 3f, 0.7f);
            y -= 0.9f;
        }

        Button("Shop Button", group, -4f, -3.2f, 2f, 0.8f);
        Button("Objective Button", group, 4f, -3.2f, 2f, 0.8f);
        Button("Button Main Menu", group, -2f, -4.2f, 3f, 0.8f);
        Button("Button Restart", group, 2f, -4.2f, 3f, 0.8f);

        Panel<GameOverPanel>(go);
    }

    static void Pause(Transform manager)
    {
        var go = Node("Pause Menu", manager);
        var group = Group(go);
        // The five buttons step down by 1 from y 2, ending with Main Menu at -2.
        float y = 2f;
        foreach (var name in new[] { "Button Resume", "Button Restart", "Button Objectives", "Button Settings", "Button Main Menu" })
        {
            Button(name, group, 0f, y, 4f, 0.8f);
            y -= 1f;
        }
        Panel<PausePanel>(go);
    }

    static void Achievements(Transform manager)
    {
        var go = Node("Achievements", manager);
        var group = Group(go);
        Title(group);
        Button("Button Next", group, 6.5f, -4.2f);
        // This is the only panel list built as UIScrollListExtended. The others use
        // BatchInsertUIScrollList.
        List<UIScrollListExtended>("UIList", group, 0f, -0.3f, UIScrollList.ORIENTATION.VERTICAL, 13f, 7f);

        // Each row is a small panel that AchievementPanel brings in after adding it.
        var item = ListItemPrefab("Achievement Item");
        // Rows get a shorter transition (0.3) than the panels' 0.4, with one bring-in step.
        Make.Add<UIPanel>(item, p => p.transitions = PanelTransitions(0.3f, 1));
        // Descriptions are grouped under a single-state toggle rather than a plain node.
        var desc = Toggle("Desc Part", item.transform, 0f, 0f, 0f, false, new[] { "Normal" });
        Text("Title", desc.transform, -1f, 0.3f);
        Text("Desc", desc.transform, -1f, -0.3f, 0.3f);
        // The prize text lives under a "Prize" node at x 4.5, on the row's right side.
        Text("control_text", Node("Prize", item.transform, 4.5f, 0f).transform, 0f, 0f, 0.35f);

        // AchievementPanel waits for the third step of its bring-in before listing the achievements.
        Panel<AchievementPanel>(go, p => p.itemPrefab = item, 3);
    }
}
