/*
 * Fills a slider from 0 to 1 in a loop as a drag hint, with the button held in toggle state 0. At
 * full it pauses 1 s, resets to 0, then pauses 0.25 s.
 */
using UnityEngine;
using System.Collections;

public class TutorialLine : ExtendedMonoBehaviour
{
    private UISlider _bar;
    private UIStateToggleBtn _button;
    public float speed = 1f;
    void Awake()
    {
        _bar = GetComponentInChildren<UISlider>();
        _button = GetComponent<UIStateToggleBtn>();
    }
    void OnEnable()
    {
        _bar.Value = 0f;
        StartCoroutine( MoveHand());
    }
    private IEnumerator MoveHand()
    {
        _button.SetToggleState(0);
        //wait for initialize.
        yield return null;
        while (true)
        {
            // Dividing by timeScale undoes time scaling; for example, a speed of 1 fills the bar
            // in about one second at any time scale.
            _bar.Value += Time.deltaTime / Time.timeScale * speed;
            if (_bar.Value >= 1f)
            {
                yield return StartCoroutine(WaitForSecondsRealTime(1f, true));
                _bar.Value = 0f;
                yield return StartCoroutine(WaitForSecondsRealTime(0.25f, true));
            }
            yield return null;
        }
    }
}
