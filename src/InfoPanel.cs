/*
 * Builds a credits list once in Start: one row per team member from itemPrefab, then two blocks
 * from specialThanksPrefab, one stacking translator names and one stacking special-thanks entries,
 * all added to the scroll list in one batch. Load writes the localized texts later by finding each
 * row again through its object name, so the names given in Start must match the paths Load looks
 * up. After a re-enable, Update repositions the list every frame until the panel's first
 * transition ends. The back button, by tap or by the shared back-button event, returns to the main
 * menu.
 */
using System;
using UnityEngine;

public class InfoPanel : BasePanel
{
    // Private Vars ----------------------------------------------------------
    private BatchInsertUIScrollList scrollList;
    public GameObject itemPrefab;
    public GameObject specialThanksPrefab;
    [SerializeField]
    public SpecialThanksItem[] specialThanksList;
    /// <summary>
    /// Start reads translators[0], so at least one name is needed.
    /// </summary>
    public string[] translators;
    /// <summary>
    /// Set by OnEnable; cleared by the end delegate of the panel's transition 0.
    /// </summary>
    private bool repoisiton = false;
    // -----------------------------------------------------------------------

    // Private Functions -----------------------------------------------------
    private void Start()
    {
        transform.FindChild("Group/Button Back").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
        scrollList = transform.FindChild("Group/UIList").GetComponent<BatchInsertUIScrollList>();

        UIPanel _panel = GetComponent<UIPanel>();
        _panel.GetTransition(0).AddTransitionEndDelegate(RepositionItems);
        scrollList.BeginBatch();

        // Range(0, 100) on ints yields 0..99, so this is an even chance of either order for the
        // first two rows.
        if (UnityEngine.Random.Range(0, 100) < 50)
        {
            AddItemToList("Dana Whitfield");
            AddItemToList("Mark Ellison");
        }
        else
        {
            AddItemToList("Mark Ellison");
            AddItemToList("Dana Whitfield");
        }

        AddItemToList("Sam Porter");
        AddItemToList("Nora Quill");
        AddItemToList("Ivan Brook");
        AddItemToList("Tom Garland");
        AddItemToList("Eli Stone");

        // The Shuffle extension on a new System.Random receives the array by ref; whatever ends up
        // first becomes the block's template row.
        new System.Random().Shuffle(ref translators);

        GameObject trans = (GameObject)Instantiate(specialThanksPrefab);
        // Instantiate adds "(Clone)" to the name, so the block is renamed to the Translators path
        // that Load looks up.
        trans.name = "Translators";
        // This child is both the first row and the template copied for every later row.
        GameObject text = trans.transform.FindChild("special_text").gameObject;
        text.name = translators[0];
        text.GetComponent<SpriteText>().Text = translators[0];

        GameObject go;
        Vector3 point = text.transform.localPosition;

        // Each clone sits 0.5 units below the previous one: with three names and the template at y
        // = 0, rows land at 0, -0.5 and -1.0, and the spacer at -1.5.
        for (int i = 0; i < translators.Length - 1; ++i)
        {
            point = new Vector3(point.x, point.y - 0.5f, point.z);
            go = (GameObject)Instantiate(text);
            go.transform.parent = trans.transform;
            go.transform.localPosition = point;
            go.name = translators[i + 1];
            go.GetComponent<SpriteText>().Text = translators[i + 1];
        }

        point = new Vector3(point.x, point.y - 0.5f, point.z);
        go = (GameObject)Instantiate(text);
        go.transform.parent = trans.transform;
        go.transform.localPosition = point;
        go.name = "spacer";
        go.GetComponent<SpriteText>().Text = string.Empty;

        scrollList.AddItem(trans);

        // No text is set in this block; Load writes each row's text, found by the thanksTo name
        // given here.
        new System.Random().Shuffle(ref specialThanksList);
        trans = (GameObject)Instantiate(specialThanksPrefab);
        // Load looks this block up as Mover/Special Thanks, so the prefab's own name has to match
        // that.
        trans.name = specialThanksPrefab.name;
        text = trans.transform.FindChild("special_text").gameObject;
        text.name = specialThanksList[0].thanksTo;
        point = text.transform.localPosition;

        for (int i = 0; i < specialThanksList.Length - 1; ++i)
        {
            point = new Vector3(point.x, point.y - 0.5f, point.z);
            go = (GameObject)Instantiate(text);
            go.transform.parent = trans.transform;
            go.transform.localPosition = point;
            go.name = specialThanksList[i + 1].thanksTo;
        }

        point = new Vector3(point.x, point.y - 0.5f, point.z);
        go = (GameObject)Instantiate(text);
        go.transform.parent = trans.transform;
        go.transform.localPosition = point;
        go.name = "spacer";
        go.GetComponent<SpriteText>().Text = string.Empty;

        scrollList.AddItem(trans);

        scrollList.EndBatch();
        // OnEnable runs before Start on first activation, while scrollList is still null, so the
        // texts are filled here instead.
        Load(true);
    }

    private void AddItemToList(string name)
    {
        GameObject item = (GameObject)Instantiate(itemPrefab);
        // The object name is the key TranslateJob uses to reach this row's job_text.
        item.name = name;
        item.transform.FindChild("Container").GetComponent<UIButton>().Text = name;
        scrollList.AddItem(item);
    }

    /// <summary>
    /// On later activations the list is repositioned and the texts reloaded with the current
    /// RefreshLanguage value.
    /// </summary>
    private void OnEnable()
    {
        GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;

        if (GalvoTix.instance != null && !GalvoTix.instance.IsLoading)
        {
            if (scrollList)
            {
                repoisiton = true;
                Load(RefreshLanguage);
            }

            PlayTransitionSound();
        }
    }

    private void OnDisable()
    {
        GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
    }

    void Update()
    {
        if (repoisiton)
        {
            scrollList.RepositionItems();
        }
    }

    void RepositionItems(EZTransition transition)
    {
        repoisiton = false;
    }

    /// <summary>
    /// Does nothing unless refreshLanguage is true; translator names are never rewritten, only the
    /// block label.
    /// </summary>
    protected override void Load(bool refreshLanguage)
    {
        if (refreshLanguage)
        {
            transform.FindChild("Group/Button Back").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("back");
            transform.FindChild("Group/Title").GetComponent<DynamicFontSizeSpriteText>().Text = GalvoTix.Language.GetTranslation("info");

            scrollList.transform.FindChild("Mover/Special Thanks/control_text").GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation("specialThanks");
            scrollList.transform.FindChild("Mover/Translators/control_text").GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation("jobTranslator");

            TranslateJob("Dana Whitfield", new string[] { "projectManager", "gameDesigner" });
            TranslateJob("Mark Ellison", new string[] { "leadDeveloper", "gameDesigner" });
            TranslateJob("Eli Stone", new string[] { "screenWriter" });
            TranslateJob("Sam Porter", new string[] { "visualArtist" });
            TranslateJob("Nora Quill", new string[] { "visualArtist" });
            TranslateJob("Ivan Brook", new string[] { "audioDesigner" });
            TranslateJob("Tom Garland", new string[] { "audioDesigner" });

            // isName true shows thanksTo as written; false treats it as a translation key.
            for (int i = 0 ; i < specialThanksList.Length ; ++i)
            {
                scrollList.transform.FindChild(string.Format("Mover/Special Thanks/{0}", specialThanksList[i].thanksTo)).GetComponent<SpriteText>().Text = specialThanksList[i].isName ? specialThanksList[i].thanksTo : GalvoTix.Language.GetTranslation(specialThanksList[i].thanksTo);
            }
        }
    }

    /// <summary>
    /// Joins the translated job keys with a comma and no space, for example two keys give
    /// "first,second". jobs needs at least one element and name must match a row under Mover.
    /// </summary>
    void TranslateJob(string name, string[] jobs)
    {
        string job = string.Empty;
        if (jobs.Length == 1)
        {
            job = GalvoTix.Language.GetTranslation(jobs[0]);
        }
        else
        {
            job = GalvoTix.Language.GetTranslation(jobs[0]);
            for (int i = 1 ; i < jobs.Length ; ++i)
            {
                job += "," + GalvoTix.Language.GetTranslation(jobs[i]);
            }
        }

        scrollList.transform.FindChild(string.Format("Mover/{0}/Container/job_text", name)).GetComponent<SpriteText>().Text = job;
    }

    /// <summary>
    /// Only taps count, and only a hit object named Button Back acts.
    /// </summary>
    private void OnPressDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            switch (ptr.hitInfo.transform.name)
            {
                case "Button Back":
                    OnBackButtonPressed();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Ignored while input is blocked or locked. Scrolling to 0 makes the next visit start at the
    /// top; the button's control state is then reset to NORMAL.
    /// </summary>
    protected override void OnBackButtonPressed()
    {
        if (GalvoTix.GUI.UiManager.blockInput || GalvoTix.Input.IsLocked)
            return;

        scrollList.ScrollListTo(0);
        GalvoTix.instance.CurrentState = GalvoTix.States.MainMenu;

        transform.FindChild("Group/Button Back").GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
    }
    // -----------------------------------------------------------------------

    // Classes ---------------------------------------------------------------
    [System.Serializable]
    public class SpecialThanksItem
    {
        public string thanksTo;
        public bool isName;
    }
    // -----------------------------------------------------------------------
}
