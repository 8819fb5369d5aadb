/*
 * Runs the main menu screen: every button is wired to one tap handler that acts on the tapped
 * object's name, and most buttons move the game to another state by setting
 * GalvoTix.instance.CurrentState and resetting Objectives.Indecisive. The Social Button opens and
 * closes a tray of Facebook, Twitter and G+ buttons. Each service button's toggle state is the
 * tray's state name, with " Active" added when that service is logged in. Facebook and Twitter
 * logins attach handlers to plugin events before calling Login, and the success and failure
 * handlers detach them, update the button and save the social scope. OnEnable and OnDisable add
 * and remove the input event subscriptions as a pair.
 */
using Prime31;
using UnityEngine;

public class MainMenuPanel : BasePanel {
	/// <summary>
	/// Shows the resource total; Update rewrites it only when the value changes.
	/// </summary>
	private SpriteText _resourceText;
	private UIStateToggleBtn _leaderBoardButton;
	private UIStateToggleBtn _socialButton;
	/// <summary>
	/// True while the social tray is open. It is flipped only by SocialButtonToggle with
	/// autoToggle, and set back to false in Start and in OnEnable.
	/// </summary>
	public bool _socialButtonState = false;
	/// <summary>
	/// When set, this makes the leaderboard button Active, the same as a Facebook login does.
	/// </summary>
	public bool leader;

	/// <summary>
	/// Starts at -1 so the first Update writes the text for any real total, such as 0.
	/// </summary>
	private int _oldResource = -1;

	/// <summary>
	/// Child paths must match the scene hierarchy, and OnPressDelegate relies on the leaf names
	/// used here.
	/// </summary>
	private void Start() {
		//Social buttons
		_socialButton = _transform.FindChild("Social Button Group/Social Button").GetComponent<UIStateToggleBtn>();
		_socialButton.AddInputDelegate(OnPressDelegate);
		// The tray starts closed; the second argument is passed through to SetToggleState.
		_socialButton.SetToggleState("Close", true);
		_socialButtonState = false;

		_transform.FindChild("Social Button Group/Facebook Button").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
		_transform.FindChild("Social Button Group/Twitter Button").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
		_transform.FindChild("Social Button Group/G+ Button").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
		
		_transform.FindChild("Bottom Right Button Set/Settings Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		_transform.FindChild("Bottom Right Button Set/Stats Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);

		_leaderBoardButton = _transform.FindChild("Bottom Right Button Set/LeaderBoard Button").GetComponent<UIStateToggleBtn>();
		_leaderBoardButton.AddInputDelegate(OnPressDelegate);

		_transform.FindChild("Info Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);

		_transform.FindChild("Exit Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);

		_transform.FindChild("TopCenter/Logo").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);

		_transform.FindChild("Group/Middle Button Set/Play Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		_transform.FindChild("Group/Middle Button Set/Objectives Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		_transform.FindChild("Group/Middle Button Set/Shop Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);

		_transform.FindChild("TopCenter/Resource/+ Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		_resourceText = transform.FindChild("TopCenter/Resource/control_text").GetComponent<SpriteText>();

		// The play icon is started only after the panel has finished its bring-in-forward
		// transition.
		GetComponent<UIPanel>().GetTransition(UIPanelManager.SHOW_MODE.BRING_IN_FORWARD).AddTransitionEndDelegate(OnBringInForwardEnd);
	}

	private void Update() {
		// Comparing against the cached value keeps the string from being reformatted every frame.
		if (_oldResource != GalvoTix.Score.AvaibleTotalResourcesForShow) {
			// The value is padded to at least six digits after a multiplication sign, so 42 shows
			// as "×000042"; larger values print in full.
			_resourceText.Text = string.Format("\u00D7{0:000000}", GalvoTix.Score.AvaibleTotalResourcesForShow);
			this._oldResource = GalvoTix.Score.AvaibleTotalResourcesForShow;
		}
	}

	private void OnBringInForwardEnd(EZTransition transition) {
		// Sets the play icon to its "Loop" state after the panel has arrived.
		transform.FindChild("Group/Middle Button Set/Play Button/Play Icon").GetComponent<UIStateToggleBtn>().SetToggleState("Loop");
	}

	private void OnEnable() {
		// Removed again in OnDisable, so each enable adds exactly one subscription.
		GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;

		// While the game is loading, the tray reset, the sound and the random open are skipped.
		if (!GalvoTix.instance.IsLoading) {
			PlayTransitionSound();

			// Collapses the tray: the flag is cleared, the button is set to Close, and each
			// service button is reset and hidden.
			_socialButtonState = false;

			_socialButton.SetToggleState("Close", true);

			(_socialButton.transform.parent.FindChild("Facebook Button")).GetComponent<UIStateToggleBtn>().SetToggleState("Reset");
			(_socialButton.transform.parent.FindChild("G+ Button")).GetComponent<UIStateToggleBtn>().SetToggleState("Reset");
			(_socialButton.transform.parent.FindChild("Twitter Button")).GetComponent<UIStateToggleBtn>().SetToggleState("Reset");

			_socialButton.transform.parent.FindChild("Facebook Button").GetComponent<UIStateToggleBtn>().Hide(true);
			_socialButton.transform.parent.FindChild("G+ Button").GetComponent<UIStateToggleBtn>().Hide(true);
			_socialButton.transform.parent.FindChild("Twitter Button").GetComponent<UIStateToggleBtn>().Hide(true);

			// On about one enable in four the tray opens by itself, which also shows the service
			// buttons again.
			if (Random.Range(0.0f, 1.0f) < 0.25f) {
				SocialButtonToggle();
			}
		}

		UpdateLeaderBoardButton();

		//Google login
		if (GalvoTix.instance != null && GalvoTix.instance.PreviousState == GalvoTix.States.InitialLoading && GalvoTix.Social.GoogleHelper.IsLoggedInLocal) {
			GalvoTix.Social.GoogleHelper.Login(null);
		}

		GalvoTix.Input.OnSwipeLeft += OnSwipeLeft;
	}

	private void UpdateLeaderBoardButton() {
		// Uses Unity's object truth test, so nothing happens before Start has found the button.
		if (_leaderBoardButton) {
			if (leader || GalvoTix.Social.FacebookHelper.isLoggedIn) {
				_leaderBoardButton.SetToggleState("Active");
			} else {
				_leaderBoardButton.SetToggleState("InActive");
			}
		}
	}

	private void OnDisable() {
		GalvoTix.Input.OnSwipeLeft -= OnSwipeLeft;
		GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
	}

	private void OnSwipeLeft(bool isDragging) {
		// A left swipe starts play only while the game is in the main menu state.
		if (GalvoTix.instance.CurrentState == GalvoTix.States.MainMenu) {
			OnPressPlay();
		}
	}

	private void OnPressDelegate(ref POINTER_INFO ptr) {
		// Only taps count; the switch compares the name of the hit object's transform, so two
		// controls with the same name would run the same case.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			switch (ptr.hitInfo.transform.name) {
				case "Social Button": {
					SocialButtonToggle();
				}
				break;

				case "Facebook Button": {
					// Service buttons ignore taps unless the tray is Open.
					if (_socialButton.StateName.Equals("Open")) {
						if (!GalvoTix.Social.FacebookHelper.isLoggedIn) {
							GalvoTix.Social.ShowConnectingDialog();

							// Handlers are attached before Login so that its callbacks reach them.
							// OnPlayerLoaded finishes a successful login, and OnFacebookLoginFail
							// undoes everything on failure.
							FacebookManager.sessionOpenedEvent += OnFacebookLoginSuccess;
							FacebookManager.loginFailedEvent += OnFacebookLoginFail;

							GalvoTix.Social.FacebookHelper.onPlayerLoaded += OnPlayerLoaded;
							GalvoTix.Social.FacebookHelper.Login();
						} else {
							// When already logged in, a tap logs out, saves, and sets the button
							// back to the plain tray state without " Active".
							GalvoTix.Social.FacebookHelper.Logout();
							GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Social);

							(_socialButton.transform.parent.FindChild("Facebook Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName, true);
						}
					}
				}
				break;

				case "Twitter Button": {
					if (_socialButton.StateName.Equals("Open")) {
						if (!GalvoTix.Social.TwitterHelper.isLoggedIn) {
							GalvoTix.Social.ShowConnectingDialog();

							TwitterManager.loginSucceededEvent += OnTwitterLoginSuccess;
							TwitterManager.loginFailedEvent += OnTwitterLoginFailed;
							GalvoTix.Social.TwitterHelper.Login();
						} else {
							GalvoTix.Social.TwitterHelper.Logout();
							GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Social);

							(_socialButton.transform.parent.FindChild("Twitter Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName, true);
						}
					}
				}
				break;

				case "G+ Button": {
					if (_socialButton.StateName.Equals("Open")) {
						if (!GalvoTix.Social.GoogleHelper.isAuthenticated) {
							GalvoTix.Social.ShowConnectingDialog();
							GalvoTix.Social.GoogleHelper.Login(OnGoogleConnected);
						} else {
							GalvoTix.Social.GoogleHelper.Logout();

							(_socialButton.transform.parent.FindChild("G+ Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName, true);

							GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Social);
						}
					}
				}
				break;

				case "LeaderBoard Button": {
					// When Active, the button goes straight to the leaderboard. When InActive, it
					// starts a Facebook login through the leaderboard handlers, and
					// OnPlayerLoadedLeaderboard moves to the leaderboard once the player has
					// loaded.
					if (_leaderBoardButton.StateName.Equals("Active")) {
						GalvoTix.instance.CurrentState = GalvoTix.States.LeaderBoard;
						GalvoTix.Objectives.Indecisive = 0;
					} else if(_leaderBoardButton.StateName.Equals("InActive")) {
						GalvoTix.Social.ShowConnectingDialog();

						FacebookManager.sessionOpenedEvent += OnFacebookLeaderBoardLoginSuccess;
						FacebookManager.loginFailedEvent += OnFacebookLoginFail;

						GalvoTix.Social.FacebookHelper.onPlayerLoaded += OnPlayerLoadedLeaderboard;
						GalvoTix.Social.FacebookHelper.Login();
					}
				}
				break;

				case "Logo": {
					GalvoTix.instance.CurrentState = GalvoTix.States.Secrets;
					GalvoTix.Objectives.Indecisive = 0;
				}
				break;

				case "+ Button": {
					// The button's control state is set back to NORMAL before the menu is left.
					ptr.hitInfo.transform.GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
					GalvoTix.instance.CurrentState = GalvoTix.States.ResourceMarket;
					GalvoTix.Objectives.Indecisive = 0;
				}
				break;

				case "Exit Button": {
					// Works the same as the hardware back button, including its input-lock check.
					OnBackButtonPressed();
				}
				break;

				case "Stats Button": {
					GalvoTix.instance.CurrentState = GalvoTix.States.Stats;
					GalvoTix.Objectives.Indecisive = 0;
				}
				break;

				case "Info Button": {
					GalvoTix.instance.CurrentState = GalvoTix.States.Info;
					GalvoTix.Objectives.Indecisive = 0;
				}
				break;

				case "Settings Button": {
					GalvoTix.instance.CurrentState = GalvoTix.States.Settings;
					GalvoTix.Objectives.Indecisive = 0;
				}
				break;

				case "Play Button": {
					OnPressPlay();
				}
				break;

				case "Objectives Button": {
					GalvoTix.instance.CurrentState = GalvoTix.States.Objectives;
					GalvoTix.Objectives.Indecisive = 0;
				}
				break;

				case "Shop Button": {
					GalvoTix.instance.CurrentState = GalvoTix.States.Store;
					GalvoTix.Objectives.Indecisive = 0;
				}
				break;
			}
		}
	}

	/// <summary>
	/// With autoToggle the tray flips between Open and Close. Each service button is then shown and
	/// given the tray's state name, with " Active" added when that service is logged in. For
	/// example, an open tray with Facebook logged in gives "Open Active". The supress value is
	/// passed to every SetToggleState call.
	/// </summary>
	private void SocialButtonToggle(bool autoToggle = true, bool supress = false) {
		if (autoToggle) {
			if (!_socialButtonState) {
				_socialButton.SetToggleState("Open", supress);
			} else {
				_socialButton.SetToggleState("Close", supress);
			}

			_socialButtonState = !_socialButtonState;
		}

		_socialButton.transform.parent.FindChild("Facebook Button").GetComponent<UIStateToggleBtn>().Hide(false);
		if (GalvoTix.Social.FacebookHelper.isLoggedIn) {
			(_socialButton.transform.parent.FindChild("Facebook Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName + " Active", supress);
		} else {
			(_socialButton.transform.parent.FindChild("Facebook Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName, supress);
		}

		_socialButton.transform.parent.FindChild("G+ Button").GetComponent<UIStateToggleBtn>().Hide(false);
		if (GalvoTix.Social.GoogleHelper.isAuthenticated) {
			(_socialButton.transform.parent.FindChild("G+ Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName + " Active", supress);
		} else {
			(_socialButton.transform.parent.FindChild("G+ Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName, supress);
		}

		_socialButton.transform.parent.FindChild("Twitter Button").GetComponent<UIStateToggleBtn>().Hide(false);
		if (GalvoTix.Social.TwitterHelper.isLoggedIn) {
			(_socialButton.transform.parent.FindChild("Twitter Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName + " Active", supress);
		} else {
			(_socialButton.transform.parent.FindChild("Twitter Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName, supress);
		}
	}

	/// <summary>
	/// Callback for the tap-started Google login. On success the button becomes Active, the
	/// objective is tried and the popup closes; on failure the button goes plain and the failed
	/// dialog opens. The social scope is saved in both cases.
	/// </summary>
	private void OnGoogleConnected(bool result) {
		if (result) {
			(_socialButton.transform.parent.FindChild("G+ Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName + " Active", true);

			GalvoTix.Objectives.TryCompleteObjective("connectGoogle", 1.0f, ObjectivesManager.ObjectiveType.Achievement);

			GalvoTix.GUI.PopUp.Close();
		} else {
			(_socialButton.transform.parent.FindChild("G+ Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName, true);

			GalvoTix.Social.ShowFailedDialog();
		}

		GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Social);
	}

	private void OnTwitterLoginSuccess(string result) {
		// Both Twitter handlers are detached, so repeated login taps do not stack them.
		TwitterManager.loginSucceededEvent -= OnTwitterLoginSuccess;
		TwitterManager.loginFailedEvent -= OnTwitterLoginFailed;

		(_socialButton.transform.parent.FindChild("Twitter Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName + " Active", true);

		GalvoTix.Objectives.TryCompleteObjective("connectTwitter", 1.0f, ObjectivesManager.ObjectiveType.Achievement);
		GalvoTix.Social.CloseDialog();

		GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Social);
	}

	private void OnTwitterLoginFailed(string result) {
		// Detaches the Twitter handlers, plus several Facebook handlers, before showing the
		// failure.
		TwitterManager.loginSucceededEvent -= OnTwitterLoginSuccess;
		TwitterManager.loginFailedEvent -= OnTwitterLoginFailed;

		FacebookManager.sessionOpenedEvent -= OnFacebookLeaderBoardLoginSuccess;
		FacebookManager.loginFailedEvent -= OnFacebookLoginFail;

		GalvoTix.Social.FacebookHelper.onPlayerLoaded -= OnFacebookLoginSuccess;
		GalvoTix.Social.FacebookHelper.onPlayerLoaded -= OnFacebookLeaderBoardLoginSuccess;

		(_socialButton.transform.parent.FindChild("Twitter Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName, true);

		GalvoTix.Social.ShowFailedDialog();

		GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Social);
	}

	/// <summary>
	/// Final step of a Facebook login from either tap path. It marks the player as logged in
	/// locally and detaches the Facebook handlers attached for either path. It then completes the
	/// objective, closes the dialog, saves, sets the button Active and refreshes the leaderboard
	/// button from the current login state.
	/// </summary>
	private void OnPlayerLoaded() {
		GalvoTix.Social.FacebookHelper.IsLoggedInLocal = true;
		GalvoTix.Social.FacebookHelper.onPlayerLoaded -= OnPlayerLoaded;

		FacebookManager.sessionOpenedEvent -= OnFacebookLeaderBoardLoginSuccess;
		FacebookManager.loginFailedEvent -= OnFacebookLoginFail;

		GalvoTix.Social.FacebookHelper.onPlayerLoaded -= OnPlayerLoadedLeaderboard;

		FacebookManager.sessionOpenedEvent -= OnFacebookLoginSuccess;

		GalvoTix.Objectives.Indecisive = 0;
		GalvoTix.Objectives.TryCompleteObjective("connectFacebook", 1.0f, ObjectivesManager.ObjectiveType.Achievement);
		GalvoTix.Social.CloseDialog();

		GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Social);

		(_socialButton.transform.parent.FindChild("Facebook Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName + " Active", true);

		UpdateLeaderBoardButton();
	}
	private void OnPlayerLoadedLeaderboard() {
		// The shared completion runs first, so its cleanup and save happen before the state
		// switch.
		OnPlayerLoaded();
		GalvoTix.instance.CurrentState = GalvoTix.States.LeaderBoard;
	}

	/// <summary>
	/// Session-open handler for the social tray path. It detaches itself and the failure handler
	/// and sends the high score, cast to int. OnPlayerLoaded stays attached to finish the login.
	/// </summary>
	private void OnFacebookLoginSuccess() {
		FacebookManager.sessionOpenedEvent -= OnFacebookLoginSuccess;
		FacebookManager.loginFailedEvent -= OnFacebookLoginFail;
		GalvoTix.Social.FacebookHelper.SaveScore((int)GalvoTix.Score.HighScore);
	}

	/// <summary>
	/// Session-open handler for the leaderboard path; it only detaches itself and the failure
	/// handler.
	/// </summary>
	private void OnFacebookLeaderBoardLoginSuccess() {
		FacebookManager.sessionOpenedEvent -= OnFacebookLeaderBoardLoginSuccess;
		FacebookManager.loginFailedEvent -= OnFacebookLoginFail;
	}

	/// <summary>
	/// Shared failure path. It logs the error, clears the local flag, detaches the handlers
	/// attached for both Facebook paths, restores the leaderboard and Facebook buttons, shows the
	/// failed dialog and saves.
	/// </summary>
	private void OnFacebookLoginFail(Prime31.P31Error error) {
		Prime31.Utils.logObject(error);
		GalvoTix.Social.FacebookHelper.IsLoggedInLocal = false;

		FacebookManager.sessionOpenedEvent -= OnFacebookLeaderBoardLoginSuccess;
		FacebookManager.loginFailedEvent -= OnFacebookLoginFail;

		GalvoTix.Social.FacebookHelper.onPlayerLoaded -= OnPlayerLoadedLeaderboard;

		FacebookManager.sessionOpenedEvent -= OnFacebookLoginSuccess;

		GalvoTix.Social.FacebookHelper.onPlayerLoaded -= OnPlayerLoaded;

		UpdateLeaderBoardButton();

		(_socialButton.transform.parent.FindChild("Facebook Button")).GetComponent<UIStateToggleBtn>().SetToggleState(_socialButton.StateName, true);

		GalvoTix.Social.ShowFailedDialog();

		GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Social);
	}

	protected override void OnBackButtonPressed() {
		// Ignored while the UI manager blocks input or input is locked.
		if (GalvoTix.GUI.UiManager.blockInput || GalvoTix.Input.IsLocked) { return; }

		GalvoTix.instance.CurrentState = GalvoTix.States.Closing;
	}


	/// <summary>
	/// Forces a garbage collection before switching to the OneShot state. Indecisive is incremented
	/// here, while most other destinations set it to 0.
	/// </summary>
	private static void OnPressPlay() {
		System.GC.Collect();
		GalvoTix.instance.CurrentState = GalvoTix.States.OneShot;
		GalvoTix.Objectives.Indecisive += 1;
	}
}
