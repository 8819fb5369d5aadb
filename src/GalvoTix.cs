/*
 * Bootstraps the game and holds its global state machine. Awake gathers each manager from child
 * components, and the camera manager from the main camera, into static fields that the static
 * properties expose. Start then launches LoadTheGame, which brings up services, loads saved
 * scopes, fills the object pool, enables managers in order and ends in MainMenu. Setting
 * CurrentState can reroute the requested state, fires OnStateChanging with the final value,
 * records the previous state and then fires OnStateChanged. RestartLevel and LoadMainMenu reuse
 * the same loading-panel handshake through the Restart coroutine, and both are ignored while a
 * load is in progress.
 */
using System;
using System.Collections;
using UnityEngine;

public class GalvoTix : StateMachineBase {
	/************
	 * MANAGERS *
	 ************/
	private static SpawnManager					_spawnManager;
	private static TutorialManager				_tutorialManager;
	private static LevelManager					_levelManager;
	private static CustomizationManager			_customizationManager;
	private static MapManager					_mapManager;
	private static SaveLoadManager				_saveLoadManager;
	private static ThreadManager				_threadManager;
	private static PerkManager					_perkManager;
	private static LogManager					_logManager;
	private static InputManager					_inputManager;
	private static ShopManager					_shopManager;
	private static LanguageManager				_languageManager;
	private static ObjectivesManager			_objectivesManager;

	private static GUIManager					_guiController;
	private static ComboManager					_comboController;
	private static ScoreManager					_scoreController;
	private static EffectManager				_effectController;
	private static PopupManager					_popupController;
	private static GameManager					_gameController;
	private static AudioManager					_audioController;
	private static PoolManager					_poolController;
	private static SocialManager				_social;
	private static CameraManager				_cameraManager;
	
	private static FlurryHelper					_flurry;
	private static AdManager					_adManager;
	private static InAppBillingHelper			_inAppBillingManager;
	
	/// <summary>
	/// Cast to int and passed to QualitySettings.SetQualityLevel at load, so these enum values 0 to
	/// 6 act as quality level indices.
	/// </summary>
	public Quality qualityLevel;
	public string[] extraPreloadList;
	public GameObject cometPrefab;

	public static GalvoTix instance;

	[HideInInspector]
	public bool rebufferNeeded;

	/// <summary>
	/// Starts true so RestartLevel and LoadMainMenu return early until the startup coroutine has
	/// finished.
	/// </summary>
	private bool _isLoading = true;

	/****************
	 * Accesseurs	*
	 * (encapsules) *
	 ****************/
	// --- Managers --- //
	public static SpawnManager Spawn {
		get { return _spawnManager; }
	}
	public static TutorialManager Tutorial {
		get { return _tutorialManager; }
	}
	public static LevelManager Level {
		get { return _levelManager; }
	}
	public static CustomizationManager Customize {
		get { return _customizationManager; }
	}
	public static MapManager Map {
		get { return _mapManager; }
	}
	public static SaveLoadManager SaveLoad {
		get { return _saveLoadManager; }
	}
	public static ThreadManager ThreadManager {
		get { return _threadManager; }
	}
	public static PerkManager Perk {
		get { return _perkManager; }
	}
	public static LogManager Log {
		get { return _logManager; }
	}
	public static InputManager Input {
		get { return _inputManager; }
	}
	public static ShopManager Shop {
		get { return _shopManager; }
	}
	public static LanguageManager Language {
		get { return _languageManager; }
	}
	public static ObjectivesManager Objectives {
		get { return _objectivesManager; }
	}
	
	// --- Controllers --- //
	public static GUIManager GUI {
		get { return _guiController; }
	}
	public static ComboManager Combo {
		get { return _comboController; }
	}
	public static ScoreManager Score {
		get { return _scoreController; }
	}
	public static EffectManager Effect {
		get { return _effectController; }
	}
	public static PopupManager Popup {
		get { return _popupController; }
	}
	public static GameManager Game {
		get { return _gameController; }
	}
	public static AudioManager Audio {
		get { return _audioController; }
	}
	public static PoolManager Pool {
		get { return _poolController; }
	}
	public static SocialManager Social {
		get { return _social; }
	}
	public static CameraManager CameraManager {
		get { return _cameraManager; }
	}
	public static FlurryHelper Flurry {
		get {
			return _flurry;
		}
	}
	public static AdManager AdManager {
		get { return _adManager; }
	}
	public static InAppBillingHelper InAppBillingManager {
		get { return _inAppBillingManager; }
	}
	
	// --- GalvoTix --- // 
	public States PreviousState {
		get {
			// A null backing value reads as None, and the getter stores that default.
			if(_previousState == null)
				_previousState = States.None;
			return (States)_previousState;
		}
		set {
			_previousState = value;
		}
	}
	
	public States CurrentState {
		get {
			// Before any assignment the state reads as InitialLoading.
			if(_currentState == null)
				_currentState = States.InitialLoading;
			
			return (States)_currentState;
		}
		set {
			// Resuming from Paused is rerouted through Countdown. On GameOver, end-of-run
			// achievements are checked unless the previous state was Achivements, and if any are
			// queued the state becomes Achivements instead; for example, Playing to GameOver with
			// one new score achievement yields Achivements.
			if(value == States.Playing && CurrentState == States.Paused) {
				value = States.Countdown;
			} else if(value == States.GameOver && PreviousState != States.Achivements) {
				Objectives.TryCompleteObjective("time",				Score.SessionTime,										ObjectivesManager.ObjectiveType.Achievement);
				// The combo objective receives one less than the combo factor, so a factor of 4
				// reports 3.
				Objectives.TryCompleteObjective("comboLevel",		Combo.Factor - 1,										ObjectivesManager.ObjectiveType.Achievement);
				Objectives.TryCompleteObjective("score",			(float)Score.ActualScoreRounded,						ObjectivesManager.ObjectiveType.Achievement);
				Objectives.TryCompleteObjective("explorer",			Score.GlobalDistance,									ObjectivesManager.ObjectiveType.Achievement);

				if(Objectives.achievements.Count > 0) {
					value = States.Achivements;
				}
			}
			// Listeners see the final, possibly rerouted target while CurrentState still holds the
			// old value.
			if(OnStateChanging != null) {
				OnStateChanging(value);
			}
			
			// Reading through the getter means a never-set state is recorded as InitialLoading
			// rather than null.
			_previousState = CurrentState;
			_currentState = value;
			Flurry.StateChangedEvent(CurrentState, PreviousState);
			if(OnStateChanged != null) {
				OnStateChanged();
			}
		}
	}
	
	public event Action OnStateChanged;
	public event Action<States> OnStateChanging;

	public enum Quality {
		Fantastic = 6,
		Beautifull = 5,
		Good = 4,
		Simple = 3,
		Fast = 2,
		Fastest = 1,
		Barebones = 0,
	}

	/********************
	 * States Behaviour *
	 ********************/
	public enum States {
		None,
		InitialLoading,
		MainMenu,
		Stats,
		Secrets,
		Info,
		OneShot,
		Objectives,
		Settings,
		ResourceMarket,
		Store,
		Playing,
		Countdown,
		Ouroburos,
		Paused,
		KillCam,
		Achivements,
		GameOver,
		Restarting,
		Closing,
		CustomizationPreview,
		LeaderBoard,
		
	}
	private Action _updateMethod;
	
	#region Initialisation
	private void Awake() {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// The log and Flurry helpers are fetched first because the CurrentState assignment below
		// reports to Flurry inside its setter.
		_logManager = GetComponentInChildren<LogManager>();
		_flurry = GetComponentInChildren<FlurryHelper>();
		_flurry.Init();
		
		Flurry.LogEvent("Session Started");
		// InitialLoading skips the GameOver branch, so Objectives and Score, still unassigned at
		// this point, are not touched.
		CurrentState = States.InitialLoading;

		instance = this;
		useGUILayout = false;
		// Update invokes this delegate every frame; it is set here to DoNothing.
		_updateMethod = instance.DoNothing;

		_inAppBillingManager	= GetComponentInChildren<InAppBillingHelper>();
		_spawnManager			= GetComponentInChildren<SpawnManager>();
		_adManager				= GetComponentInChildren<AdManager>();
		_saveLoadManager		= GetComponentInChildren<SaveLoadManager>();
		_threadManager			= GetComponentInChildren<ThreadManager>();
		
		_guiController			= GetComponentInChildren<GUIManager>();
		_gameController			= GetComponentInChildren<GameManager>();
		_audioController		= GetComponentInChildren<AudioManager>();
		_poolController			= GetComponentInChildren<PoolManager>();
		_effectController		= GetComponentInChildren<EffectManager>();
		_popupController		= GetComponentInChildren<PopupManager>();
		_scoreController		= GetComponentInChildren<ScoreManager>();
		_comboController		= GetComponentInChildren<ComboManager>();
		_languageManager		= GetComponentInChildren<LanguageManager>();
		_objectivesManager		= GetComponentInChildren<ObjectivesManager>();
		_shopManager			= GetComponentInChildren<ShopManager>();

		_perkManager			= GetComponentInChildren<PerkManager>();
		_inputManager			= GetComponentInChildren<InputManager>();
		_mapManager				= GetComponentInChildren<MapManager>();
		_levelManager			= GetComponentInChildren<LevelManager>();
		_customizationManager	= GetComponentInChildren<CustomizationManager>();
		_tutorialManager		= GetComponentInChildren<TutorialManager>();
		_social					= GetComponentInChildren<SocialManager>();
		
		// Needs a main camera carrying CameraManager; Camera.main is null when no camera is tagged
		// as main.
		_cameraManager			= Camera.main.GetComponent<CameraManager>();
		
		// The GUI is enabled here, while most other managers are enabled only later in
		// LoadTheGame, which drives GUI.LoadingPanel.
		_guiController.enabled	= true;
	}
	
	// Update is called once per frame
	private void Update() {
		_updateMethod();
	}
	
	// Use this for initialization
	private void Start () {
		// Started by name so the IsLoading setter can stop it with StopCoroutine("LoadTheGame").
		StartCoroutine("LoadTheGame");
	}
	#endregion
	
	#region Public methods
	/************************
	 * Public Methode calls *
	 ************************/
	public void RestartLevel(bool quick = false) {
		if(_isLoading)
			return;
		
		// Only coroutines running on the GameManager component are stopped; the restart itself
		// runs on this component.
		Game.StopAllCoroutines();
		StartCoroutine(Restart(States.OneShot, quick));
	}
	
	public void LoadMainMenu() {
		if(_isLoading)
			return;
		
		Game.StopAllCoroutines();
		StartCoroutine(Restart(States.MainMenu));
	}
	
	public void QuitGame() {
		Application.Quit();
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="GalvoTix"/> is loading.
	/// </summary>
	/// <value><c>true</c> if is loading; otherwise, <c>false</c>.</value>
	public bool IsLoading {
		get { return _isLoading; }
		private set {
			// Turning loading off asks Unity to stop both load coroutines by name; turning it on
			// only sets the flag.
			if(!value) {
				StopCoroutine("Restart");
				StopCoroutine("LoadTheGame");
			}
			
			_isLoading = value;
		}
	}
	
	#endregion
	
	#region Private methods
	private IEnumerator Restart(States targetState, bool quick = false) {
		// Sets the field directly rather than IsLoading, so the stop logic in that setter doesn't
		// run as the restart begins.
		_isLoading = true;
		// Time scale is forced back to 1 and one frame passes before the panel work starts.
		Time.timeScale = 1;
		yield return null;
		
		//Show the loading panel
		GUI.PanelManager.Dismiss();
		// The quick flag only chooses the panel animation: Quick when true, Short otherwise.
		if(quick) {
			GUI.LoadingPanel.Begin(LoadingPanel.Animation.Quick);
		} else {
			GUI.LoadingPanel.Begin(LoadingPanel.Animation.Short);
		}

		//wait for the loading panel to give green light
		while(true) {
			if(GUI.LoadingPanel.ReadyToLoad) {
				break;
			}
			yield return null;
		}
		
		//Save if needed (begin Thread)
		SaveLoad.Save(SaveLoadManager.Scope.InGame);
		
		//Reset all
		Score.ResetAllStats();
		
		//If there was a modification to the pooling system (Theme Change, etc)
		Pool.RecycleAll();
		Pool.TruncateAll();
		// FillBuffer is started only when LoadTheme returns true, yet the wait for
		// Pool.IsAvailable runs either way, and a garbage collection follows the rebuild.
		if(rebufferNeeded) {
			rebufferNeeded = false;
			if(Customize.LoadTheme(Customize.CurrentThemePack, false)) {
				StartCoroutine(_poolController.FillBuffer());
			}
			
			while(true) {
				if(Pool.IsAvailable) {
					break;
				}
				yield return null;
			}
			GC.Collect();
		}

		//Prepare the stage
		OuterComet.gameObjectInstance.SetActive(true);
		
		// A leftover object with the shatter name is returned to the pool rather than destroyed.
		var shatter = GameObject.Find(Customize.shatterObject);
		if(shatter) {
			Pool.Recycle(shatter);
		}
		
		Customize.CurrentTemporaryTailStyle	= CustomizationManager.TemporaryTailStyle.None;
		Customize.CometStyle				= Customize.SelectionComet;
		Customize.TailStyle					= Customize.SelectionTail;
		
		// The collider stays a trigger while the rigidbody's motion is cleared and the comet is
		// moved to (0, 5, -6) with zero rotation, then it is made solid again.
		OuterComet.colliderInstance.isTrigger = true;
		OuterComet.rigidBodyInstance.isKinematic = false;
		OuterComet.rigidBodyInstance.velocity = Vector3.zero;
		OuterComet.rigidBodyInstance.angularVelocity = Vector3.zero;
		OuterComet.transformInstance.position = new Vector3(0, 5f, -6f);
		OuterComet.transformInstance.rotation = Quaternion.Euler(0, 0, 0);
		
		OuterComet.colliderInstance.isTrigger = false;
		
		Map.Reset();
		
		Pool.GetObjectForTag("Space", false, Vector3.zero, Quaternion.identity);
		//Going for these states
		CurrentState = States.Restarting;
		yield return null;
		CurrentState = targetState;
		GC.Collect();
		
		// The panel is released only after the frame with the new state has rendered.
		yield return new WaitForEndOfFrame();
		
		//Release the loading panel
		GUI.LoadingPanel.End();
		
		//wait for the loading panel to give green light
		while(true) {
			if(GUI.LoadingPanel.IsActive == false) {
				break;
			}
			yield return null;
		}

		// Clearing the flag through the property re-enables RestartLevel and LoadMainMenu.
		IsLoading = false;
	}
	
	public void InstantiateComet() {
		// A new comet is made only when the current one is inactive; the camera and spawner are
		// then pointed at OuterComet.
		if(OuterComet.gameObjectInstance.activeSelf == false) {
			Instantiate(cometPrefab);
			CameraManager.SetTarget(OuterComet.gameObjectInstance);
	        _spawnManager.target = OuterComet.instance;
		}
	}
	#endregion
	
	#region Startup methods
	private IEnumerator LoadTheGame() {
		_isLoading = true;

		//Preload everything needed for display and await until first GUI subscription.
		var splashScreen = GameObject.Find("SplashScreen");
		// Requires a scene object named SplashScreen carrying DrawSplashScreen.
		var dss = splashScreen.GetComponent<DrawSplashScreen>();
		
		Flurry.SetVersionName(Game.FullVersion);
		
		_inAppBillingManager.Init();
		_adManager.Initialize();
		// Settings, shop and social data are loaded first; the in-game scope waits until the pool
		// is filled.
		SaveLoad.Load(SaveLoadManager.Scope.Settings, SaveLoadManager.Scope.Shop, SaveLoadManager.Scope.Social);
		
		Social.FacebookHelper.ExtendSession();
		Social.GoogleHelper.Init();
		Social.GoogleHelper.Login(null);
		
		TwitterAndroid.init(
				"YOUR_TWITTER_CONSUMER_KEY",
				"YOUR_TWITTER_CONSUMER_SECRET"
			);

		// The classic tail, comet and theme are marked bought on every launch, after the Load call
		// for the shop scope.
		Shop.customizationItems["tailClassic"].isBought = true;
		Shop.customizationItems["cometClassic"].isBought = true;
		Shop.customizationItems["themeClassic"].isBought = true;
		
		// The true argument also applies the expensive quality changes.
		QualitySettings.SetQualityLevel((int)qualityLevel, true);

		// Waits frame by frame for the splash screen to report ready before starting the long
		// loading animation.
		while(!dss.isReady) {
			yield return null;
		}
		dss = null;
		
		GUI.LoadingPanel.Begin(LoadingPanel.Animation.Long);
		
		//wait for the loading panel to give green light
		while(true) {
			if(GUI.LoadingPanel.ReadyToLoad) {
				break;
			}
			yield return null;
		}
		
		// Once the panel covers the screen, the splash objects are destroyed and their texture
		// unloaded.
		Destroy(GameObject.Find("SplashBackground"));
		Resources.UnloadAsset(splashScreen.guiTexture.texture);
		Destroy(splashScreen);
		
		Perk.enabled = true;
		// Assigning the property to itself runs its setter again with the loaded theme pack.
		Customize.CurrentThemePack = Customize.CurrentThemePack;
		
		// The heap delta is reported in kilobytes by integer division; a start of 10,000,000 bytes
		// and an end of 12,048,000 bytes logs 2000kb.
		var heapStart = Profiler.GetMonoUsedSize();
	
		Pool.yieldEveryNItemWhenBuffering = -1;
		Pool.enabled = true;
		Pool.StartFillBufferRoutine();
		
		yield return null;
		//Loop untill preloaded bonda.
		while(Pool.IsAvailable == false) {
			yield return null;
		}
		UnityEngine.Debug.Log("Total Heap Allocated for Pooling : " + ((Profiler.GetMonoUsedSize() - heapStart) / 1024) + "kb");
		SaveLoad.Load(SaveLoadManager.Scope.InGame);
		
		Input.enabled = true;
		Map.enabled = true;
		Tutorial.enabled = true;
		Effect.enabled = true;
		
		Score.enabled = true;
		Combo.enabled = true;
		Popup.enabled = true;
		
		// The comet and the Space object are created before Spawn.Initialize and camera targeting,
		// which both use the comet.
		Instantiate(cometPrefab);
		Pool.GetObjectForTag("Space", true, Vector3.zero, Quaternion.identity);
		
		Spawn.Initialize();
		CameraManager.SetTarget(OuterComet.gameObjectInstance);
		Customize.CometStyle			= Customize.SelectionComet;
		Customize.TailStyle				= Customize.SelectionTail;
		
		Audio.enabled = true;
		Audio.Register(Camera.main.audio, AudioManager.audioType.Music);
		// Assigning each volume to itself pushes the loaded values through the setters.
		Audio.MusicVolume = Audio.MusicVolume;
		Audio.SFXVolume = Audio.SFXVolume;
		Audio.StartPlaying();

		CurrentState = States.MainMenu;
		GC.Collect();

		// Input stays locked from entering MainMenu until the loading panel has closed, then is
		// unlocked at the end.
		Input.LockInput();
		//wait for the loading panel to give green light
		while(true) {
			if(GUI.LoadingPanel.ReadyToLoad) {
				break;
			}
			yield return null;
		}
		
		GUI.LoadingPanel.End();
		while(true) {
			if(GUI.LoadingPanel.IsActive == false) {
				break;
			}
			yield return null;
		}
		IsLoading = false;
		Input.UnlockInput(false);
	}
	#endregion
}
