/*
 * Loops a tap hint. On enable it hides every wave and starts Animate. Animate puts the hand in
 * toggle state 1, waits 0.35 s of real time, then shows the waves in state 1. It waits until the
 * hand's transitions and then each wave's have stopped, hides the waves, and repeats on the next
 * frame.
 */
using UnityEngine;
using System.Collections;

public class TutorialHand : ExtendedMonoBehaviour 
{
    private UIStateToggleBtn _hand;
    private UIStateToggleBtn[] _waves;
    void Awake()
    {
        _hand = transform.FindChild("Hand").GetComponent<UIStateToggleBtn>();
        _waves = transform.FindChild("Waves").GetComponentsInChildren<UIStateToggleBtn>();
    }
    void OnEnable()
    {
        for (int i = 0; i < _waves.Length; i++)
        {
            _waves[i].gameObject.SetActive(false);
        }
        // Each enable starts a fresh loop; deactivating the game object stops the running one in
        // Unity.
        StartCoroutine("Animate");
    }
    private IEnumerator Animate()
    {
        while (true)
        {
            _hand.SetToggleState(1);
            yield return StartCoroutine(WaitForSecondsRealTime(0.35f, false));
            for (int i = 0; i < _waves.Length; i++)
            {
                _waves[i].gameObject.SetActive(true);
                _waves[i].SetToggleState(1);
            }
            yield return StartCoroutine(WaitAnimation(_hand));
            for (int i = 0; i < _waves.Length; i++)
            {
                yield return StartCoroutine(WaitAnimation(_waves[i]));
            }
            for (int i = 0; i < _waves.Length; i++)
            {
                _waves[i].gameObject.SetActive(false);
            }
            yield return null;
        }
    }
    private IEnumerator WaitAnimation(UIStateToggleBtn item)
    {
        bool isTransitionActive = true;
        // The first check comes one frame after the call, so a wait always takes at least one
        // frame.
        yield return null;
        while (isTransitionActive) 
        {
            // The wait ends only after a frame in which none of the item's transitions report
            // running.
            isTransitionActive = false;
            for (int i = 0; i < item.transitions.Length; i++)
            {
                for (int j = 0; j < item.transitions[i].list.Length; j++)
                {
                    if (item.transitions[i].list[j].IsRunning())
                    {
                        isTransitionActive = true;
                    }   
                }
            }
            yield return null;
        }
    }
}
