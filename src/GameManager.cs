using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Controls physics timing, slow motion and pause for each state, adds a passive score on a timer,
/// and offers the head start in the first seconds of a run.
/// </summary>
public class GameManager : ExtendedMonoBehaviour
{
    #region variables
	public string majorVersion;
	
	[RTETagId(RTETagCategory.Version)]
	public string buildTimeStamp;
	
	public string FullVersion
	{
		// Example: major "1.2" and timestamp "345" give "1.2.345".
		get { return majorVersion + "." + buildTimeStamp; }
	}
	
	public bool isVirgin;
	
	public Color gravityColor;
	public Color gravityColor2;
	public Color depletedColor;
	public Color depletedColor2;
	public Color meteorColor1;
	public Color meteorColor2;

    // Variabili utilizzate per il Planet Gravity
    public float planetMaximumGravity = 1.0f;
    public float planetMinimumGravity = 0.1f;
    public float planetLooseGravityDelay = 4.75f;

    //block variables
    public int richResourceCount = 25;
    public int genericResourceCount = 3;
    public int specialResourceCount = 8;
    public float asteroidBonusPerAchievement = 0.1f;
	public int asteroidBonusPerAsteroid;
    public int specialBonusPerAchievement = 16;
    public int specialInitialScore = 125;
    public int richBonusPerAchievement = 35;
    public int richInitialScore = 250;
    public int genericBonusPerAchievement = 4;
    public int genericInitialScore = 10;
    public int moonBonusPerAchievement = 8;
    public int moonInitialScore = 500;
    public int meteorInitialScore = 10;
    public int meteorShieldScoreBonus = 100;
    public int meteorBonusPerAchievement = 4;

	private bool isPaused;
    public bool IsPaused
	{
		get { return isPaused; }
		set { isPaused = value; }
	}
	
	private float _gameStartTime;
	public float GameStartTime
	{
		get { return _gameStartTime; }
	}

	private bool _canOfferHeadStart;
	
	private float _headStartTime = 5f;
	private float _offerDelay = 1f;
    
    // Questo è lo slowmotion del fluido passaggio da un tempo all'altro
    //   1) 1.0f sta a significare che il Time.time è legato esattamente alla realtà
    //   2) 0.1f significa che il metro con il quale stai misurando il tempo è 10 volte più corto della realtà, quindi 
    //      tutte le unità temporali che utilizzi nel tuo gioco (secondsRealt, schedule, waitforseconds, eccetera) 
    //      saranno scandite 10 VOLTE più lentamente.
    //      2.1) In pratica non è il gioco che va lento, è il tempo che scorre più piano
    //   3) Il FixedDeltaTime è necessario in quanto è il metro con il quale vengono calcolate la creazione e la distruzione 
    //      del mondo della fisica, se io questo metro lo setto a metà secondo nonostante Time.Time sia a 0.1, avrò 2 
    //      stepPhysics (o loop fisico) e la fisica diventerà mezza disintegrata
    //
    //   By The way, per chi non si ricordasse a cosa serve il timescale ecco anche l'elenco di tutto quello che utilizza 
    //   il Time.TimeScale:
    //      - Animazioni
    //      - Particle Emitters (se impostati su "FixedUpdate")
    //      - Fisica
    //      - effettivamente il calcolo del Time.Deltatime

    // Time gestito da un livello superiore in modo tale da non modificare l'ultimo TimeScale impostato
    // effettuando degli assegnamenti multipli del tipo (TimeScale = 0.1f).
    // Grazie a questa funzione possono concatenarsi all'interno del gioco varie esecuzioni simultanee di SlowMotion non
    // lasciando il TimeScale in uno stato sbagliato.
    private bool _exitSlowMotion = false;
    private bool _isSlowMotionActive = false;
    public bool IsSlowMotionActive {
        get {
            return _isSlowMotionActive;
        }
    }

    #endregion
    #region CustomEvents
    /// <summary>
    /// Any state not listed falls into the default branch and gets the slow physics settings. Only
    /// Playing, KillCam and Ouroburos switch to the faster gameplay physics.
    /// </summary>
    void GalvoTix_OnStateChanged()
    {
        switch (GalvoTix.instance.CurrentState)
        {
            case GalvoTix.States.KillCam:
                if (GameObject.Find("[]TheEnd(Clone)") != null)
                {
                    GameObject.Find("[]TheEnd(Clone)").GetComponent<TheEnd>().enabled = false;
                }
                TogglePhysicsSpeed(false);
                
                GalvoTix.Combo.Reset();
                
                GalvoTix.GUI.InGameHud.ResourceBar.ResetProgress();
                
                // Disabling this component does not stop SlowUpdate, because InvokeRepeating keeps
                // firing on disabled behaviours. SlowUpdate guards itself with the Playing check
                // instead.
                enabled = false;
                
                break;
            case GalvoTix.States.Restarting:
                TogglePhysicsSpeed(true);
                enabled = false;
                IsPaused = false;
                break;
            case GalvoTix.States.Paused:
                TogglePhysicsSpeed(true);
                IsPaused = true;
                break;
			case GalvoTix.States.Ouroburos:
				TogglePhysicsSpeed(false);
				break;
            case GalvoTix.States.Playing:
                TogglePhysicsSpeed(false);
                
                // Coming from Countdown means a resume. Any other previous state starts a new run,
                // so the start time and the head-start eligibility are reset.
                if (GalvoTix.instance.PreviousState == GalvoTix.States.Countdown)
                {
                    // si riprende a giocare dopo il countdown
                    IsPaused = false;
                }
                else
                {
                    _gameStartTime = Time.realtimeSinceStartup;

                    // The head start is offered only when the perk is not already active and the
                    // tutorial is not completed.
                    _canOfferHeadStart = !GalvoTix.Perk.HeadStart.IsActive && !GalvoTix.Tutorial.isTutorialCompleted;
                }
                
                enabled = true;
                
                break;
            case GalvoTix.States.Closing:
                TogglePhysicsSpeed(true);
                enabled = false;
                break;
            default:
                TogglePhysicsSpeed(true);
                break;
        }
    }
	
	/// <summary>
	/// Menu states use coarse steps: 20 physics steps per second with frames capped at 0.1 s.
	/// Gameplay uses 50 steps per second with frames capped at about 30 fps.
	/// </summary>
	private static void TogglePhysicsSpeed(bool slowDown)
	{
		if (slowDown)
		{
			Time.maximumDeltaTime = 0.1f;
			Time.fixedDeltaTime = 0.05f;
		}
		else
		{
			Time.fixedDeltaTime = 0.02f;
			Time.maximumDeltaTime = 0.033f;
		}
	}
    #endregion
    #region PublicMethod
    public void SetGameSpeed(float speed)
    {
		if (speed < 0f)
		{
			throw new ArgumentOutOfRangeException("Time.timescale", speed, "What the fuck are you doing! Timescale is out of this world!");
		}

        // The target is turned into a delta from the current timeScale. Example: from 1 to 0.5
        // gives -0.5, spread over 20 frames. Overlapping calls add their deltas together.
        StartCoroutine(SetSpeedOverTime(speed - Time.timeScale));
    }

    public float SlowMotionMode(float time, float slowDownLenght, float speedUpLenght, float _minTimeScale = 0.1f)
    {
        this._exitSlowMotion = false;
        
        // The minimum is clamped to 0.0001 because the pause compensation below divides by
        // Time.timeScale.
        if (_minTimeScale < 0.0001f)
        {
            _minTimeScale = 0.0001f;
        }
        
        // Only _exitSlowMotion is shared between calls, so concurrent slow motions all write
        // timeScale and the last writer wins.
        StartCoroutine(SlowMotion(time, slowDownLenght, speedUpLenght, _minTimeScale));

        return _minTimeScale;
    }

    public void SlowMotionMode(float time, float _minTimeScale = 0.1f)
    {
        this.SlowMotionMode(time: time, slowDownLenght: 1, speedUpLenght: 0.25f, _minTimeScale: _minTimeScale);
    }

    public void ForceExitSlowMotion()
    {
        _exitSlowMotion = true;
    }

    IEnumerator SlowMotion(float waitLenght, float slowDownLenght, float speedUpLenght, float _minTimeScale = 0.1f)
    {
        _isSlowMotionActive = true;
        float _tempTime = 0;

        // waitforrealtime prima che inizi effettivamente lo slowmotion (che altrimenti avviene subito).
        yield return StartCoroutine(WaitForSecondsRealTime(0.25f, false));

        if (slowDownLenght == 0)
        {
            Time.timeScale = _minTimeScale;
        }
        else
        {
            // Entra in slow motion
            _tempTime = Time.realtimeSinceStartup;
            while (Time.timeScale > _minTimeScale)
            {
                if (_exitSlowMotion)
                {
                    break;
                }

                if (GalvoTix.Game.IsPaused)
                {
                    // While paused, the start time moves forward by the real time that passed, so
                    // the lerp resumes where it stopped. Scaled deltaTime divided by timeScale
                    // gives that real time.
                    _tempTime += Time.deltaTime / Time.timeScale;
                }
                else
                {
                    // Example: with slowDown 1 s and a minimum of 0.1, after 0.5 s the scale is
                    // 0.55.
                    Time.timeScale = MathS.Lerp(1, _minTimeScale, (Time.realtimeSinceStartup - _tempTime) / slowDownLenght);
                }

                yield return null;
                if (_exitSlowMotion)
                {
                    break;
                }
            }
        }

        // Rimane in slow motion per "waitLenght" secondi
        Time.timeScale = _minTimeScale;
        _tempTime = Time.realtimeSinceStartup + waitLenght;

        // waitLenght < 0 sta a significare che continuiamo lo slowmotion fino a che non esco dalla modalità SlowMotion.
        while ((_tempTime - Time.realtimeSinceStartup) > 0 || waitLenght < 0)
        {
            if (_exitSlowMotion)
            {
                break;
            }

            if (GalvoTix.Game.IsPaused)
            {
                _tempTime += Time.deltaTime / Time.timeScale;
            }

            yield return null;
            if (_exitSlowMotion)
            {
                break;
            }
        }

        if (speedUpLenght == 0)
        {
            Time.timeScale = 1;
        }
        else
        {
            // Esce dall'slow motion
            _tempTime = Time.realtimeSinceStartup;
            // The ramp-up starts from the current scale, which may be above the minimum if the
            // slow-down phase was cut short. This loop ignores _exitSlowMotion, so the ramp back
            // to 1 always completes.
            _minTimeScale = Time.timeScale;
            while (Time.timeScale < 1)
            {
                if (GalvoTix.Game.IsPaused)
                {
                    _tempTime += Time.deltaTime / Time.timeScale;
                }
                else
                {
                    Time.timeScale = MathS.Lerp(_minTimeScale, 1, (Time.realtimeSinceStartup - _tempTime) / speedUpLenght);
                }

                yield return null;
            }
            Time.timeScale = 1;
        }

        _isSlowMotionActive = false;
    }

    IEnumerator SetSpeedOverTime(float speed)
    {
        int targetLoop = 20;
        int currentLoop = 0;
        // Adds 1/20 of the delta each frame, so the change finishes after 20 frames, however long
        // they take.
        float pointsPerUpdate = speed / targetLoop;

        while (targetLoop != currentLoop)
        {
            Time.timeScale += pointsPerUpdate;
            currentLoop++;
            yield return null;
        }
    }
    #endregion
    #region UnityMethods

    void Awake()
    {
        useGUILayout = true;

        GalvoTix.instance.OnStateChanged += GalvoTix_OnStateChanged;
        GalvoTix.Input.OnDoubleTap += OnDoubleTap;
    }

    void Start()
    {
        // Runs about 6.7 times per second, starting immediately.
        InvokeRepeating("SlowUpdate", 0.0f, 0.15f);
    }

    public void PauseUpdate() {
        CancelInvoke("SlowUpdate");
    }

    public void ResumeUpdate() {
        InvokeRepeating("SlowUpdate", 0.0f, 0.15f);
    }

    private void SlowUpdate()
    {
        if (GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
        {
            // Adds 0.3 per tick, which is about 2 points per second of real time while in the
            // Playing state.
            GalvoTix.Score.AddScoreNoCumulative(0.3f);
            if (!GalvoTix.GUI.InGameHud.IsHudActive)
            {
                // The offer waits 1 s of real time after the run starts.
                if (Time.realtimeSinceStartup - _gameStartTime > _offerDelay)
                {
                    if (GalvoTix.Tutorial.IsInitialTutorialActive == false)
                    {
                        if (_canOfferHeadStart && !GalvoTix.Perk.HeadStart.IsActive && GalvoTix.AdManager.OfferHeadStart(AdManager.AdPlatform.EveryPlay))
                        {
                            GalvoTix.Perk.HeadStart.IsEnabled = false;
                            GalvoTix.GUI.InGameHud.ToggleGUI(true, false);
                        }
                        else if (Time.realtimeSinceStartup - _gameStartTime > _headStartTime - _offerDelay)      // second check is for double tap
                        {
                            GalvoTix.Perk.HeadStart.IsEnabled = false;
                            GalvoTix.GUI.InGameHud.ToggleGUI(true, false);
                        }
                        else
                        {
                            // Clearing the flag stops repeated ad calls later in the same run.
                            _canOfferHeadStart = false;
                        }
                    }
                    else if ((Time.realtimeSinceStartup - _gameStartTime > 1) && GalvoTix.Tutorial.IsInitialTutorialActive == false)
                    {
                        GalvoTix.GUI.InGameHud.ToggleGUI(false, false, true, true, false);
                    }
                }
            }
        }
    }
    private void OnDoubleTap()
    {
        // A double tap activates the head start only while the perk is enabled, and it can do so
        // only once.
        if (GalvoTix.Perk.HeadStart.IsEnabled)
        {
            GalvoTix.Perk.HeadStart.ActivatePerk();
            GalvoTix.Perk.HeadStart.IsEnabled = false;
        }
    }
    #endregion
}
