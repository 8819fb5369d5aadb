/*
 * Shows five lifetime statistics in a scroll list and returns to the main menu on Back. Start
 * creates one list item per statistic from a prefab, naming each item after its translation key,
 * inside a single batch. Load finds each item's text children through that name to write the
 * formatted values and translated titles. Update repositions the list every frame from enable
 * until the panel's first transition finishes.
 */
using UnityEngine;

public class StatsPanel : BasePanel 
{
    private BatchInsertUIScrollList scrollList;
    public GameObject itemPrefab;

    /// <summary>
    /// True from each enable until transition 0 ends; while true, Update repositions the list every
    /// frame.
    /// </summary>
    private bool repoisiton = true;

    private void Start()
    {
        _transform.FindChild("Group/Button Back").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);

        scrollList = _transform.FindChild("Group/UIList").GetComponent<BatchInsertUIScrollList>();

        // The end of the panel's transition 0 clears the reposition flag.
        GetComponent<UIPanel>().GetTransition(0).AddTransitionEndDelegate(RepositionItems);

        // All five items are added between BeginBatch and EndBatch as one batch.
        scrollList.BeginBatch();

        AddObjectiveToList("hiScore");
        AddObjectiveToList("hiDistance");
        AddObjectiveToList("longestCombo");
        AddObjectiveToList("totalResource");
        AddObjectiveToList("totalDistance");

        scrollList.EndBatch();
        
        Load(true);
    }

    private void Update()
    {
        if (repoisiton)
            scrollList.RepositionItems();
    }

    private void RepositionItems(EZTransition transition)
    {
        repoisiton = false;
    }

    private void AddObjectiveToList(string title)
    {
        GameObject go = Instantiate(itemPrefab) as GameObject;
        // The name becomes the path segment Load looks up ("Mover/<name>/..."), so it must match
        // the keys used there.
        go.name = title;
        scrollList.AddItem(go);
    }

    private void OnEnable()
    {
        // Subscribed even while loading; OnDisable removes it.
        GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;

        if (!GalvoTix.instance.IsLoading)
        {
            // scrollList is null until Start runs, and Unity calls OnEnable before Start on first
            // activation, so the first Load comes from Start.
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

    protected override void Load(bool refreshLanguage)
    {
        // {0:N0} writes a whole number with group separators, for example 1234567 as "1,234,567"
        // in an English culture; the combo line adds an X suffix, for example "12X".
        scrollList.transform.FindChild("Mover/hiScore/control_text").GetComponent<SpriteText>().Text = string.Format("{0:N0}", GalvoTix.Score.HighScore);
        scrollList.transform.FindChild("Mover/hiDistance/control_text").GetComponent<SpriteText>().Text = string.Format("{0:N0}", GalvoTix.Score.HighDistance);
        scrollList.transform.FindChild("Mover/longestCombo/control_text").GetComponent<SpriteText>().Text = string.Format("{0:N0}X", GalvoTix.Combo.GlobalHighestComboLevel);
        scrollList.transform.FindChild("Mover/totalResource/control_text").GetComponent<SpriteText>().Text = string.Format("{0:N0}", GalvoTix.Score.GlobalResources);
        scrollList.transform.FindChild("Mover/totalDistance/control_text").GetComponent<SpriteText>().Text = string.Format("{0:N0}", GalvoTix.Score.GlobalDistance);

        if (refreshLanguage)
        {
            _transform.FindChild("Group/Button Back").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("back");
            _transform.FindChild("Group/Title").GetComponent<DynamicFontSizeSpriteText>().Text = GalvoTix.Language.GetTranslation("stats");

            scrollList.transform.FindChild("Mover/hiScore/Title").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("hiScore");
            scrollList.transform.FindChild("Mover/hiDistance/Title").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("hiDistance");
            scrollList.transform.FindChild("Mover/longestCombo/Title").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("longestCombo");
            scrollList.transform.FindChild("Mover/totalResource/Title").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("totalResource");
            scrollList.transform.FindChild("Mover/totalDistance/Title").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("totalDistance");
        }
    }

    private void OnPressDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            switch (ptr.hitInfo.transform.name)
            {
                case "Button Back":
                    {
                        OnBackButtonPressed();
                    }
                    break;
            }
        }
    }

    protected override void OnBackButtonPressed()
    {
        if (GalvoTix.GUI.UiManager.blockInput || GalvoTix.Input.IsLocked)
            return;

        // Scrolls back to the top so the next visit starts at the first item.
        scrollList.ScrollListTo(0);

        // Always returns to the main menu, regardless of the state that opened the panel.
        GalvoTix.instance.CurrentState = GalvoTix.States.MainMenu;
        _transform.FindChild("Group/Button Back").GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
    }
}
