/*
 * Builds the settings screen and ties its controls to the GalvoTix audio, language, tutorial,
 * camera, ads and input-sensitivity settings. Start hooks every control to OnPressDelegate, fills
 * the language toggle and loads current values. OnEnable reloads them each time the panel is
 * shown. OnPressDelegate stores the last pressed or tapped object name in _activeObject, which the
 * tap, release, drag and double-tap handling all read; a tap applies the tapped setting. Releasing
 * the sensitivity knob snaps it to one of three presets, which Update then eases the knob toward.
 * Back saves the settings from a coroutine once worker threads are idle, then switches to the
 * stored return state.
 */
using System.Collections;
using UnityEngine;

public class SettingsPanel : BasePanel
{
    /// <summary>
    /// Each sensitivity preset pairs a slider position with the input sensitivity and minimum drag
    /// speed written to GalvoTix.Input when the knob settles near it.
    /// </summary>
    private struct Snap {
        public float snapPoint;
        public float touchSensivity;
        public float minDragSpeed;
    }

    /// <summary>
    /// Holds exactly three presets, filled in Start; Load and SensivitySnap index 0 to 2 directly.
    /// </summary>
    private Snap[] snapPoints = new Snap[3];

    /// <summary>
    /// State that SaveAndClose switches to; captured once per visit while _isReturned is true.
    /// </summary>
    private GalvoTix.States _backAddress;
    private UISlider sensivitySlider;
    private UISlider musicSlider;
    private UISlider sfxSlider;
    /// <summary>
    /// Knob position that Update eases the sensitivity slider toward; -1 is a sentinel that stops
    /// the easing, set while the knob is being dragged.
    /// </summary>
    private float _targetSnapPos;

    /// <summary>
    /// True until the first enable after a Back; an enable not preceded by Back keeps the earlier
    /// return address.
    /// </summary>
    private bool _isReturned = true;
    /// <summary>
    /// Name of the transform hit by the last press or tap, shared by OnPressDelegate, OnDoubleTap
    /// and OnBackButtonPressed; empty means nothing is pending.
    /// </summary>
    private string _activeObject = string.Empty;

    private void Start()
    {
        // Lower slider positions give higher touch sensitivity and lower minimum drag speed:
        // 0.125/8 at the left end, 0.025/12 at the right.
        snapPoints[0] = new Snap { snapPoint = 0.06f, touchSensivity = 0.125f, minDragSpeed = 8f };
        snapPoints[1] = new Snap { snapPoint = 0.505f, touchSensivity = 0.075f, minDragSpeed = 10f };
        snapPoints[2] = new Snap { snapPoint = 0.94f, touchSensivity = 0.025f, minDragSpeed = 12f };

        // Every control routes to OnPressDelegate, which dispatches on the hit transform's name,
        // so these GameObject names must match its case labels.
        _transform.FindChild("Group/Button Back").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);

        _transform.FindChild("Group/Game/Camera/Camera Control").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
        _transform.FindChild("Group/Game/Tutorial/Tutorial Control").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
        _transform.FindChild("Group/Ads/Ads/Ads Control").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
        
        sensivitySlider = _transform.FindChild("Group/Game/Sensivity/Sensivity Slider").GetComponent<UISlider>();
        sensivitySlider.AddInputDelegate(OnPressDelegate);

        musicSlider = _transform.FindChild("Group/Audio/Music/Music Slider").GetComponent<UISlider>();
        // Volume sliders also report value changes, so dragging them writes the volume live
        // through OnValueChangedDelegate.
        musicSlider.AddValueChangedDelegate(OnValueChangedDelegate);
        musicSlider.AddInputDelegate(OnPressDelegate);
        // The text buttons only record a press here; a following double tap on them toggles mute
        // in OnDoubleTap.
        _transform.FindChild("Group/Audio/Music/Music Text Button").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);

        sfxSlider = _transform.FindChild("Group/Audio/SFX/SFX Slider").GetComponent<UISlider>();
        sfxSlider.AddValueChangedDelegate(OnValueChangedDelegate);
        sfxSlider.AddInputDelegate(OnPressDelegate);
        _transform.FindChild("Group/Audio/SFX/SFX Text Button").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);

        UIStateToggleBtn langState = _transform.FindChild("Group/Game/Language/Language Control").GetComponent<UIStateToggleBtn>();
        langState.AddInputDelegate(OnPressDelegate);

        // Enum values other than None fill toggle states in declaration order, so the toggle needs
        // at least one state per language and state names match enum names for the parse on tap.
        int count = 0;
        foreach (LanguageManager.Languages lang in System.Enum.GetValues(typeof(LanguageManager.Languages)))
        {
            if (lang == LanguageManager.Languages.None)
                continue;

            // The label is the translated language name, while the state name stays the raw enum
            // name; for example, the first non-None value fills state 0 and the second fills state
            // 1.
            langState.SetStateLabel(count, GalvoTix.Language.GetTranslation(lang.ToString()));
            langState.states[count].name = lang.ToString();
            
            count++;
        }

        // Passing true also writes every translated label on the first load.
        Load(true);
    }

    private void OnEnable()
    {
        if (!GalvoTix.instance.IsLoading)
        {
            // Re-reads every setting each time the panel is shown, so changes made elsewhere are
            // reflected.
            Load(RefreshLanguage);

            if (_isReturned)
            {
                _isReturned = false;
                // Coming from InitialLoading would send Back to the start state, so Main Menu is used in
                // that case.
                _backAddress = GalvoTix.instance.PreviousState == GalvoTix.States.InitialLoading ? GalvoTix.States.MainMenu : GalvoTix.instance.PreviousState;
            }

            PlayTransitionSound();

            // Subscribed only while enabled and not loading; OnDisable removes both handlers.
            GalvoTix.Input.OnDoubleTap += OnDoubleTap;
            GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
        }
    }

    private void OnDisable()
    {
        GalvoTix.Input.OnDoubleTap -= OnDoubleTap;
        GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
    }

    protected override void Load(bool refreshLanguage)
    {
        musicSlider.Value = GalvoTix.Audio.MusicVolume;
        sfxSlider.Value = GalvoTix.Audio.SFXVolume;

        UIStateToggleBtn toggle = _transform.FindChild("Group/Game/Language/Language Control").GetComponent<UIStateToggleBtn>();
        // Selects the toggle state by enum name, which matches the state names assigned in Start.
        toggle.SetToggleState(GalvoTix.Language.CurrentLanguage.ToString());

        // Opened from Paused, the language and tutorial labels are dimmed to half alpha, and taps
        // on them are reverted in OnPressDelegate.
        if (GalvoTix.instance.PreviousState == GalvoTix.States.Paused)
            toggle.GetComponentInChildren<SpriteText>().SetColor(new Color(1f, 1f, 1f, 0.5f));
        else
            toggle.GetComponentInChildren<SpriteText>().SetColor(new Color(1f, 1f, 1f, 1f));
      

        toggle = _transform.FindChild("Group/Game/Tutorial/Tutorial Control").GetComponent<UIStateToggleBtn>();
        // Shows On only when the tutorial is enabled and not yet completed; every other case shows
        // Off.
        if (GalvoTix.Tutorial.IsEnabled)
        {
            if (GalvoTix.Tutorial.isTutorialCompleted)
                toggle.SetToggleState("Off");
            else
                toggle.SetToggleState("On");
        }
        else
            toggle.SetToggleState("Off");

        if (GalvoTix.instance.PreviousState == GalvoTix.States.Paused)
            toggle.GetComponentInChildren<SpriteText>().SetColor(new Color(1f, 1f, 1f, 0.5f));
        else
            toggle.GetComponentInChildren<SpriteText>().SetColor(new Color(1f, 1f, 1f, 1f));

        // State names must equal GameCameraMode names, because the camera tap parses the state
        // name back into the enum.
        _transform.FindChild("Group/Game/Camera/Camera Control").GetComponent<UIStateToggleBtn>().SetToggleState(GalvoTix.CameraManager.CameraMode.ToString());
        _transform.FindChild("Group/Ads/Ads/Ads Control").GetComponent<UIStateToggleBtn>().SetToggleState(GalvoTix.AdManager.isAdsEnabled ? "On" : "Off");

        // Exact float comparison against the presets; if none matches, the slider keeps its
        // current value and SensivitySnap picks a band from that position.
        if (GalvoTix.Input.Sensivity == snapPoints[0].touchSensivity)
            sensivitySlider.Value = snapPoints[0].snapPoint;
        else if (GalvoTix.Input.Sensivity == snapPoints[1].touchSensivity)
            sensivitySlider.Value = snapPoints[1].snapPoint;
        else if (GalvoTix.Input.Sensivity == snapPoints[2].touchSensivity)
            sensivitySlider.Value = snapPoints[2].snapPoint;

        // Rewrites Input.Sensivity and MinDragSpeed from the slider's band and sets the easing
        // target.
        SensivitySnap();
        
        if (refreshLanguage)
        {
            _transform.FindChild("Group/Button Back").GetComponentInChildren<SpriteText>().Text = GalvoTix.Language.GetTranslation("back");
            _transform.FindChild("Group/Title").GetComponentInChildren<DynamicFontSizeSpriteText>().Text = GalvoTix.Language.GetTranslation("settings");

            _transform.FindChild("Group/Audio/Title").GetComponentInChildren<SpriteText>().Text = GalvoTix.Language.GetTranslation("audio");
            _transform.FindChild("Group/Audio/Music/Music Text Button").GetComponentInChildren<UIStateToggleBtn>().Text = GalvoTix.Language.GetTranslation("music");
            _transform.FindChild("Group/Audio/SFX/SFX Text Button").GetComponentInChildren<UIStateToggleBtn>().Text = GalvoTix.Language.GetTranslation("sfx");

            _transform.FindChild("Group/Game/Title").GetComponentInChildren<SpriteText>().Text = GalvoTix.Language.GetTranslation("game");
            _transform.FindChild("Group/Game/Sensivity/Text").GetComponentInChildren<SpriteText>().Text = GalvoTix.Language.GetTranslation("sensivity");
            _transform.FindChild("Group/Game/Tutorial/Text").GetComponentInChildren<SpriteText>().Text = GalvoTix.Language.GetTranslation("tutorial");
            _transform.FindChild("Group/Game/Camera/Text").GetComponentInChildren<SpriteText>().Text = GalvoTix.Language.GetTranslation("camera");

            _transform.FindChild("Group/Ads/Title").GetComponentInChildren<SpriteText>().Text = GalvoTix.Language.GetTranslation("adsTitle");
            _transform.FindChild("Group/Ads/Ads/Text").GetComponentInChildren<SpriteText>().Text = GalvoTix.Language.GetTranslation("adsEnable");
            toggle = _transform.FindChild("Group/Ads/Ads/Ads Control").GetComponent<UIStateToggleBtn>();
            // Index 0 is On and 1 is Off, so the labels must follow the toggle's state order.
            toggle.SetStateLabel(0, GalvoTix.Language.GetTranslation("on"));
            toggle.SetStateLabel(1, GalvoTix.Language.GetTranslation("off"));

            toggle = _transform.FindChild("Group/Game/Tutorial/Tutorial Control").GetComponent<UIStateToggleBtn>();
            toggle.SetStateLabel(0, GalvoTix.Language.GetTranslation("on"));
            toggle.SetStateLabel(1, GalvoTix.Language.GetTranslation("off"));
            
            toggle = _transform.FindChild("Group/Game/Camera/Camera Control").GetComponent<UIStateToggleBtn>();
            // Index 0 and 1 must be the toggle states named after the two camera modes, in this
            // order.
            toggle.SetStateLabel(0, GalvoTix.Language.GetTranslation("normal"));
            toggle.SetStateLabel(1, GalvoTix.Language.GetTranslation("smart"));

            _transform.FindChild("Group/Game/Language/Text").GetComponentInChildren<SpriteText>().Text = GalvoTix.Language.GetTranslation("language");
        }
    }

    private void OnDoubleTap()
    {
        // Acts only when the last press hit a mute text button, then clears _activeObject, so each
        // toggle needs a fresh press before the double tap.
        if (_activeObject == "Music Text Button")
        {
            GalvoTix.Audio.MusicMuted = !GalvoTix.Audio.MusicMuted;
            // Reads the volume back from Audio after the flip, so the slider shows what the audio
            // manager now reports.
            musicSlider.Value = GalvoTix.Audio.MusicVolume;
            _activeObject = string.Empty;
        }
        else if (_activeObject == "SFX Text Button")
        {
            GalvoTix.Audio.SFXMuted = !GalvoTix.Audio.SFXMuted;
            sfxSlider.Value = GalvoTix.Audio.SFXVolume;
            _activeObject = string.Empty;
        }
    }

    protected override void OnBackButtonPressed()
    {
        // Ignored while UI input is blocked or input is locked.
        if (GalvoTix.GUI.UiManager.blockInput || GalvoTix.Input.IsLocked)
            return;

        // Returning into the paused game shows the HUD pause button again.
        if (GalvoTix.instance.PreviousState == GalvoTix.States.Paused)
            GalvoTix.GUI.InGameHud.ChangePauseButtonState(InGameHud.PauseButtonState.Show);

        // Saving and the state change happen later in the coroutine; the lines below run
        // immediately.
        StartCoroutine(SaveAndClose());

        _transform.FindChild("Group/Button Back").GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
        // Makes the next OnEnable capture a new return address.
        _isReturned = true;
        _activeObject = string.Empty;
    }

    /// <summary>
    /// Handles input for every control: PRESS and TAP record the hit name, RELEASE and RELEASE_OFF
    /// snap the knob, DRAG halts easing, and TAP applies the tapped setting.
    /// </summary>
    private void OnPressDelegate(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.NO_CHANGE:
                break;
            case POINTER_INFO.INPUT_EVENT.PRESS:
                // A missing hit transform leaves the name empty, so no later name check matches.
                _activeObject = ptr.hitInfo.transform == null ? string.Empty : ptr.hitInfo.transform.name;
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
                // The knob child's name is recorded on PRESS, so only a press that started on the
                // knob triggers snapping.
                if (_activeObject == "Sensivity Slider - Knob")
                {
                    SensivitySnap();
                    _activeObject = string.Empty;
                }
                break;
            case POINTER_INFO.INPUT_EVENT.TAP:
                _activeObject = ptr.hitInfo.transform == null ? string.Empty : ptr.hitInfo.transform.name;
                switch (_activeObject)
                {
                    case "Button Back":
                        {
                            OnBackButtonPressed();
                        }
                        break;
                    case "Ads Control":
                        {
                            UIStateToggleBtn toggle;
                            // Opened from Paused, the ads and tutorial changes are undone by
                            // toggling back, and language is reset to the current one.
                            if (GalvoTix.instance.PreviousState != GalvoTix.States.Paused)
                            {
                                toggle = _transform.FindChild("Group/Ads/Ads/Ads Control").GetComponent<UIStateToggleBtn>();
                                // Switching to On takes effect at once; switching to Off opens a
                                // confirmation popup handled by AdsDialogDelegate.
                                if (toggle.StateName.Equals("On"))
                                    GalvoTix.AdManager.isAdsEnabled = toggle.StateName.Equals("On");
                                else
                                    GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("adsTitle"), GalvoTix.Language.GetTranslation("adsDesc"), ":(", ":)", AdsDialogDelegate, null);
                            }
                            else
                                _transform.FindChild("Group/Ads/Ads/Ads Control").GetComponent<UIStateToggleBtn>().ToggleState();
                            _activeObject = string.Empty;
                        }
                        break;

                    case "Language Control":
                         {
                             if (GalvoTix.instance.PreviousState != GalvoTix.States.Paused)
                             {
                                 UIStateToggleBtn toggle = _transform.FindChild("Group/Game/Language/Language Control").GetComponent<UIStateToggleBtn>();
                                 // Parses the state name set in Start; Load(true) then relabels
                                 // the whole panel in the new language.
                                 GalvoTix.Language.CurrentLanguage = (LanguageManager.Languages)System.Enum.Parse(typeof(LanguageManager.Languages), toggle.StateName);
                                 Load(true);
                             }
                             else
                                 _transform.FindChild("Group/Game/Language/Language Control").GetComponent<UIStateToggleBtn>().SetToggleState(GalvoTix.Language.CurrentLanguage.ToString());
                             _activeObject = string.Empty;
                         }
                        break;
                    case "Tutorial Control":
                        {
                            if (GalvoTix.instance.PreviousState != GalvoTix.States.Paused)
                            {
                                UIStateToggleBtn toggle = _transform.FindChild("Group/Game/Tutorial/Tutorial Control").GetComponent<UIStateToggleBtn>();
                                GalvoTix.Tutorial.IsEnabled = toggle.StateName.Equals("On");
                            }
                            else
                                _transform.FindChild("Group/Game/Tutorial/Tutorial Control").GetComponent<UIStateToggleBtn>().ToggleState();
                            _activeObject = string.Empty;
                        }
                        break;

                    case "Camera Control":
                        {
                            UIStateToggleBtn toggle = _transform.FindChild("Group/Game/Camera/Camera Control").GetComponent<UIStateToggleBtn>();
                            // Unlike the other toggles, camera mode applies even when opened from
                            // Paused.
                            GalvoTix.CameraManager.CameraMode = (CameraManager.GameCameraMode)System.Enum.Parse(typeof(CameraManager.GameCameraMode), toggle.StateName);
                            _activeObject = string.Empty;
                        }
                        break;
                }
                break;
            case POINTER_INFO.INPUT_EVENT.MOVE:
                break;
            case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                // A release away from the knob still snaps it, so the knob never stays between
                // presets.
                if (_activeObject == "Sensivity Slider - Knob")
                {
                    SensivitySnap();
                    _activeObject = string.Empty;
                }
                break;
            case POINTER_INFO.INPUT_EVENT.DRAG:
                if (_activeObject == "Sensivity Slider - Knob")
                    _targetSnapPos = -1f;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Handles the disable-ads popup: No keeps ads on and resets the toggle to On, Yes turns ads
    /// off and sets Off. Both log an analytics event and close the popup; other taps are ignored.
    /// </summary>
    void AdsDialogDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            switch (ptr.hitInfo.transform.name)
            {
                case "Button No":
                    {
                        GalvoTix.Flurry.LogEvent("Ads_Disable_NO");
                        GalvoTix.AdManager.isAdsEnabled = true;
                        _transform.FindChild("Group/Ads/Ads/Ads Control").GetComponent<UIStateToggleBtn>().SetToggleState("On");
                        GalvoTix.GUI.PopUp.Close();
                    }
                    break;
                case "Button Yes":
                    {
                        GalvoTix.Flurry.LogEvent("Ads_Disable_YES");
                        GalvoTix.AdManager.isAdsEnabled = false;
                        _transform.FindChild("Group/Ads/Ads/Ads Control").GetComponent<UIStateToggleBtn>().SetToggleState("Off");
                        GalvoTix.GUI.PopUp.Close();
                    }
                    break;
            }
        }
    }

    private void SensivitySnap()
    {
        // While loading, no preset is applied and the easing target is left unchanged.
        if (!GalvoTix.instance.IsLoading)
        {
            // Thresholds 0.3 and 0.7 split the slider into three bands; e.g. 0.45 picks the middle
            // preset and eases the knob to 0.505.
            if (sensivitySlider.Value < 0.3f)
            {
                GalvoTix.Input.Sensivity = snapPoints[0].touchSensivity;
                GalvoTix.Input.MinDragSpeed = snapPoints[0].minDragSpeed;
                _targetSnapPos = snapPoints[0].snapPoint;
            }
            else if (sensivitySlider.Value < 0.7f)
            {
                GalvoTix.Input.Sensivity = snapPoints[1].touchSensivity;
                GalvoTix.Input.MinDragSpeed = snapPoints[1].minDragSpeed;
                _targetSnapPos = snapPoints[1].snapPoint;
            }
            else
            {
                GalvoTix.Input.Sensivity = snapPoints[2].touchSensivity;
                GalvoTix.Input.MinDragSpeed = snapPoints[2].minDragSpeed;
                _targetSnapPos = snapPoints[2].snapPoint;
            }
        }
    }

    void OnValueChangedDelegate(IUIObject obj)
    {
        if (!GalvoTix.instance.IsLoading)
        {
            // The sender is compared by reference with the two volume sliders; any other sender is
            // ignored.
            if ((UISlider)obj == sfxSlider)
                GalvoTix.Audio.SFXVolume = sfxSlider.Value;
            else if ((UISlider)obj == musicSlider)
                GalvoTix.Audio.MusicVolume = musicSlider.Value;
        }
    }

    private IEnumerator SaveAndClose()
    {
        // Polls once per frame until no ThreadManager thread is running, so saving waits for that
        // work to finish.
        while (GalvoTix.ThreadManager.IsAnyThreadRunning())
        {
            yield return new WaitForEndOfFrame();
        }

        // Only the Settings scope is saved, and the state switch happens after the save call.
        GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Settings);
        GalvoTix.instance.CurrentState = _backAddress;
        GalvoTix.Input.OnDoubleTap -= OnDoubleTap;
    }

    private void Update()
    {
        // Runs every frame unless the target is -1; at 50 fps the factor is 0.02 * 5 = 0.1, so the
        // knob moves gradually instead of jumping.
        if (_targetSnapPos != -1)
            sensivitySlider.Value = MathS.Lerp(sensivitySlider.Value, _targetSnapPos, Time.deltaTime * 5);
    }
}
