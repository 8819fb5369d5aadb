/*
 * Tutorial marker circle. For each tutorial step, SetState picks a pulse size, one colour for the
 * container, inner circle and label, and a translated label. It then restarts the blink coroutine.
 * Blinking shows the circle in toggle state 0, waits 0.5 s of real time, then switches the
 * container to toggle state 1. States.None keeps the previous look but still restarts the blink.
 */
using UnityEngine;
using System.Collections;

public class TutorialCircle : ExtendedMonoBehaviour 
{
    public Color tapColor, destroyColor, dragColor, richColor, asteroidColor;

    public enum States
    {
        None,
        Drag,
        Tap,
        Destroy,
        Rich,
        Asteroid
    }

    private UIStateToggleBtn _circleContainer, _actualCircle;
    private SpriteText _text;

    void Awake()
    {
        _circleContainer = GetComponent<UIStateToggleBtn>();
        _actualCircle = transform.FindChild("Circle").GetComponent<UIStateToggleBtn>();
        _text = transform.FindChild("Circle/control_text").GetComponent<SpriteText>();
    }

    public void SetState(TutorialCircle.States state)
    {
        switch (state)
        {
            case States.Drag:
                ModifyAnimation(new Vector3(2.3f, 2.3f, 2.3f), dragColor);
                _text.Text = GalvoTix.Language.GetTranslation("tutorialDrag");
                break;
            case States.Tap:
                ModifyAnimation(new Vector3(1.5f, 1.5f, 1.5f), tapColor);
                _text.Text = GalvoTix.Language.GetTranslation("tutorialTap");
                break;
            case States.Destroy:
                ModifyAnimation(new Vector3(2.3f, 2.3f, 2.3f), destroyColor);
                _text.Text = GalvoTix.Language.GetTranslation("tutorialDestroy");
                break;
            case States.Rich:
                ModifyAnimation(new Vector3(2.3f, 2.3f, 2.3f), richColor);
                _text.Text = GalvoTix.Language.GetTranslation("tutorialRich");
                break;
            case States.Asteroid:
                ModifyAnimation(new Vector3(4, 4, 4), asteroidColor);
                _text.Text = GalvoTix.Language.GetTranslation("tutorialScramble");
                break;
        }
        // Blinking is started by name, so StopCoroutine("StartBlinking") can cancel it. An earlier
        // call's blink is cancelled first, so it cannot cut the new show transition short.
        StopCoroutine("StartBlinking");
        StartCoroutine("StartBlinking");
    }
    public virtual void SetMaterial(Material mat)
    {

    }
    public void SetToggleState(int dummy)
    {
    }
    private void ModifyAnimation(Vector3 maxSize, Color color)
    {

        // Writes the size into the first animation of the container's first transition; for
        // example, Drag uses 2.3 and Asteroid uses 4.
        _circleContainer.transitions[0].list[0].animParams[0].vec2 = maxSize;
        _circleContainer.Color = color;
        _actualCircle.Color = color;
        _text.SetColor(color);
    }
    private IEnumerator StartBlinking()
    {
        Show();
        yield return StartCoroutine(WaitForSecondsRealTime(0.5f, false));
        BlinkLoop();
    }
    public void BlinkLoop()
    {
        // The first transition of state 1 is stopped before that state is set.
        _circleContainer.transitions[1].list[0].StopSafe(true);
        _circleContainer.SetToggleState(1);
    }
    public void Show()
    {
        // The first transition of state 0 is stopped before that state is set.
        _circleContainer.transitions[0].list[0].StopSafe(true);
        _circleContainer.SetToggleState(0);
    }
}
