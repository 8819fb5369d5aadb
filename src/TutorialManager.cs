/*
 * Runs the game's scripted first-run tutorial and the later one-off perk hints, all as Unity
 * coroutines driven by game state changes. On Playing it either starts the coroutine named after
 * the current Steps value (Drag, which chains into Combo) or, once that tutorial is complete,
 * subscribes to level, resource-bar and perk events that launch the ShockWave, NoHurry and
 * Invulnurability hints. On Restarting or KillCam it stops every coroutine, calls Cleanup and
 * unsubscribes; on Ouroburos it runs Dead, which replays the interrupted step. Coroutines are
 * started and stopped by string name, so method names must match the Steps and routine names. The
 * routines share the tutorial planet, the tutor circle, three text objects and the completion
 * flags that gate each hint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialManager : ExtendedMonoBehaviour
{
    #region variables

    /// <summary>
    /// Value held by CurrentInGameTutorial. None means no hint is running, which
    /// CanShowNewTutorialObject requires; Init sets Standard for the whole initial tutorial, and
    /// each perk hint sets its own value while it runs.
    /// </summary>
    public enum InGameTutorialType
    {
        None,
        Standard,
        NoHurry,
        Invulnurability,
        ShockWave,
        RichPlanet,
        Meteor,
        SpecialPlanet,
        AsteroidField
    }

    /// <summary>
    /// Drag, Combo and Dead double as coroutine method names:
    /// StartCoroutine(_currentStep.ToString()) and StopCoroutine(_previousStep.ToString()) rely on
    /// the enum names matching those methods. None and Completed have no coroutine.
    /// </summary>
    public enum Steps
    {
        None,
        Drag,
        Combo,
        Dead,
        Completed
    }

    /// <summary>
    /// Created lazily from a Resources prefab in Init and destroyed in Cleanup; Drag, Combo, Dead
    /// and RestartCoroutineWithDelay drive its scale, colours, fill percentages and snap target.
    /// </summary>
    private TutorialTutorCircle _tutorCircle;

    public bool isTutorialCompleted;
    public bool isIntroductionCompleted;
    public bool isShockWaveCompleted;
    public bool isNoHurryCompleted;
    public bool isInvunurabilityCompleted;
    public bool isSpecialPlanetCompleted;
    public bool isPerkCollectCompleted;
    public bool isAnyPerkCollectArrowActive;

    private bool isAsteroidFieldCompleted;
    public bool IsAsteroidFieldCompleted
    {
        get { return true; }
        set { isAsteroidFieldCompleted = value; }
    }

    /// <summary>
    /// Written by the PerkCollectedCount setter: reset to 0 when the count is set to 0, and stamped
    /// with real time on every increase.
    /// </summary>
    private float _lastPerkDisabledTime;
    public float LastPerkDisabledTime
    {
        get { return _lastPerkDisabledTime; }
        set { _lastPerkDisabledTime = value; }
    }

    public bool isMeteorCompleted;

    public bool isEnabled;
    /// <summary>
    /// Disabling unloads the tutorial textures; enabling reloads them only if
    /// UnloadTutorialTextureRoutine has run before. Either way every in-game completion flag is
    /// cleared, so toggling replays all hints. isIntroductionCompleted is not touched here; Init
    /// clears it when the initial tutorial starts.
    /// </summary>
    public bool IsEnabled
    {
        get { return isEnabled; }
        set
        {
            if (!value)
            {
                UnloadTutorialTexture();
            }
            else if (_isTutorialTextureUnloaded)
            {
                LoadTutorialTexture();
            }

            isEnabled = value;
            isTutorialCompleted = false;
            isSpecialPlanetCompleted = false;

            // The backing field is cleared directly because the public property ignores reads of
            // it.
            isAsteroidFieldCompleted = false;

            isMeteorCompleted = false;
            isNoHurryCompleted = false;
            isShockWaveCompleted = false;
            isInvunurabilityCompleted = false;
            isPerkCollectCompleted = false;
            // Written to the field, skipping the PerkCollectedCount setter, so no timestamp is
            // taken; a later set to 0 still clears the timestamp through the setter.
            _perkCollectedCount = -1;
        }
    }

    private int _perkCollectedCount;
    /// <summary>
    /// A set to 0 clears the timestamp first, even though 0 is also larger than the -1 left by
    /// IsEnabled. Any other increase stamps the time, and reaching exactly 3 marks perk collection
    /// complete. For example 1 to 2 stamps the time, 2 to 3 stamps and completes, and 3 to 1
    /// changes only the count.
    /// </summary>
    public int PerkCollectedCount
    {
        get { return _perkCollectedCount; }
        set
        {
            if (value == 0)
            {
                _lastPerkDisabledTime = 0;
            }
            else if (value > _perkCollectedCount)
            {
                _lastPerkDisabledTime = Time.realtimeSinceStartup;
            }

            if (value == 3)
            {
                isPerkCollectCompleted = true;
            }
            _perkCollectedCount = value;
        }
    }

    /// <summary>
    /// Exposed read-only; the retry counters below are plain storage with no logic in this class.
    /// </summary>
    private int _maxRetryForInGameTutorials = 3;
    public int MaxRetryForInGameTutorials
    {
        get { return _maxRetryForInGameTutorials; }
    }

    private int _asteroidRetryCount;
    public int AsteroidRetryCount
    {
        get { return _asteroidRetryCount; }
        set { _asteroidRetryCount = value; }
    }

    private int _meteorRetryCount;
    public int MeteorRetryCount
    {
        get { return _meteorRetryCount; }
        set { _meteorRetryCount = value; }
    }

    private int _richPlanetRetryCount;
    public int RichPlanetRetryCount
    {
        get { return _richPlanetRetryCount; }
        set { _richPlanetRetryCount = value; }
    }

    private int _specialPlanetRetryCount;
    public int SpecialPlanetRetryCount
    {
        get { return _specialPlanetRetryCount; }
        set { _specialPlanetRetryCount = value; }
    }

    private float _minTimeScale;

    /// <summary>
    /// Stamped whenever CurrentInGameTutorial is set to None; CanShowNewTutorialObject waits until
    /// more than 5 real seconds have passed since this value.
    /// </summary>
    private float _lastTutorialObjectEnded;
    public float LastTutorialObjectEnded
    {
        get { return _lastTutorialObjectEnded; }
    }

    /// <summary>
    /// Stamped whenever CurrentInGameTutorial is set to anything other than None.
    /// </summary>
    private float _lastTutorialObjectSpawned;
    public float LastTutorialObjectSpawned
    {
        get { return _lastTutorialObjectSpawned; }
    }

    /// <summary>
    /// Cleanup writes this value back onto the Ouroburos perk's IsEnabled after Init and Dead
    /// forced that perk on.
    /// </summary>
    private bool _initialOuroburosState;

    /// <summary>
    /// _activeText2D and _secondaryText2D trade places in ChangeTextWithDoubleAnim, so either
    /// object may be the visible one. _generalText2D shows the hints placed next to the comet or
    /// planet. All three are set up in PrepareTutorialTexts.
    /// </summary>
    public Text2D _activeText2D;
    public Text2D _secondaryText2D;
    public Text2D _generalText2D;

    /// <summary>
    /// Input for ShowText, ChangeText and ChangeTextWithDoubleAnim; set it before starting them.
    /// Its word count sets the default display time.
    /// </summary>
    public string _text;
    public string _textEntryAnim = "FadeIn";
    public string _textOutroAnim = "FadeOut";

    /// <summary>
    /// Seconds of continuous holding needed, in both Drag and Combo, before a kinematic tutorial
    /// planet is released to physics.
    /// </summary>
    private float _holdDelay = 0.2f;

    /// <summary>
    /// Pooled indicator handled by SpawnIndicator and PoolIndicator; it is separate from
    /// _tutorCircle, which belongs to the scripted steps.
    /// </summary>
    private TutorialCircle _tutorialCircle;

    private GenericPlanet _planetCache;

    private UIPanel _tutorialArrowContainer;
    /// <summary>
    /// Looks up the child "TutorialArrow" on first use and again whenever Unity's null check says
    /// it is gone. Cleanup and Drag test the backing field, so they dismiss the container only if
    /// this getter has already run.
    /// </summary>
    public UIPanel TutorialArrowContainer
    {
        get
        {
            if (!_tutorialArrowContainer)
            {
                _tutorialArrowContainer = transform.FindChild("TutorialArrow").GetComponent<UIPanel>();
            }

            return _tutorialArrowContainer;
        }
    }

    /// <summary>
    /// Set at the end of UnloadTutorialTextureRoutine; the IsEnabled setter reads it to decide
    /// whether textures must be reloaded.
    /// </summary>
    private bool _isTutorialTextureUnloaded;
    private UIStateToggleBtn _tutorialArrow;
    /// <summary>
    /// Looks up the "TutorialArrow/Arrow" child once and caches it; ShowTextWithArrow mirrors and
    /// animates it.
    /// </summary>
    public UIStateToggleBtn TutorialArrow
    {
        get
        {
            if (_tutorialArrow == null)
            {
                _tutorialArrow = transform.FindChild("TutorialArrow/Arrow").GetComponent<UIStateToggleBtn>();
            }

            return _tutorialArrow;
        }
    }

    /// <summary>
    /// HUD combo text, found on the first completed Combo step. Its "Enter" animation target is
    /// then moved beside the tutorial text.
    /// </summary>
    private Text2D _comboText;

    private GameObject _tutoPlanet;
    /// <summary>
    /// Every planet spawned by Combo. The Combo loop prunes it, and DestroyAllPlanets releases and
    /// clears all entries.
    /// </summary>
    private List<Transform> _tutorialPlanetTransforms = new List<Transform>();

    private GameObject _tutorialDragIndicator;
    private GameObject _tutorialThrowIndicator;
    /// <summary>
    /// Gesture prefab shown during the perk hints. UnloadTutorialTexture and its routine destroy
    /// it.
    /// </summary>
    private GameObject _hand;

    private OuterComet _outerComet;
    private Transform _spawnManager;

    private SnapToGameObject _indicatorSnap;

    /// <summary>
    /// When true, Dead stops the step recorded in _previousStep and starts it again after the death
    /// sequence. Init sets it to true.
    /// </summary>
    private bool _restartSectionOnDeath = true;
    /// <summary>
    /// When set, the text routines stop waiting for their animations. The repeat path of Drag sets
    /// it to false.
    /// </summary>
    private bool _cancelRoutine;
    /// <summary>
    /// Makes RestartStep schedule only one RestartCoroutineWithDelay at a time. That coroutine
    /// clears it after it restarts the step.
    /// </summary>
    private bool _isRestarting;
    /// <summary>
    /// True while UnloadTutorialTextureRoutine runs. LoadTutorialTexture and UnloadTutorialTexture
    /// return at once while it is set.
    /// </summary>
    private bool _handIsBusy;

    private InGameTutorialType _currentInGameTutorial;
    /// <summary>
    /// Each set stamps real time: None stamps the end time, anything else stamps the spawn time.
    /// Setting None again when already None still moves the end time forward, so Cleanup and the
    /// state handler both restart the 5-second cooldown.
    /// </summary>
    public InGameTutorialType CurrentInGameTutorial
    {
        get { return _currentInGameTutorial; }
        set
        {
            if (value == InGameTutorialType.None)
            {
                _lastTutorialObjectEnded = Time.realtimeSinceStartup;
            }
            else
            {
                _lastTutorialObjectSpawned = Time.realtimeSinceStartup;
            }

            _currentInGameTutorial = value;
        }
    }

    private Steps _currentStep;
    /// <summary>
    /// The private setter reports the old and new step names to GalvoTix.Flurry and stores the old
    /// step in _previousStep. Dead and the retry branches in Drag and Combo depend on that history.
    /// Init writes _currentStep directly, so it sends no event and leaves _previousStep unchanged.
    /// </summary>
    public Steps CurrentStep
    {
        get { return _currentStep; }
        private set
        {
            GalvoTix.Flurry.TutorialStepEvent(_currentStep.ToString(), value.ToString());
            _previousStep = _currentStep;
            _currentStep = value;
        }
    }

    private Steps _previousStep;

    #endregion variables

    #region properties

    /// <summary>
    /// True while the player has not finished the initial tutorial and tutorials are enabled. This
    /// gates Init, Dead, CanShowNewTutorialObject and texture unloading.
    /// </summary>
    public bool IsInitialTutorialActive
    {
        get { return !isTutorialCompleted && isEnabled; }
    }
    #endregion properties

    #region start/update/ondestroy

    /// <summary>
    /// Registers for game state changes, which drive everything else in this class, and prepares
    /// the text objects the steps write into.
    /// </summary>
    private void Start()
    {
        GalvoTix.instance.OnStateChanged += GalvoTix_OnStateChanged; 

        PrepareTutorialTexts();
    }
    
	/// <summary>
	/// Finds the "Tutorial Text" child and places it at the screen's horizontal centre and 70% of
	/// its height, at z 97, with text wrapping at 70% of the screen width. The slide animations are
	/// then re-based on that resting local position, and the object is cloned for the secondary and
	/// general texts.
	/// </summary>
	private void PrepareTutorialTexts()
    {
		_activeText2D = transform.FindChild("Tutorial Text").GetComponent<Text2D>();
		_activeText2D.PositionFromGui = new Vector2(Screen.width / 2f, Screen.height * 0.7f);

		_activeText2D.transform.position = new Vector3(_activeText2D.transform.position.x, _activeText2D.transform.position.y, 97);
		_activeText2D.transform.GetChild(0).GetComponent<SpriteText>().maxWidth = Screen.width * 0.7f;

		// Each slide animation gets one endpoint at the resting local position and the other
		// offset from it: 8 units left or right, 8 units up, or 0.65 down. PushFromTop uses its
		// second parameter entry.
		_activeText2D.GetAnimationByName("CrashFromLeft").animParams[0].vec2 = _activeText2D.transform.localPosition;
		_activeText2D.GetAnimationByName("CrashFromLeft").animParams[0].vec = new Vector3(_activeText2D.transform.localPosition.x - 8f, _activeText2D.transform.localPosition.y, _activeText2D.transform.localPosition.z);
		_activeText2D.GetAnimationByName("PushFromLeft").animParams[0].vec = _activeText2D.transform.localPosition;
		_activeText2D.GetAnimationByName("PushFromLeft").animParams[0].vec2 = new Vector3(_activeText2D.transform.localPosition.x + 8f, _activeText2D.transform.localPosition.y, _activeText2D.transform.localPosition.z);

		_activeText2D.GetAnimationByName("CrashFromTop").animParams[0].vec2 = _activeText2D.transform.localPosition;
		_activeText2D.GetAnimationByName("CrashFromTop").animParams[0].vec = new Vector3(_activeText2D.transform.localPosition.x, _activeText2D.transform.localPosition.y + 8f, _activeText2D.transform.localPosition.z);
		_activeText2D.GetAnimationByName("PushFromTop").animParams[1].vec = _activeText2D.transform.localPosition;
		_activeText2D.GetAnimationByName("PushFromTop").animParams[1].vec2 = new Vector3(_activeText2D.transform.localPosition.x, _activeText2D.transform.localPosition.y - 0.65f, _activeText2D.transform.localPosition.z);

		_activeText2D.GetAnimationByName("Reset").animParams[0].vec = _activeText2D.transform.localPosition;

		// The clones are parented back under this object so they move with it.
		_secondaryText2D = (Instantiate(_activeText2D.gameObject) as GameObject).GetComponent<Text2D>();
		_secondaryText2D.transform.parent = transform;

        _generalText2D = (Instantiate(_activeText2D.gameObject) as GameObject).GetComponent<Text2D>();
        _generalText2D.transform.parent = transform;
    }

	/// <summary>
	/// Reacts to each game state change. It tears the tutorial down on Restarting or KillCam,
	/// starts steps or hint listeners on Playing, and starts Dead on Ouroburos.
	/// </summary>
	private void GalvoTix_OnStateChanged()
    {
		switch (GalvoTix.instance.CurrentState)
        {
            case GalvoTix.States.Restarting:
            case GalvoTix.States.KillCam:               
                // Teardown: the in-game hint is marked ended, every coroutine of this component
                // stops, and the event handlers are removed. Removing a handler that was never
                // added is a no-op in C#, so this is correct whatever was subscribed.
                CurrentInGameTutorial = InGameTutorialType.None;
				StopAllCoroutines();
				Cleanup();
                GalvoTix.Level.OnLevelChanged -= OnLevelChanged;
                GalvoTix.GUI.InGameHud.ResourceBar.OnBarFilled -= ResourceBar_OnBarFilled;
                GalvoTix.Perk.MosesOfTheUniverse.OnActivated -= OnShockWaveActivated;
				break;
            case GalvoTix.States.Playing:
				// Coming back to Playing from Countdown or Ouroburos returns straight away, so
				// coroutines that are already running are not started a second time.
				if (GalvoTix.instance.PreviousState == GalvoTix.States.Countdown || GalvoTix.instance.PreviousState == GalvoTix.States.Ouroburos)
                {
					return;
                }

                if (isTutorialCompleted)
                {
                    // ShockWave polls until enough objects surround the comet. The activation
                    // handler marks completion only while that hint is the current one.
                    if (!isShockWaveCompleted && GalvoTix.Perk.MosesOfTheUniverse.IsEnabled)
                    {
                        StartCoroutine("ShockWave");

                        GalvoTix.Perk.MosesOfTheUniverse.OnActivated += OnShockWaveActivated;
                    }

                    if (!isNoHurryCompleted && GalvoTix.Perk.NoHurry.IsEnabled)
                    {
                        // The NoHurry hint waits for OnLevelChanged to reach level 1 with a high
                        // combo.
                        GalvoTix.Level.OnLevelChanged += OnLevelChanged;
                    }

                    if (!isInvunurabilityCompleted)
                    {
                        // The Invulnurability hint starts each time the resource bar fills, until
                        // that routine unsubscribes.
                        GalvoTix.GUI.InGameHud.ResourceBar.OnBarFilled += ResourceBar_OnBarFilled;
                    }
				}
				else if (IsInitialTutorialActive)
                {
					// Init sets _currentStep to Drag, so this always starts the Drag coroutine.
					Init();
					StartCoroutine(_currentStep.ToString());
				}
                break;
			case GalvoTix.States.Ouroburos:
				if (IsInitialTutorialActive)
                {
					// Dying during the initial tutorial plays the death sequence and then replays
					// the interrupted step.
					StartCoroutine("Dead");
				}
                break;
        }
    }

    /// <summary>
    /// Prepares the initial tutorial. It creates the tutor circle if needed, forces the Ouroburos
    /// perk on, marks the Standard in-game tutorial, takes camera control, stops normal spawning
    /// and autopilot, clears both tutorial texts and sets the first step to Drag.
    /// </summary>
    private void Init()
    {
        if (!_tutorCircle)
        {
            _tutorCircle = (Instantiate(Resources.Load("Prefabs/Tutorial/TutorialTutorCircle", typeof(GameObject))) as GameObject).GetComponent<TutorialTutorCircle>();
        }

        // Cleanup later restores this perk flag from _initialOuroburosState.
        GalvoTix.Perk.Ouroburos.IsEnabled = true;

        CurrentInGameTutorial = InGameTutorialType.Standard;
        isTutorialCompleted = false;
        _tutorCircle.SetScale(0.65f, 0f, 0f);

        GalvoTix.CameraManager.zoomSpeed = 1f;
        GalvoTix.CameraManager.RandomCameraMode = CameraManager.CameraLockMode.Normal;
        GalvoTix.CameraManager.LockMode(true, 0.5f);

        _restartSectionOnDeath = true;

        if (!_spawnManager)
        {
            // The spawn manager's transform is where Drag and Combo place their planets; Cleanup
            // clears it, so each Init reads it again.
            _spawnManager = GalvoTix.Spawn.transform;
        }
        // Normal spawning stays stopped for the whole tutorial. Combo calls ResumeSpawn after it
        // completes.
        GalvoTix.Spawn.StopSpawn();
        GalvoTix.Input.AutoPilot.DeactivateAutoPilot();

        _activeText2D.SetText(string.Empty);
        _activeText2D.gameObject.SetActive(true);

        _secondaryText2D.SetText(string.Empty);
        _secondaryText2D.gameObject.SetActive(true);

        isIntroductionCompleted = false;

        // Direct assignment: no analytics event, and _previousStep keeps its old value. Drag
        // relies on that to tell a first run (None) from a retry.
        _currentStep = Steps.Drag;
    }

    /// <summary>
    /// Undoes what Init and the steps change. It destroys the tutor circle, recycles the indicator
    /// and all tutorial planets, resets camera zoom and target, restores the Ouroburos flag,
    /// gravity (1) and adaptive spawn following, dismisses the arrow, hides the texts and refreshes
    /// the HUD. It runs on Restarting or KillCam and after Combo completes.
    /// </summary>
    private void Cleanup()
    {
        if (_tutorCircle)
        {
            Object.Destroy(_tutorCircle.gameObject);
        }
        
        _planetCache = null;

        GalvoTix.CameraManager.zoomSpeed = 1f;
        GalvoTix.CameraManager.SetTarget(OuterComet.gameObjectInstance);

        PoolIndicator();
        GalvoTix.Perk.Ouroburos.IsEnabled = _initialOuroburosState;

        CurrentInGameTutorial = InGameTutorialType.None;

        if (_tutorialArrowContainer)
        {
            _tutorialArrowContainer.Dismiss();
        }

        UnloadTutorialTexture();

        _activeText2D.PlayAnimation(new[] { "Reset" });
        _activeText2D.Text.Hide(true);

        _secondaryText2D.PlayAnimation(new[] { "Reset" });
        _secondaryText2D.Text.Hide(true);

        _generalText2D.PlayAnimation(new[] { "Reset" });
        _generalText2D.Text.Hide(true);

        // False recycles the planets to the pool instead of calling Destruct.
        DestroyAllPlanets(false);

        _spawnManager = null;

        GalvoTix.Game.planetMaximumGravity = 1f;
        GalvoTix.Spawn.SetFollowMode(SpawnManager.FollowMode.Adaptive);

        GalvoTix.GUI.InGameHud.ForceUpdateOneShots();
    }

    #endregion start/update/ondestroy

    #region tutorial routines

    /// <summary>
    /// First step. After the comet stops being kinematic, it spawns a planet beside the spawn
    /// point, carries it with the comet until the player holds it for _holdDelay, then fills the
    /// circle while the planet stays near the comet, waits for a throw and chains into Combo. On
    /// the first run it also shows the introduction texts, and later runs skip them.
    /// </summary>
    private IEnumerator Drag()
    {
        while (OuterComet.rigidBodyInstance.isKinematic)
        {
            yield return null;
        }

        // SwitchStep refuses during Ouroburos. In that case the body is skipped and Combo starts
        // only if the state is Playing.
        if (SwitchStep(Steps.Drag))
        {
            while (GalvoTix.instance.CurrentState != GalvoTix.States.Playing)
            {
                yield return null;
            }

            float targetTime;
            // A step other than None in _previousStep means this is a retry after Dead or
            // RestartStep, so the GUI is hidden and there is a 1.5 s pause first.
            if (_previousStep != Steps.None)
            {
                GalvoTix.GUI.InGameHud.ToggleGUI(false, true, false, false, false);

                if (_tutorialArrowContainer)
                {
                    _tutorialArrowContainer.Dismiss();
                }

                // These waits use real time, so they keep the same length in slow motion or when
                // timeScale changes.
                targetTime = Time.realtimeSinceStartup + 1.5f;
                while (targetTime - Time.realtimeSinceStartup > 0f)
                {
                    yield return null;
                }
            }

            if (!isIntroductionCompleted)
            {
                targetTime = Time.realtimeSinceStartup + 1f;
                while (targetTime - Time.realtimeSinceStartup > 0f)
                {
                    yield return null;
                }

                GalvoTix.CameraManager.zoomSpeed = 1f;
                GalvoTix.CameraManager.LockMode(false, 0.1f);

                targetTime = Time.realtimeSinceStartup + 1f;
                while (targetTime - Time.realtimeSinceStartup > 0f)
                {
                    yield return null;
                }

                _generalText2D.Hide(false);
                _generalText2D.PositionFromMainToGui = OuterComet.transformInstance.position;
                _generalText2D.transform.position = new Vector3(_generalText2D.transform.position.x, _generalText2D.transform.position.y + 0.8f, _generalText2D.transform.position.z);
                _generalText2D.SetColor(Color.white);
                _generalText2D.SetText(GalvoTix.Language.GetTranslation("tutorialYou"));
                _generalText2D.PlayAnimation(new[] { "Bicik" });

                targetTime = Time.realtimeSinceStartup + 2.5f;
                while (targetTime - Time.realtimeSinceStartup > 0f)
                {
                    yield return null;
                }

                _generalText2D.PositionFromMainToGui = OuterComet.transformInstance.position;
                _generalText2D.transform.position = new Vector3(_generalText2D.transform.position.x, _generalText2D.transform.position.y + 1.2f, _generalText2D.transform.position.z);
                _generalText2D.SetText(GalvoTix.Language.GetTranslation("tutorialCantTouch"));
                _generalText2D.PlayAnimation(new[] { "Bicik" });

                // The pool name is the level's GenericPlanet prefix with a suffix of 0, 1 or 2;
                // the integer Random.Range excludes its upper bound. The planet is placed 2.5
                // units along the spawn manager's negative right axis.
                _tutoPlanet = GalvoTix.Pool.GetObjectForName(GalvoTix.Level.CurrentLevel.GenericPlanet + Random.Range(0, 3), false, _spawnManager.position + (-_spawnManager.right * 2.5f), Quaternion.identity, null);
                // Gravity, trigger and touch colliders are turned off so the planet can be neither
                // touched nor pull the comet while the texts play.
                TogglePlanetInteractivity(false);
                targetTime = Time.realtimeSinceStartup + 2.5f;
                while (targetTime - Time.realtimeSinceStartup > 0f)
                {
                    yield return null;
                }
            }
            else
            {
                _tutoPlanet = GalvoTix.Pool.GetObjectForName(GalvoTix.Level.CurrentLevel.GenericPlanet + Random.Range(0, 3), false, _spawnManager.position + (-_spawnManager.right * 2.5f), Quaternion.identity, null);
            }

            TogglePlanetInteractivity(false);

            // Wait until the planet is within 8 units of the comet before attaching it.
            while (Vector3.Distance(_tutoPlanet.transform.position, OuterComet.transformInstance.position) > 8f)
            {
                yield return null;
            }
            
            // Kinematic and parented to the comet, the planet keeps a fixed offset from it while
            // the player learns to grab it.
            _tutoPlanet.rigidbody.isKinematic = true;
            _tutoPlanet.transform.parent = OuterComet.transformInstance;

            _planetCache = _tutoPlanet.GetComponent<GenericPlanet>();

            if (!isIntroductionCompleted)
            {
                _generalText2D.PositionFromMainToGui = _tutoPlanet.transform.position;
                _generalText2D.transform.position = new Vector3(_generalText2D.transform.position.x, _generalText2D.transform.position.y + 1.6f,_generalText2D.transform.position.z);
                _generalText2D.SetColor(Color.white);
                _generalText2D.SetText(GalvoTix.Language.GetTranslation("tutorialPlanet"));
                _generalText2D.PlayAnimation(new[] { "Bicik" });

                targetTime = Time.realtimeSinceStartup + 2.5f;
                while (targetTime - Time.realtimeSinceStartup > 0f)
                {
                    yield return null;
                }

                // On the first run the circle snaps straight onto the planet at scale 0.65.
                // Retries slide it there over 0.2 s and also release the camera lock.
                _tutorCircle.rotate = -40f;
                _tutorCircle.SetScaleLimit(0.1f, 1f);
                _tutorCircle.SetOuterCircleColor(Color.white, 0f, 0f);
                _tutorCircle.SetInnerCircleColor(new Color(1f, 1f, 1f, 0.5f), 0f, 0f);
                _tutorCircle.InnerCirclePercentage = 0.1f;
                _tutorCircle.OuterCirclePercentage = 1f;
                _tutorCircle.SnapTarget = _tutoPlanet.transform;
                _tutorCircle.SetScale(0.65f, 0f, 0f);
            }
            else
            {
                GalvoTix.CameraManager.zoomSpeed = 1f;
				GalvoTix.CameraManager.LockMode(false, 0.1f);
				_cancelRoutine = false;
				_tutorCircle.rotate = -40f;
				_tutorCircle.SetScaleLimit(0.1f, 1f);
                _tutorCircle.SetOuterCircleColor(Color.white, 0f, 0f);
                _tutorCircle.SetInnerCircleColor(new Color(1f, 1f, 1f, 0.5f), 0f, 0f);
                _tutorCircle.InnerCirclePercentage = 0.1f;
                _tutorCircle.OuterCirclePercentage = 1f;
                _tutorCircle.MoveToNewSnapTarget(_tutoPlanet.transform, 0.65f, 0.2f);
            }

            _activeText2D.Text.Hide(true);

            _generalText2D.PositionFromMainToGui = _tutoPlanet.transform.position;
            _generalText2D.transform.position = new Vector3(_generalText2D.transform.position.x, _generalText2D.transform.position.y - 1.7f, _generalText2D.transform.position.z);
            _generalText2D.Text.Hide(false);
            _generalText2D.SetColor(Color.white);
            _generalText2D.SetText(GalvoTix.Language.GetTranslation("tutorialCanTouch"));
            _generalText2D.PlayAnimation(new string[] { "Bicik" });
			
			TogglePlanetInteractivity(true);
			float heldTime = 0f;

			// Only the first touch counts. Time is added only while that finger moves or rests and
			// the planet reports IsHeld; a new touch, a release or a cancel sets it back to 0.
			// With _holdDelay at 0.2 and about 60 frames per second, roughly 12 held frames
			// release the planet.
			while (heldTime < _holdDelay)
            {
                if (Input.touches.Length > 0)
                {
                    var touch = Input.touches[0];

                    switch (touch.phase)
                    {
                        case TouchPhase.Moved:
                        case TouchPhase.Stationary:
                            if (_planetCache.IsHeld)
                            {
                                heldTime += Time.deltaTime;
                            }
                            break;
                        case TouchPhase.Began:
                        case TouchPhase.Ended:
                        case TouchPhase.Canceled:
                            heldTime = 0f;
                            break;
                    }
                }

                yield return new WaitForEndOfFrame();
            }
            // Unparenting and making the planet non-kinematic hand it back to physics, so the
            // comet can now fly around it.
            _tutoPlanet.rigidbody.isKinematic = false;
            _tutoPlanet.transform.parent = null;
            _generalText2D.PlayAnimation(new[] { "FadeOut" });

            _tutorCircle.rotate = 10f;
            _tutorCircle.MoveToNewSnapTarget(OuterComet.transformInstance, 1.75f, 0.5f);

            var startToDecreaseTime = -1f;
            var innerCircleProgress = 0f;

            // The trigger field is given a large resource seed and its object is switched inactive
            // and active again. Its ResourceLeft is then watched below to flash the circle, and
            // the seed is set back to the game default after the step.
            var triggerField = _tutoPlanet.GetComponentInChildren<TriggerField>();

            triggerField.resourceSeed = 99999;
            triggerField.gameObject.SetActive(false);
            triggerField.gameObject.SetActive(true);

            GalvoTix.GUI.InGameHud.ToggleGUI(false, true, false, true, false);

            _generalText2D.PositionFromMainToGui = OuterComet.transformInstance.position;
            _generalText2D.transform.position = new Vector3(_generalText2D.transform.position.x, _generalText2D.transform.position.y - 3f, _generalText2D.transform.position.z);
            _generalText2D.SetColor(Color.white);
            _generalText2D.PlayAnimation(new[] { "Bicik" });

            _generalText2D.SetText(GalvoTix.Language.GetTranslation("tutorialHold"));

            if (!isIntroductionCompleted)
            {
                GalvoTix.GUI.InGameHud.ToggleGUI(false, false, true, true, false);
                isIntroductionCompleted = true;
            }

            // Starts equal to the seed, so any later change in ResourceLeft flashes the outer
            // circle from 35% alpha back to white over 0.2 s.
            var _previousResource = 99999f;

            // The inner circle fills while the comet stays within 3.5 units of the planet.
            // Progress rises 0.3 per second, so it needs about 3.3 s of total time close by before
            // easing, and InnerCirclePercentage is that progress eased with sinusOut. Leaving the
            // range turns the hint yellow and, after a 0.35 s grace, drains progress at 0.15 per
            // second, never below 0.
            while (_tutorCircle.InnerCirclePercentage < 0.95f)
            {
                // Frames spent outside Playing, such as pauses, neither fill nor drain the circle.
                if (GalvoTix.instance.CurrentState != GalvoTix.States.Playing)
                {
                    yield return null;
                    continue;
                }

                if (triggerField.ResourceLeft != _previousResource)
                {
                    _previousResource = triggerField.ResourceLeft;
                    _tutorCircle.SetOuterCircleColor(new Color(1f, 1f, 1f, 0.35f), 0f, 0f);
                    _tutorCircle.SetOuterCircleColor(Color.white, 0.2f, 0f);
                }
                
                if (Vector3.Distance(_tutoPlanet.transform.position, OuterComet.transformInstance.position) < 3.5f)
                {
                    innerCircleProgress += Time.deltaTime * 0.3f;
                    if (innerCircleProgress > 1f)
                    {
                        innerCircleProgress = 1f;
                    }

                    _tutorCircle.InnerCirclePercentage = EZAnimation.sinusOut(innerCircleProgress, 0f, 1f, 1f);

                    // -1 marks "inside range". Coming back clears the grace timer and turns the
                    // hint white again.
                    if (startToDecreaseTime != -1f)
                    {
                        _generalText2D.SetColor(Color.white);

                        startToDecreaseTime = -1;
                    }
                }
                else if (startToDecreaseTime == -1f)
                {
                    startToDecreaseTime = Time.realtimeSinceStartup + 0.35f;
                    _generalText2D.SetColor(Color.yellow);
                    _generalText2D.PlayAnimation(new[] { "Bicik" });
                }
                else if (startToDecreaseTime - Time.realtimeSinceStartup <= 0)
                {
                    innerCircleProgress -= Time.deltaTime * 0.15f;
                    if (innerCircleProgress < 0f)
                    {
                        innerCircleProgress = 0f;
                    }
                    _tutorCircle.InnerCirclePercentage = EZAnimation.sinusOut(innerCircleProgress, 0f, 1f, 1f);
                }

                // If the planet is gone or off camera, the circle shrinks and RestartStep
                // schedules a restart. The loop keeps yielding until RestartCoroutineWithDelay
                // stops this coroutine by name.
                if (!_tutoPlanet.activeSelf || !_tutoPlanet.collider.IsVisibleFrom(GalvoTix.CameraManager.MainCamera))
                {
                    _tutorCircle.SetScale(0f, 1f, 0f);
					_generalText2D.PlayAnimation(new [] { "FadeOut" });
                    RestartStep();
                }

                yield return null;
            }

            // The trigger collider stops collecting while the success text and arrow pointing at
            // the top-right HUD are shown.
            triggerField.collider.enabled = false;
            _tutorCircle.InnerCirclePercentage = 1f;

            _generalText2D.PositionFromMainToGui = OuterComet.transformInstance.position;
            _generalText2D.transform.position = new Vector3(_generalText2D.transform.position.x, _generalText2D.transform.position.y - 3f, _generalText2D.transform.position.z);
            _generalText2D.SetColor(_tutorCircle.outsideDoneColor);
            _generalText2D.PlayAnimation(new[] { "Bicik" });

            _generalText2D.SetText(GalvoTix.Language.GetTranslation("tutorialWellDone"));
            ShowTextWithArrow(GalvoTix.Language.GetTranslation("tutorialStardust"), Screen.width * 0.83f, Screen.height * 0.88f, false);

            _tutorCircle.FullAnim();

            targetTime = Time.realtimeSinceStartup + 1.2f;
            while (targetTime - Time.realtimeSinceStartup > 0f)
            {
                yield return null;
            }

            // If the planet vanished during the 1.2 s celebration, the step restarts. Otherwise,
            // while the planet is still held, the throw hint is shown.
            if (!_tutoPlanet.activeSelf)
            {
                RestartStep();
            }
            else
            {
                yield return null;

                if (_tutoPlanet)
                {
                    _planetCache = _tutoPlanet.GetComponent<GenericPlanet>();
                    if (_planetCache.IsHeld)
                    {
                        _tutorCircle.ThrowAnim();
                        _generalText2D.PositionFromMainToGui = OuterComet.transformInstance.position;
                        _generalText2D.transform.position = new Vector3(_generalText2D.transform.position.x, _generalText2D.transform.position.y - 3f, _generalText2D.transform.position.z);
                        _generalText2D.SetColor(_tutorCircle.outsideThrowColor);
                        _generalText2D.PlayAnimation(new[] { "Bicik" });

                        _generalText2D.SetText(GalvoTix.Language.GetTranslation("tutorialThrowPlanet"));

                        yield return null;
                    }

                    yield return new WaitForEndOfFrame();

                    // && binds tighter than ||, so this waits while the planet exists, is active
                    // and is visible, and also for as long as the game is paused.
                    while (_tutoPlanet && _tutoPlanet.activeSelf && _tutoPlanet.collider.IsVisibleFrom(GalvoTix.CameraManager.MainCamera) || GalvoTix.Game.IsPaused)
                    {
                        yield return null;
                    }
                }
            }

            // Restores the normal resource seed and collider before the planet is left to the
            // regular game.
            triggerField.resourceSeed = GalvoTix.Game.genericResourceCount;
            triggerField.collider.enabled = true;

            _generalText2D.PlayAnimation(new[] { "FadeOut" });
            _tutorCircle.DoneAnim();
            targetTime = Time.realtimeSinceStartup + 4f;
            while (targetTime - Time.realtimeSinceStartup > 0f)
            {
                yield return null;
            }

            TutorialArrowContainer.Dismiss();
        }

        // Combo starts only from Playing. A step cut short by Dead is restarted from Dead instead.
        if (GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
        {
            StartCoroutine(Steps.Combo.ToString());
        }
    }

    /// <summary>
    /// Second step. With direct spawn following and planet gravity capped at 0.4, it feeds the
    /// player planets until the combo factor reaches 5. It fills the circle while the comet stays
    /// near the current planet and flashes on combo gains and losses. Lost planets are replaced, at
    /// most two are tracked at once, and on success the step plays the combo HUD animation, marks
    /// the tutorial complete, saves settings, cleans up and resumes spawning.
    /// </summary>
    private IEnumerator Combo()
    {
        GalvoTix.Spawn.SetFollowMode(SpawnManager.FollowMode.Direct);
        GalvoTix.Game.planetMaximumGravity = 0.4f;
        GalvoTix.CameraManager.zoomSpeed = 1f;
        GalvoTix.CameraManager.LockMode(false, 0.1f);

        while (OuterComet.rigidBodyInstance.isKinematic)
        {
            yield return null;
        }
        
        if (SwitchStep(Steps.Combo))
        {
			while (GalvoTix.instance.CurrentState != GalvoTix.States.Playing)
            {
                yield return null;
            }

            var targetTime = Time.realtimeSinceStartup + 1f;
            while (targetTime - Time.realtimeSinceStartup > 0f)
            {
                yield return null;
            }

            // The first Combo planet is placed 3 units along the spawn manager's negative right
            // axis and tracked in _tutorialPlanetTransforms.
            _tutoPlanet = GalvoTix.Pool.GetObjectForName(GalvoTix.Level.CurrentLevel.GenericPlanet + Random.Range(0, 3), false, _spawnManager.position + (-_spawnManager.right * 3f), Quaternion.identity, null);
            _tutorialPlanetTransforms.Add(_tutoPlanet.transform);
            var isFirstPlanet = false;

            // After a death, SwitchStep has set _previousStep to Dead. The slow introduction is
            // then skipped, and the planet is neither held back nor carried.
            if (_previousStep != Steps.Dead)
            {
                TogglePlanetInteractivity(false);
                // Waits until the planet is on camera and its squared distance to the comet is
                // within the planet's AutoPoolByDistance distance value, then waits another 0.8 s
                // before making it interactive.
                while (!_tutoPlanet.collider.IsVisibleFrom(GalvoTix.CameraManager.MainCamera) || (OuterComet.transformInstance.position - _tutoPlanet.transform.position).sqrMagnitude > _tutoPlanet.GetComponent<AutoPoolByDistance>().distance)
                {
                    yield return null;
                }

                targetTime = Time.realtimeSinceStartup + 0.8f;
                while (targetTime - Time.realtimeSinceStartup > 0f)
                {
                    yield return null;
                }

                TogglePlanetInteractivity(true);
                GalvoTix.GUI.InGameHud.ToggleGUI(true, false, false, true, false);
                isFirstPlanet = true;
            }

            // The Dead coroutine may have switched the step during the waits above; the circle is
            // retargeted only if it has not.
            if (_currentStep != Steps.Dead)
            {
                // The planet stays suspended until the player has held it; the hold loop below
                // releases it.
                _tutoPlanet.GetComponent<AutoPoolBase>().Suspend(true);
                _tutorCircle.StopAllAnims();
                _tutorCircle.rotate = -40f;
                _tutorCircle.SetScaleLimit(0.2f, 1f);
                _tutorCircle.SetOuterCircleColor(Color.white, 0f, 0f);
                _tutorCircle.SetInnerCircleColor(new Color(1f, 1f, 1f, 0.5f), 0f, 0f);
                _tutorCircle.InnerCirclePercentage = 0f;
                _tutorCircle.OuterCirclePercentage = 1f;
                _tutorCircle.MoveToNewSnapTarget(_tutoPlanet.transform, 0.65f, 0.5f);

                _planetCache = _tutoPlanet.GetComponent<GenericPlanet>();
            }

            var nextSpawnTime = -1f;
            var lastPlanetSpawned = Time.realtimeSinceStartup;

            var startToDecreaseTime = -1f;
            var innerCircleProgress = 0f;
            // Number of combo factors the player must reach to finish the tutorial.
            var comboTarget = 5;
            var previousCombo = GalvoTix.Combo.Factor;
            var isPlanetTouched = false;

            while (GalvoTix.Combo.Factor < comboTarget)
            {
                // The first planet is carried by the comet like in Drag and released to physics
                // after _holdDelay seconds of holding.
                if (isFirstPlanet && !_tutoPlanet.rigidbody.isKinematic)
                {
                    _tutoPlanet.rigidbody.isKinematic = true;
                    _tutoPlanet.transform.parent = OuterComet.transformInstance;

                    _planetCache = _tutoPlanet.GetComponent<GenericPlanet>();
                    
                    _generalText2D.PositionFromMainToGui = _tutoPlanet.transform.position;
                    _generalText2D.transform.position = new Vector3(_generalText2D.transform.position.x, _generalText2D.transform.position.y + 1.2f, _generalText2D.transform.position.z);

                    var heldTime = 0f;

                    while (heldTime < _holdDelay)
                    {
                        if (Input.touches.Length > 0)
                        {
                            var touch = Input.touches[0];

                            switch (touch.phase)
                            {
                                case TouchPhase.Moved:
                                case TouchPhase.Stationary:
                                    if (_planetCache.IsHeld)
                                    {
                                        heldTime += Time.deltaTime;
                                    }
                                    break;
                                case TouchPhase.Began:
                                case TouchPhase.Ended:
                                case TouchPhase.Canceled:
                                    heldTime = 0f;
                                    break;
                            }
                        }

                        yield return new WaitForEndOfFrame();
                    }

                    _tutoPlanet.GetComponent<AutoPoolBase>().Suspend(false);
                    _tutoPlanet.rigidbody.isKinematic = false;
                }

                // Per-planet loop. It runs until the circle is full or the planet object is
                // destroyed.
                while (_tutorCircle.InnerCirclePercentage < 1f && _tutoPlanet)
                {
                    // While the Dead step is active, the loop only waits.
                    if (_currentStep == Steps.Dead)
                    {
                        yield return null;
                        continue;
                    }

                    // A higher factor shows an orange "Nx combo" label above the planet and
                    // flashes the circle orange. A lower factor shows red "combo lost" text near
                    // the comet and flashes red.
                    if (GalvoTix.Combo.Factor > previousCombo)
                    {
                        _generalText2D.PlayAnimation(new[] { "Reset" });
                        _generalText2D.PositionFromMainToGui = _tutoPlanet.transform.position;
                        _generalText2D.transform.position = new Vector3(_generalText2D.transform.position.x, _generalText2D.transform.position.y + 2.5f, _generalText2D.transform.position.z);
                        _generalText2D.SetColor(new Color(1, 0.4f, 0));
                        _generalText2D.PlayAnimation(new[] { "TranslateY" });

                        _generalText2D.SetText(GalvoTix.Combo.Factor + "x combo");

                        previousCombo = GalvoTix.Combo.Factor;
                        _tutorCircle.InnerCirclePercentage = 1f;
                        _tutorCircle.SetOuterCircleColor(new Color(1f, 0.4f, 0f), 0f, 0f);
                        _tutorCircle.SetOuterCircleColor(Color.white, 0.5f, 0.5f);
                        _tutorCircle.SetInnerCircleColor(new Color(1f, 0.4f, 0f), 0f, 0f);
                        _tutorCircle.SetInnerCircleColor(new Color(1f, 1f, 1f, 0.5f), 0.5f, 0.5f);
                    }
                    else if (GalvoTix.Combo.Factor < previousCombo)
                    {
                        previousCombo = GalvoTix.Combo.Factor;
                        _tutorCircle.BicikAnim();
                        _tutorCircle.SetOuterCircleColor(Color.red, 0f, 0f);
                        _tutorCircle.SetOuterCircleColor(Color.white, 0.5f, 0.5f);
                        _tutorCircle.SetInnerCircleColor(Color.red, 0f, 0f);
                        _tutorCircle.SetInnerCircleColor(new Color(1f, 1f, 1f, 0.5f), 0.5f, 0.5f);

                        _generalText2D.PlayAnimation(new[] { "Reset" });
                        _generalText2D.PositionFromMainToGui = OuterComet.transformInstance.position;
                        _generalText2D.transform.position = new Vector3(_generalText2D.transform.position.x, _generalText2D.transform.position.y - 1.5f, _generalText2D.transform.position.z);
                        _generalText2D.SetColor(Color.red);
                        _generalText2D.PlayAnimation(new[] { "Bicik", "FadeOut" });
                        _generalText2D.SetText("combo lost");
                    }

                    // An inactive (consumed) planet plays the dead animation, waits 1.5 s, resets
                    // the circle and sets nextSpawnTime to 0. A planet that is only off camera,
                    // and is not the first one, gets a respawn 2.5 s later. The spawn check passes
                    // at once for both 0 and -1, so only the off-camera case waits.
                    if (!_tutoPlanet.collider.IsVisibleFrom(GalvoTix.CameraManager.MainCamera) || !_tutoPlanet.activeSelf)
                    {
                        if (!_tutoPlanet.activeSelf)
                        {
                            _tutorCircle.DeadAnim();
                            targetTime = Time.realtimeSinceStartup + 1.5f;
                            while (targetTime - Time.realtimeSinceStartup > 0f)
                            {
                                yield return null;
                            }
                            _tutorCircle.SetOuterCircleColor(Color.white, 0f, 0f);
                            _tutorCircle.SetInnerCircleColor(new Color(1f, 1f, 1f, 0.5f), 0f, 0f);
                            _tutorCircle.InnerCirclePercentage = 0f;
                            _tutorCircle.OuterCirclePercentage = 1f;
                            nextSpawnTime = 0f;
                        }
                        else if (nextSpawnTime == -1f && !isFirstPlanet)
                        {
                            nextSpawnTime = Time.realtimeSinceStartup + 2.5f;
                        }
                        break;
                    }

                    // Grabbing the circled planet grows the circle to 1.65; letting go after a
                    // recent hold shrinks it back to 0.65.
                    if (!isPlanetTouched && _planetCache.IsHeld && _tutorCircle.SnapTarget == _tutoPlanet.transform)
                    {
                        isPlanetTouched = true;
                        _tutorCircle.SetScale(1.65f, 1f, 0.05f);
                    }
                    else if (isPlanetTouched && !_planetCache.IsHeld && _planetCache.IsHeldRecently && _tutorCircle.SnapTarget == _tutoPlanet.transform)
                    {
                        isPlanetTouched = false;
                        _tutorCircle.SetScale(0.65f, 1f, 0.05f);
                    }

                    // Progress rises 1 per second while the comet is within 3.5 units. Past 1 it
                    // plays the full animation, waits 0.5 s and clamps. Leaving the range drains
                    // it like in Drag, after 0.35 s and at 0.15 per second.
                    if (Vector3.Distance(_tutoPlanet.transform.position, OuterComet.transformInstance.position) < 3.5f)
                    {
                        innerCircleProgress += Time.deltaTime;
                        if (innerCircleProgress > 1f)
                        {
                            _tutorCircle.FullAnim();

                            targetTime = Time.realtimeSinceStartup + 0.5f;
                            while (targetTime - Time.realtimeSinceStartup > 0f)
                            {
                                yield return null;
                            }

                            innerCircleProgress = 1f;

                            if (GalvoTix.Combo.Factor >= comboTarget)
                            {
                                break;
                            }
                        }

                        _tutorCircle.InnerCirclePercentage = EZAnimation.sinusOut(innerCircleProgress, 0f, 1f, 1f);
                        startToDecreaseTime = -1f;
                    }
                    else if (startToDecreaseTime == -1f)
                    {
                        startToDecreaseTime = Time.realtimeSinceStartup + 0.35f;
                    }
                    else if (startToDecreaseTime - Time.realtimeSinceStartup <= 0)
                    {
                        innerCircleProgress -= Time.deltaTime * 0.15f;
                        if (innerCircleProgress < 0f)
                        {
                            innerCircleProgress = 0f;
                        }
                        _tutorCircle.InnerCirclePercentage = EZAnimation.sinusOut(innerCircleProgress, 0f, 1f, 1f);
                    }

                    yield return null;
                }

                yield return new WaitForEndOfFrame();

                if (GalvoTix.Combo.Factor >= comboTarget)
                {
                    break;
                }
                
                // Inactive entries are dropped without recycling. Active ones that are off camera
                // are recycled, except the newest planet during its first 2 seconds, since it
                // spawns at the spawn point and may not be visible yet. For example, with [A, B]
                // where B spawned 1 s ago, an off-camera A is recycled and B is kept. i-- revisits
                // the index shifted by RemoveAt.
                for (var i = 0; i < _tutorialPlanetTransforms.Count; i++)
                {
                    if (_tutorialPlanetTransforms[i].gameObject.activeSelf)
                    {
                        if (i < _tutorialPlanetTransforms.Count - 1 || (i == _tutorialPlanetTransforms.Count - 1 && Time.realtimeSinceStartup - lastPlanetSpawned > 2f))
                        {
                            if (!_tutorialPlanetTransforms[i].collider.IsVisibleFrom(GalvoTix.CameraManager.MainCamera))
                            {
                                GalvoTix.Pool.Recycle(_tutorialPlanetTransforms[i].gameObject);
                                _tutorialPlanetTransforms.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                    else
                    {
                        _tutorialPlanetTransforms.RemoveAt(i);
                        i--;
                    }
                }

                // A new planet is spawned only with fewer than two tracked, the target not yet
                // reached, the respawn time passed and no death in progress.
                if (_tutorialPlanetTransforms.Count < 2 && GalvoTix.Combo.Factor < comboTarget && nextSpawnTime - Time.realtimeSinceStartup < 0f && CurrentStep != Steps.Dead)
                {
                    isFirstPlanet = false;
                    isPlanetTouched = false;
                    nextSpawnTime = -1;
                    lastPlanetSpawned = Time.realtimeSinceStartup;
                    // Later planets appear exactly at the spawn manager's position. The circle
                    // moves onto them and progress restarts from 0.
                    _tutoPlanet = GalvoTix.Pool.GetObjectForName(GalvoTix.Level.CurrentLevel.GenericPlanet + Random.Range(0, 3), false, _spawnManager.position, Quaternion.identity, null);
                    _tutorialPlanetTransforms.Add(_tutoPlanet.transform);

                    _planetCache = _tutoPlanet.GetComponent<GenericPlanet>();
                    _tutorCircle.SetOuterCircleColor(Color.white, 0f, 0f);
                    _tutorCircle.SetInnerCircleColor(new Color(1f, 1f, 1f, 0.5f), 0f, 0f);
                    _tutorCircle.MoveToNewSnapTarget(_tutoPlanet.transform, 0.65f, 0.5f);
                    _tutorCircle.BicikAnim();
                    innerCircleProgress = 0;
                }
                yield return null;
                
                // Each outer pass empties the circle one frame after any respawn.
                _tutorCircle.InnerCirclePercentage = 0f;

                yield return null;
            }

            targetTime = Time.realtimeSinceStartup + 1f;
            while (targetTime - Time.realtimeSinceStartup > 0f)
            {
                yield return null;
            }

            _tutorCircle.DoneAnim();
            targetTime = Time.realtimeSinceStartup + 2f;
            while (targetTime - Time.realtimeSinceStartup > 0f)
            {
                yield return null;
            }

            // On completion the step recycles the planets, shows the combo-level text and moves
            // the HUD combo text beside it.
            DestroyAllPlanets(false);
            _planetCache = null;

            _text = GalvoTix.Language.GetTranslation("tutorialComboLevel");
            StartCoroutine(ShowText());
            
            if (!_comboText)
            {
                _comboText = GalvoTix.GUI.InGameHud.transform.FindChild("Top Left Panel/Combo Text Container").GetComponent<Text2D>();
                // The Enter target is computed once, in the combo text's local space, 0.65 left
                // and 1 below the active tutorial text.
                _comboText.GetAnimationByName("Enter").animParams[0].vec2 = _comboText.transform.InverseTransformPoint(new Vector3(_activeText2D.transform.position.x - 0.65f, _activeText2D.transform.position.y - 1f, _activeText2D.transform.position.z));
            }

            // Combo GUI updates are switched off while the HUD text plays Enter and Leave, and
            // switched back on after HideText.
            GalvoTix.Combo.UpdateGui = false;
            _comboText.PlayAnimation(new[] { "Enter" });

            yield return null;
            // Unlike the real-time waits elsewhere, WaitForSeconds follows Time.timeScale.
            yield return new WaitForSeconds(3f);

            _comboText.PlayAnimation(new[] { "Leave" });
            yield return StartCoroutine(HideText());
            GalvoTix.Combo.UpdateGui = true;
            yield return null;

            // The setter reports Combo to Completed before the completion flag is persisted with
            // the settings save.
            CurrentStep = Steps.Completed;
            isTutorialCompleted = true;

            GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Settings, null);

            Cleanup();
            GalvoTix.Spawn.ResumeSpawn();
        }
    }

    /// <summary>
    /// Places the arrow panel at a screen position through the UI camera, at depth 5, and shows
    /// text beside it. pointLeft mirrors the arrow through the sign of its x scale and of its first
    /// transition's first animation vector, and anchors the text upper-left at (0.2, -0.2) instead
    /// of upper-right at (-0.2, -0.2). Mathf.Abs makes repeated calls give the same result.
    /// </summary>
    private void ShowTextWithArrow(string text, float x, float y, bool pointLeft = false)
    {
        // The container is switched active while its children are edited, then put back in its
        // original state before BringIn shows it.
        var isContainerActive = TutorialArrowContainer.gameObject.activeSelf;

        if (!isContainerActive)
        {
            TutorialArrowContainer.gameObject.SetActive(true);
        }

        Vector3 scale;
        if (pointLeft)
        {
            scale = TutorialArrow.transform.localScale;
            TutorialArrow.transform.localScale = new Vector3(-Mathf.Abs(scale.x), scale.y, scale.z);

            TutorialArrowContainer.GetComponentInChildren<SpriteText>().SetAnchor(SpriteText.Anchor_Pos.Upper_Left);

            TutorialArrowContainer.GetComponentInChildren<SpriteText>().SetAlignment(SpriteText.Alignment_Type.Left);
            TutorialArrowContainer.GetComponentInChildren<SpriteText>().transform.localPosition = new Vector3(0.2f, -0.2f, 0);

            scale = TutorialArrow.Transitions[0].list[0].animParams[0].vec;
            TutorialArrow.Transitions[0].list[0].animParams[0].vec = new Vector3(-Mathf.Abs(scale.x), scale.y, scale.z);
        }
        else
        {
            scale = TutorialArrow.transform.localScale;
            TutorialArrow.transform.localScale = new Vector3(Mathf.Abs(scale.x), scale.y, scale.z);

            TutorialArrowContainer.GetComponentInChildren<SpriteText>().SetAnchor(SpriteText.Anchor_Pos.Upper_Right);
            TutorialArrowContainer.GetComponentInChildren<SpriteText>().SetAlignment(SpriteText.Alignment_Type.Right);
            TutorialArrowContainer.GetComponentInChildren<SpriteText>().transform.localPosition = new Vector3(-0.2f, -0.2f, 0);

            scale = TutorialArrow.Transitions[0].list[0].animParams[0].vec;
            TutorialArrow.Transitions[0].list[0].animParams[0].vec = new Vector3(Mathf.Abs(scale.x), scale.y, scale.z);
        }
        TutorialArrowContainer.gameObject.SetActive(isContainerActive);
        
        TutorialArrowContainer.transform.position = GalvoTix.CameraManager.UiCamera.ScreenToWorldPoint(new Vector3(x, y, 5));

        TutorialArrowContainer.BringIn();
        TutorialArrowContainer.GetComponentInChildren<SpriteText>().Text = text;

        TutorialArrow.SetToggleState("Loop");
    }

    /// <summary>
    /// Death sequence for the initial tutorial. Setting CurrentStep to Dead stores the interrupted
    /// step in _previousStep. After the death animation and text, it destructs the planets, stops
    /// that step and the text routines, waits out the Ouroburos state plus 2.5 real seconds, parks
    /// the circle, re-enables the Ouroburos perk and restarts the stored step.
    /// </summary>
    private IEnumerator Dead()
    {
        CurrentStep = Steps.Dead;

        // Waits while the game is paused before showing the death feedback.
        while (GalvoTix.Game.IsPaused)
        {
            yield return null;
        }

        // The circle and death text only appear if the tutor circle exists, that is, after Init.
        if (_tutorCircle)
        {
            _tutorCircle.StopAllAnims();
            _tutorCircle.SnapTarget = OuterComet.transformInstance;
            _tutorCircle.transform.position = OuterComet.transformInstance.position;
            _tutorCircle.SetScale(1.5f, 0f, 0f);
            _tutorCircle.DeadAnim();

            _generalText2D.PositionFromMainToGui = OuterComet.transformInstance.position;
            _generalText2D.transform.position = new Vector3(_generalText2D.transform.position.x, _generalText2D.transform.position.y + 2.7f, _generalText2D.transform.position.z);
            _generalText2D.SetColor(_tutorCircle.outsideDeadColor);
            _generalText2D.PlayAnimation(new[] { "Bicik", "FadeOut" });

            _generalText2D.SetText(GalvoTix.Language.GetTranslation("tutorialDead"));
            yield return StartCoroutine(WaitForSecondsRealTime(0.5f));
        }

        PoolIndicator();
        // True destructs the planets instead of quietly recycling them.
        DestroyAllPlanets(true);

        if (_restartSectionOnDeath)
        {
			// StopCoroutine with a string stops only coroutines started with that same string,
			// which is how the step coroutines are started.
			StopCoroutine(_previousStep.ToString());
			StopCoroutine("ChangeTextWithDoubleAnim");
			StopCoroutine("ChangeText");
			StopCoroutine("ShowText");
			StopCoroutine("HideText");
        }

		GalvoTix.Game.ForceExitSlowMotion();

        while (GalvoTix.instance.CurrentState == GalvoTix.States.Ouroburos)
        {
            yield return null;
        }

		yield return StartCoroutine(WaitForSecondsRealTime(2.5f));

        // The circle is unsnapped and moved far out of view at (500, 500, 500) until the restarted
        // step retargets it.
        _tutorCircle.SnapTarget = null;
        _tutorCircle.transform.position = new Vector3(500f, 500f, 500f);
		
		GalvoTix.Perk.Ouroburos.IsEnabled = true;

		if (_restartSectionOnDeath)
        {
			// The restarted step calls SwitchStep, which sets _previousStep to Dead. Drag then
			// takes its retry path, and Combo skips its first-planet introduction.
			StartCoroutine(_previousStep.ToString());
        }
	}

	/// <summary>
	/// Started each time the resource bar fills. If a hint may show and the perk can activate, it
	/// points at the top-right HUD, shows the DoubleTap gesture at the screen centre and enters
	/// slow motion. It then waits up to 7 real seconds for the perk to activate. Completion is
	/// recorded only on activation, but the bar handler is removed either way, so the hint is
	/// offered at most once per run.
	/// </summary>
	private IEnumerator Invulnurability()
    {
        if (CanShowNewTutorialObject() && GalvoTix.Perk.Invulnurability.CanActivate())
        {
            CurrentInGameTutorial = InGameTutorialType.Invulnurability;
            ShowTextWithArrow(GalvoTix.Language.GetTranslation("tutorialInvulnurable"), Screen.width * 0.83f, Screen.height * 0.88f, false);

            _hand = Instantiate(Resources.Load("Prefabs/Tutorial/DoubleTap", typeof (GameObject))) as GameObject;
            _hand.transform.position = GalvoTix.CameraManager.UiCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, GalvoTix.CameraManager.MainCamera.nearClipPlane));
            // The gesture is moved to z 10 after the UI-camera conversion.
            _hand.transform.position = new Vector3(_hand.transform.position.x, _hand.transform.position.y, 10);
            
            _minTimeScale = GalvoTix.Game.SlowMotionMode(-1f, 0.25f, 0.5f, 0.1f);
			var _startTime = Time.realtimeSinceStartup;
			while (!GalvoTix.Perk.Invulnurability.IsActive && Time.realtimeSinceStartup - _startTime < 7f)
            {
                yield return null;
            }

            TutorialArrowContainer.Dismiss();

            if (GalvoTix.Perk.Invulnurability.IsActive)
            {
                isInvunurabilityCompleted = true;
            }

			GalvoTix.Game.ForceExitSlowMotion();
            GalvoTix.GUI.InGameHud.ResourceBar.OnBarFilled -= ResourceBar_OnBarFilled;
			UnloadTutorialTexture();
			CurrentInGameTutorial = InGameTutorialType.None;
        }
    }

	/// <summary>
	/// Started by OnLevelChanged. After a 1 s pause it shows the TripleTouch gesture in slow motion
	/// and waits up to 15 real seconds. It stops early if the perk activates or the combo factor
	/// falls to 1. Only activation marks completion and removes the level handler; otherwise the
	/// hint can trigger again on a later level change.
	/// </summary>
	private IEnumerator NoHurry()
    {
		if (CanShowNewTutorialObject() && GalvoTix.Perk.NoHurry.CanActivate())
        {
            CurrentInGameTutorial = InGameTutorialType.NoHurry;
			yield return StartCoroutine(WaitForSecondsRealTime(1f));
            _hand = Instantiate(Resources.Load("Prefabs/Tutorial/TripleTouch", typeof (GameObject))) as GameObject;
            _hand.transform.position = GalvoTix.CameraManager.UiCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, GalvoTix.CameraManager.MainCamera.nearClipPlane));
            _hand.transform.position = new Vector3(_hand.transform.position.x, _hand.transform.position.y, 10);

            _minTimeScale = GalvoTix.Game.SlowMotionMode(-1f, 0.25f, 0.75f, 0.1f);
			var _targetTime = Time.realtimeSinceStartup + 15f;
			while (!GalvoTix.Perk.NoHurry.IsActive && GalvoTix.Combo.Factor > 1 && _targetTime - Time.realtimeSinceStartup > 0f)
            {
                yield return null;
            }

            UnloadTutorialTexture();

            if (GalvoTix.Perk.NoHurry.IsActive)
            {
                isNoHurryCompleted = true;
                ShowTextWithArrow(GalvoTix.Language.GetTranslation("tutorialNoHurry"), Screen.width * 0.17f, Screen.height * 0.89f, true);
                GalvoTix.Level.OnLevelChanged -= OnLevelChanged;
                TutorialArrowContainer.Dismiss();
            }

            GalvoTix.Game.ForceExitSlowMotion();
			CurrentInGameTutorial = InGameTutorialType.None;
        }
    }

    /// <summary>
    /// Polls every 0.5 real seconds, while a hint may show and the perk can activate, for at least
    /// three colliders tagged TouchArea or AsteroidArea inside the perk radius around the comet. It
    /// then shows the DoubleTouch gesture in slow motion for up to 7 s, while OnShockWaveActivated
    /// sets the completion flag. The polling loop ends only through that break or through
    /// StopAllCoroutines.
    /// </summary>
    private IEnumerator ShockWave()
    {
        const int layerMask = 1049088;
        var activeObjectCount = 0;

        while (true)
        {
            yield return StartCoroutine(WaitForSecondsRealTime(0.5f));
            if (GalvoTix.Perk.MosesOfTheUniverse.CanActivate() && CanShowNewTutorialObject())
            {
                var checkResult = Physics.OverlapSphere(OuterComet.transformInstance.position, GalvoTix.Perk.MosesOfTheUniverse.Radius, layerMask);
                activeObjectCount = 0;
                for (var i = 0; i < checkResult.Length; i++)
                {
                    var hitTransform = checkResult[i].transform;
                    // continue skips colliders with other tags; the case break only leaves the
                    // switch, so matching tags are counted.
                    switch (hitTransform.tag)
                    {
                        case "TouchArea":
                            break;
                        case "AsteroidArea":
                            break;
                        default:
                            continue;
                    }

                    activeObjectCount++;
                }
                
                if (activeObjectCount >= 3)
                {
                    break;
                }
            }
        }

        // Conditions are checked again after polling; if they no longer hold, the routine ends
        // without showing anything.
        if (CanShowNewTutorialObject() && GalvoTix.Perk.MosesOfTheUniverse.CanActivate())
        {
            CurrentInGameTutorial = InGameTutorialType.ShockWave;
            _hand = Instantiate(Resources.Load("Prefabs/Tutorial/DoubleTouch", typeof (GameObject))) as GameObject;
            _hand.transform.position = GalvoTix.CameraManager.UiCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, GalvoTix.CameraManager.MainCamera.nearClipPlane));
            _hand.transform.position = new Vector3(_hand.transform.position.x, _hand.transform.position.y, 10);

            GalvoTix.Game.SlowMotionMode(-1, 0.25f, 0f, 0.1f);
            var _startTime = Time.realtimeSinceStartup;
            while (!isShockWaveCompleted && Time.realtimeSinceStartup - _startTime < 7f)
            {
                yield return null;
            }

            UnloadTutorialTexture();

            if (isShockWaveCompleted)
            {
                isShockWaveCompleted = true;
            }

			GalvoTix.Game.ForceExitSlowMotion();
			CurrentInGameTutorial = InGameTutorialType.None;
        }
    }

    /// <summary>
    /// Plays the outro of the current text, then shows _text with the given delay rule.
    /// </summary>
    private IEnumerator ChangeText(float delay = 0)
    {
        yield return StartCoroutine(HideText());
        yield return StartCoroutine(ShowText(delay));
    }
    
    /// <summary>
    /// Cross-fades to _text: the visible object plays the outro while the other enters with the new
    /// text, then the two references swap. A delay of 0 means automatic, 0.24 s per space-separated
    /// word plus readingTime, so three words with the default give 1.47 s. A delay of -1 means
    /// none, and any other value is used as given. After the wait the old text, now in
    /// _secondaryText2D, is hidden and reset.
    /// </summary>
    private IEnumerator ChangeTextWithDoubleAnim(float delay = 0, float readingTime = 0.75f)
    {
        while (GalvoTix.instance.CurrentState != GalvoTix.States.Playing)
        {
            yield return null;
        }

        if (readingTime < 0)
        {
            readingTime = 0;
        }

        if (delay == 0)
        {
            delay = _text.Split(' ').Length*0.24f + readingTime;
        }
        else if (delay == -1)
        {
            delay = 0f;
        }

        _secondaryText2D.SetText(_text);
        _activeText2D.PlayAnimation(new [] { _textOutroAnim });
        _secondaryText2D.PlayAnimation(new [] { _textEntryAnim });
        _activeText2D.Text.Hide(false);
		_secondaryText2D.Text.Hide(false);
		var _swap = _activeText2D;
		_activeText2D = _secondaryText2D;
		_secondaryText2D = _swap;

        // Waits for the entry animation, and for any time outside Playing, unless _cancelRoutine
        // is set.
        while ((_activeText2D.IsPlaying || (GalvoTix.instance.CurrentState != GalvoTix.States.Playing)) && !_cancelRoutine)
        {
            yield return null;
        }

        yield return StartCoroutine(WaitForSecondsRealTime(delay, true));

        _secondaryText2D.Text.Hide(true);
        _secondaryText2D.PlayAnimation(new[] { "Reset" });
        yield return null;
    }

	/// <summary>
	/// Shows _text on the active object with the entry animation, then holds it for the delay,
	/// using the same 0, -1 and explicit rule as ChangeTextWithDoubleAnim.
	/// </summary>
	private IEnumerator ShowText(float delay = 0, float readingTime = 0.75f)
    {
	    while (GalvoTix.instance.CurrentState != GalvoTix.States.Playing)
        {
            yield return null;
        }

        if (readingTime < 0)
        {
            readingTime = 0;
        }

	    if (delay == 0)
	    {
		    delay = _text.Split(' ').Length*0.24f + readingTime;
	    }
	    else if (delay == -1)
	    {
		    delay = 0f;
	    }

	    _activeText2D.SetText(_text);
	    _activeText2D.PlayAnimation(new[] { _textEntryAnim });
	    _activeText2D.Text.Hide(false);

	    while ((_activeText2D.IsPlaying || (GalvoTix.instance.CurrentState != GalvoTix.States.Playing)) && !_cancelRoutine)
        {
            yield return null;
        }

        yield return StartCoroutine(WaitForSecondsRealTime(delay, true));
    }

	/// <summary>
	/// Plays the outro animation unless its name is empty, waits for it, then resets font size and
	/// animation and hides the text.
	/// </summary>
	private IEnumerator HideText()
    {
        while (GalvoTix.instance.CurrentState != GalvoTix.States.Playing)
        {
            yield return null;
        }

		if (!string.IsNullOrEmpty(_textOutroAnim))
        {
			_activeText2D.PlayAnimation(new[] { _textOutroAnim });
			while ((_activeText2D.IsPlaying || GalvoTix.instance.CurrentState != GalvoTix.States.Playing) && !_cancelRoutine)
            {
                yield return null;
            }
		}

        _activeText2D.ResetFontSize();
		_activeText2D.PlayAnimation(new[] { "Reset" });
        _activeText2D.Text.Hide(true);
    }
    
    /// <summary>
    /// Schedules one restart of the current step. The guard ignores further calls until it
    /// completes. The indicator and planets are recycled at once and slow motion ends.
    /// </summary>
    private void RestartStep()
    {
        if (!_isRestarting)
        {
            PoolIndicator();

            Debug.Log("Restarting");

            _isRestarting = true;

            GalvoTix.Game.ForceExitSlowMotion();
            DestroyAllPlanets(false);
            StartCoroutine("RestartCoroutineWithDelay");
        }
    }

    /// <summary>
    /// StartCoroutine runs this up to its first yield straight away, so the step coroutine that
    /// called RestartStep is stopped before it resumes. The circle then drains for 1 real second
    /// and the same step starts again. Because _currentStep is unchanged, SwitchStep then records
    /// it as _previousStep, which sends Drag down its retry path.
    /// </summary>
    private IEnumerator RestartCoroutineWithDelay()
    {
		StopCoroutine(_currentStep.ToString());

		var targetTime = Time.realtimeSinceStartup + 1f;
		var innerCircleProgress = _tutorCircle.InnerCirclePercentage;
		while (targetTime - Time.realtimeSinceStartup > 0f)
		{
			_tutorCircle.InnerCirclePercentage -= Time.deltaTime;
			yield return null;
		}

		StartCoroutine(_currentStep.ToString());
		_isRestarting = false;
    }

    /// <summary>
    /// Releases every tracked planet and then _tutoPlanet, using Destruct or the pool, and leaves
    /// the list empty and _tutoPlanet null.
    /// </summary>
    private void DestroyAllPlanets(bool destruct)
    {
        for (var a = 0; a < _tutorialPlanetTransforms.Count; a++)
        {
            DestroyPlanet(_tutorialPlanetTransforms[a].gameObject, destruct);
        }

        _tutorialPlanetTransforms.Clear();

        if (_tutoPlanet)
        {
            DestroyPlanet(_tutoPlanet, destruct);
        }
        
        _tutoPlanet = null;
    }

    /// <summary>
    /// Undoes the tutorial changes before the planet leaves. It restores the colliders, gravity
    /// pull factor 202.8, the normal resource seed, suspension and non-kinematic physics, then
    /// destructs or recycles the planet. An inactive planet is switched on for this so its child
    /// components can be reached, and switched off again afterwards if it still exists.
    /// </summary>
    private void DestroyPlanet(GameObject planet, bool destruct)
    {
        if (planet)
        {
            var isPlanetActive = planet.activeSelf;

            if (!planet.activeSelf)
            {
                planet.SetActive(true);
            }

            planet.GetComponentInChildren<TouchArea>().collider.enabled = true;
            planet.GetComponentInChildren<PlanetGravity>().PullStrenghtFactor = 202.8f;
            planet.GetComponentInChildren<PlanetGravity>().collider.enabled = true;
            planet.GetComponentInChildren<TriggerField>().resourceSeed = GalvoTix.Game.genericResourceCount;
            planet.GetComponentInChildren<TriggerField>().collider.enabled = true;
            _tutoPlanet.GetComponent<AutoPoolBase>().Suspend(false);
            planet.rigidbody.isKinematic = false;

            if (destruct)
            {
                planet.GetComponent<Planet>().Destruct();
            }
            else
            {
                GalvoTix.Pool.Recycle(planet);
            }

            if (!isPlanetActive && planet)
            {
                planet.SetActive(isPlanetActive);
            }
        }
    }

    /// <summary>
    /// Releases only _tutoPlanet and clears the reference.
    /// </summary>
    private void DestroyActivePlanet(bool destruct)
    {
        DestroyPlanet(_tutoPlanet, destruct);
        _tutoPlanet = null;
    }

    /// <summary>
    /// Moves to a step unless the game is in Ouroburos, where it returns false and changes nothing.
    /// With resetVelocity, the comet keeps its speed but is pointed along its CurrentDirection, and
    /// its spin stops. For example, velocity (3,4,0) with direction (1,0,0) becomes (5,0,0).
    /// </summary>
    private bool SwitchStep(Steps nextStep, bool resetVelocity = true)
    {
        if (GalvoTix.instance.CurrentState == GalvoTix.States.Ouroburos)
        {
            return false;
        }

        CurrentStep = nextStep;

        if (resetVelocity)
        {
            OuterComet.rigidBodyInstance.velocity = OuterComet.instance.CurrentDirection * OuterComet.rigidBodyInstance.velocity.magnitude;
            OuterComet.rigidBodyInstance.angularVelocity = Vector3.zero;
        }

        return true;
    }

    /// <summary>
    /// Switches the planet's "Planet Gravity", "Trigger Field" and touch colliders together. An
    /// inactive planet is briefly activated so its components can be reached, then restored. Does
    /// nothing when there is no planet.
    /// </summary>
    private void TogglePlanetInteractivity(bool enable)
    {
        if (_tutoPlanet)
        {
            var planetActive = _tutoPlanet.activeSelf;
            if (!planetActive)
            {
                _tutoPlanet.SetActive(true);
            }

            _tutoPlanet.transform.FindChild("Planet Gravity").collider.enabled = enable;
            _tutoPlanet.transform.FindChild("Trigger Field").collider.enabled = enable;
            _tutoPlanet.GetComponentInChildren<TouchArea>().collider.enabled = enable;

            _tutoPlanet.SetActive(planetActive);
        }
    }

    /// <summary>
    /// Same as the one-flag overload, but each collider gets its own flag.
    /// </summary>
    private void TogglePlanetInteractivity(bool gravity, bool trigger, bool touch)
    {
        if (_tutoPlanet)
        {
            var planetActive = _tutoPlanet.activeSelf;
            if (!planetActive)
            {
                _tutoPlanet.SetActive(true);
            }

            _tutoPlanet.transform.FindChild("Planet Gravity").collider.enabled = gravity;
            _tutoPlanet.transform.FindChild("Trigger Field").collider.enabled = trigger;
            _tutoPlanet.GetComponentInChildren<TouchArea>().collider.enabled = touch;

            _tutoPlanet.SetActive(planetActive);
        }
    }

    /// <summary>
    /// Starts the routine that puts the tutorial atlas back on the gesture prefabs, unless an
    /// unload is running.
    /// </summary>
    private void LoadTutorialTexture()
    {
        if (_handIsBusy)
        {
            return;
        }

        _handIsBusy = true;
        StartCoroutine("LoadTutorialTextureRoutine");
        _handIsBusy = false;
    }

    /// <summary>
    /// Loads the tutorial atlas and, one prefab per frame, assigns it as the main texture of the
    /// shared materials of the DoubleTap, TripleTouch and DoubleTouch prefabs. A temporary instance
    /// of each is used to reach the materials and then destroyed. Shared materials are assets, so
    /// later instances show the atlas too.
    /// </summary>
    private IEnumerator LoadTutorialTextureRoutine()
    {
        var tutorialAtlas = Resources.Load("Textures/Sprite Atlases/Tutorial", typeof (Texture)) as Texture;
        var _tempGameObject = Instantiate(Resources.Load("Prefabs/Tutorial/DoubleTap", typeof (GameObject))) as GameObject;
        var renderers = _tempGameObject.GetComponentsInChildren<Renderer>();
        for (var i = 0; i < renderers.Length; i++)
        {
            renderers[i].sharedMaterial.mainTexture = tutorialAtlas;
        }
        Destroy(_tempGameObject);
        yield return null;

        _tempGameObject = Instantiate(Resources.Load("Prefabs/Tutorial/TripleTouch", typeof (GameObject))) as GameObject;
        renderers = _tempGameObject.GetComponentsInChildren<Renderer>();
        for (var i = 0; i < renderers.Length; i++)
        {
            renderers[i].sharedMaterial.mainTexture = tutorialAtlas;
        }
        Destroy(_tempGameObject);
        yield return null;

        _tempGameObject = Instantiate(Resources.Load("Prefabs/Tutorial/DoubleTouch", typeof (GameObject))) as GameObject;
        renderers = _tempGameObject.GetComponentsInChildren<Renderer>();
        for (var i = 0; i < renderers.Length; i++)
        {
            renderers[i].sharedMaterial.mainTexture = tutorialAtlas;
        }
        Destroy(_tempGameObject);
        yield return null;

        tutorialAtlas = null;
        yield return null;
    }

    /// <summary>
    /// Does nothing during an unload. If the initial tutorial is not active, or all six listed
    /// in-game flags are complete, it only destroys the gesture and hides the drag indicator.
    /// Otherwise it starts the routine that also frees their textures.
    /// </summary>
    private void UnloadTutorialTexture()
    {
        if (_handIsBusy)
        {
            return;
        }

        if (!IsInitialTutorialActive || (isMeteorCompleted && isSpecialPlanetCompleted && isAsteroidFieldCompleted && isShockWaveCompleted && isNoHurryCompleted && isInvunurabilityCompleted))
        {
            if (_hand)
            {
                _hand.transform.parent = null;
                Destroy(_hand);
            }

            if (_tutorialDragIndicator)
            {
                _tutorialDragIndicator.SetActive(false);
            }
        }
        else
        {
            StartCoroutine("UnloadTutorialTextureRoutine");
        }
    }

    /// <summary>
    /// Over several frames, it unloads the textures and the first child's material of the drag
    /// indicator and destroys it, then unloads the gesture's textures and destroys it. It then
    /// calls Resources.UnloadUnusedAssets and a garbage collection, and marks the textures unloaded
    /// so IsEnabled reloads them. _handIsBusy blocks other loads and unloads meanwhile.
    /// </summary>
    private IEnumerator UnloadTutorialTextureRoutine()
    {
        _handIsBusy = true;

        Renderer[] renderers;

        if (_tutorialDragIndicator)
        {
            if (!_tutorialDragIndicator.activeSelf)
            {
                _tutorialDragIndicator.SetActiveRecursively(true);
            }

            renderers = _tutorialDragIndicator.GetComponentsInChildren<Renderer>();

            for (var i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].sharedMaterial)
                {
                    Resources.UnloadAsset(renderers[i].sharedMaterial.mainTexture);
                }
            }

            Resources.UnloadAsset(_tutorialDragIndicator.transform.GetChild(0).renderer.sharedMaterial);

            _tutorialDragIndicator.transform.parent = null;
            Destroy(_tutorialDragIndicator);
            _tutorialDragIndicator = null;
        }

        yield return null;

        if (_hand)
        {
            if (!_hand.activeSelf)
            {
                _hand.SetActiveRecursively(true);
            }

            renderers = _hand.GetComponentsInChildren<Renderer>();

            for (var i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].sharedMaterial)
                {
                    Resources.UnloadAsset(renderers[i].sharedMaterial.mainTexture);
                }
            }

            _hand.transform.parent = null;
            Destroy(_hand);
            _hand = null;
        }

        yield return null;

        Resources.UnloadUnusedAssets();

        yield return null;

        System.GC.Collect();

        _handIsBusy = false;

        _isTutorialTextureUnloaded = true;
    }

    /// <summary>
    /// True only when no hint is running, the initial tutorial is inactive, HeadStart is not active
    /// and more than 5 real seconds have passed since the last hint ended. The level must also be
    /// past the first, or in section 3 or later of the first. For example, level 0 section 2 gives
    /// false and level 0 section 3 gives true.
    /// </summary>
    public bool CanShowNewTutorialObject()
    {
        if (CurrentInGameTutorial == InGameTutorialType.None && !IsInitialTutorialActive && !GalvoTix.Perk.HeadStart.IsActive && Time.realtimeSinceStartup - _lastTutorialObjectEnded > 5)
        {
            if ((GalvoTix.Level.IndexOfLevel == 0 && GalvoTix.Level.SectionOfLevel >= 3) || GalvoTix.Level.IndexOfLevel > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only an activation during the ShockWave hint counts toward its completion.
    /// </summary>
    private void OnShockWaveActivated(PerkBase perk)
    {
        if (CurrentInGameTutorial == InGameTutorialType.ShockWave)
        {
            isShockWaveCompleted = true;
        }
    }

    /// <summary>
    /// Starts the NoHurry hint only on the change to level 1, with the combo factor at 15 or more,
    /// the perk able to activate and HeadStart not currently running.
    /// </summary>
    private void OnLevelChanged(int level)
    {
        if (level == 1)
        {
            if(GalvoTix.Combo.Factor >= 15 && GalvoTix.Perk.NoHurry.CanActivate())
            {
                if (!GalvoTix.Perk.HeadStart.IsActive || !GalvoTix.Perk.HeadStart.IsEnabled)
                {
                    StartCoroutine("NoHurry");
                }
            }
        }
    }

    /// <summary>
    /// Started by name so StopAllCoroutines and name-based stops reach it. Each bar fill starts
    /// another attempt until Invulnurability unsubscribes.
    /// </summary>
    private void ResourceBar_OnBarFilled()
    {
        StartCoroutine("Invulnurability");
    }

	#endregion tutorial routines

	#region Indicator

	/// <summary>
	/// Returns the pooled indicator if it is active and unsnaps it. _tutorialCircle and
	/// _indicatorSnap come from the same pooled object.
	/// </summary>
	public void PoolIndicator()
	{
        if (_indicatorSnap && _tutorialCircle.gameObject.activeSelf)
		{
            GalvoTix.Pool.Recycle(_tutorialCircle.gameObject);
			_indicatorSnap.SnapTarget = null;
		}
	}

	/// <summary>
	/// Returns the indicator only if it is snapped to the given transform.
	/// </summary>
	public void PoolIndicator(Transform parent)
	{
        if (_indicatorSnap && _indicatorSnap.SnapTarget == parent)
		{
            GalvoTix.Pool.Recycle(_tutorialCircle.gameObject);
			_indicatorSnap.SnapTarget = null;
		}
	}

	/// <summary>
	/// Returns true for any state other than None. If there is no indicator, or it has been
	/// recycled (inactive), a fresh "TutorialCircle" is taken from the pool and offset 3 units up;
	/// otherwise the active one is reused. Either way it is snapped to the parent and given the
	/// state.
	/// </summary>
	public bool SpawnIndicator(TutorialCircle.States indicatorState, Transform parent)
    {
        if (indicatorState != TutorialCircle.States.None)
        {
            if (_tutorialCircle == null || !_tutorialCircle.gameObject.activeSelf)
            {
                var _indicator = GalvoTix.Pool.GetObjectForName("TutorialCircle", true, Vector3.zero, Quaternion.identity, null);
                _tutorialCircle = _indicator.GetComponent<TutorialCircle>();
                _indicatorSnap = _indicator.GetComponent<SnapToGameObject>();
                _indicatorSnap.Offset = new Vector3(0, 3f, 0);
                SwitchIndicatorParent(indicatorState, parent);

                return true;
            }

            if (_tutorialCircle.gameObject.activeSelf)
            {
                SwitchIndicatorParent(indicatorState, parent);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Retargets the indicator and sets its state; it does nothing until an indicator has been
    /// spawned.
    /// </summary>
    private void SwitchIndicatorParent(TutorialCircle.States indicatorState, Transform parent)
    {
        if (_indicatorSnap)
        {
            _indicatorSnap.SnapTarget = parent;
            _tutorialCircle.SetState(indicatorState);
        }
    }
    #endregion
}
