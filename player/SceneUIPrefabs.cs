// Stands in for the UI prefabs the panels clone (list rows, store tabs, icons), with the children the panel code reads on the clones.
using UnityEngine;

public static partial class SceneUI
{
    /// <summary>A scroll-list row prefab (layer 21).</summary>
    static GameObject ListItemPrefab(string name)
    {
        var item = Make.Prefab(name, null, ListLayer);
        Make.Add<UIListItemContainer>(item);
        return item;
    }

    /// <summary>
    /// One icon with a state per item key; the one-shot, store and customization panels select the key's state.
    /// </summary>
    static GameObject IconPrefab()
    {
        var icon = Make.Prefab("Icon", null, UILayer);
        string[] keys =
        {
            "ouroburos", "noHurry", "fertility", "pinch",
            "magnet", "coinMulti", "thickGlacier", "rage", "resourceSatelite",
            "comet", "tail", "theme",
        };
        Make.Add<UIStateToggleBtn>(icon, b => b.states = System.Array.ConvertAll(keys, k => new ToggleStateInfo(k)));
        return icon;
    }

    /// <summary>
    /// An objectives/secrets row: the icon toggle (Closed, ClosedEnabled, Opened, OpenedEnabled; entering 2 or 3 ends
    /// by scrolling to the row) with "Icon" and "Padding", and the Title, Description and Prize toggles (Closed, Opened).
    /// </summary>
    static GameObject ObjectiveItemPrefab()
    {
        var item = ListItemPrefab("Objective Item");
        var container = Node("Container", item.transform).transform;

        var icon = Toggle("Icon Background", container, -5.5f, 0f, 0f, false,
            new[] { "Closed", "ClosedEnabled", "Opened", "OpenedEnabled" },
            Wait("Closed", 0.3f), Wait("ClosedEnabled", 0.3f), Wait("Opened", 0.3f), Wait("OpenedEnabled", 0.3f));
        icon.width = icon.height = 1f;
        // ObjectivesPanel reads the state on tap and sets the next one itself.
        icon.advanceOnTap = false;
        Button("Icon", icon.transform, 0f, 0f, 0.8f, 0.8f);
        Toggle("Padding", icon.transform, 0f, 0f, 0.1f, false, new[] { "Closed", "Opened" },
            Tween("Closed", EZAnimation.ANIM_TYPE.Scale, EZAnimation.ANIM_MODE.To, Vector3.one, Vector3.one, 0.3f),
            Tween("Opened", EZAnimation.ANIM_TYPE.Scale, EZAnimation.ANIM_MODE.To, new Vector3(1f, 2.5f, 1f), Vector3.one, 0.3f));

        var title = Toggle("Title", container, 0.5f, 0.2f, 0f, true, new[] { "Closed", "Opened" }, Wait("Closed", 0.3f), Wait("Opened", 0.3f));
        title.width = 8f;
        title.height = 0.5f;

        // Closing shrinks the description away (its end puts it at the row origin); opening brings it back below the title.
        var descriptionAt = new Vector3(0.5f, -0.7f, 0f);
        var opened = Tween("Opened", EZAnimation.ANIM_TYPE.Scale, EZAnimation.ANIM_MODE.To, Vector3.one, Vector3.one, 0.3f);
        opened.animationTypes = new[] { EZAnimation.ANIM_TYPE.Scale, EZAnimation.ANIM_TYPE.Translate };
        opened.animParams = new[] { opened.animParams[0], new AnimParams(opened) { mode = EZAnimation.ANIM_MODE.To, vec = descriptionAt, duration = 0.3f } };
        var description = Toggle("Description", container, descriptionAt.x, descriptionAt.y, 0f, true, new[] { "Closed", "Opened" },
            Tween("Closed", EZAnimation.ANIM_TYPE.Scale, EZAnimation.ANIM_MODE.To, Vector3.zero, Vector3.zero, 0.3f), opened);
        description.transform.localScale = Vector3.zero;
        description.transform.FindChild("control_text").GetComponent<SpriteText>().maxWidth = 8f;

        var prizeAt = new Vector3(2.51f, -0.1225297f, 0.001f);
        Toggle("Prize", container, prizeAt.x, prizeAt.y, prizeAt.z, true, new[] { "Closed", "Opened" },
            Tween("Closed", EZAnimation.ANIM_TYPE.Translate, EZAnimation.ANIM_MODE.To, prizeAt, prizeAt, 0.3f),
            Tween("Opened", EZAnimation.ANIM_TYPE.Translate, EZAnimation.ANIM_MODE.To, new Vector3(2.51f, -1.5f, 0.001f), Vector3.zero, 0.3f));
        return item;
    }

    /// <summary>A leaderboard row: picture box (Normal, Player, Invite) with picture and rank, name, score, divider lines.</summary>
    static GameObject LeaderboardItemPrefab()
    {
        var item = ListItemPrefab("Friend Item");
        var box = Toggle("Picture Box", item.transform, -5f, 0f, 0f, false, new[] { "Normal", "Player", "Invite" });
        Make.Model(Node("Picture", box.transform, 0f, 0f, -0.05f));
        Text("Rank", box.transform, -1f, 0f);
        Text("Name", item.transform, -3.5f, 0.25f);
        Make.Add<DynamicFontSizeSpriteText>(Node("Score", item.transform, -3.5f, -0.3f), s => s.characterSize = 0.4f);
        var above = Button("Line Above", item.transform, 0f, 0.6f, 12f, 0.05f);
        above.Hide(true);
        var below = Toggle("Line Below", item.transform, 0f, -0.6f, 0f, false, new[] { "Normal", "Player" });
        below.width = 12f;
        below.height = 0.05f;
        return item;
    }

    /// <summary>A store tab: its "Title" and a nested vertical "UIList" (rows leave it inactive when scrolled out).</summary>
    static GameObject StoreTabPrefab()
    {
        var tab = ListItemPrefab("Tab");
        Button("Title", tab.transform, 0f, 3.4f, 6f, 0.8f);
        List<BatchInsertUIScrollList>("UIList", tab.transform, 0f, -0.4f, UIScrollList.ORIENTATION.VERTICAL, 14f, 6.4f).deactivateOnScroll = true;
        return tab;
    }

    static GameObject SubtitlePrefab()
    {
        var subtitle = ListItemPrefab("Subtitle Item");
        Button("Subtitle", subtitle.transform, 0f, 0f, 10f, 0.7f);
        return subtitle;
    }

    /// <summary>A store row: "Icon Part" (tapped; the icon clone goes under it) with "Price", the "Desc Part" texts, and
    /// for leveled perks a "Level Bar" of five "Level i" marks.</summary>
    static GameObject ShopItemPrefab(string name, bool leveled)
    {
        var item = ListItemPrefab(name);
        var iconPart = Toggle("Icon Part", item.transform, -5f, 0f, 0f, false, new[] { "Normal" });
        iconPart.width = iconPart.height = 1.4f;
        Button("Price", iconPart.transform, 0f, -0.9f, 1.5f, 0.4f);
        var desc = Node("Desc Part", item.transform, 0.5f, 0.2f).transform;
        if (leveled)
            Text("Title", desc, 0f, 0.3f);
        else
            Make.Add<DynamicFontSizeSpriteText>(Node("Title", desc, 0f, 0.3f), s => s.characterSize = 0.5f);
        Text("Desc", desc, 0f, -0.3f, 0.3f).maxWidth = 8f;
        if (leveled)
        {
            var bar = Node("Level Bar", item.transform, 0.5f, -0.75f);
            for (int i = 1; i <= 5; i++)
                Make.Model(Node("Level " + i, bar.transform, (i - 1) * 0.5f, 0f));
            Make.Add<StoreItemLevelBar>(bar);
        }
        return item;
    }

    /// <summary>The resource market tab content: "Subtitle" and "Items/Item 1..4", "Items/Facebook" (Active/Inactive), "Items/Twitter".</summary>
    static GameObject ResourceTabPrefab()
    {
        var tab = ListItemPrefab("Resource Tab");
        Button("Subtitle", tab.transform, 0f, 2.6f, 10f, 0.7f);
        var items = Node("Items", tab.transform).transform;
        for (int i = 1; i <= 4; i++)
            Toggle("Item " + i, items, -4.5f + (i - 1) * 3f, 0.8f, "Normal");
        Toggle("Facebook", items, -1.5f, -1.5f, "Active", "Inactive");
        Toggle("Twitter", items, 1.5f, -1.5f, "Normal");
        return tab;
    }

    static GameObject TabDotPrefab()
    {
        var dot = Make.Prefab("Tab Dot", null, UILayer);
        Make.Add<UIStateToggleBtn>(dot, b =>
        {
            b.width = b.height = 0.3f;
            b.states = new[] { new ToggleStateInfo("Closed"), new ToggleStateInfo("Opened") };
        });
        return dot;
    }
}
