/*
 * Shows achievement pop-ups one after another. AddAchievementToQueue takes a pooled pop-up, sets
 * its text, queues it and makes sure the single PopQueue coroutine is running. That coroutine
 * checks the game state on each pass. In display states it plays one pop-up's show transition,
 * waits, dismisses it and recycles it to the pool. In pause-like states it waits, and in the
 * remaining listed states it stops itself, leaving unshown pop-ups queued until the next add
 * restarts it. _isQueueActive is the shared flag that keeps a second coroutine from starting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopupManager : ExtendedMonoBehaviour
{
    /// <summary>
    /// True while PopQueue runs; it is set inside PopQueue before its first yield, so it is already
    /// true when StartQueue returns.
    /// </summary>
    private bool _isQueueActive;

    private bool _isTransitionActive;

    /// <summary>
    /// UIPanel of the pop-up currently on screen, read by both transition polling loops.
    /// </summary>
    private UIPanel _popup;

    /// <summary>
    /// Start point for every pooled pop-up, local to the UI camera's transform given as the parent
    /// in AddAchievementToQueue.
    /// </summary>
    private readonly Vector3 popupPosition = new Vector3(2.62f, -10, 0);

    /// <summary>
    /// Pooled pop-ups with their text already set, shown in the order they were added.
    /// </summary>
    private readonly Queue<GameObject> popUpQueue = new Queue<GameObject>();

    private void Awake()
    {
        // Turns off the OnGUI layout pass for this component.
        useGUILayout = false;
    }

    public void AddAchievementToQueue(string text)
    {
        var popup = GalvoTix.Pool.GetObjectForName(
            "Achievement Popup",
            false,
            popupPosition,
            Quaternion.identity,
            GalvoTix.CameraManager.UiCamera.transform);


        // The pop-up prefab must have this child path carrying a DynamicFontSizeSpriteText
        // component.
        popup.transform.FindChild("Container/control_text").GetComponent<DynamicFontSizeSpriteText>().Text = text;

        popUpQueue.Enqueue(popup);

        StartQueue();
    }
    private void StartQueue()
    {
        if (!_isQueueActive)
        {
            // Started by name so that StopQueue can stop it by the same name.
            StartCoroutine("PopQueue");
        }
    }

    private void StopQueue()
    {
        // Queued pop-ups are kept, and the next AddAchievementToQueue starts the coroutine again.
        StopCoroutine("PopQueue");
        _isQueueActive = false;
    }

    private IEnumerator PopQueue()
    {
        // An empty queue ends at once without marking the queue active.
        if (popUpQueue.Count == 0) yield break;
        _popup = null;
        _isQueueActive = true;
        while (popUpQueue.Count > 0)
        {
            // While loading, polls every half second without touching the queue.
            if (GalvoTix.instance.IsLoading)
            {
                yield return new WaitForSeconds(0.5f);
                continue;
            }
            switch (GalvoTix.instance.CurrentState)
            {

                case GalvoTix.States.MainMenu:
                case GalvoTix.States.Secrets:
                case GalvoTix.States.Info:
                case GalvoTix.States.OneShot:
                case GalvoTix.States.Settings:
                case GalvoTix.States.ResourceMarket:
                case GalvoTix.States.Store:
                case GalvoTix.States.Playing:
                case GalvoTix.States.KillCam:
                case GalvoTix.States.CustomizationPreview:

                    // A pop-up is taken off the queue only in these states, so a pause or stop
                    // never drops one.
                    _popup = popUpQueue.Dequeue().GetComponent<UIPanel>();

                    // Make uipanel visible
                    _popup.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);

                    yield return StartCoroutine(WaitForSecondsRealTime(0.1f));
                    _popup.GetComponent<RandomSoundEffect>().Play();

                    _isTransitionActive = true;
                    // Polls once per frame and ends on the first frame in which no transition of
                    // the panel reports running.
                    while (_isTransitionActive)
                    {
                        _isTransitionActive = false;
                        for (var j = 0; j < _popup.transitions.list.Length; j++)
                        {
                            if (_popup.transitions.list[j].IsRunning())
                            {
                                _isTransitionActive = true;
                            }
                        }

                        yield return null;
                    }

                    yield return StartCoroutine(WaitForSecondsRealTime(1f));


                    // Make uipanel invisible
                    _popup.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);

                    _isTransitionActive = true;
                    while (_isTransitionActive)
                    {
                        _isTransitionActive = false;
                        for (var j = 0; j < _popup.transitions.list.Length; j++)
                        {
                            if (_popup.transitions.list[j].IsRunning())
                            {
                                _isTransitionActive = true;
                            }
                        }

                        yield return null;
                    }

                    // Recycle popup
                    GalvoTix.Pool.Recycle(_popup.gameObject);

                    yield return StartCoroutine(WaitForSecondsRealTime(0.5f));
                    continue;

                // Waits a frame and checks the state again, leaving the queue intact.
                case GalvoTix.States.Paused:
                case GalvoTix.States.Objectives:
                    yield return null;
                    continue;

                case GalvoTix.States.GameOver:
                case GalvoTix.States.Achivements:
                case GalvoTix.States.InitialLoading:
                case GalvoTix.States.Restarting:
                case GalvoTix.States.Closing:
                case GalvoTix.States.LeaderBoard:

                    StopQueue();
                    yield return null;
                    continue;
            }

            // Reached only for states not listed in the switch, which are checked again every
            // frame.
            yield return null;
        }
        _isQueueActive = false;
    }


}
