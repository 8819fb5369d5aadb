/*
 * Plays the end-of-game cutscene as a state machine stepped once per frame in LateUpdate. OnEnable
 * pauses level updates, spawning and the HUD. The scene then clears spawned objects, eases the
 * camera off its target, rewinds while a "years ago" counter runs from the score down to 0, and
 * brings in a spinning planet. The player spins the planet with swipes, arrow keys or touch drags;
 * raising its angular speed past firstLimit, secondLimit and thirdLimit moves through three
 * lighting phases. Each phase shows three translated text lines, and the text callbacks advance
 * _currentLineIndex and the phase flags. The planet then shakes, explodes and shatters, the outer
 * comet comes back, and the object destroys itself so OnDisable can restore the game.
 */
using UnityEngine;

public class TheEnd : MonoBehaviour 
{
	/// <summary>
	/// Stages of the cutscene; LateUpdate runs the case for the current one each frame.
	/// </summary>
	enum States
	{
		Intro,
		SlowDownAndStop,
		WaitForComet,
		Rewind,
		ScreenDesaturate,
		SceneColorify,
		PlanetLigthUp,
		PlanetShine,
		UberSaturation,
		PointOfNoReturn,
		WaitAfterBirth,
		WaitForExplosion,
		WaitForSonicWave,
		BackToPlayMode
	}
	
	States _currentState;
	States _previousState;
	
	/// <summary>
	/// Writing through this property records the state being left in _previousState; OnEnable
	/// writes _currentState directly and skips that.
	/// </summary>
	States CurrentState
	{
		get
		{
			return _currentState;
		}
		
		set
		{
			_previousState = _currentState;
			_currentState = value;
		}
	}
	
	/// <summary>
	/// Saved when Intro ends and restored in BackToPlayMode, so play resumes at the same follow
	/// distance.
	/// </summary>
	float _initialFollowDistance;
	float _yearsLeft;
	float _movePercentage;
	float _colorPercentage;
	float _zoomPercentage;
	/// <summary>
	/// Orthographic size captured when Rewind starts; the zoom interpolates from it to 5.75.
	/// </summary>
	float _zoomStartValue;
	
	public float introDelay = 3;
	public float delayPlayMode = 2;
	public float delayAfterBirth = 2;
	public float cometLeaveDelay = 2;
	public float rewindTime = 5;
	public float rewindDistance;
	/// <summary>
	/// Replaced in OnEnable by the current score, which becomes the starting "years ago" figure.
	/// </summary>
	float _initialAge = 3752458;
	public float stopEaseSpeed;

	/// <summary>
	/// swipePower is signed: left swipes make it positive and right swipes negative. Its size
	/// starts at minSwipePower on a change of direction, grows by swipeIncreaseRate per swipe, and
	/// stops at maxSwipePower.
	/// </summary>
	public float minSwipePower = 2;
	public float swipePower = 2;
	public float maxSwipePower = 5;
	public float swipeIncreaseRate = 0.1f;

	/// <summary>
	/// Angular speed bands, in radians per second. Each phase caps maxAngularVelocity at its own
	/// limit, and falling below the previous limit drops back one phase.
	/// </summary>
	public float firstLimit = 15;
	public float secondLimit = 20;
	public float thirdLimit = 30;
	public float fourthLimit = 55;
	public float maxShakeFactor = 0.5f;
	/// <summary>
	/// Once the eased follow distance goes below this, SlowDownAndStop drops the camera target.
	/// </summary>
	public float stopEasethreshold = -12;
	public float maxAngularDrag = 0.3f;
	public float minAngularDrag = 0.15f;
	public float dragPower = 0.01f;
	public float stableTouchDragPower = 0.6f;
	public float minTimeBetweenTexts = 4;
	public Color shineColorNormal = new Color(1,0,1,1);
	public Color shineColorUber = Color.white;
	public Color coreDarkColor = new Color32(7,0,15,255);

	public float normalDragMaxForce = 3;
	public float minSparkVelocity = 0.1f;

	/// <summary>
	/// Set on entering PlanetShine or UberSaturation; minTimeBetweenTexts is measured from it.
	/// </summary>
	float _lastTextShownOn = 0f;
	/// <summary>
	/// Camera shake amplitude in world units. It grows in PointOfNoReturn and decays in
	/// BackToPlayMode.
	/// </summary>
	float _currentFactor = 0f;

	/// <summary>
	/// Becomes true on entering PlanetShine, after which SetAngularDrag always picks
	/// minAngularDrag.
	/// </summary>
	bool _isDragReduceReached;
	
	Texture _desaturate;
	Vector3 _moveLerpBackStart;
	Vector3 _moveLerpBackTarget;
	Vector3 _initialCameraPosition;
	Vector3 _dragStartPos;
	bool _isDragging;
	
	LetterByLetterSpriteText []_letterByLetterTexts;
	SpriteText _ageLeftText;
	Transform _spawnContainer;
	GameObject _cometPlanet;
	GameObject _cometPlanetShatter;
	ParticleSystem _planetSpark;
	Rigidbody _planetRb;
	Renderer _ligthRay;
	Renderer _surface;
	Renderer _core;
	Material _mapMaterial;
	
	Vector3 _lastTouchPos;
	Vector3 _touchDelta;

	/// <summary>
	/// Screen-space square centred on the planet, sized to 30% of the screen width; a touch has to
	/// begin inside it to start dragging.
	/// </summary>
	Rect _planetBounds;
	Vector2 _planetPos;
	Vector2 _planetSize;
	
	/// <summary>
	/// Each flag marks that all three text lines of that phase have been shown. They are checked in
	/// order, so a later one is only set after the earlier ones.
	/// </summary>
	bool _firstPhaseEnded;
	bool _secondPhaseEnded;
	bool _thirdPhaseEnded;
	bool _canIterate;
	bool _textPhaseActive;
	int _currentLineIndex;
	
	/// <summary>
	/// Reused for several jobs: elapsed rewind time, normalised spin speed in the lighting phases,
	/// and the 3.5 second post-text wait in PointOfNoReturn.
	/// </summary>
	float _t;
	/// <summary>
	/// -1 means the Intro wait has not started.
	/// </summary>
	float _waitStartTime;
	float _theEndStartTime;

	float _stableStartTime;
	
	/// <summary>
	/// Expects three children, each with LetterByLetterSpriteText, SpriteText and
	/// DynamicFontSizeSpriteText. Child 0 also serves as the age counter. Enabling this component
	/// freezes the normal game loop until OnDisable.
	/// </summary>
	void OnEnable()
	{
		_spawnContainer = GameObject.Find("[]SpawnedObjects").transform;
		_mapMaterial = (FindObjectOfType(typeof(TileSpawner)) as TileSpawner).transform.GetChild(0).renderer.sharedMaterial;
		
		_desaturate = Resources.Load("Textures/Level Background/desaturate", typeof(Texture)) as Texture;
		
		// One object per text line of a phase, indexed by _currentLineIndex (0 to 2).
		_letterByLetterTexts = new LetterByLetterSpriteText[3];
		_letterByLetterTexts[0] = transform.GetChild(0).GetComponent<LetterByLetterSpriteText>();
		_letterByLetterTexts[1] = transform.GetChild(1).GetComponent<LetterByLetterSpriteText>();
		_letterByLetterTexts[2] = transform.GetChild(2).GetComponent<LetterByLetterSpriteText>();
		
		_letterByLetterTexts[0].PositionFromGui = new Vector2(Screen.width / 2, Screen.height * 0.75f);
		_letterByLetterTexts[1].transform.position = new Vector3(_letterByLetterTexts[0].transform.position.x, _letterByLetterTexts[0].transform.position.y - 
		                                                         _letterByLetterTexts[0].GetComponent<SpriteText>().BaseHeight - 0.1f, _letterByLetterTexts[0].transform.position.z);
		
		_letterByLetterTexts[2].transform.position = new Vector3(_letterByLetterTexts[1].transform.position.x, _letterByLetterTexts[1].transform.position.y - 
		                                                         _letterByLetterTexts[1].GetComponent<SpriteText>().BaseHeight - 0.1f, _letterByLetterTexts[1].transform.position.z);
		
		_letterByLetterTexts[0].OnAnimationEnd += OnTextAnimationEnd;
		_letterByLetterTexts[1].OnAnimationEnd += OnTextAnimationEnd;
		_letterByLetterTexts[2].OnAnimationEnd += OnTextAnimationEnd;
		
		_letterByLetterTexts[0].OnSpawnFinished += OnTextSpawnFinished;
		_letterByLetterTexts[1].OnSpawnFinished += OnTextSpawnFinished;
		_letterByLetterTexts[2].OnSpawnFinished += OnTextSpawnFinished;
		
		_letterByLetterTexts[0].GetComponent<DynamicFontSizeSpriteText>().MaxWidthSingleLine = Screen.width * 0.8f;
		_letterByLetterTexts[1].GetComponent<DynamicFontSizeSpriteText>().MaxWidthSingleLine = Screen.width * 0.8f;
		_letterByLetterTexts[2].GetComponent<DynamicFontSizeSpriteText>().MaxWidthSingleLine = Screen.width * 0.8f;
		
		// Same object as the first text line; it is cleared and hidden before any phase text
		// plays.
		_ageLeftText = transform.GetChild(0).GetComponent<SpriteText>();
		
		// New spawns stop here so that Intro can wait for the spawn container to empty.
		GalvoTix.Spawn.StopSpawn();
		
		_waitStartTime = -1;
		_currentState = States.Intro;
		
		_movePercentage = 0;
		_colorPercentage = 0;
		
		_initialAge = GalvoTix.Score.ActualScore;
		
		GalvoTix.Level.enabled = false;
		GalvoTix.Game.PauseUpdate();
		GalvoTix.GUI.InGameHud.ToggleGUI(false, false);
	}
	
	/// <summary>
	/// Undoes the pauses from OnEnable. The swipe handlers are only added at the end of Rewind, but
	/// removing a handler that was never added does nothing in C#.
	/// </summary>
	void OnDisable()
	{		
		GalvoTix.Input.OnSwipeLeft -= OnSwipeLeft;
		GalvoTix.Input.OnSwipeRight -= OnSwipeRight;
		
		GalvoTix.Level.enabled = true;
		GalvoTix.Game.ResumeUpdate();
		GalvoTix.Spawn.ResumeSpawn();
		GalvoTix.GUI.InGameHud.ToggleGUI(true, false);
		_spawnContainer = null;
		_mapMaterial = null;
		
		// Releases the texture loaded in OnEnable before unused assets are swept.
		Resources.UnloadAsset(_desaturate);
		_desaturate = null;
		_letterByLetterTexts = null;
		_ageLeftText = null;
		
		Resources.UnloadUnusedAssets();
		
		GalvoTix.Map.ResumeAutoBlend();
	}
	
	/// <summary>
	/// Moving the index on lets LateUpdate start the next line, and clearing the flag allows it to.
	/// </summary>
	void OnTextSpawnFinished()
	{
		_currentLineIndex++;
		_textPhaseActive = false;
	}
	
	/// <summary>
	/// After the third line of a phase (index past 2), this resets the index, sets _canIterate so
	/// the state can advance, and resets drag. It then sets the first unset phase flag, but only if
	/// the current state matches that phase.
	/// </summary>
	void OnTextAnimationEnd()
	{
		_textPhaseActive = false;
		if(_currentLineIndex > 2)
		{
			_canIterate = true;
			SetAngularDrag();
			_currentLineIndex = 0;
			
			if(_firstPhaseEnded)
			{
				if(_secondPhaseEnded)
				{
					if(_currentState == States.PointOfNoReturn)
					{
						_thirdPhaseEnded = true;
					}
				}
				else
				{
					if(_currentState == States.PlanetShine)
					{
						_secondPhaseEnded = true;
					}
				}
			}
			else
			{
				if(_currentState == States.PlanetLigthUp)
					_firstPhaseEnded = true;
			}
		}
	}
	
	/// <summary>
	/// Timers here compare against Time.realtimeSinceStartup, so they keep running regardless of
	/// Time.timeScale.
	/// </summary>
	void LateUpdate () 
	{
		switch(_currentState)
		{
		case States.Intro:
			// Waits until every spawned object is gone. If the game is restarting or the outer
			// comet is inactive, the cutscene aborts by destroying itself, which runs OnDisable.
			if(_spawnContainer.childCount == 0)
			{
				if(GalvoTix.instance.CurrentState == GalvoTix.States.Restarting ||
				   !OuterComet.gameObjectInstance.activeSelf)
				{
					Destroy(gameObject);
					return;
				} 
				// The first frame with an empty container starts the introDelay countdown.
				if(_waitStartTime == -1)
					_waitStartTime = Time.realtimeSinceStartup;
				
				// Wait for all stuff to be gone
				if(Time.realtimeSinceStartup - _waitStartTime > introDelay)
				{
					_waitStartTime = Time.realtimeSinceStartup;
					CurrentState = States.SlowDownAndStop;
					_initialFollowDistance = GalvoTix.CameraManager.cameraFollowDistance;
				}
			}
			else
			{
				// While _waitStartTime is still -1, the difference is realtimeSinceStartup + 1.
				// Once play has run past introDelay - 1 seconds, every remaining child is
				// therefore recycled at once.
				if(Time.realtimeSinceStartup - _waitStartTime > introDelay)
				{
					for(int i = 0; i < _spawnContainer.childCount; i++)
					{
						GalvoTix.Pool.Recycle(_spawnContainer.GetChild(i).gameObject);
					}
				}
				
				// Pickups are force-destroyed every frame, whatever the timer says.
				for(int i = 0; i < _spawnContainer.childCount; i++)
				{
					if(_spawnContainer.GetChild(i).tag.Equals("Pickup"))
					{
						_spawnContainer.GetChild(i).GetComponent<AutoPoolBase>().DestroyForced();
					}
				}
			}
			break;
		// The check comes first, so the switch to WaitForComet happens on the frame after the
		// target is set to null below.
		case States.SlowDownAndStop:
			if(!GalvoTix.CameraManager.Target)
			{
				_waitStartTime = Time.realtimeSinceStartup;				
				CurrentState = States.WaitForComet;
			}
			// Eases the follow distance toward -30 by deltaTime * stopEaseSpeed of the gap each
			// frame. For example, distance 10, speed 2 and dt 0.02 move it 4% of 40, giving 8.4.
			// Meanwhile stopEaseSpeed drifts toward 1.
			float tempDistance = Mathf.Lerp(GalvoTix.CameraManager.cameraFollowDistance, -30, Time.deltaTime * stopEaseSpeed);
			stopEaseSpeed += (1 - stopEaseSpeed) * Time.deltaTime * 0.1f;
			
			if(tempDistance < stopEasethreshold)
				GalvoTix.CameraManager.SetTarget((GameObject)null);
			else
				GalvoTix.CameraManager.cameraFollowDistance = tempDistance;
			break;
		// Runs once after cometLeaveDelay: it reconfigures the spawner, spawns the planet at the
		// rewind target, and sets its start look and spin.
		case States.WaitForComet:
			if(Time.realtimeSinceStartup - _waitStartTime > cometLeaveDelay)
			{
				GalvoTix.Spawn.ChangeParameters(
					int.MaxValue,	// spawnTimeInterval 1
					0, 				// minTimeBetweenSpawn 2 
					0, 				// spawnAddRate 3
					0, 				// spawnAddRateBase 4
					0, 				// spawnSpeedFactor 5
					0,				// spawnSize 6
					0, 				// spawnSizeRate 7
					0, 				// previousSpawnMovement 8
					0, 				// variationGravity 9
					0.5f, 			// spawnRadiusFactor 10
					50, 			// spawnCount 11
					false);			// spawnFollowMode 12
				
				// In Manual mode the spawner position is driven from Rewind, where it is kept 50
				// units below the camera.
				GalvoTix.Spawn.SetFollowMode(SpawnManager.FollowMode.Manual);
				GalvoTix.Spawn.ResumeSpawn();
				
				_moveLerpBackStart = GalvoTix.CameraManager.transform.position;
				// The rewind target lies rewindDistance along the camera's down direction.
				_moveLerpBackTarget = GalvoTix.CameraManager.transform.position + GalvoTix.CameraManager.transform.up * 
					-rewindDistance;
				
				_cometPlanet = Resources.Load("Prefabs/The End/Comet Planet", typeof(GameObject)) as GameObject;
				_cometPlanet = Instantiate(_cometPlanet, _moveLerpBackTarget, Quaternion.identity) as GameObject;
				// Forces the planet to height 5, then shifts it one unit along the camera's down
				// direction.
				_cometPlanet.transform.position = new Vector3(_cometPlanet.transform.position.x, 5, _cometPlanet.transform.position.z);
				_cometPlanet.transform.position -= GalvoTix.CameraManager.MainCamera.transform.up;
				
				_ligthRay = _cometPlanet.transform.FindChild("lightRays").renderer;
				_core = _cometPlanet.transform.FindChild("core").renderer;
				_surface = _cometPlanet.transform.FindChild("planetSurface").renderer;
				
				_planetSpark = _cometPlanet.transform.FindChild("brakeSpark").particleSystem;
				_planetSpark.enableEmission = false;
				// The spark is detached so it does not spin with the planet. It sits 2.5 units
				// above the planet facing the camera, and stays off until a steady touch.
				_planetSpark.transform.parent = null;
				_planetSpark.transform.position = new Vector3(_cometPlanet.transform.position.x, _cometPlanet.transform.position.y + 2.5f, _cometPlanet.transform.position.z);
				_planetSpark.transform.LookAt(GalvoTix.CameraManager.MainCamera.transform);
				
				// These are sharedMaterial writes, so they apply to every renderer using those
				// materials: the surface is unblended, the light rays transparent magenta and the
				// core dark.
				_surface.sharedMaterial.SetFloat("_Blend", 0);
				
				_ligthRay.sharedMaterial.SetColor("_Color", new Color32(255, 0, 255, 0));
				_core.sharedMaterial.SetColor("_Color", new Color32(7, 0, 15, 255));
				
				GalvoTix.Map.TargetObject = GalvoTix.CameraManager.MainCamera.transform;
				
				_planetRb = _cometPlanet.rigidbody;
				// Caps spin at firstLimit and gives an instant 1 rad/s spin about the camera's up
				// axis with no drag.
				_planetRb.maxAngularVelocity = firstLimit;
				_planetRb.angularDrag = 0;
				_planetRb.AddTorque(GalvoTix.CameraManager.MainCamera.transform.up.normalized, ForceMode.VelocityChange);
				
				_t = 0;
				_zoomStartValue = GalvoTix.CameraManager.MainCamera.orthographicSize;
				
				GalvoTix.Map.SetBlendSpeed(0.01f);
				
				CurrentState = States.Rewind;
				
				// The counter starts fully transparent and is faded in during Rewind.
				_ageLeftText.Text = _initialAge.ToString("0") + " years ago";
				_ageLeftText.SetColor(new Color(0,0,0,0));
				_ageLeftText.Hide(false);
			}
			break;
		case States.Rewind:
			
			// smoothDeltaTime keeps the curves from jumping on frame spikes. _movePercentage goes
			// from 1 down to 0 over rewindTime, and _zoomPercentage is linear in _t over
			// rewindTime.
			_t += Time.smoothDeltaTime;
			_movePercentage = 1 - EZAnimation.cubicInOut(_t, 0, 1, rewindTime);
			_colorPercentage = 1 - EZAnimation.quinticIn(_t, 0, 1, rewindTime * 0.5f);
			_zoomPercentage = EZAnimation.linear(_t, 0, 1, rewindTime);
			
			// Clamped at 0 so the == 0 check at the end of this case can fire.
			if(_movePercentage < 0)
				_movePercentage = 0;
			
			if(_colorPercentage < 0)
				_colorPercentage = 0;
			

			
			// Above 80% zoom, the desaturate texture is swapped in once, while map and surface
			// blend rise over the last 20%. For example, zoom 0.9 gives (0.9 - 0.8) / 0.2 = 0.5.
			if(_zoomPercentage > 0.8f)
			{
				if(GalvoTix.Map.AutoBlending)
				{
					GalvoTix.Map.StopAutoBlend();
					GalvoTix.Map.MakeVisibleTexturePrimary();
					_mapMaterial.SetTexture("_Texture2", _desaturate);
				}
				
				_ageLeftText.SetColor(MathS.ColorLerp(Color.white, Color.clear, (_zoomPercentage - 0.8f)/0.2f));
				
				_mapMaterial.SetFloat("_Blend", (_zoomPercentage - 0.8f)/0.2f);
				_surface.sharedMaterial.SetFloat("_Blend", (_zoomPercentage - 0.8f)/0.2f);
			}
			// The level theme follows zoom bands: above 0.6 Classic with spawning stopped, above
			// 0.4 Lava with the outer comet hidden, above 0.2 Toxic.
			if(_zoomPercentage > 0.6f)
			{
				_ageLeftText.SetColor(MathS.ColorLerp(_ageLeftText.color, Color.white, (_zoomPercentage - 0.4f)/0.2f));
				
				GalvoTix.Spawn.StopSpawn();
				GalvoTix.Level.CurrentTheme = LevelManager.Theme.Classic;
			}
			else if(_zoomPercentage > 0.4f)
			{
				if(OuterComet.gameObjectInstance.activeSelf)
					OuterComet.gameObjectInstance.SetActive(false);
				
				_ageLeftText.SetColor(MathS.ColorLerp(_ageLeftText.color, Color.white, (_zoomPercentage - 0.4f)/0.2f));
				GalvoTix.Level.CurrentTheme = LevelManager.Theme.Lava;
			}
			else if(_zoomPercentage > 0.2f)
			{
				_ageLeftText.SetColor(MathS.ColorLerp(_ageLeftText.color, Color.white, (_zoomPercentage - 0.2f)/0.2f));
				GalvoTix.Level.CurrentTheme = LevelManager.Theme.Toxic;
			}
			else
				_ageLeftText.SetColor(MathS.ColorLerp(_ageLeftText.color, Color.white, Time.deltaTime));
			
			// For example, a score of 1000 at zoom 0.25 reads "750 years ago".
			_yearsLeft = MathS.Lerp(_initialAge, 0, _zoomPercentage);
			if(_yearsLeft < 0)
				_yearsLeft = 0;
			
			_ageLeftText.Text = _yearsLeft.ToString("0") + " years ago";
			
			GalvoTix.CameraManager.transform.position = MathS.Vector3Lerp(_moveLerpBackStart, _moveLerpBackTarget, 1 - _movePercentage);
			
			// Zoom ends at orthographic size 5.75 when _zoomPercentage reaches 1.
			GalvoTix.CameraManager.MainCamera.orthographicSize = MathS.Lerp(_zoomStartValue, 5.75f, _zoomPercentage);
			
			GalvoTix.Spawn.transform.position = GalvoTix.CameraManager.transform.position - GalvoTix.CameraManager.transform.up * 50;
			
			// Once the move finishes, the camera is locked in place, swipe input is hooked up, and
			// the touch area around the planet is measured.
			if(_movePercentage == 0)
			{
				GalvoTix.CameraManager.SetLockZoom(GalvoTix.CameraManager.MainCamera.orthographicSize);
				GalvoTix.CameraManager.RandomCameraMode = CameraManager.CameraLockMode.Fixed;
				GalvoTix.CameraManager.SetTarget(GalvoTix.CameraManager.MainCamera.transform.position, 
				                                GalvoTix.CameraManager.MainCamera.transform.rotation);
				GalvoTix.CameraManager.LockMode(true, 0.5f);
				
				_t = 0;
				
				GalvoTix.Input.OnSwipeLeft += OnSwipeLeft;
				GalvoTix.Input.OnSwipeRight += OnSwipeRight;
				
				_ageLeftText.Text = string.Empty;
				_ageLeftText.Hide(true);
				
				_planetBounds = new Rect();
				
				// WorldToScreenPoint returns a Vector3; assigning it to a Vector2 drops the depth.
				_planetPos = GalvoTix.CameraManager.MainCamera.WorldToScreenPoint(_cometPlanet.transform.position);
				_planetSize = new Vector2(Screen.width * 0.3f, Screen.width * 0.3f);
				
				_planetBounds.width = Mathf.Abs(_planetSize.x);
				_planetBounds.height = Mathf.Abs(_planetSize.y);
				
				// Centres the square on the planet. For example, a 1000 px wide screen gives 300 x
				// 300 px, starting 150 px left and below the planet's screen point.
				_planetBounds.x = _planetPos.x - _planetBounds.width * 0.5f;
				_planetBounds.y = _planetPos.y - _planetBounds.height * 0.5f;
				
				print("Planet Bounds : " + new Vector4(_planetBounds.xMin, _planetBounds.xMax, _planetBounds.yMin, _planetBounds.yMax));
				
				CurrentState = States.PlanetLigthUp;
			}
			break;
		// The first branch handles input below firstLimit. The second advances once this phase's
		// texts are done. The third starts the next line when the limit is reached. Otherwise,
		// spin is held at the limit while a line plays.
		case States.PlanetLigthUp:
			if(_planetRb.angularVelocity.magnitude < firstLimit && !_textPhaseActive && _currentLineIndex == 0)
			{
				DetectTouch();
				
				// The core colour moves from dark to shineColorNormal by speed / firstLimit,
				// smoothed at 3 * deltaTime per frame.
				_t = EZAnimation.linear(_planetRb.angularVelocity.magnitude, 0, 1, firstLimit);
				
				if(_t < 0)
					_t = 0;
				
				Color tempColor = MathS.ColorLerp(new Color32(7, 0, 15, 255), shineColorNormal, _t);
				tempColor = MathS.ColorLerp(_core.sharedMaterial.GetColor("_Color"), tempColor, Time.deltaTime * 3);
				
				_core.sharedMaterial.SetColor("_Color", tempColor);
				
				if(!_firstPhaseEnded)
				{
					// Before the phase ends, the map and surface blends drop to 0 as speed nears a
					// third and a half of firstLimit. With firstLimit 15 and speed 5, the map
					// target is 0 and the surface blend is 1 - 5/7.5 ≈ 0.33.
					_t = EZAnimation.linear(_planetRb.angularVelocity.magnitude, 0, 1, firstLimit/3);
					
					if(_t < 0)
						_t = 0;
					
					float tempBlend = MathS.Lerp(_mapMaterial.GetFloat("_Blend"), 1 - _t, Time.deltaTime * 3);
					
					if(tempBlend < 0)
						tempBlend = 0;
					
					_mapMaterial.SetFloat("_Blend", tempBlend);
					
					_t = EZAnimation.linear(_planetRb.angularVelocity.magnitude, 0, 1, firstLimit/2);
					
					if(_t < 0)
						_t = 0;
					
					_surface.sharedMaterial.SetFloat("_Blend", 1 - _t);
				}
			}
			else if(_canIterate)
			{
				_lastTextShownOn = Time.realtimeSinceStartup;
				_mapMaterial.SetFloat("_Blend", 0);
				_mapMaterial.SetTexture("_Texture2", null);
				
				// If PlanetShine's texts already played, this stays true so that phase can advance
				// straight away.
				_canIterate = _secondPhaseEnded;
				_t = 0;
				
				_planetRb.maxAngularVelocity = secondLimit;
				
				_isDragReduceReached = true;

				CurrentState = States.PlanetShine;
			}
			else if(!_textPhaseActive && _currentLineIndex < 3 && !_firstPhaseEnded)
			{
				if(_currentLineIndex == 2)
					_firstPhaseEnded = true;
				
				_mapMaterial.SetFloat("_Blend", MathS.Lerp(_mapMaterial.GetFloat("_Blend"), 0, Time.deltaTime * 4));
				
				// Translation keys are "theEnd0" plus the line index, from 0 to 2.
				SprinkleText(GalvoTix.Language.GetTranslation("theEnd0" + _currentLineIndex), firstLimit);
			}
			else
			{
				LockRotationSpeed(firstLimit);
			}
			break;
		case States.PlanetShine:
			// Dropping below firstLimit falls back to PlanetLigthUp with _canIterate set, so
			// climbing past firstLimit again returns here. The colour lines below still run on the
			// frame of the switch.
			if(_planetRb.angularVelocity.magnitude < secondLimit && !_textPhaseActive && _currentLineIndex == 0)
			{
				DetectTouch();
				
				if(_planetRb.angularVelocity.magnitude < firstLimit)
				{
					
					_t = 1;
					_canIterate = true;
					
					CurrentState = States.PlanetLigthUp;
				}
				
				// The light ray fades in between the two limits. With limits 15 and 20, a speed of
				// 17.5 gives 0.5.
				_t = EZAnimation.linear(_planetRb.angularVelocity.magnitude - firstLimit, 0, 1, secondLimit - firstLimit);
				_ligthRay.sharedMaterial.SetColor("_Color", MathS.ColorLerp(new Color32(255, 0, 255, 0), shineColorNormal, _t));
			}
			else if(_canIterate)
			{
				_lastTextShownOn = Time.realtimeSinceStartup;
				_canIterate = true;
				
				_planetRb.maxAngularVelocity = thirdLimit;
				_t = 0;
				
				CurrentState = States.UberSaturation;
			}
			else if(!_textPhaseActive && _currentLineIndex < 3 && !_secondPhaseEnded && (Time.realtimeSinceStartup - _lastTextShownOn > minTimeBetweenTexts))
			{
				
				if(_currentLineIndex == 2)
					_secondPhaseEnded = true;
				
				SprinkleText(GalvoTix.Language.GetTranslation("theEnd1" + _currentLineIndex), secondLimit);
			}
			else
			{
				LockRotationSpeed(secondLimit);
			}
			
			break;
		case States.UberSaturation:
			if(_planetRb.angularVelocity.magnitude < thirdLimit && !_textPhaseActive && _currentLineIndex == 0)
			{
				DetectTouch();			
				
				if(_planetRb.angularVelocity.magnitude < secondLimit)
				{
					_t = 1;
					_canIterate = true;
					
					CurrentState = States.PlanetShine;
				}
				
				// Starts at 1 and subtracts 1 again, which gives the fraction between secondLimit
				// and thirdLimit. With limits 20 and 30, a speed of 25 gives 0.5 toward
				// shineColorUber.
				_t = EZAnimation.linear(_planetRb.angularVelocity.magnitude - secondLimit, 1, 1, thirdLimit - secondLimit);
				_ligthRay.sharedMaterial.SetColor("_Color", MathS.ColorLerp(shineColorNormal, shineColorUber, _t - 1));
				_core.sharedMaterial.SetColor("_Color", MathS.ColorLerp(shineColorNormal, shineColorUber, _t - 1));
			}
			else if((Time.realtimeSinceStartup - _lastTextShownOn > minTimeBetweenTexts))
			{
				_initialCameraPosition = GalvoTix.CameraManager.MainCamera.transform.position;
				
				_canIterate = _thirdPhaseEnded;
				_t = 0;
				CurrentState = States.PointOfNoReturn;
			}
			break;
		case States.PointOfNoReturn:
			// No more input is read here. The three "theEnd2" lines play while the spin is forced
			// to fourthLimit and the shake grows by 0.1 per second.
			if(!_textPhaseActive && _currentLineIndex < 3 && !_thirdPhaseEnded)
			{
				if(_currentLineIndex == 2)
					_thirdPhaseEnded = true;
				
				SprinkleText(GalvoTix.Language.GetTranslation("theEnd2" + _currentLineIndex), thirdLimit);
			}
			// The 3.5 second wait only starts after the last line has begun.
			if(_thirdPhaseEnded && _t < 3.5f)// wait for 3.5 script time
			{
				_t += Time.deltaTime;
			}   
			
			_currentFactor += Time.deltaTime * 0.1f;
			ShakeCamera();
			LockRotationSpeed(fourthLimit);
			
			// Needs the shake past maxShakeFactor (5 s at the default 0.5), the wait done, no line
			// still playing, and the outer comet inactive.
			if(_currentFactor > maxShakeFactor && _t > 3.5f && !isAnyTextPlaying())
			{
				ShakeCamera();
				if(!OuterComet.gameObjectInstance.activeSelf)
				{
					_currentFactor = maxShakeFactor;
					
					GameObject tempShockwave = Resources.Load("Prefabs/The End/Explosion.EndGame", typeof(GameObject)) as GameObject;
					// The explosion is placed 3 units above the planet, rotated 270 degrees about
					// x.
					tempShockwave = Instantiate(tempShockwave, new Vector3(_cometPlanet.transform.position.x, _cometPlanet.transform.position.y + 3, 
																	  _cometPlanet.transform.position.z), Quaternion.Euler(270, 0, 0)) as GameObject;
					
					tempShockwave.SetActive(true);
					
					// The hidden outer comet is moved onto the planet so it reappears there later.
					OuterComet.transformInstance.position = _cometPlanet.transform.position;
					
					_waitStartTime = Time.realtimeSinceStartup;
					CurrentState = States.WaitForSonicWave;
				}
			} 
			break;
		case States.WaitForSonicWave:
			if(Time.realtimeSinceStartup - _waitStartTime > 1)
			{
				ShakeCamera();
				
				// Destroy takes effect at the end of the frame, so _cometPlanet's position can
				// still be read just below.
				Destroy(_planetSpark.gameObject);
				Destroy(_cometPlanet);
				
				_cometPlanetShatter = Resources.Load("Prefabs/The End/Comet Planet Shatter", typeof(GameObject)) as GameObject;
				_cometPlanetShatter = Instantiate(_cometPlanetShatter, new Vector3(_cometPlanet.transform.position.x, -10, 
					                                                               _cometPlanet.transform.position.z), Quaternion.identity) as GameObject;
				
				Transform firstBurst = _cometPlanetShatter.transform.FindChild("First Burst");
				for(int i = 0; i < firstBurst.childCount; i++)
				{
					// Pushes the first burst shards outward from the shatter origin with force 500
					// within radius 25.
					firstBurst.GetChild(i).rigidbody.AddExplosionForce(500, _cometPlanetShatter.transform.position, 25);
				}
				
				_waitStartTime = Time.realtimeSinceStartup;
				CurrentState = States.WaitForExplosion;
			}
			break;
		case States.WaitForExplosion:
			if(Time.realtimeSinceStartup - _waitStartTime > 1.35f)
			{
				ShakeCamera();
				
				Transform secondBurst = _cometPlanetShatter.transform.FindChild("Second Burst");
				secondBurst.gameObject.SetActive(true);
				
				for(int i = 0; i < secondBurst.childCount; i++)
				{
					// This one shard is launched straight up with a velocity change of 50 and
					// spun. The others are blasted from 10 units below the centre.
					if(secondBurst.GetChild(i).name.Equals("shard34"))
					{
						secondBurst.GetChild(i).rigidbody.AddForce(new Vector3(0,50,0), ForceMode.VelocityChange);
						secondBurst.GetChild(i).rigidbody.AddTorque(new Vector3(0,50,0));
					}
					else
						secondBurst.GetChild(i).rigidbody.AddExplosionForce(5000, _cometPlanetShatter.transform.position - Vector3.up * 10, 5000);
				}
				
				OuterComet.gameObjectInstance.SetActive(true);
				_waitStartTime = Time.realtimeSinceStartup;
				CurrentState = States.BackToPlayMode;
			}
			break;
		case States.BackToPlayMode:
			// After delayPlayMode, camera follow, map target, follow distance and spawning are
			// restored. The shatter is removed a second later, and destroying this object runs
			// OnDisable.
			if(Time.realtimeSinceStartup - _waitStartTime > delayPlayMode)
			{
				GalvoTix.CameraManager.SetTarget(OuterComet.gameObjectInstance);
				GalvoTix.Map.TargetObject = OuterComet.transformInstance;
				GalvoTix.CameraManager.cameraFollowDistance = _initialFollowDistance;
				GalvoTix.CameraManager.LockMode(false, 0.05f);
				GalvoTix.Spawn.SetFollowMode(SpawnManager.FollowMode.Adaptive);
				GalvoTix.Spawn.ResumeSpawn();
				Destroy(_cometPlanetShatter, 1);
				
				GalvoTix.Objectives.TryCompleteObjective("theEnd", 1, ObjectivesManager.ObjectiveType.Achievement);
				
				Destroy(gameObject);
			}
			else
			{
				// Shake decays by 1.2 / delayPlayMode per second. With delayPlayMode 2 that is 0.6
				// per second, so 0.5 reaches 0 in about 0.83 s.
				_currentFactor -= (Time.deltaTime / delayPlayMode) * 1.2f;
				
				if(_currentFactor < 0)
					_currentFactor = 0;
				
				if(_currentFactor > 0)
					ShakeCamera();
			}
			break;
		}
	}
	
	/// <summary>
	/// Offsets each axis independently by up to ±_currentFactor around the saved position. Every
	/// call replaces the previous offset rather than adding to it.
	/// </summary>
	void ShakeCamera()
	{
		GalvoTix.CameraManager.MainCamera.transform.position = new Vector3(_initialCameraPosition.x + Random.Range(-_currentFactor, _currentFactor),
		                                                                  _initialCameraPosition.y + Random.Range(-_currentFactor, _currentFactor),
		                                                                  _initialCameraPosition.z + Random.Range(-_currentFactor, _currentFactor));
	}
	
	bool isAnyTextPlaying()
	{
		for(int i = 0; i < _letterByLetterTexts.Length; i++)
		{
			if(_letterByLetterTexts[i].IsPlaying)
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Does nothing while the current line still plays. Each letter gets an x offset of -2 after a
	/// left swipe (swipePower &gt; 0) and +2 otherwise, plus a random y in ±1.25.
	/// </summary>
	void SprinkleText(string message, float limit)
	{
		if(_letterByLetterTexts[_currentLineIndex].IsPlaying)
			return;
		
		_textPhaseActive = true;
		LockRotationSpeed(limit);
		
		_letterByLetterTexts[_currentLineIndex].SetText(message);
		for(int i = 0; i < _letterByLetterTexts[_currentLineIndex].transform.childCount; i++)
		{
			Text2D tempText = _letterByLetterTexts[_currentLineIndex].transform.GetChild(i).GetComponent<Text2D>();
			if(swipePower <= 0)
				tempText.animations[0].animParams[0].vec = new Vector3(2, Random.Range(-1.25f, 1.25f), 0);
			else
				tempText.animations[0].animParams[0].vec = new Vector3(-2, Random.Range(-1.25f, 1.25f), 0);
			
			// The letter's laid-out local position is saved before the letter is moved onto the
			// planet's screen position.
			tempText.animations[0].animParams[1].vec2 = tempText.transform.localPosition;
			
			tempText.PositionFromMainToGui = _cometPlanet.transform.position;
			tempText.animations[0].animParams[1].vec = tempText.transform.localPosition + tempText.animations[0].animParams[0].vec;
			tempText.SetAnimations(tempText.animations, true);
		}
		
		_letterByLetterTexts[_currentLineIndex].PlayAnimation(
			new string[] { "MoveToSentence" }
			);
	}
	
	/// <summary>
	/// Keeps the spin axis and direction but sets the magnitude to speed. A zero velocity
	/// normalises to zero and stays zero.
	/// </summary>
	void LockRotationSpeed(float speed)
	{
		_planetRb.angularDrag = 0;
		_planetRb.angularVelocity = _planetRb.angularVelocity.normalized * speed;
	}
	
	/// <summary>
	/// A change of direction resets to -minSwipePower before growing. With min 2 and rate 0.1,
	/// repeated right swipes give -2.2, -2.42 and so on, stopping at -maxSwipePower.
	/// </summary>
	void OnSwipeRight(bool isDragging)
	{		
		if(swipePower > 0)
			swipePower = -minSwipePower;
		
		swipePower += swipePower * swipeIncreaseRate;
		
		if(swipePower < -maxSwipePower)
			swipePower = -maxSwipePower;
		
		_planetRb.AddTorque(GalvoTix.CameraManager.MainCamera.transform.up.normalized * swipePower, ForceMode.VelocityChange);
	}
	
	/// <summary>
	/// Mirror of OnSwipeRight for positive power.
	/// </summary>
	void OnSwipeLeft(bool isDragging)
	{						
		if(swipePower < 0)
			swipePower = minSwipePower;

		swipePower += swipePower * swipeIncreaseRate;
		
		if(swipePower > maxSwipePower)
			swipePower = maxSwipePower;
		
		_planetRb.AddTorque(GalvoTix.CameraManager.MainCamera.transform.up.normalized * swipePower, ForceMode.VelocityChange);
	}
	
	/// <summary>
	/// Arrow keys feed the same path as swipes. Only the first touch is read.
	/// </summary>
	void DetectTouch()
	{
		if(Input.GetKeyDown(KeyCode.RightArrow))
		{
			OnSwipeRight(false);
		}
		else if(Input.GetKeyDown(KeyCode.LeftArrow))
		{
			OnSwipeLeft(false);
		}
		
		if(Input.touchCount > 0)
		{    
			Touch touch = Input.GetTouch(0);
			
			switch(touch.phase)
			{
			case TouchPhase.Began:
				
				if(!_isDragging)
				{
					_planetSpark.enableEmission = false;
					
					_lastTouchPos = touch.position;
					SetAngularDrag();
					
					if(_planetBounds.Contains(_lastTouchPos))
					{
						_stableStartTime = Time.realtimeSinceStartup;
						_isDragging = true;
						
						_dragStartPos = touch.position;
						
						// Adds some drag for the drag gesture when none is set.
						if(_planetRb.angularDrag == 0)
						{
							_planetRb.angularDrag = maxAngularDrag;
						}
					}
				}
				break;
			case TouchPhase.Canceled:
			case TouchPhase.Ended:
				
				if(_isDragging)
				{
					_planetSpark.enableEmission = false;
					
					_stableStartTime = 0;
					
					SetAngularDrag();
					_isDragging = false;
				}
				break;
			case TouchPhase.Moved:
				
				if(_isDragging)
				{					
					// check finger velocity
					_touchDelta = new Vector2(touch.position.x - _lastTouchPos.x, touch.position.y - _lastTouchPos.y);
					
					_lastTouchPos = touch.position;
					
					// if the user is stable on stable start a timer and stop rotation
					if(_touchDelta.x == 0 && _planetBounds.Contains(_lastTouchPos))
					{
						if(_stableStartTime > 0)
						{
							if(Time.realtimeSinceStartup - _stableStartTime > 0.15f)
							{
								if(_planetRb.angularVelocity.z > minSparkVelocity)
								{
									_planetSpark.enableEmission = true;
								}
								else
								{
									_planetSpark.enableEmission = false;
								}
								
								_planetRb.angularVelocity = MathS.Vector3Lerp(_planetRb.angularVelocity, Vector3.zero, Time.deltaTime * stableTouchDragPower);
							}
							else
							{
								_planetSpark.enableEmission = false;
							}
						}
						else
						{
							_planetSpark.enableEmission = false;
						}
					}
					else
					{
						// Any horizontal move clears the hold timer, and only a new touch sets it
						// again, so braking then needs a fresh touch.
						_stableStartTime = 0;
						SetAngularDrag();
					}
					
					if(_touchDelta.x != 0)
					{
						// Pulls z spin toward ±normalDragMaxForce, positive for leftward drags,
						// and zeroes x and y. The pull is faster (2.5) when the drag matches the
						// current spin direction and slower (1.5) otherwise.
						if(_planetRb.angularVelocity.z < normalDragMaxForce)
						{						
							_stableStartTime = 0;
							_isDragging = true;
							float dragForce = _touchDelta.x < 0 ? normalDragMaxForce : -normalDragMaxForce;
							float lerpValue = 0;
							
							// If you are swiping in the same direction as the planet's torque
							// lerp torque quickly
							// opposite direction slow lerp
							if(_touchDelta.x < 0 && _planetRb.angularVelocity.z > 0)
								lerpValue = 2.5f;
							else if(_touchDelta.x > 0 && _planetRb.angularVelocity.z < 0)
								lerpValue = 2.5f;
							else
								lerpValue = 1.5f;
							
							_planetRb.angularVelocity = new Vector3(0, 0, MathS.Lerp(_planetRb.angularVelocity.z, dragForce, Time.deltaTime * lerpValue));
						}
					}
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Drag is maxAngularDrag until PlanetShine is first reached, and minAngularDrag after that.
	/// </summary>
	void SetAngularDrag()
	{
		if(_isDragReduceReached)
		{
			_planetRb.angularDrag = minAngularDrag;
		}
		else
		{
			_planetRb.angularDrag = maxAngularDrag;
		}
	}
}
