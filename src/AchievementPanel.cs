/*
 * Shows the achievements earned in the last round as a scrolling list and then hands control to
 * the game-over state. On enable, outside of loading, it subscribes to the back button, relabels
 * the panel if the language changed, and adds the number of pending achievements to the completed
 * total. It then starts AddAchivement, which fills scrollList from
 * GalvoTix.Objectives.achievements and empties that list afterwards. A tap on "Button Next" or the
 * back button clears both lists and switches the state; OnDisable removes the subscription.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AchievementPanel : BasePanel
{
    private UIScrollListExtended scrollList;
    public GameObject itemPrefab;

    void Start()
    {
        _transform.FindChild("Group/Button Next").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
        scrollList = _transform.FindChild("Group/UIList").GetComponent<UIScrollListExtended>();
        // Passing true sets the labels on first start whatever the current language is.
        Load(true);
    }
    void OnEnable()
    {
        // While the game is loading, no back-button subscription is made and no items are added.
        if (!GalvoTix.instance.IsLoading)
        {
            GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;

            PlayTransitionSound();

            //check if language is changed, overrides current language if it is.
            Load(RefreshLanguage);

            // Counted before the coroutine clears the list, so each pending achievement is added
            // to the total once per enable.
            GalvoTix.Objectives.completedAchievements += GalvoTix.Objectives.achievements.Count;
            StartCoroutine("AddAchivement");
        }
    }


    void OnDisable()
    {
        GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
    }

    protected override void Load(bool refreshLanguage)
    {

        if (refreshLanguage)
        {
            _transform.FindChild("Group/Button Next").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("next");
            _transform.FindChild("Group/Title").GetComponent<DynamicFontSizeSpriteText>().Text = GalvoTix.Language.GetTranslation("objectives");
        }
    }

    IEnumerator AddAchivement()
    {
        // The wait lasts until the panel's show transition finishes its third animation step, plus
        // 0.1 s. For example, a delay of 0.2 and a duration of 0.3 give 0.6 s.
        AnimParams animParams = base.gameObject.GetComponent<UIPanel>().GetTransition(UIPanelManager.SHOW_MODE.BringInForward).animParams[2];
        yield return new WaitForSeconds(animParams.delay + animParams.duration + 0.1f);
        for (int i = 0; i < GalvoTix.Objectives.achievements.Count; i++)
        {
            // The first four items fly in 0.1 s apart. From the fifth on, every item is added in
            // the same frame without animation.
            if (i < 4)
            {
                AddObjectiveToList(GalvoTix.Objectives.achievements[i]);
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                AddObjectiveToList(GalvoTix.Objectives.achievements[i], true);
            }
        }
        GalvoTix.Objectives.achievements.Clear();
    }
    private void AddObjectiveToList(ObjectivesManager.Objective objective, bool noAnim = false)
    {
        GameObject go = Instantiate(itemPrefab) as GameObject;
        go.SetActive(true);
        go.name = objective.Name;

        UIStateToggleBtn desc = go.transform.FindChild("Desc Part").GetComponent<UIStateToggleBtn>();
        desc.AddInputDelegate(OnPressDelegate);
        SpriteText title = go.transform.FindChild("Desc Part/Title").GetComponent<SpriteText>();
        title.Text = GalvoTix.Language.GetTranslation(objective, false);
        go.transform.FindChild("Desc Part/Desc").GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation(objective, true);

        go.transform.FindChild("Prize/control_text").GetComponent<SpriteText>().Text = string.Format("[#ffd800] {0} : {1}", GalvoTix.Language.GetTranslation("reward"), objective.Prize);
        scrollList.AddItem(go);
        go.SetActive(false);
        go.GetComponent<UIPanel>().StartTransition(UIPanelManager.SHOW_MODE.BringInForward);

        if (noAnim)
        {
            // The transition that was just started is stopped at once, so the item skips its
            // fly-in.
            go.GetComponent<UIPanel>().GetTransition(UIPanelManager.SHOW_MODE.BringInForward).StopSafe();
        }

        go.SetActive(true);
    }
    void Update()
    {
        scrollList.ClipItems();
    }
    void OnPressDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // Only "Button Next" acts on a tap; taps on an item's "Desc Part" reach the default
            // case and do nothing.
            switch (ptr.hitInfo.transform.name)
            {
                case "Button Next":
                    OnBackButtonPressed();
                    break;
                default:

                    break;
            }
        }
    }

    protected override void OnBackButtonPressed()
    {
        GalvoTix.Objectives.achievements.Clear();
        scrollList.ClearList(true);
        // Forces a garbage collection right after the list items are released.
        GC.Collect();
        GalvoTix.instance.CurrentState = GalvoTix.States.GameOver;
    }
}
