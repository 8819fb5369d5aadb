/*
 * Shared modal message box with three Show variants (two buttons, one OK button, or no buttons)
 * and Close. A Show call while the box is open is dropped, so the open dialog must be closed
 * before the next can appear. Each Show turns on the dimmer and box, sets the first UI camera's
 * mask to one fixed value and rebuilds pointers, and Close writes a different fixed value. The
 * optional owner string lets callers ask IsDialogMine whether the open dialog is theirs.
 */
using System;
using UnityEngine;

public class PopUpPanel : BasePanel
{
	/// <summary>
	/// Set before any UI work in Show and cleared last in Close.
	/// </summary>
	private bool _isShown;

	/// <summary>
	/// Kept from the last Show until the next one; Close does not clear it.
	/// </summary>
	private string _owner;

	private UIButton _noButton;

	private UIButton _yesButton;

	private UIButton _okButton;

	public string Owner => _owner;

	public bool IsShown => _isShown;

	protected override void OnAwake()
	{
		base.OnAwake();
		// The buttons are looked up once by absolute scene path, so the popup must sit under
		// "/[]UI Camera/Popup".
		_okButton = GameObject.Find("/[]UI Camera/Popup/MessageBox/Box/Button OK").GetComponent<UIButton>();
		_noButton = GameObject.Find("/[]UI Camera/Popup/MessageBox/Box/Button No").GetComponent<UIButton>();
		_yesButton = GameObject.Find("/[]UI Camera/Popup/MessageBox/Box/Button Yes").GetComponent<UIButton>();
	}

	/// <summary>
	/// leftText goes on the Yes button and rightText on the No button, and a null text hides that
	/// button. Both buttons share inputDelegate, which has to tell them apart by name.
	/// </summary>
	public void Show(string title, string message, string leftText, string rightText, EZInputDelegate inputDelegate, string owner = null)
	{
		if (_isShown)
		{
			return;
		}
		_owner = owner;
		_isShown = true;
		base.gameObject.SetActive(true);
		_transform.FindChild("Dimmer").gameObject.SetActive(true);
		_transform.FindChild("MessageBox").gameObject.SetActive(true);
		UIPanel panel = GetComponentInChildren<UIPanel>();
		// All three variants set the same mask; Close writes its own constant, not the value that
		// was there before Show.
		GalvoTix.GUI.UiManager.uiCameras[0].mask = 524288;
		GalvoTix.GUI.UiManager.SetupPointers();
		GameObject.Find("/[]UI Camera/Popup/MessageBox/Box/Desc").GetComponent<SpriteText>().Text = message;
		GameObject.Find("/[]UI Camera/Popup/MessageBox/Box/Title").GetComponent<SpriteText>().Text = title;
		_okButton.gameObject.SetActive(false);
		if (rightText != null)
		{
			_noButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			_noButton.SetState(0);
			_noButton.SetInputDelegate(inputDelegate);
			_noButton.Text = rightText;
			_noButton.gameObject.SetActive(true);
		}
		else
		{
			_noButton.gameObject.SetActive(false);
		}
		if (leftText != null)
		{
			_yesButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			_yesButton.SetState(0);
			_yesButton.SetInputDelegate(inputDelegate);
			_yesButton.Text = leftText;
			_yesButton.gameObject.SetActive(true);
		}
		else
		{
			_yesButton.gameObject.SetActive(false);
		}
		// The object is turned off, the transition started, GC run, and the object turned back on;
		// all three variants use this order.
		base.gameObject.SetActive(false);
		panel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		GC.Collect();
		base.gameObject.SetActive(true);
	}

	public void Show(string title, string message, string okButtonText, EZInputDelegate inputDelegate, string owner = null)
	{
		if (_isShown)
		{
			return;
		}
		_owner = owner;
		_isShown = true;
		base.gameObject.SetActive(true);
		_transform.FindChild("Dimmer").gameObject.SetActive(true);
		_transform.FindChild("MessageBox").gameObject.SetActive(true);
		UIPanel panel = GetComponentInChildren<UIPanel>();
		GalvoTix.GUI.UiManager.uiCameras[0].mask = 524288;
		GalvoTix.GUI.UiManager.SetupPointers();
		GameObject.Find("/[]UI Camera/Popup/MessageBox/Box/Desc").GetComponent<SpriteText>().Text = message;
		GameObject.Find("/[]UI Camera/Popup/MessageBox/Box/Title").GetComponent<SpriteText>().Text = title;
		_noButton.gameObject.SetActive(false);
		_yesButton.gameObject.SetActive(false);
		if (okButtonText != null)
		{
			_okButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			_okButton.SetState(0);
			// With no delegate, OK falls back to DefaultButtonAction, which closes the popup on
			// tap.
			if (inputDelegate == null)
			{
				inputDelegate = DefaultButtonAction;
			}
			_okButton.SetInputDelegate(inputDelegate);
			_okButton.Text = okButtonText;
			_okButton.gameObject.SetActive(true);
		}
		else
		{
			_okButton.gameObject.SetActive(false);
		}
		base.gameObject.SetActive(false);
		panel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		GC.Collect();
		base.gameObject.SetActive(true);
	}

	/// <summary>
	/// Shows title and message with every button hidden, so the box stays open until code calls
	/// Close.
	/// </summary>
	public void Show(string title, string message, string owner = null)
	{
		if (!_isShown)
		{
			_owner = owner;
			_isShown = true;
			base.gameObject.SetActive(true);
			_transform.FindChild("Dimmer").gameObject.SetActive(true);
			_transform.FindChild("MessageBox").gameObject.SetActive(true);
			UIPanel panel = GetComponentInChildren<UIPanel>();
			GalvoTix.GUI.UiManager.uiCameras[0].mask = 524288;
			GalvoTix.GUI.UiManager.SetupPointers();
			GameObject.Find("/[]UI Camera/Popup/MessageBox/Box/Desc").GetComponent<SpriteText>().Text = message;
			GameObject.Find("/[]UI Camera/Popup/MessageBox/Box/Title").GetComponent<SpriteText>().Text = title;
			_noButton.gameObject.SetActive(false);
			_yesButton.gameObject.SetActive(false);
			_okButton.gameObject.SetActive(false);
			base.gameObject.SetActive(false);
			panel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
			GC.Collect();
			base.gameObject.SetActive(true);
		}
	}

	public void SetTitle(string title)
	{
		GameObject.Find("/[]UI Camera/Popup/MessageBox/Box/Title").GetComponent<SpriteText>().Text = title;
	}

	public void SetDescription(string message)
	{
		GameObject.Find("/[]UI Camera/Popup/MessageBox/Box/Desc").GetComponent<SpriteText>().Text = message;
	}

	public void Close()
	{
		if (!_isShown)
		{
			return;
		}
		base.gameObject.SetActive(true);
		// Starts the dismiss transition, hides dimmer and box, and resets Yes and No to Normal;
		// the OK button is reset by the next Show.
		base.gameObject.GetComponentInChildren<UIPanel>().StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		_transform.FindChild("Dimmer").gameObject.SetActive(false);
		_transform.FindChild("MessageBox").gameObject.SetActive(false);
		_noButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		_yesButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		GalvoTix.GUI.UiManager.uiCameras[0].mask = 2637824;
		GalvoTix.GUI.UiManager.SetupPointers();
		_isShown = false;
	}

	public bool IsDialogMine(string owner)
	{
		// Null or empty on either side gives false, so a dialog shown without an owner belongs to
		// nobody.
		if (string.IsNullOrEmpty(owner) || string.IsNullOrEmpty(_owner))
		{
			return false;
		}
		return owner.Equals(_owner);
	}

	public void DefaultButtonAction(ref POINTER_INFO ptr)
	{
		// Any event other than a tap is ignored.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			Close();
		}
	}
}
