/*
 * Shows the end-of-run results: when the panel is enabled outside loading, it records the stored
 * high score, resets the labels, then animates score, resources, distance and combo counting up
 * from zero once the panel's opening transition has played. The score headers switch to a
 * "HiScore" state when the animated score passes the recorded value. Taps on any button go through
 * one handler that picks the action by the tapped object's name. The social buttons subscribe
 * result handlers that later unsubscribe themselves. _skipOnEnable lets the panel reopen from the
 * shop or objectives without replaying the count-up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

public class GameOverPanel : BasePanel
{
    /// <summary>
    /// Value boxes cached in Start; FillScores writes the animated numbers into their Text every
    /// frame.
    /// </summary>
    UIButton _gameOverScoreValue;
    UIButton _gameOverResourceValue;
    UIButton _gameOverDistanceValue;
    UIButton _gameOverComboValue;

    /// <summary>
    /// Header toggles switched to "HiScore" during the count-up and reset to "Normal" in OnEnable.
    /// </summary>
    UIStateToggleBtn _scoreText;
    UIStateToggleBtn _hiScoreText;

    /// <summary>
    /// Read before UpdateHiScore is called, so the count-up compares against the high score as it
    /// stood before that call.
    /// </summary>
    private float _hiScoreTemp;
    /// <summary>
    /// Set true when leaving for the shop or objectives and false for restart or main menu. Nothing
    /// resets it on enable, so it stays true until restart or main menu is pressed.
    /// </summary>
    private bool _skipOnEnable;

    /// <summary>
    /// Current animated values; FillScores zeroes them before each run.
    /// </summary>
    private float scoreFill = 0f;
    private float resourceFill = 0f;
    private float distanceFill = 0f;
    private float comboFill = 0f;

    /// <summary>
    /// Caches the labels, routes all six buttons to OnPressDelegate and calls Load(true) so labels
    /// start at zero and show translated text.
    /// </summary>
    void Start()
    {
        GalvoTix.Audio.Register(audio, AudioManager.audioType.SFX);

        _gameOverScoreValue = _transform.FindChild("Group/Score/Box").GetComponent<UIButton>();
        _gameOverDistanceValue = _transform.FindChild("Group/Distance/Box").GetComponent<UIButton>();
        _gameOverComboValue = _transform.FindChild("Group/Combo/Box").GetComponent<UIButton>();
        _gameOverResourceValue = _transform.FindChild("Group/Resources/Box").GetComponent<UIButton>();

        _transform.FindChild("Group/Button Main Menu").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
        _transform.FindChild("Group/Button Restart").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
        _transform.FindChild("Group/Score/Box/Facebook").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
        _transform.FindChild("Group/Score/Box/Twitter").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
        _transform.FindChild("Group/Shop Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
        _transform.FindChild("Group/Objective Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);

        _scoreText = _transform.FindChild("Group/Score/Score").GetComponent<UIStateToggleBtn>();
        _hiScoreText = _transform.FindChild("Group/Score/HiScore").GetComponent<UIStateToggleBtn>();

        Load(true);
    }

    void OnEnable()
    {
        // Added here and removed in OnDisable, so the back button reaches this panel only while it
        // is active.
        GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;

        if (!GalvoTix.instance.IsLoading)
        {
            if (!_skipOnEnable)
            {
                _hiScoreTemp = GalvoTix.Score.HighScore;
                // Both headers go back to "Normal" so a highlight from an earlier run does not
                // carry over before FillScores decides again.
                _transform.FindChild("Group/Score/Score").GetComponent<UIStateToggleBtn>().SetToggleState("Normal");
                _transform.FindChild("Group/Score/HiScore").GetComponent<UIStateToggleBtn>().SetToggleState("Normal");
                GalvoTix.Score.UpdateHiScore();
                Load(RefreshLanguage);
                // A rounded score of 1230 gives 1230 % 10 == 0 and tries the objective; 1234 does
                // not. A score of 0 also qualifies.
                if (GalvoTix.Score.ActualScoreRounded % 10 == 0)
                {
                    GalvoTix.Objectives.TryCompleteObjective("scoreRounder", 1f, ObjectivesManager.ObjectiveType.Achievement);
                }

                // Started by name, so StopCoroutine("FillScores") is able to stop it.
                StartCoroutine("FillScores");

            }

            // Runs on every enable outside loading, including returns from the shop or objectives.
            GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Score);
            PlayTransitionSound();
        }
    }

    void OnDisable()
    {
        GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
    }

    /// <summary>
    /// Puts zero placeholders in the four value boxes; refreshLanguage controls whether the fixed
    /// captions are fetched again from the translation table.
    /// </summary>
    protected override void Load(bool refreshLanguage)
    {
        _gameOverScoreValue.Text = "0";
        _gameOverResourceValue.Text = "0";
        _gameOverDistanceValue.Text = "0";
        _gameOverComboValue.Text = "0X";


        if (refreshLanguage)
        {
            _transform.FindChild("Group/Title").GetComponent<DynamicFontSizeSpriteText>().Text = GalvoTix.Language.GetTranslation("gameOver");

            _transform.FindChild("Group/Button Main Menu").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("mainMenu");
            _transform.FindChild("Group/Button Restart").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("restart");

            _transform.FindChild("Group/Combo/Line").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("combo");
            _transform.FindChild("Group/Resources/Line").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("resources");
            _transform.FindChild("Group/Distance/Line").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("distance");

            _transform.FindChild("Group/Score/Score").GetComponent<UIStateToggleBtn>().Text = GalvoTix.Language.GetTranslation("score");
            _transform.FindChild("Group/Score/HiScore").GetComponent<UIStateToggleBtn>().Text = GalvoTix.Language.GetTranslation("hiScore");
        }
    }

    /// <summary>
    /// Waits for the panel's first transition (delay plus duration), then interpolates each total
    /// from zero with t rising by Time.deltaTime up to 1. At t = 0.5 with a score of 2000,
    /// scoreFill is 1000. The ad request and audio stop run only after the loop ends.
    /// </summary>
    IEnumerator FillScores()
    {
        scoreFill = 0f;
        resourceFill = 0f;
        distanceFill = 0f;
        comboFill = 0f;

        UIPanel panel = gameObject.GetComponent<UIPanel>();
        AnimParams parameters = panel.GetTransition().animParams[0];

        // The wait uses real time, but the loop below uses scaled Time.deltaTime, so the count-up
        // advances only while Time.timeScale is above zero.
        yield return StartCoroutine(WaitForSecondsRealTime(parameters.delay + parameters.duration));

        if( audio.enabled ) 
            audio.Play();

        float t = 0f;

        while (t <= 1f)
        {
            t += Time.deltaTime;

            // t is clamped so the last frame lerps exactly to each total. The loop then writes
            // that frame's text before the break below.
            if( t > 1f ) 
                t = 1f;

            scoreFill = MathS.Lerp(0f, GalvoTix.Score.ActualScoreRounded, t);

            // With a recorded 5000 and a score of 8000, scoreFill passes 5000 once t exceeds
            // 0.625, and the headers flip. The StateName check keeps this from repeating every
            // frame. If the score never exceeds the recorded value, the headers stay "Normal".
            if(scoreFill > _hiScoreTemp &&  !_scoreText.StateName.Equals(  "HiScore" ) )
            {
                _scoreText.SetToggleState("HiScore");
                _hiScoreText.SetToggleState("HiScore");
            }

            resourceFill = MathS.Lerp(0f, GalvoTix.Score.InGameResourcesActual, t);
            distanceFill = MathS.Lerp(0f, GalvoTix.Score.TotalDistance, t);
            comboFill = MathS.Lerp(0f, GalvoTix.Combo.HighestComboLevel, t);

            yield return new WaitForEndOfFrame();

            // "##,#" groups thousands, so 12345.6 becomes "12,346". These custom formats turn 0
            // into an empty string, and the "X" in "#X" is a literal, so 7.4 becomes "7X".
            _gameOverScoreValue.Text = scoreFill.ToString("##,#");
            _gameOverResourceValue.Text = resourceFill.ToString("#");
            _gameOverDistanceValue.Text = distanceFill.ToString("#");
            _gameOverComboValue.Text = comboFill.ToString("#X");

            if (t == 1f) 
                break;
        }

        // Requested once per completed count-up, with a null callback.
        GalvoTix.AdManager.ShowFullScreen( null, AdManager.AdPlatform.Revmob );

        audio.Stop();
    }

    void OnPressDelegate(ref POINTER_INFO ptr)
    {
        // Only TAP events act. The switch compares the tapped transform's name, so these strings
        // must match the object names in the hierarchy exactly.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            switch (ptr.hitInfo.transform.name)
            {
                case "Facebook":
                    // All four handlers are added, but the login handlers remove only the login
                    // pair and the share handlers remove only the share pair. A second tap before
                    // a result adds a second subscription, and each -= removes one.
                    FacebookManager.sessionOpenedEvent += OnFacebookLoginSuccess;
                    FacebookManager.loginFailedEvent += OnFacebookLoginFail;
                    FacebookManager.shareDialogSucceededEvent += OnFacebookShareSuccess;
                    FacebookManager.shareDialogFailedEvent += OnFacebookShareFailed;
                    GalvoTix.Social.ShowConnectingDialog();
                    GalvoTix.Social.FacebookHelper.PostScoreToWall(GalvoTix.Score.ActualScoreRounded);
                    break;
                case "Twitter":
                    // Each of the four Twitter handlers removes all four. The first result to
                    // arrive, such as a login success, ends listening for the post result as well.
                    TwitterManager.loginSucceededEvent += OnTwitterLoginSuccess;
                    TwitterManager.loginFailedEvent += OnTwitterLoginFailed;
                    TwitterManager.requestDidFinishEvent += OnTwitterPostSuccess;
                    TwitterManager.requestDidFailEvent += OnTwitterPostFailed;
                    GalvoTix.Social.ShowConnectingDialog();
                    GalvoTix.Social.TwitterHelper.Login();
                    GalvoTix.Social.TwitterHelper.PostScoreToTwitter(GalvoTix.Score.ActualScoreRounded);
                    break;
                case "Button Restart":
					_skipOnEnable = false;
                    GalvoTix.instance.RestartLevel();
                    break;
                case "Button Main Menu":
					_skipOnEnable = false;
					GalvoTix.instance.LoadMainMenu();
                    break;
                case "Objective Button":
                    // Leaving for a sub-screen that returns here sets this flag, so reopening the
                    // panel skips the reset and count-up.
                    _skipOnEnable = true;
                    GalvoTix.instance.CurrentState = GalvoTix.States.Objectives;
                    break;
                case "Shop Button":
					_skipOnEnable = true;
                    GalvoTix.instance.CurrentState = GalvoTix.States.Store;
                    break;
            }
        }
    }

    /// <summary>
    /// Any Twitter outcome either closes the connecting dialog or shows the failure dialog, after
    /// detaching every Twitter subscription made in OnPressDelegate.
    /// </summary>
    void OnTwitterPostSuccess(object result)
    {
        TwitterManager.loginSucceededEvent -= OnTwitterLoginSuccess;
        TwitterManager.loginFailedEvent -= OnTwitterLoginFailed;
        TwitterManager.requestDidFinishEvent -= OnTwitterPostSuccess;
        TwitterManager.requestDidFailEvent -= OnTwitterPostFailed;
        GalvoTix.Social.CloseDialog();
    }

    void OnTwitterPostFailed(string result)
    {
        TwitterManager.loginSucceededEvent -= OnTwitterLoginSuccess;
        TwitterManager.loginFailedEvent -= OnTwitterLoginFailed;
        TwitterManager.requestDidFinishEvent -= OnTwitterPostSuccess;
        TwitterManager.requestDidFailEvent -= OnTwitterPostFailed;
        GalvoTix.Social.ShowFailedDialog();
    }

    void OnTwitterLoginSuccess(string result)
    {
        TwitterManager.loginSucceededEvent -= OnTwitterLoginSuccess;
        TwitterManager.loginFailedEvent -= OnTwitterLoginFailed;
        TwitterManager.requestDidFinishEvent -= OnTwitterPostSuccess;
        TwitterManager.requestDidFailEvent -= OnTwitterPostFailed;
        GalvoTix.Social.CloseDialog();
    }

    void OnTwitterLoginFailed(string result)
    {
        TwitterManager.loginSucceededEvent -= OnTwitterLoginSuccess;
        TwitterManager.loginFailedEvent -= OnTwitterLoginFailed;
        TwitterManager.requestDidFinishEvent -= OnTwitterPostSuccess;
        TwitterManager.requestDidFailEvent -= OnTwitterPostFailed;
        GalvoTix.Social.ShowFailedDialog();
    }

    /// <summary>
    /// Facebook login outcomes detach only the login events; the share events stay subscribed until
    /// a share result arrives.
    /// </summary>
    void OnFacebookLoginSuccess()
    {
        FacebookManager.sessionOpenedEvent -= OnFacebookLoginSuccess;
        FacebookManager.loginFailedEvent -= OnFacebookLoginFail;
        GalvoTix.Social.CloseDialog();
    }

    void OnFacebookLoginFail(P31Error error)
    {
        FacebookManager.sessionOpenedEvent -= OnFacebookLoginSuccess;
        FacebookManager.loginFailedEvent -= OnFacebookLoginFail;
        GalvoTix.Social.ShowFailedDialog();
    }

    void OnFacebookShareFailed(P31Error error)
    {
		// The error object is logged before the failure dialog is shown.
		Utils.logObject(error);
        FacebookManager.shareDialogSucceededEvent -= OnFacebookShareSuccess;
        FacebookManager.shareDialogFailedEvent -= OnFacebookShareFailed;
        GalvoTix.Social.ShowFailedDialog();
    }

    void OnFacebookShareSuccess(Dictionary<string,object> result)
    {
        FacebookManager.shareDialogFailedEvent -= OnFacebookShareFailed;
        FacebookManager.shareDialogSucceededEvent -= OnFacebookShareSuccess;
        // Share success closes the popup through GUI.PopUp rather than Social.CloseDialog.
        GalvoTix.GUI.PopUp.Close();
    }
}
