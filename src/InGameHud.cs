/*
 * Drives the in-game heads-up display. Awake caches the child widgets by path, and the HUD then
 * reacts to game-state changes, perk events, taps and theme changes by switching toggle states on
 * those widgets. ToggleGUI shows or hides the HUD by sliding the pause, top-left and top-right
 * panels in or out, and it records the result in _isHudActive. The back button and the combo bonus
 * routine both read that flag. Score, resource, combo and cumulative values are pushed in from
 * outside through the Update methods. Timed effects run as coroutines, and several are started by
 * their string name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InGameHud : BasePanel
{
	/// <summary>
	/// Selects which look ChangePauseButtonState applies to the pause panel.
	/// </summary>
	public enum PauseButtonState
	{
		InGame = 0,
		Paused = 1,
		Show = 2,
		Hide = 3
	}

	/// <summary>
	/// Each name is passed as a string to the pool in SpawnInGameText, so it must match a pooled
	/// object name.
	/// </summary>
	public enum TextEffect
	{
		GradientText = 0,
		StrokeText = 1,
		NeonText = 2
	}

	private GameObject _headStartPanel;

	private UIStateToggleBtn _headStartResource;

	private SpriteText _headStartPrice;

	/// <summary>
	/// Digit widgets, least significant first: index 0 holds the ones digit and index 3 the
	/// thousands.
	/// </summary>
	private SpriteText[] _resourceTexts = new SpriteText[4];

	/// <summary>
	/// Last digit written to each widget. The -1 entries differ from every digit 0–9, so the first
	/// UpdateResource writes all four.
	/// </summary>
	private int[] _resourceValuesPrevious = new int[4] { -1, -1, -1, -1 };

	private UIStateToggleBtn _pausePanel;

	private UIStateToggleBtn _topLeftPanel;

	private UIStateToggleBtn _topRightPanel;

	private UIStateToggleBtn _skipText;

	private UIStateToggleBtn _gemShining;

	private RotatingProgressBar _resourceBar;

	private RotatingProgressBar _comboCooldownBar;

	private UIStateToggleBtn _countdown;

	/// <summary>
	/// Most recently spawned floating text, read back by the offset overload of SpawnInGameText.
	/// </summary>
	private Text2D _scoreText;

	/// <summary>
	/// Set by both ToggleGUI overloads. It gates pausing in OnBackButtonPressed and chooses between
	/// the animated and the instant combo bonus.
	/// </summary>
	private bool _isHudActive;

	private UIStateToggleBtn _sonicWave;

	private UIStateToggleBtn _noHurry;

	private SpriteText _inGameScoreValue;

	private Text2D _cumulativeScoreValue;

	private Text2D _inGameComboValue;

	private UIStateToggleBtn _pauseLight;

	/// <summary>
	/// True while CumulativeBicikRoutine is animating. It blocks new bonus animations and freezes
	/// the text that UpdateCumulativeScore writes.
	/// </summary>
	private bool isCumulativeBicikBusy;

	public bool IsHudActive
	{
		get
		{
			return _isHudActive;
		}
	}

	public RotatingProgressBar ComboCooldownBar
	{
		get
		{
			return _comboCooldownBar;
		}
	}

	public RotatingProgressBar ResourceBar
	{
		get
		{
			return _resourceBar;
		}
	}

	/// <summary>
	/// Subscribed in Awake. Entering Playing from OneShot unlocks and resets the resource bar and
	/// turns invulnerability off; Playing from any other state changes nothing here. KillCam hides
	/// the HUD and shows the skip prompt, whose first child is hidden when there are achievements
	/// to show or a new high score.
	/// </summary>
	private void GalvoTix_OnStateChanged()
	{
		switch (GalvoTix.instance.CurrentState)
		{
		case GalvoTix.States.Countdown:
			// Started by name, so the coroutine method must keep the name Countdown.
			StartCoroutine("Countdown");
			break;
		case GalvoTix.States.Playing:
			if (GalvoTix.instance.PreviousState == GalvoTix.States.OneShot)
			{
				GalvoTix.Perk.Ouroburos.fastForward = GalvoTix.Tutorial.IsInitialTutorialActive;
				ResourceBar.locked = false;
				ResourceBar.GetComponent<UIStateToggleBtn>().SetToggleState("Normal");
				_resourceBar.ResetProgress();
				GalvoTix.Perk.Invulnurability.enabled = false;
				_skipText.gameObject.SetActive(false);
			}
			break;
		case GalvoTix.States.KillCam:
			ToggleGUI(false);
			_skipText.gameObject.SetActive(true);
			if (GalvoTix.Objectives.achievements.Count > 0 || GalvoTix.Score.IsNewHighScore())
			{
				_skipText.transform.GetChild(0).gameObject.SetActive(false);
			}
			else
			{
				_skipText.transform.GetChild(0).gameObject.SetActive(true);
			}
			break;
		case GalvoTix.States.Achivements:
		case GalvoTix.States.GameOver:
			_skipText.gameObject.SetActive(false);
			break;
		}
	}

	/// <summary>
	/// _isHudActive is set before the early return, so a repeated call still updates the flag even
	/// though no transition is replayed. Unless forced, showing is skipped when the pause panel is
	/// already in EnterScene, and hiding is skipped when it is already in LeaveScene.
	/// </summary>
	public void ToggleGUI(bool toggle, bool forceToggle = false)
	{
		_isHudActive = toggle;
		if (toggle)
		{
			if (!forceToggle && _pausePanel.StateName.Equals("EnterScene"))
			{
				return;
			}
			// Re-lights the perk buttons that are ready, because hiding forces both buttons to
			// state 1.
			ForceUpdateOneShots();
			_pausePanel.SetToggleState("EnterScene");
			// The back-button handler is attached only when the pause panel's enter transition
			// finishes.
			_pausePanel.transitions[2].list[0].AddTransitionEndDelegate(OnPausePanelTransitionEnd);
			_topLeftPanel.SetToggleState("EnterScene");
			_topRightPanel.SetToggleState("EnterScene");
			_headStartPanel.transform.FindChild("Container").GetComponent<UIPanel>().StartTransition(UIPanelManager.SHOW_MODE.SHOW_IMMEDIATE);
			_headStartPanel.GetComponent<UIPanel>().Dismiss();
		}
		else
		{
			if (!forceToggle && _pausePanel.StateName.Equals("LeaveScene"))
			{
				return;
			}
			// State 1 is the inactive look. ForceUpdateOneShots or the ready events return these
			// buttons to state 0.
			_sonicWave.SetToggleState(1);
			_noHurry.SetToggleState(1);
			_pausePanel.SetToggleState("LeaveScene");
			_topLeftPanel.SetToggleState("LeaveScene");
			_topRightPanel.SetToggleState("LeaveScene");
			// Resets the container's second child to Closed and its third to Normal, so the next
			// show starts with the unpaused look.
			_pausePanel.transform.GetChild(0).GetChild(1).GetComponent<UIStateToggleBtn>()
				.SetToggleState("Closed");
			_pausePanel.transform.GetChild(0).GetChild(2).GetComponent<UIStateToggleBtn>()
				.SetToggleState("Normal");
		}
	}

	/// <summary>
	/// Per-panel variant. Each flagged panel moves only when it is in the opposite state, or when
	/// forced, so panels already in place are left alone. Unlike the two-argument overload it never
	/// returns early, and on every show it runs ForceUpdateOneShots and the head-start dismissal.
	/// </summary>
	public void ToggleGUI(bool leftPanel, bool rightPanel, bool pausePanel, bool toggle, bool forceToggle = false)
	{
		_isHudActive = toggle;
		if (toggle)
		{
			ForceUpdateOneShots();
			if (pausePanel && (forceToggle || _pausePanel.StateName.Equals("LeaveScene")))
			{
				_pausePanel.SetToggleState("EnterScene");
				_pausePanel.transitions[2].list[0].AddTransitionEndDelegate(OnPausePanelTransitionEnd);
			}
			if (leftPanel && (forceToggle || _topLeftPanel.StateName.Equals("LeaveScene")))
			{
				_topLeftPanel.SetToggleState("EnterScene");
			}
			if (rightPanel && (forceToggle || _topRightPanel.StateName.Equals("LeaveScene")))
			{
				_topRightPanel.SetToggleState("EnterScene");
			}
			_headStartPanel.transform.FindChild("Container").GetComponent<UIPanel>().StartTransition(UIPanelManager.SHOW_MODE.SHOW_IMMEDIATE);
			_headStartPanel.GetComponent<UIPanel>().Dismiss();
		}
		else
		{
			_sonicWave.SetToggleState(1);
			_noHurry.SetToggleState(1);
			// After ChangePauseButtonState the pause panel can be in InGame or Paused, so those
			// states also count as shown.
			if (pausePanel && (forceToggle || _pausePanel.StateName.Equals("EnterScene") || _pausePanel.StateName.Equals("InGame") || _pausePanel.StateName.Equals("Paused")))
			{
				_pausePanel.SetToggleState("LeaveScene");
				_pausePanel.transform.GetChild(0).GetChild(1).GetComponent<UIStateToggleBtn>()
					.SetToggleState("Closed");
				_pausePanel.transform.GetChild(0).GetChild(2).GetComponent<UIStateToggleBtn>()
					.SetToggleState("Normal");
			}
			if (leftPanel && (forceToggle || _topLeftPanel.StateName.Equals("EnterScene")))
			{
				_topLeftPanel.SetToggleState("LeaveScene");
			}
			if (rightPanel && (forceToggle || _topRightPanel.StateName.Equals("EnterScene")))
			{
				_topRightPanel.SetToggleState("LeaveScene");
			}
		}
	}

	/// <summary>
	/// For each perk that is enabled and can be activated now, calls its ready handler directly
	/// with a null perk. Those handlers do not read the argument.
	/// </summary>
	public void ForceUpdateOneShots()
	{
		if (GalvoTix.Perk.MosesOfTheUniverse.IsEnabled && GalvoTix.Perk.MosesOfTheUniverse.CanActivate())
		{
			OnSonicWaveIsReady(null);
		}
		if (GalvoTix.Perk.NoHurry.IsEnabled && GalvoTix.Perk.NoHurry.CanActivate())
		{
			OnNoHurryIsReady(null);
		}
	}

	/// <summary>
	/// Removing the handler before adding it keeps this path from subscribing it twice.
	/// </summary>
	private void OnPausePanelTransitionEnd(EZTransition transition)
	{
		GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
		GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
	}

	/// <summary>
	/// Perk-ready, head-start and theme events are subscribed only while enabled and are removed in
	/// OnDisable. The transition sound and Load run only when the game is not loading. Only the
	/// sonic-wave button is reset to state 1 here.
	/// </summary>
	private void OnEnable()
	{
		GalvoTix.Perk.MosesOfTheUniverse.OnPerkIsReady += OnSonicWaveIsReady;
		GalvoTix.Perk.NoHurry.OnPerkIsReady += OnNoHurryIsReady;
		GalvoTix.Perk.HeadStart.OnActivated += HeadStartActivated;
		GalvoTix.Perk.HeadStart.OnDeactivated += HeadStartDeactivated;
		GalvoTix.Level.OnThemeChanged += OnThemeChanged;
		if (!GalvoTix.instance.IsLoading)
		{
			PlayTransitionSound();
			Load(RefreshLanguage);
		}
		_sonicWave.SetToggleState(1);
		_isHudActive = false;
	}

	/// <summary>
	/// If the combo bonus animation was cut short, the text is reset and sent out and the flag is
	/// cleared, so a later CumulativeBicik is not blocked.
	/// </summary>
	private void OnDisable()
	{
		GalvoTix.Perk.MosesOfTheUniverse.OnPerkIsReady -= OnSonicWaveIsReady;
		GalvoTix.Perk.NoHurry.OnPerkIsReady -= OnNoHurryIsReady;
		GalvoTix.Perk.HeadStart.OnActivated -= HeadStartActivated;
		GalvoTix.Perk.HeadStart.OnDeactivated -= HeadStartDeactivated;
		GalvoTix.Level.OnThemeChanged -= OnThemeChanged;
		if (isCumulativeBicikBusy)
		{
			_cumulativeScoreValue.SetText("0");
			_cumulativeScoreValue.PlayAnimation("Leave");
			isCumulativeBicikBusy = false;
		}
	}

	/// <summary>
	/// Writes the head-start price as '×' plus the shop price, so a price of 5 gives '×5'. The
	/// head-start panel is brought in only when that perk is enabled, and its resource counter
	/// stays hidden until UpdateHeadStartResource runs. Button labels are reloaded only when
	/// refreshLanguage is true.
	/// </summary>
	protected override void Load(bool refreshLanguage)
	{
		_headStartPrice.Text = string.Format("×{0}", GalvoTix.Shop.headStart.Price);
		if (GalvoTix.Perk.HeadStart.IsEnabled)
		{
			_headStartPanel.SetActive(true);
			_headStartResource.Text = string.Format("×{0}", GalvoTix.Score.AvaibleTotalResourcesActual);
			_headStartResource.gameObject.SetActive(false);
			_headStartPanel.GetComponent<UIPanel>().BringIn();
			_headStartPanel.transform.FindChild("Container").GetComponent<UIPanel>().BringIn();
		}
		if (refreshLanguage)
		{
			_skipText.transform.FindChild("Button Skip").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("skipKillCam");
			_skipText.transform.FindChild("Button Quick Restart").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("restart");
		}
	}

	/// <summary>
	/// Sets the sonic-wave button and its FX child to state 0, the ready look.
	/// </summary>
	private void OnSonicWaveIsReady(UsablePerk perk)
	{
		_sonicWave.SetToggleState(0);
		_transform.FindChild("Bottom Left Panel/sonicWave/FX").GetComponent<UIStateToggleBtn>().SetToggleState(0);
	}

	private void OnNoHurryIsReady(UsablePerk perk)
	{
		_noHurry.SetToggleState(0);
		_transform.FindChild("Bottom Left Panel/noHurry/FX").GetComponent<UIStateToggleBtn>().SetToggleState(0);
	}

	/// <summary>
	/// The end of head start is another moment when the one-shot perks may become usable, so their
	/// buttons are checked again.
	/// </summary>
	private void HeadStartDeactivated(PerkBase perk)
	{
		if (GalvoTix.Perk.MosesOfTheUniverse.IsEnabled && GalvoTix.Perk.MosesOfTheUniverse.CanActivate())
		{
			OnSonicWaveIsReady(null);
		}
		if (GalvoTix.Perk.NoHurry.IsEnabled && GalvoTix.Perk.NoHurry.CanActivate())
		{
			OnNoHurryIsReady(null);
		}
	}

	private void HeadStartActivated(PerkBase perk)
	{
		// Started by name, so the coroutine's name must stay UpdateHeadStartResource.
		StartCoroutine("UpdateHeadStartResource");
	}

	/// <summary>
	/// Computes the target balance before withdrawing, then redraws the shown total every frame
	/// while it stays above that target. For example, 1000 available and a price of 200 give a
	/// target of 800, and the counter counts down in six-digit form such as '000950'. After half a
	/// second the HUD is shown through the global InGameHud instance.
	/// </summary>
	private IEnumerator UpdateHeadStartResource()
	{
		_headStartResource.gameObject.SetActive(true);
		int target = GalvoTix.Score.AvaibleTotalResourcesActual - GalvoTix.Shop.headStart.Price;
		GalvoTix.Score.WithdrawResources(GalvoTix.Shop.headStart.Price);
		while (GalvoTix.Score.AvaibleTotalResourcesForShow > target)
		{
			_headStartResource.Text = string.Format("×{0:000000}", GalvoTix.Score.AvaibleTotalResourcesForShow);
			yield return null;
		}
		yield return StartCoroutine(WaitForSecondsRealTime(0.5f, false));
		GalvoTix.GUI.InGameHud.ToggleGUI(true);
	}

	/// <summary>
	/// Caches every widget by its hierarchy path, so renaming or moving a child in the scene breaks
	/// these lookups. It also captures the slide transitions: each panel's enter transition runs
	/// from an offset point to its current position, its leave transition is set to the reverse,
	/// and the panel is then placed at the offset point.
	/// </summary>
	private void Awake()
	{
		_transform = base.transform;
		// Double-tap and state-change events are subscribed once here rather than in OnEnable, and
		// OnDisable does not remove them.
		GalvoTix.Input.OnDoubleTap += OnDoubleTap;
		GalvoTix.instance.OnStateChanged += GalvoTix_OnStateChanged;
		_countdown = _transform.FindChild("Countdown").GetComponent<UIStateToggleBtn>();
		_countdown.gameObject.SetActive(false);
		_skipText = _transform.FindChild("Skip Text").GetComponent<UIStateToggleBtn>();
		_pausePanel = _transform.FindChild("Pause Panel").GetComponent<UIStateToggleBtn>();
		_topRightPanel = _transform.FindChild("Top Right Panel").GetComponent<UIStateToggleBtn>();
		_topLeftPanel = _transform.FindChild("Top Left Panel").GetComponent<UIStateToggleBtn>();
		_skipText.transform.FindChild("Button Skip").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		_skipText.transform.FindChild("Button Quick Restart").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		_pausePanel.GetComponent<EZScreenPlacement>().enabled = false;
		_topLeftPanel.GetComponent<EZScreenPlacement>().enabled = false;
		_topRightPanel.GetComponent<EZScreenPlacement>().enabled = false;
		// Pause panel offset: +1 on x and -1 on y from its resting point.
		_pausePanel.Transitions[2].list[0].animParams[0].vec = new Vector3(_pausePanel.transform.position.x + 1f, _pausePanel.transform.position.y - 1f, _pausePanel.transform.position.z);
		_pausePanel.Transitions[2].list[0].animParams[0].vec2 = _pausePanel.transform.position;
		_pausePanel.Transitions[3].list[0].animParams[0].vec = _pausePanel.Transitions[2].list[0].animParams[0].vec2;
		_pausePanel.Transitions[3].list[0].animParams[0].vec2 = _pausePanel.Transitions[2].list[0].animParams[0].vec;
		_pausePanel.transform.localPosition = _pausePanel.Transitions[2].list[0].animParams[0].vec;
		// Top-left offset: -5 on x and +1.5 on y.
		_topLeftPanel.Transitions[0].list[0].animParams[0].vec = new Vector3(_topLeftPanel.transform.position.x - 5f, _topLeftPanel.transform.position.y + 1.5f, _topLeftPanel.transform.position.z);
		_topLeftPanel.Transitions[0].list[0].animParams[0].vec2 = _topLeftPanel.transform.position;
		_topLeftPanel.Transitions[1].list[0].animParams[0].vec = _topLeftPanel.Transitions[0].list[0].animParams[0].vec2;
		_topLeftPanel.Transitions[1].list[0].animParams[0].vec2 = _topLeftPanel.Transitions[0].list[0].animParams[0].vec;
		_topLeftPanel.transform.localPosition = _topLeftPanel.Transitions[0].list[0].animParams[0].vec;
		// Top-right offset: +1.5 on both x and y.
		_topRightPanel.Transitions[0].list[0].animParams[0].vec = new Vector3(_topRightPanel.transform.position.x + 1.5f, _topRightPanel.transform.position.y + 1.5f, _topRightPanel.transform.position.z);
		_topRightPanel.Transitions[0].list[0].animParams[0].vec2 = _topRightPanel.transform.position;
		_topRightPanel.Transitions[1].list[0].animParams[0].vec = _topRightPanel.Transitions[0].list[0].animParams[0].vec2;
		_topRightPanel.Transitions[1].list[0].animParams[0].vec2 = _topRightPanel.Transitions[0].list[0].animParams[0].vec;
		_topRightPanel.transform.localPosition = _topRightPanel.Transitions[0].list[0].animParams[0].vec;
		_sonicWave = _transform.FindChild("Bottom Left Panel/sonicWave").GetComponent<UIStateToggleBtn>();
		_sonicWave.AddInputDelegate(OnPressDelegate);
		_noHurry = _transform.FindChild("Bottom Left Panel/noHurry").GetComponent<UIStateToggleBtn>();
		_noHurry.AddInputDelegate(OnPressDelegate);
		_gemShining = _transform.FindChild("Top Right Panel/Gem Shining").GetComponent<UIStateToggleBtn>();
		_resourceBar = _transform.FindChild("Top Right Panel/Resource Bar").GetComponent<RotatingProgressBar>();
		_comboCooldownBar = _transform.FindChild("Top Left Panel/Cooldown Bar").GetComponent<RotatingProgressBar>();
		_inGameScoreValue = _transform.FindChild("Top Left Panel/Score Text").GetComponent<SpriteText>();
		_resourceTexts[0] = _transform.FindChild("Top Right Panel/Resource Text/Text Container/Resource1").GetComponent<SpriteText>();
		_resourceTexts[1] = _transform.FindChild("Top Right Panel/Resource Text/Text Container/Resource2").GetComponent<SpriteText>();
		_resourceTexts[2] = _transform.FindChild("Top Right Panel/Resource Text/Text Container/Resource3").GetComponent<SpriteText>();
		_resourceTexts[3] = _transform.FindChild("Top Right Panel/Resource Text/Text Container/Resource4").GetComponent<SpriteText>();
		_cumulativeScoreValue = _transform.FindChild("Top Left Panel/Cumulative Text Container").GetComponent<Text2D>();
		_inGameComboValue = _transform.FindChild("Top Left Panel/Combo Text Container").GetComponent<Text2D>();
		_pauseLight = _transform.FindChild("Pause Panel/Container/Pause Light").GetComponent<UIStateToggleBtn>();
		_headStartPanel = _transform.FindChild("Head Start Panel").gameObject;
		// Stays hidden until Load finds the head-start perk enabled.
		_headStartPanel.SetActive(false);
		_headStartResource = _transform.FindChild("Head Start Panel/Resource").GetComponent<UIStateToggleBtn>();
		_headStartPrice = _transform.FindChild("Head Start Panel/Container/Price/control_text").GetComponent<SpriteText>();
		// The light's renderer is switched on when its open transition starts and off when its
		// close transition ends.
		_pauseLight.Transitions[0].list[0].AddTransitionStartDelegate(OnPauseLightOpened);
		_pauseLight.Transitions[1].list[0].AddTransitionEndDelegate(OnPauseLightClosed);
		_resourceBar.OnBarFilled += ResourceBar_OnBarFilled;
		_pausePanel.SetInputDelegate(OnPressDelegate);
		GalvoTix.Perk.MosesOfTheUniverse.OnActivated += SonicWave_Activated;
		GalvoTix.Perk.NoHurry.OnActivated += NoHurry_Activated;
		GalvoTix.Perk.NoHurry.OnDeactivated += NoHurry_Deactivated;
		// Colliders on these display-only widgets are destroyed so they no longer catch raycasts.
		// The perk buttons, the pause panel and the skip buttons keep theirs for OnPressDelegate.
		List<Collider> colliders = new List<Collider>();
		colliders.AddRange(_gemShining.GetComponentsInChildren<Collider>());
		colliders.AddRange(_resourceBar.GetComponentsInChildren<Collider>());
		colliders.AddRange(_comboCooldownBar.GetComponentsInChildren<Collider>());
		colliders.AddRange(_inGameScoreValue.GetComponentsInChildren<Collider>());
		colliders.AddRange(_cumulativeScoreValue.GetComponentsInChildren<Collider>());
		colliders.AddRange(_pauseLight.GetComponentsInChildren<Collider>());
		colliders.AddRange(_headStartPanel.GetComponentsInChildren<Collider>());
		colliders.AddRange(_headStartResource.GetComponentsInChildren<Collider>());
		colliders.AddRange(_headStartPrice.GetComponentsInChildren<Collider>());
		colliders.AddRange(_countdown.GetComponentsInChildren<Collider>());
		for (int i = 0; i < _resourceTexts.Length; i++)
		{
			colliders.AddRange(_resourceTexts[i].GetComponentsInChildren<Collider>());
		}
		for (int j = 0; j < colliders.Count; j++)
		{
			Destroy(colliders[j]);
		}
		colliders = null;
	}

	/// <summary>
	/// Forces all three panels out, then moves the game to GameOver unless it is already there.
	/// </summary>
	private void SkipKillCam()
	{
		_pausePanel.SetToggleState("LeaveScene", true);
		_topLeftPanel.SetToggleState("LeaveScene", true);
		_topRightPanel.SetToggleState("LeaveScene", true);
		if (GalvoTix.instance.CurrentState != GalvoTix.States.GameOver)
		{
			GalvoTix.instance.CurrentState = GalvoTix.States.GameOver;
		}
	}

	/// <summary>
	/// During Playing, a double tap uses the invulnerability perk if a full resource bar has
	/// enabled it; the 5 passed to ActivatePerk matches the five-second drain in DrainResourceBar.
	/// During KillCam it skips the kill cam. Other states ignore it.
	/// </summary>
	private void OnDoubleTap()
	{
		switch (GalvoTix.instance.CurrentState)
		{
		case GalvoTix.States.Playing:
			if (GalvoTix.Perk.Invulnurability.IsEnabled && GalvoTix.Perk.Invulnurability.ActivatePerk(5f))
			{
				StartCoroutine("DrainResourceBar");
			}
			break;
		case GalvoTix.States.KillCam:
			SkipKillCam();
			break;
		}
	}

	/// <summary>
	/// Unity calls this with true when the application goes to the background. A running game is
	/// then paused and the pause button shows the paused look.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		GC.Collect();
		if (pauseStatus && !GalvoTix.Game.IsPaused && GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
		{
			GalvoTix.instance.CurrentState = GalvoTix.States.Paused;
			ChangePauseButtonState(PauseButtonState.Paused);
		}
	}

	private void OnPauseLightOpened(EZTransition transition)
	{
		_pauseLight.renderer.enabled = true;
	}

	private void OnPauseLightClosed(EZTransition transition)
	{
		_pauseLight.renderer.enabled = false;
	}

	/// <summary>
	/// A full bar arms invulnerability and locks the bar until DrainResourceBar empties it.
	/// </summary>
	private void ResourceBar_OnBarFilled()
	{
		ResourceBar.GetComponent<UIStateToggleBtn>().SetToggleState("Active");
		GalvoTix.Perk.Invulnurability.IsEnabled = true;
		ResourceBar.locked = true;
	}

	private void SonicWave_Activated(PerkBase perk)
	{
		_sonicWave.SetToggleState(1);
	}

	private void NoHurry_Activated(PerkBase perk)
	{
		_noHurry.SetToggleState(1);
		ComboCooldownBar.GetComponent<UIStateToggleBtn>().SetToggleState("NoHurry");
	}

	private void NoHurry_Deactivated(PerkBase perk)
	{
		ComboCooldownBar.GetComponent<UIStateToggleBtn>().SetToggleState("Normal");
	}

	/// <summary>
	/// Drains the full Max over five seconds of unpaused frames, so a Max of 100 drains at 20 per
	/// second. Paused frames are skipped, which stretches the drain. When the bar reaches zero it
	/// is unlocked and invulnerability is disabled again.
	/// </summary>
	private IEnumerator DrainResourceBar()
	{
		float valuePerSecond = ResourceBar.Max / 5f;
		while (ResourceBar.Value > 0f)
		{
			if (!GalvoTix.Game.IsPaused)
			{
				ResourceBar.Value -= valuePerSecond * Time.deltaTime;
			}
			yield return null;
		}
		ResourceBar.locked = false;
		GalvoTix.Perk.Invulnurability.IsEnabled = false;
		ResourceBar.GetComponent<UIStateToggleBtn>().SetToggleState("Normal");
	}

	/// <summary>
	/// InGame and Paused set the panel's own state and pair the container's second child (Closed or
	/// Opened) with its third (Normal or Paused). Show and Hide instead switch the container
	/// between Visible and Hidden and leave the panel's state unchanged.
	/// </summary>
	public void ChangePauseButtonState(PauseButtonState state)
	{
		switch (state)
		{
		case PauseButtonState.InGame:
			_pausePanel.SetToggleState("InGame");
			_pausePanel.transform.GetChild(0).GetChild(1).GetComponent<UIStateToggleBtn>()
				.SetToggleState("Closed");
			_pausePanel.transform.GetChild(0).GetChild(2).GetComponent<UIStateToggleBtn>()
				.SetToggleState("Normal");
			break;
		case PauseButtonState.Paused:
			_pausePanel.SetToggleState("Paused");
			_pausePanel.transform.GetChild(0).GetChild(1).GetComponent<UIStateToggleBtn>()
				.SetToggleState("Opened");
			_pausePanel.transform.GetChild(0).GetChild(2).GetComponent<UIStateToggleBtn>()
				.SetToggleState("Paused");
			break;
		case PauseButtonState.Show:
			_pausePanel.transform.GetChild(0).GetComponent<UIStateToggleBtn>()
				.SetToggleState("Visible");
			_pausePanel.transform.GetChild(0).GetChild(1).GetComponent<UIStateToggleBtn>()
				.SetToggleState("Opened");
			break;
		case PauseButtonState.Hide:
			_pausePanel.transform.GetChild(0).GetComponent<UIStateToggleBtn>()
				.SetToggleState("Hidden");
			_pausePanel.transform.GetChild(0).GetChild(1).GetComponent<UIStateToggleBtn>()
				.SetToggleState("Closed");
			break;
		}
	}

	/// <summary>
	/// Waits half a second, then shows 3, 2 and 1 for one second each with a sound, then the
	/// translated 'go' for one more second. That is about 4.5 seconds in all before the state
	/// becomes Playing.
	/// </summary>
	private IEnumerator Countdown()
	{
		yield return StartCoroutine(WaitForSecondsRealTime(0.5f, false));
		_countdown.gameObject.SetActive(true);
		_countdown.Hide(false);
		int i = 3;
		while (i >= 1)
		{
			_countdown.SetToggleState("In");
			_countdown.Text = i.ToString();
			_countdown.GetComponent<RandomSoundEffect>().Play();
			yield return StartCoroutine(WaitForSecondsRealTime(1f, false));
			i--;
		}
		_countdown.GetComponent<RandomSoundEffect>().Play();
		_countdown.SetToggleState("In");
		_countdown.Text = GalvoTix.Language.GetTranslation("go");
		yield return StartCoroutine(WaitForSecondsRealTime(1f, false));
		_countdown.Hide(true);
		GalvoTix.instance.CurrentState = GalvoTix.States.Playing;
	}

	/// <summary>
	/// Handles only taps and dispatches on the name of the hit transform, so these names must match
	/// the scene objects registered in Awake.
	/// </summary>
	private void OnPressDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}
		switch (ptr.hitInfo.transform.name)
		{
		case "Pause Panel":
			OnBackButtonPressed();
			break;
		case "noHurry":
			GalvoTix.Perk.NoHurry.ActivatePerk();
			break;
		case "sonicWave":
			GalvoTix.Perk.MosesOfTheUniverse.ActivatePerk();
			break;
		case "Button Skip":
			// Reuses the double-tap logic, which skips the kill cam during KillCam.
			OnDoubleTap();
			break;
		case "Button Quick Restart":
			GalvoTix.CameraManager.StopKillCamAnimations();
			// A rounded score that is a multiple of 10 counts toward the 'scoreRounder'
			// achievement, so 1230 counts and 1234 does not. The score is saved before the level
			// restarts.
			if (GalvoTix.Score.ActualScoreRounded % 10 == 0)
			{
				GalvoTix.Objectives.TryCompleteObjective("scoreRounder", 1f, ObjectivesManager.ObjectiveType.Achievement);
			}
			GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Score);
			GalvoTix.instance.RestartLevel(true);
			break;
		}
	}

	/// <summary>
	/// Input is ignored only when the UI manager blocks input and the input system is locked at the
	/// same time. Otherwise the call toggles between Playing and Paused, but only while the HUD is
	/// shown and the pause panel is not animating. Other states are left alone.
	/// </summary>
	protected override void OnBackButtonPressed()
	{
		if (GalvoTix.GUI.UiManager.blockInput && GalvoTix.Input.IsLocked)
		{
			return;
		}
		if (_isHudActive && !_pausePanel.IsAnimating())
		{
			GC.Collect();
			if (GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
			{
				GalvoTix.instance.CurrentState = GalvoTix.States.Paused;
				ChangePauseButtonState(PauseButtonState.Paused);
			}
			else if (GalvoTix.instance.CurrentState == GalvoTix.States.Paused)
			{
				GalvoTix.instance.CurrentState = GalvoTix.States.Playing;
				ChangePauseButtonState(PauseButtonState.InGame);
			}
		}
	}

	/// <summary>
	/// Flashes the gem and adds one unit of progress to the resource bar of the global HUD
	/// instance.
	/// </summary>
	public void GemPingPong()
	{
		_gemShining.SetToggleState(0);
		GalvoTix.GUI.InGameHud.ResourceBar.AddProgress(1f);
	}

	/// <summary>
	/// Combo animations play only in Playing or Ouroburos, and never during the initial tutorial.
	/// </summary>
	public void ComboBicik()
	{
		if ((GalvoTix.instance.CurrentState == GalvoTix.States.Playing || GalvoTix.instance.CurrentState == GalvoTix.States.Ouroburos) && !GalvoTix.Tutorial.IsInitialTutorialActive)
		{
			_inGameComboValue.PlayAnimation("Bicik");
		}
	}

	public void ComboLost()
	{
		if ((GalvoTix.instance.CurrentState == GalvoTix.States.Playing || GalvoTix.instance.CurrentState == GalvoTix.States.Ouroburos) && !GalvoTix.Tutorial.IsInitialTutorialActive)
		{
			_inGameComboValue.PlayAnimation("ComboEnd");
		}
	}

	/// <summary>
	/// The '#' format prints no digits for zero, so a score of 0 shows as empty text.
	/// </summary>
	public void UpdateScore()
	{
		_inGameScoreValue.Text = GalvoTix.Score.ScoreForShow.ToString("#");
	}

	/// <summary>
	/// Peels digits off from the ones place. Going from 1239 to 1240 rewrites position 0 (9 to 0)
	/// and position 1 (3 to 4), then stops at position 2, whose 2 is unchanged, and leaves position
	/// 3 alone. Only the lowest four digits are ever shown.
	/// </summary>
	public void UpdateResource()
	{
		int digit = 1;
		int inGameResourcesForShow = GalvoTix.Score.InGameResourcesForShow;
		for (int i = 0; i < _resourceValuesPrevious.Length; i++)
		{
			digit = inGameResourcesForShow % 10;
			inGameResourcesForShow /= 10;
			if (_resourceValuesPrevious[i] != digit)
			{
				_resourceTexts[i].Text = digit.ToStringLookupNatural();
				_resourceValuesPrevious[i] = digit;
				continue;
			}
			break;
		}
	}

	/// <summary>
	/// Shows a plain number when there is no multiplier. Otherwise it shows the score, an 'X', the
	/// combo colour and the factor, so a score of 250 at factor 3 gives '250X', then the colour,
	/// then '3'. Nothing is written while the bonus animation owns the text.
	/// </summary>
	public void UpdateCumulativeScore()
	{
		if (!isCumulativeBicikBusy)
		{
			if (GalvoTix.Combo.Factor == 1 || GalvoTix.Score.CumulativeComboScore == 0f)
			{
				_cumulativeScoreValue.SetText(GalvoTix.Score.CumulativeComboScore.ToString("0"));
			}
			else
			{
				_cumulativeScoreValue.SetText(string.Format("{0:F0}X{1}{2}", GalvoTix.Score.CumulativeComboScore, GalvoTix.Combo.CurrentComboColor, GalvoTix.Combo.Factor));
			}
		}
	}

	/// <summary>
	/// Without a multiplier it only bounces the text. With one it starts the bonus routine by name.
	/// </summary>
	public void CumulativeBicik()
	{
		if (isCumulativeBicikBusy || GalvoTix.Tutorial.IsInitialTutorialActive)
		{
			return;
		}
		if (GalvoTix.Combo.Factor == 1 || GalvoTix.Score.CumulativeComboScore == 0f)
		{
			_cumulativeScoreValue.PlayAnimation("Bicik");
		}
		else
		{
			StartCoroutine("CumulativeBicikRoutine");
		}
	}

	/// <summary>
	/// Snapshots the score, factor and colour, then zeroes the live cumulative values so new combo
	/// scoring starts fresh. The text flies to a point halfway across and 65% up the screen,
	/// shifted left by 1.5 text widths. After the Enter animation and a 0.15 s wait, (factor − 1) ×
	/// score is added, so 300 at factor 3 adds 600. The shown value then falls by twice the
	/// snapshot per second and reaches zero in about half a second, before the Leave animation and
	/// a final refresh.
	/// </summary>
	private IEnumerator CumulativeBicikRoutine()
	{
		if (GalvoTix.instance.CurrentState != GalvoTix.States.Playing && GalvoTix.instance.CurrentState != GalvoTix.States.Ouroburos)
		{
			yield break;
		}
		// With the HUD hidden, the combo's bonus is committed at once and nothing is animated.
		if (!_isHudActive)
		{
			// Adds the same (factor − 1) × score bonus as the animated path.
			GalvoTix.Score.AddScoreNoCumulative(GalvoTix.Score.CumulativeComboScore * GalvoTix.Combo.Factor - GalvoTix.Score.CumulativeComboScore);
			GalvoTix.Score.ComboScoreActual = 0f;
			GalvoTix.Score.CumulativeComboScore = 0f;
			isCumulativeBicikBusy = false;
			UpdateCumulativeScore();
			yield break;
		}
		isCumulativeBicikBusy = true;
		int comboFactor = GalvoTix.Combo.Factor;
		Color comboColor = GalvoTix.Combo.CurrentComboColor;
		float fixedScore = GalvoTix.Score.CumulativeComboScore;
		float scoreForShow = fixedScore;
		GalvoTix.Score.ComboScoreActual = 0f;
		GalvoTix.Score.CumulativeComboScore = 0f;
		_cumulativeScoreValue.SetText(string.Format("{0:F0}X{1}{2}", scoreForShow, comboColor, comboFactor));
		Vector3 newPos = GalvoTix.CameraManager.UiCamera.ScreenToWorldPoint(new Vector3(0.5f * Screen.width, 0.65f * Screen.height, 0f));
		newPos = _cumulativeScoreValue.transform.parent.InverseTransformPoint(newPos);
		newPos = new Vector3(newPos.x - _cumulativeScoreValue.Text.TotalWidth * 1.5f, newPos.y, -0.5f);
		_cumulativeScoreValue.GetAnimationByName("Enter").animParams[0].vec2 = newPos;
		_cumulativeScoreValue.PlayAnimation("Enter");
		while (_cumulativeScoreValue.GetComponent<Text2D>().IsPlaying)
		{
			yield return null;
		}
		yield return new WaitForSeconds(0.15f);
		GalvoTix.Score.AddScoreNoCumulative(fixedScore * comboFactor - fixedScore);
		while (scoreForShow > 0f)
		{
			scoreForShow -= fixedScore * Time.deltaTime * 2f;
			if (scoreForShow < 0f)
			{
				scoreForShow = 0f;
			}
			_cumulativeScoreValue.SetText(string.Format("{0:F0}X{1}{2}", scoreForShow, comboColor, comboFactor));
			yield return null;
		}
		_cumulativeScoreValue.SetText("0");
		_cumulativeScoreValue.PlayAnimation("Leave");
		while (_cumulativeScoreValue.GetComponent<Text2D>().IsPlaying)
		{
			yield return null;
		}
		isCumulativeBicikBusy = false;
		UpdateCumulativeScore();
	}

	/// <summary>
	/// The '#X' format turns a factor of 3 into '3X'; a factor of 0 shows just 'X'.
	/// </summary>
	public void UpdateCombo()
	{
		_inGameComboValue.SetText(GalvoTix.Combo.Factor.ToString("#X"));
	}

	/// <summary>
	/// These overloads default the colour to white and the effect to StrokeText.
	/// </summary>
	public Text2D SpawnInGameText(Vector3 objectPosition, string text, params string[] animation)
	{
		return SpawnInGameText(objectPosition, text, Color.white, TextEffect.StrokeText, animation);
	}

	public Text2D SpawnInGameText(Vector3 objectPosition, string text, TextEffect effect, params string[] animation)
	{
		return SpawnInGameText(objectPosition, text, Color.white, effect, animation);
	}

	public Text2D SpawnInGameText(Vector3 objectPosition, string text, Color color, params string[] animation)
	{
		return SpawnInGameText(objectPosition, text, color, TextEffect.StrokeText, animation);
	}

	/// <summary>
	/// Returns the _scoreText field rather than the inner result, so the offset text is returned
	/// even when an animation was started.
	/// </summary>
	public Text2D SpawnInGameText(Vector3 objectPosition, Vector3 offset2D, string text, Color color, TextEffect effect, params string[] animation)
	{
		SpawnInGameText(objectPosition, text, color, effect, animation);
		if (_scoreText)
		{
			_scoreText.transform.position += offset2D;
			return _scoreText;
		}
		return null;
	}

	/// <summary>
	/// Takes a pooled object named after the effect, for example 'StrokeText', sets its text and
	/// colour, and hands it the given world position.
	/// </summary>
	public Text2D SpawnInGameText(Vector3 objectPosition, string text, Color color, TextEffect effect, params string[] animation)
	{
		_scoreText = GalvoTix.Pool.GetObjectForName(effect.ToString(), false, Vector3.zero, Quaternion.identity).GetComponent<Text2D>();
		_scoreText.SetText(text);
		_scoreText.SetColor(color);
		_scoreText.PositionFromMainToGui = objectPosition;
		// Without animation names (none given, or an explicit null) the text is returned. When an
		// animation plays, the return value is null.
		if (animation == null || animation.Length == 0)
		{
			return _scoreText;
		}
		_scoreText.PlayAnimation(animation);
		return null;
	}

	/// <summary>
	/// Sets the animation's first vector to minus (text width + 10) on x. The duration is 0.5
	/// seconds per character, so a 10-character name takes 5 seconds.
	/// </summary>
	public void SpawnLevelChangedText(string text, Color color)
	{
		float secondsPerCharacter = 0.5f;
		Text2D levelChangeText = _transform.FindChild("Level Change Text").GetComponent<Text2D>();
		levelChangeText.gameObject.SetActive(true);
		levelChangeText.transform.position = Vector3.zero;
		levelChangeText.SetText(text);
		levelChangeText.SetColor(color);
		levelChangeText.animations[0].animParams[0].vec = new Vector3(-levelChangeText.Text.TotalWidth - 10f, 0f, 0f);
		levelChangeText.animations[0].animParams[0].duration = levelChangeText.Text.Text.Length * secondsPerCharacter;
		levelChangeText.PlayAnimation("LevelChange");
	}

	/// <summary>
	/// Lava, Toxic and Electric keep their own colour channel at 1 and dim the other two to 0.6.
	/// All four themes use alpha 0.25, and any other theme spawns no text.
	/// </summary>
	private void OnThemeChanged()
	{
		float tint = 0.6f;
		switch (GalvoTix.Level.CurrentTheme)
		{
		case LevelManager.Theme.Classic:
			SpawnLevelChangedText(GalvoTix.Language.GetTranslation("classicTheme"), new Color(1f, 1f, 1f, 0.25f));
			break;
		case LevelManager.Theme.Lava:
			SpawnLevelChangedText(GalvoTix.Language.GetTranslation("redTheme"), new Color(1f, tint, tint, 0.25f));
			break;
		case LevelManager.Theme.Toxic:
			SpawnLevelChangedText(GalvoTix.Language.GetTranslation("greenTheme"), new Color(tint, 1f, tint, 0.25f));
			break;
		case LevelManager.Theme.Electric:
			SpawnLevelChangedText(GalvoTix.Language.GetTranslation("blueTheme"), new Color(tint, tint, 1f, 0.25f));
			break;
		}
	}
}
