/*
 * Runs a transition overlay whose top and bottom panels close over the screen while something
 * loads, with input locked throughout. The expected order is Begin with an Animation, loading once
 * ReadyToLoad is true, then End; End also waits for ReadyToLoad, so an early call only delays the
 * exit sequence. Each start coroutine sets IsActive, clears ReadyToLoad and sets it again when
 * done; each end coroutine hides the object, clears IsActive and unlocks input. Long has its own
 * end sequence, while Short and Quick share EndShort.
 */
using System;
using System.Collections;
using UnityEngine;

public class LoadingPanel : MonoBehaviour
{
    // Private Vars ----------------------------------------------------------
    private UIStateToggleBtn _panelTop;
    private UIStateToggleBtn _panelBottom;
    private UIStateToggleBtn _textAnimator;
    private UIStateToggleBtn _grayBox;
    private UIStateToggleBtn _topLine;
    private UIStateToggleBtn _bottomLine;
    private SpriteText _hintText;
    private UIStateToggleBtn _panelTopShine;
    private UIStateToggleBtn _panelBottomShine;
    /// <summary>
    /// True from the first step of a start coroutine until an end coroutine finishes; Begin and End
    /// check it to ignore repeated calls.
    /// </summary>
    private bool _isActive;
    /// <summary>
    /// Set only as the last step of a start coroutine.
    /// </summary>
    private bool _readyToLoad;
    /// <summary>
    /// Stored by Begin so End picks the matching end sequence.
    /// </summary>
    private Animation _animation;
    // -----------------------------------------------------------------------

    // Public Vars -----------------------------------------------------------
    public AudioSourceObject loadingOpened;
    public AudioSourceObject loadingSlide;
    public bool IsActive
    {
        get { return _isActive; }
    }

    public bool ReadyToLoad
    {
        get { return _readyToLoad; }
    }
    // -----------------------------------------------------------------------

    // Private Functions -----------------------------------------------------
    private void Awake()
    {
        Transform group = transform.Find("Group");
        _panelBottom = group.FindChild("Bottom Panel").GetComponent<UIStateToggleBtn>();
        _panelTop = group.FindChild("Top Panel").GetComponent<UIStateToggleBtn>();
        _bottomLine = group.FindChild("Bottom Panel/Line").GetComponent<UIStateToggleBtn>();
        _topLine = group.FindChild("Top Panel/Line").GetComponent<UIStateToggleBtn>();
        _grayBox = group.FindChild("Gray Box").GetComponent<UIStateToggleBtn>();
        _textAnimator = group.FindChild("Gray Box/Text Animator").GetComponent<UIStateToggleBtn>();
        _hintText = group.FindChild("Gray Box/Text Animator/control_text").GetComponent<SpriteText>();
        _panelTopShine = group.FindChild("Top Panel/Top Panel Shine").GetComponent<UIStateToggleBtn>();
        _panelBottomShine = group.FindChild("Bottom Panel/Bottom Panel Shine").GetComponent<UIStateToggleBtn>();

        // Registered as sound effects, then kept disabled until Start enables them.
        GalvoTix.Audio.Register(loadingOpened.audio, AudioManager.audioType.SFX);
        GalvoTix.Audio.Register(loadingSlide.audio, AudioManager.audioType.SFX);

        loadingOpened.audio.enabled = false;
        loadingSlide.audio.enabled = false;
    }

    private void Start()
    {
        _hintText.maxWidthInPixels = true;
        // The hint wraps at 95% of the screen width, in pixels.
        _hintText.maxWidth = Screen.width * 0.95f;
        // Range(0, 10) on ints yields 0..9, so the key is one of hint0 to hint9; it is chosen once
        // in Start, not on each Begin.
        _textAnimator.Text = GalvoTix.Language.GetTranslation("hint" + UnityEngine.Random.Range(0, 10));

        loadingOpened.audio.enabled = true;
        loadingSlide.audio.enabled = true;
    }

    public void Begin(Animation animation)
    {
        // StartCoroutine runs the chosen coroutine up to its first yield at once, so IsActive is
        // true and input is locked before Begin returns.
        if (_isActive)
            return;

        _animation = animation;

        gameObject.SetActive(true);

        switch (_animation)
        {
            case Animation.Long:
                StartCoroutine(StartLong());
                break;
            case Animation.Short:
                StartCoroutine(StartShort());
                break;
            case Animation.Quick:
                StartCoroutine(StartQuick());
                break;
        }
    }

    public void End()
    {
        // Does nothing unless a start sequence is running or has finished.
        if (!_isActive)
            return;

        StartCoroutine(WaitForCanEnd());
    }

    private IEnumerator WaitForCanEnd()
    {
        // Polls once per frame, so End never cuts a start animation short.
        while (!_readyToLoad)
            yield return null;

        switch (_animation)
        {
            case Animation.Long:
                StartCoroutine(EndLong());
                break;
            case Animation.Short:
                StartCoroutine(EndShort());
                break;
            // Both short starts leave the panels fully closed, unlike StartLong, so EndShort first
            // goes to HalfOpened.
            case Animation.Quick:
                StartCoroutine(EndShort());
                break;
        }
    }

    /// <summary>
    /// Waits 0.5 + 0.5 + 0.5 + 0.5 + 0.25 + 0.15 + 0.67 + 1 = 4.07 seconds before ReadyToLoad. Only
    /// this sequence uses the shine toggles, the gray box and the hint text, and it leaves the
    /// panels half open.
    /// </summary>
    private IEnumerator StartLong()
    {
        _isActive = true;
        _readyToLoad = false;
        GalvoTix.Input.LockInput();

        _panelTopShine.SetToggleState(1);
        _panelBottomShine.SetToggleState(1);
        yield return new WaitForSeconds(0.5f);

        _topLine.SetToggleState("Closed");
        _bottomLine.SetToggleState("Closed");
        _panelBottom.SetToggleState("Closed");
        _panelTop.SetToggleState("Closed");
        yield return new WaitForSeconds(0.5f);

        loadingOpened.Play();
        yield return new WaitForSeconds(0.5f);
        _grayBox.SetToggleState("Closed");
        yield return new WaitForSeconds(0.5f);

        loadingSlide.Play();
        yield return new WaitForSeconds(0.25f);
        _topLine.SetToggleState("Opened");
        _bottomLine.SetToggleState("Opened");
        yield return new WaitForSeconds(0.15f);

        _textAnimator.SetToggleState("Opened");
        yield return new WaitForSeconds(0.67f);

        loadingOpened.Play();
        _panelBottom.SetToggleState("HalfOpened");
        _panelTop.SetToggleState("HalfOpened");
        yield return new WaitForSeconds(1f);

        _readyToLoad = true;
    }

    /// <summary>
    /// Starts from the half-open panels StartLong leaves, reopens the gray box and goes straight to
    /// full open; 1.6 seconds until the object is hidden and input unlocked.
    /// </summary>
    private IEnumerator EndLong()
    {
        yield return new WaitForSeconds(0.5f);
        loadingSlide.Play();
        _grayBox.SetToggleState("Opened");
        yield return new WaitForSeconds(0.1f);

        loadingOpened.Play();
        _panelBottom.SetToggleState("HalfToFullOpened");
        _panelTop.SetToggleState("HalfToFullOpened");
        yield return new WaitForSeconds(1f);

        _isActive = false;
        gameObject.SetActive(false);
        GalvoTix.Input.UnlockInput(false);
    }

    /// <summary>
    /// The fastest start: 0.75 seconds to ReadyToLoad, using the QuickClose panel state.
    /// </summary>
    private IEnumerator StartQuick()
    {
        _isActive = true;
        _readyToLoad = false;
        GalvoTix.Input.LockInput();
        _topLine.SetToggleState("Closed");
        _bottomLine.SetToggleState("Closed");
        _panelBottom.SetToggleState("QuickClose");
        _panelTop.SetToggleState("QuickClose");
        yield return new WaitForSeconds(0.25f);

        loadingOpened.Play();
        _topLine.SetToggleState("Opened");
        _bottomLine.SetToggleState("Opened");
        yield return new WaitForSeconds(0.5f);

        loadingSlide.Play();
        _readyToLoad = true;
    }

    /// <summary>
    /// 1.5 seconds to ReadyToLoad, beginning with a half-second pause before the panels close.
    /// </summary>
    private IEnumerator StartShort()
    {
        _isActive = true;
        _readyToLoad = false;
        GalvoTix.Input.LockInput();
        yield return new WaitForSeconds(0.5f);
        _topLine.SetToggleState("Closed");
        _bottomLine.SetToggleState("Closed");
        _panelBottom.SetToggleState("Closed");
        _panelTop.SetToggleState("Closed");
        yield return new WaitForSeconds(0.5f);

        loadingOpened.Play();
        _topLine.SetToggleState("Opened");
        _bottomLine.SetToggleState("Opened");
        yield return new WaitForSeconds(0.5f);

        loadingSlide.Play();
        _readyToLoad = true;
    }

    /// <summary>
    /// Takes the closed panels through HalfOpened and then HalfToFullOpened; 1.75 seconds until the
    /// object is hidden and input unlocked.
    /// </summary>
    private IEnumerator EndShort()
    {
        yield return new WaitForSeconds(0.25f);
        loadingOpened.Play();
        _panelBottom.SetToggleState("HalfOpened");
        _panelTop.SetToggleState("HalfOpened");
        yield return new WaitForSeconds(0.5f);

        loadingOpened.Play();
        _panelBottom.SetToggleState("HalfToFullOpened");
        _panelTop.SetToggleState("HalfToFullOpened");
        yield return new WaitForSeconds(1f);

        _isActive = false;
        gameObject.SetActive(false);
        GalvoTix.Input.UnlockInput(false);
    }
    // -----------------------------------------------------------------------

    // Types -----------------------------------------------------------------
    public enum Animation
    {
        Long,
        Short,
        Quick
    }
    // -----------------------------------------------------------------------
}
