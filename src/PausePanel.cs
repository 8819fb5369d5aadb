/*
 * Pause menu whose five buttons share one tap handler that routes by button name. On enable it
 * saves the current time scale and sets it to 1; on disable it writes the saved scale back. Main
 * Menu and Restart overwrite the saved value with 1, so leaving that way leaves time at normal
 * speed.
 */
using UnityEngine;

public class PausePanel : BasePanel
{
	/// <summary>
	/// Saved on enable and restored on disable; if the panel is enabled while loading, the value
	/// from before is kept.
	/// </summary>
	private float _initialTimeScale;

	private void Start()
	{
		Transform t = _transform.FindChild("Group/Button Main Menu");
		t.GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		t = _transform.FindChild("Group/Button Objectives");
		t.GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		t = _transform.FindChild("Group/Button Restart");
		t.GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		t = _transform.FindChild("Group/Button Resume");
		t.GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		t = _transform.FindChild("Group/Button Settings");
		t.GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		Load(refreshLanguage: true);
	}

	private void OnEnable()
	{
		if (!GalvoTix.instance.IsLoading)
		{
			Load(RefreshLanguage);
			PlayTransitionSound();
			// Read before being set to 1. A saved 0 therefore fails the check in OnDisable, and
			// time stays at 1 after the panel closes.
			_initialTimeScale = Time.timeScale;
			Time.timeScale = 1f;
		}
		GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
	}

	private void OnDisable()
	{
		GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
		// A saved value of 0, including the field's default, is not restored.
		if (_initialTimeScale > 0f)
		{
			Time.timeScale = _initialTimeScale;
		}
	}

	protected override void Load(bool refreshLanguage)
	{
		_transform.FindChild("Group/Button Main Menu").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("mainMenu");
		_transform.FindChild("Group/Button Objectives").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("objectives");
		_transform.FindChild("Group/Button Restart").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("restart");
		_transform.FindChild("Group/Button Resume").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("resume");
		_transform.FindChild("Group/Button Settings").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("settings");
	}

	protected override void OnBackButtonPressed()
	{
		// Sets the HUD pause button back to in-game, resets Resume's look and returns to Playing.
		if (!GalvoTix.GUI.UiManager.blockInput && !GalvoTix.Input.IsLocked)
		{
			GalvoTix.GUI.InGameHud.ChangePauseButtonState(InGameHud.PauseButtonState.InGame);
			_transform.FindChild("Group/Button Resume").GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
			GalvoTix.instance.CurrentState = GalvoTix.States.Playing;
		}
	}

	private void OnPressDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			switch (ptr.hitInfo.transform.name)
			{
			case "Button Main Menu":
				// Forcing 1 makes OnDisable restore normal speed when the panel goes away during
				// the scene change.
				_initialTimeScale = 1f;
				GalvoTix.GUI.InGameHud.ToggleGUI(false, false);
				ptr.hitInfo.transform.GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
				GalvoTix.instance.LoadMainMenu();
				break;
			case "Button Objectives":
				// Objectives and Settings hide the HUD pause button and change state without
				// touching the saved time scale.
				GalvoTix.GUI.InGameHud.ChangePauseButtonState(InGameHud.PauseButtonState.Hide);
				ptr.hitInfo.transform.GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
				GalvoTix.instance.CurrentState = GalvoTix.States.Objectives;
				break;
			case "Button Restart":
				_initialTimeScale = 1f;
				GalvoTix.GUI.InGameHud.ToggleGUI(false, false);
				ptr.hitInfo.transform.GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
				GalvoTix.instance.RestartLevel(false);
				break;
			case "Button Resume":
				OnBackButtonPressed();
				break;
			case "Button Settings":
				GalvoTix.GUI.InGameHud.ChangePauseButtonState(InGameHud.PauseButtonState.Hide);
				ptr.hitInfo.transform.GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
				GalvoTix.instance.CurrentState = GalvoTix.States.Settings;
				break;
			}
		}
	}
}
