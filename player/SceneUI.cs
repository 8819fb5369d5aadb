// Stands in for the UI half of the main scene (EZ GUI objects under "[]UI Camera", "[]UIManager" and the UI prefabs), built in code.
using System;
using UnityEngine;

/// <summary>
/// Builds what the game's UI code looks up: "[]UIManager", the root "[]UI Camera" with "Panel Manager" (the 13 menu
/// panels in UIPanelManager.PanelName order), "Game HUD", "Honeycomb", "Popup" and "Loading Panel", and the prefabs
/// the panels clone. Names and paths are the contract: the input delegates switch on the tapped object's name.
/// Layers: 14 UI, 19 popup, 21 scroll-list content. The roots are left inactive; the scene builder wakes them.
/// </summary>
public static partial class SceneUI
{
    const int UILayer = 14, PopupLayer = 19, ListLayer = 21;

    /// <summary>Layers the UI camera renders and taps reach (14, 19, 21); PopUpPanel.Close restores this mask.</summary>
    const int UIMask = (1 << UILayer) | (1 << PopupLayer) | (1 << ListLayer);

    static GameObject s_AchievementPopup;

    /// <summary>The pooled "Achievement Popup" (PopupManager gets it from the pool by that name).</summary>
    public static GameObject AchievementPopupPrefab
    {
        get
        {
            if (s_AchievementPopup == null)
                s_AchievementPopup = BuildAchievementPopup();
            return s_AchievementPopup;
        }
    }

    public static void Build()
    {
        // "[]UIManager" first, so it wakes before the UI that asks for UIManager.instance.
        var managerRoot = new GameObject("[]UIManager");
        managerRoot.SetActive(false);
        managerRoot.layer = UILayer;

        var uiRoot = new GameObject("[]UI Camera");
        uiRoot.SetActive(false);
        uiRoot.layer = UILayer;
        var camera = Make.Add<Camera>(uiRoot, c =>
        {
            c.orthographic = true;
            c.orthographicSize = 5f;
            c.nearClipPlane = 0.3f;
            c.farClipPlane = 100f;
            c.depth = 1f;
            c.clearFlags = CameraClearFlags.Depth;
            c.cullingMask = UIMask;
        });

        Make.Add<UIManager>(managerRoot, m => m.uiCameras = new[] { new EZCameraSettings { camera = camera, mask = UIMask } });

        var t = uiRoot.transform;
        BuildPanels(Node("Panel Manager", t, 0f, 0f, 10f).transform);
        BuildHud(Node("Game HUD", t).transform);
        BuildHoneycomb(Node("Honeycomb", t, 0f, 0.5f, 12f));
        BuildPopup(Node("Popup", t, 0f, 0f, 5f));
        BuildLoadingPanel(Node("Loading Panel", t, 0f, 0f, 4f));
    }

    // ---- the game HUD (InGameHud finds all of these in Awake; GUIManager hides the HUD in Start)

    static void BuildHud(Transform hud)
    {
        Make.Add<InGameHud>(hud.gameObject, h => h.transitionSound = Art.Clip("HUD Transition"));

        // Pause button: transition 2 (EnterScene) and 3 (LeaveScene) slide it; InGameHud sets their end points.
        var pause = Toggle("Pause Panel", hud, 7.6f, -4f, 10f, false,
            new[] { "InGame", "Paused", "EnterScene", "LeaveScene" },
            Wait("InGame", 0.2f), Wait("Paused", 0.2f), Slide("EnterScene", 0.5f), Slide("LeaveScene", 0.5f));
        pause.advanceOnTap = false; // InGameHud sets its state (ChangePauseButtonState)
        Make.Add<EZScreenPlacement>(pause.gameObject);
        var container = Toggle("Container", pause.transform, 0f, 0f, 0f, false, new[] { "Visible", "Hidden" });
        Node("Background", container.transform);
        Toggle("Pause Light", container.transform, 0f, 0f, -0.1f, false, new[] { "Opened", "Closed" }, Wait("Opened", 0.3f), Wait("Closed", 0.3f));
        Toggle("Pause Icon", container.transform, 0f, 0f, -0.2f, false, new[] { "Normal", "Paused" });

        // Top left: score, combo factor, the cumulative combo score and the combo cooldown bar.
        var left = Toggle("Top Left Panel", hud, -6.5f, 4.2f, 10f, false, new[] { "EnterScene", "LeaveScene" }, Slide("EnterScene", 0.5f), Slide("LeaveScene", 0.5f));
        Make.Add<EZScreenPlacement>(left.gameObject);
        AnimatedText("Combo Text Container", left.transform, new Vector3(0f, -0.6f, 0f), Text2D.PoolMethod.None,
            Tween("Bicik", EZAnimation.ANIM_TYPE.Scale, EZAnimation.ANIM_MODE.FromTo, new Vector3(1.3f, 1.3f, 1f), Vector3.one, 0.3f),
            Tween("ComboEnd", EZAnimation.ANIM_TYPE.FadeTextAlpha, EZAnimation.ANIM_MODE.To, Vector3.zero, Vector3.zero, 0.5f),
            // The tutorial's Combo step aims Enter's second point at its text, and Leave brings the counter back.
            Tween("Enter", EZAnimation.ANIM_TYPE.Translate, EZAnimation.ANIM_MODE.FromTo, new Vector3(0f, -0.6f, 0f), new Vector3(0f, -0.6f, 0f), 0.4f),
            Tween("Leave", EZAnimation.ANIM_TYPE.Translate, EZAnimation.ANIM_MODE.To, new Vector3(0f, -0.6f, 0f), Vector3.zero, 0.3f));
        var cooldown = Toggle("Cooldown Bar", left.transform, -1.2f, -0.6f, 0f, false, new[] { "Normal", "NoHurry" });
        Make.Add<RotatingProgressBar>(cooldown.gameObject, b => { b.initialMax = 1f; b.hourGlassMode = true; });
        AnimatedText("Cumulative Text Container", left.transform, new Vector3(0f, -1.2f, 0f), Text2D.PoolMethod.None,
            Tween("Bicik", EZAnimation.ANIM_TYPE.Scale, EZAnimation.ANIM_MODE.FromTo, new Vector3(1.3f, 1.3f, 1f), Vector3.one, 0.3f),
            Tween("Enter", EZAnimation.ANIM_TYPE.Translate, EZAnimation.ANIM_MODE.FromTo, new Vector3(0f, -1.2f, 0f), new Vector3(0f, -1.2f, 0f), 0.4f),
            Tween("Leave", EZAnimation.ANIM_TYPE.Translate, EZAnimation.ANIM_MODE.To, new Vector3(0f, -1.2f, 0f), Vector3.zero, 0.3f));
        Text("Score Text", left.transform, 0f, 0f, 0.6f);

        // Top right: the gem, the resource bar (fills to invulnerability), four resource digits and the perk indicators.
        var right = Toggle("Top Right Panel", hud, 6.5f, 4.2f, 10f, false, new[] { "EnterScene", "LeaveScene" }, Slide("EnterScene", 0.5f), Slide("LeaveScene", 0.5f));
        Make.Add<EZScreenPlacement>(right.gameObject);
        Toggle("Gem Shining", right.transform, 1.2f, 0f, 0f, false, new[] { "Shine", "Idle" }, Wait("Shine", 0.3f));
        var bar = Toggle("Resource Bar", right.transform, 1.2f, 0f, 0.1f, false, new[] { "Normal", "Active" });
        Make.Add<RotatingProgressBar>(bar.gameObject, b => b.initialMax = 20f);
        var digits = Node("Text Container", Node("Resource Text", right.transform, -0.8f, 0f).transform);
        for (int i = 1; i <= 4; i++)
            Text("Resource" + i, digits.transform, 0.9f - i * 0.4f, 0f, 0.5f).Text = "0";
        var indicators = Node("Indicators", right.transform, 0f, -0.8f);
        Toggle("Magneto Indicator", indicators.transform, -0.8f, 0f, 0f, false, new[] { "Off", "On" });
        Toggle("Rage Indicator", indicators.transform, 0f, 0f, 0f, false, new[] { "Off", "On" });
        Toggle("Thick Indicator", indicators.transform, 0.8f, 0f, 0f, false, new[] { "Off", "On" });

        // Bottom left: the usable perks (state 0 = ready, 1 = spent), each with its glow.
        var bottomLeft = Node("Bottom Left Panel", hud, -7.2f, -3.8f, 10f);
        foreach (var name in new[] { "noHurry", "sonicWave" })
        {
            var perk = Toggle(name, bottomLeft.transform, name == "noHurry" ? 0f : 1.3f, 0f, 0f, false, new[] { "Ready", "Used" });
            Toggle("FX", perk.transform, 0f, 0f, -0.1f, false, new[] { "Shine", "Off" });
        }

        // Head start offer: the price and the counting-down resource total.
        var headStart = Node("Head Start Panel", hud, 0f, -3f, 10f);
        Make.Add<UIPanel>(headStart, p => p.transitions = PanelTransitions(0.4f, 1));
        var headContainer = Node("Container", headStart.transform);
        Make.Add<UIPanel>(headContainer, p => p.transitions = PanelTransitions(0.4f, 1));
        Text("control_text", Node("Price", headContainer.transform, 0f, -0.5f).transform);
        Toggle("Resource", headStart.transform, 0f, 0.6f, 0f, true, new[] { "Normal" });

        var countdown = Toggle("Countdown", hud, 0f, 0f, 10f, true, new[] { "In" }, Tween("In", EZAnimation.ANIM_TYPE.Scale, EZAnimation.ANIM_MODE.FromTo, new Vector3(2f, 2f, 1f), Vector3.one, 0.5f));
        Make.Add<RandomSoundEffect>(countdown.gameObject, s => { s.autoPlay = false; s.soundEffect = Art.Clips("Countdown"); });

        // Kill cam: child 0 (quick restart) is hidden when achievements or a high score follow.
        var skip = Toggle("Skip Text", hud, 0f, -3.5f, 10f, false, new[] { "Normal" });
        skip.gameObject.SetActive(false);
        Button("Button Quick Restart", skip.transform, -2f, 0f, 3f, 0.8f);
        Button("Button Skip", skip.transform, 2f, 0f, 3f, 0.8f);

        var levelText = AnimatedText("Level Change Text", hud, new Vector3(0f, 0f, 10f), Text2D.PoolMethod.DisableOnly,
            Tween("LevelChange", EZAnimation.ANIM_TYPE.Translate, EZAnimation.ANIM_MODE.FromTo, new Vector3(-20f, 0f, 0f), new Vector3(20f, 0f, 0f), 5f));
        levelText.gameObject.SetActive(false);
    }

    // ---- the honeycomb behind the menus: every "Shine" toggle loops Shine (transition 0) and Dim (transition 1)

    static void BuildHoneycomb(GameObject comb)
    {
        Make.Add<UIPanel>(comb, p => p.transitions = PanelTransitions(0.4f, 1));
        Make.Add<HoneyComb>(comb);
        for (int i = 0; i < 7; i++)
        {
            float angle = i * Mathf.PI / 3f;
            Vector3 at = i == 0 ? Vector3.zero : new Vector3(Mathf.Cos(angle) * 1.7f, Mathf.Sin(angle) * 1.7f, 0f);
            Toggle("Shine", comb.transform, at.x, at.y, 0f, false, new[] { "Shine", "Dim" }, Wait("Shine", 0.4f), Wait("Dim", 0.4f));
        }
    }

    // ---- the shared message box (layer 19; PopUpPanel finds the buttons by absolute path in Awake)

    static void BuildPopup(GameObject popup)
    {
        SetLayer(popup, PopupLayer);
        Make.Add<PopUpPanel>(popup, p => p.transitionSound = Art.Clip("Popup Transition"));
        Node("Dimmer", popup.transform);
        var box = Node("MessageBox", popup.transform);
        Make.Add<UIPanel>(box, p => p.transitions = PanelTransitions(0.3f, 1));
        var inner = Node("Box", box.transform);
        Text("Title", inner.transform, 0f, 1.5f, 0.6f);
        Text("Desc", inner.transform, 0f, 0.3f, 0.4f).maxWidth = 9f;
        Button("Button Yes", inner.transform, -2f, -1.6f, 3f, 0.9f);
        Button("Button No", inner.transform, 2f, -1.6f, 3f, 0.9f);
        Button("Button OK", inner.transform, 0f, -1.6f, 3f, 0.9f);
    }

    // ---- the loading curtain (LoadingPanel drives these toggles by state name)

    static void BuildLoadingPanel(GameObject loading)
    {
        var group = Node("Group", loading.transform);
        string[] halves = { "Opened", "Closed", "HalfOpened", "HalfToFullOpened", "QuickClose" };
        foreach (var side in new[] { "Top", "Bottom" })
        {
            var panel = Toggle(side + " Panel", group.transform, 0f, side == "Top" ? 2.5f : -2.5f, 0f, false, halves);
            Toggle("Line", panel.transform, 0f, 0f, -0.1f, false, new[] { "Opened", "Closed" });
            Toggle(side + " Panel Shine", panel.transform, 0f, 0f, -0.2f, false, new[] { "Idle", "Shine" });
        }
        var gray = Toggle("Gray Box", group.transform, 0f, 0f, -0.3f, false, new[] { "Opened", "Closed" });
        var hint = Toggle("Text Animator", gray.transform, 0f, 0f, -0.1f, false, new[] { "Closed", "Opened" });
        Text("control_text", hint.transform, 0f, 0f, 0.4f);

        var opened = LoadingSound("Loading Opened", loading.transform);
        var slide = LoadingSound("Loading Slide", loading.transform);
        Make.Add<LoadingPanel>(loading, l =>
        {
            l.loadingOpened = opened;
            l.loadingSlide = slide;
        });
    }

    static AudioSourceObject LoadingSound(string name, Transform parent)
    {
        var go = Node(name, parent);
        Make.Sound(go, Art.Clip(name));
        return Make.Add<AudioSourceObject>(go, a => a.autoDestroy = false);
    }

    // ---- the pooled achievement popup (PopupManager slides it in and out, then recycles it)

    static GameObject BuildAchievementPopup()
    {
        var popup = Make.Prefab("Achievement Popup", null, UILayer);
        Vector3 below = new Vector3(2.62f, -10f, 5f), shown = new Vector3(2.62f, -3.8f, 5f);
        // A notice over menus and play, with no controls: its slides do not hold input.
        Make.Add<UIPanel>(popup, p => p.transitions = new EZTransitionList(
            Tween("Bring In Forward", EZAnimation.ANIM_TYPE.Translate, EZAnimation.ANIM_MODE.FromTo, below, shown, 0.5f),
            Tween("Bring In Back", EZAnimation.ANIM_TYPE.Translate, EZAnimation.ANIM_MODE.FromTo, below, shown, 0.5f),
            Tween("Dismiss Forward", EZAnimation.ANIM_TYPE.Translate, EZAnimation.ANIM_MODE.FromTo, shown, below, 0.5f),
            Tween("Dismiss Back", EZAnimation.ANIM_TYPE.Translate, EZAnimation.ANIM_MODE.FromTo, shown, below, 0.5f))).blockInput = false;
        Make.Add<RandomSoundEffect>(popup, s => { s.autoPlay = false; s.soundEffect = Art.Clips("Achievement"); });
        Make.Add<DynamicFontSizeSpriteText>(Node("control_text", Node("Container", popup.transform).transform), s => s.characterSize = 0.4f);
        return popup;
    }

    // ---- building blocks

    /// <summary>An object on its parent's layer (UI layer at a root), at a local position.</summary>
    static GameObject Node(string name, Transform parent, float x = 0f, float y = 0f, float z = 0f)
    {
        var go = Make.Obj(name, parent, new Vector3(x, y, z));
        go.layer = parent != null ? parent.gameObject.layer : UILayer;
        return go;
    }

    static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
            SetLayer(child.gameObject, layer);
    }

    static SpriteText Text(string name, Transform parent, float x = 0f, float y = 0f, float size = 0.5f)
    {
        return Make.Add<SpriteText>(Node(name, parent, x, y), s => s.characterSize = size);
    }

    static DynamicFontSizeSpriteText Title(Transform parent, float y = 4f)
    {
        return Make.Add<DynamicFontSizeSpriteText>(Node("Title", parent, 0f, y), s => s.characterSize = 0.8f);
    }

    /// <summary>A button with its label child "control_text".</summary>
    static UIButton Button(string name, Transform parent, float x, float y, float width = 2.5f, float height = 0.8f)
    {
        var go = Node(name, parent, x, y);
        var button = Make.Add<UIButton>(go, b => { b.width = width; b.height = height; });
        Text("control_text", go.transform, 0f, 0f, 0.4f);
        return button;
    }

    /// <summary>A toggle button with the given states (and per-state transitions); label adds "control_text" as its first child.</summary>
    static UIStateToggleBtn Toggle(string name, Transform parent, float x, float y, float z, bool label, string[] states, params EZTransition[] perState)
    {
        var go = Node(name, parent, x, y, z);
        var toggle = Make.Add<UIStateToggleBtn>(go, b =>
        {
            if (perState.Length > 0)
                b.transitions = Array.ConvertAll(perState, tr => new EZTransitionList(tr));
            b.states = Array.ConvertAll(states, s => new ToggleStateInfo(s));
        });
        if (label)
            Text("control_text", go.transform, 0f, 0f, 0.4f);
        return toggle;
    }

    static UIStateToggleBtn Toggle(string name, Transform parent, float x, float y, params string[] states)
    {
        return Toggle(name, parent, x, y, 0f, true, states);
    }

    /// <summary>A slider with its knob "&lt;name&gt; - Knob".</summary>
    static UISlider Slider(string name, Transform parent, float x, float y)
    {
        var go = Node(name, parent, x, y);
        var slider = Make.Add<UISlider>(go, s => { s.width = 4f; s.height = 0.4f; });
        Make.Add<UIScrollKnob>(Node(name + " - Knob", go.transform, 0f, 0f, -0.1f));
        return slider;
    }

    /// <summary>A scroll list (layer 21, as the list cameras render it) with its "Mover".</summary>
    static T List<T>(string name, Transform parent, float x, float y, UIScrollList.ORIENTATION orientation, float width, float height) where T : UIScrollList
    {
        var go = Node(name, parent, x, y);
        go.layer = ListLayer;
        var list = Make.Add<T>(go, l =>
        {
            l.orientation = orientation;
            l.viewableArea = new Vector2(width, height);
            l.itemSpacing = 0.1f;
        });
        Node("Mover", go.transform);
        return list;
    }

    static Text2D AnimatedText(string name, Transform parent, Vector3 position, Text2D.PoolMethod poolMethod, params EZTransition[] animations)
    {
        var go = Node(name, parent, position.x, position.y, position.z);
        var text = Make.Add<SpriteText>(go, s => s.characterSize = 0.6f);
        return Make.Add<Text2D>(go, t =>
        {
            t._text = text;
            t.poolMethod = poolMethod;
            t.animations = animations;
        });
    }

    /// <summary>A "List Camera" (rendering the list layer) under a panel.</summary>
    static Camera ListCamera(Transform panel, bool enabled)
    {
        var cam = Make.Add<Camera>(Node("List Camera", panel, 0f, 0f, -10f), c =>
        {
            c.orthographic = true;
            c.orthographicSize = 4.75f;
            c.nearClipPlane = 0.3f;
            c.farClipPlane = 100f;
            c.depth = 2f;
            c.clearFlags = CameraClearFlags.Depth;
            c.cullingMask = 1 << ListLayer;
        });
        cam.enabled = enabled;
        return cam;
    }

    // ---- transitions

    static EZTransition Tween(string name, EZAnimation.ANIM_TYPE type, EZAnimation.ANIM_MODE mode, Vector3 vec, Vector3 vec2, float duration)
    {
        var transition = new EZTransition(name);
        transition.animationTypes = new[] { type };
        transition.animParams = new[] { new AnimParams(transition) { mode = mode, vec = vec, vec2 = vec2, duration = duration } };
        return transition;
    }

    static EZTransition Wait(string name, float duration)
    {
        return Tween(name, EZAnimation.ANIM_TYPE.Wait, EZAnimation.ANIM_MODE.To, Vector3.zero, Vector3.zero, duration);
    }

    /// <summary>A slide whose end points the game sets (InGameHud.Awake).</summary>
    static EZTransition Slide(string name, float duration)
    {
        return Tween(name, EZAnimation.ANIM_TYPE.Translate, EZAnimation.ANIM_MODE.FromTo, Vector3.zero, Vector3.zero, duration);
    }

    /// <summary>
    /// A panel's four transitions (bring in forward/back, dismiss forward/back). Bringing in scales the panel to 1
    /// (GUIManager zeroes the objectives panels' scale first); steps adds further timed steps to bring in forward
    /// (AchievementPanel waits for its third).
    /// </summary>
    static EZTransitionList PanelTransitions(float duration, int steps)
    {
        var bringIn = Tween("Bring In Forward", EZAnimation.ANIM_TYPE.Scale, EZAnimation.ANIM_MODE.To, Vector3.one, Vector3.one, duration);
        if (steps > 1)
        {
            var types = new EZAnimation.ANIM_TYPE[steps];
            var parameters = new AnimParams[steps];
            types[0] = bringIn.animationTypes[0];
            parameters[0] = bringIn.animParams[0];
            for (int i = 1; i < steps; i++)
            {
                types[i] = EZAnimation.ANIM_TYPE.Wait;
                parameters[i] = new AnimParams(bringIn) { duration = duration / 2f, delay = duration * i / 2f };
            }
            bringIn.animationTypes = types;
            bringIn.animParams = parameters;
        }
        return new EZTransitionList(
            bringIn,
            Tween("Bring In Back", EZAnimation.ANIM_TYPE.Scale, EZAnimation.ANIM_MODE.To, Vector3.one, Vector3.one, duration),
            Wait("Dismiss Forward", duration),
            Wait("Dismiss Back", duration));
    }
}

/// <summary>
/// Stands in for the panel manager's scene start: the menu panels are active in the first frame, so each runs its
/// Start while the game is InitialLoading (LeaderboardPanel builds its row pool only then), and are hidden after
/// their Start (this behaviour is added after them, so its Start runs after theirs) until brought in.
/// </summary>
sealed class UIPanelsHiddenAtStart : MonoBehaviour
{
    void Start()
    {
        var manager = GetComponent<UIPanelManager>();
        for (int i = 0; i < transform.childCount; i++)
        {
            UIPanel panel = manager.GetPanel(i);
            if (panel != null && panel != manager.CurrentPanel)
                panel.gameObject.SetActive(false);
        }
    }
}
