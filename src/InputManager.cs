/*
 * Turns touches into game actions. Each frame LateUpdate reads the first touch, projects it onto
 * the world plane at height 5, and sends its begin and end to OnBegin and OnEnd. A begin either
 * grabs the nearest planet touch area, which FixedUpdate then pulls toward the finger by setting
 * its velocity, or starts a push that sweeps the finger path every physics step to destroy meteors
 * and knock back asteroids. An end classifies the gesture as a swipe and raises callbacks. Taps,
 * double taps, multi-finger gestures, the back key and a counted input lock are handled alongside.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class InputManager : ExtendedMonoBehaviour
{
    AutoPilot _autoPilot;
    /// <summary>
    /// Finds the AutoPilot component or adds one on first access. LateUpdate reads the backing
    /// field directly, so its autopilot check only takes effect once this property has been read.
    /// </summary>
    public AutoPilot AutoPilot
    {
        get
        {
            if( !_autoPilot )
            {
                _autoPilot = GetComponent<AutoPilot>();
                if( !_autoPilot )
                    _autoPilot = gameObject.AddComponent<AutoPilot>();
            }
            return _autoPilot;
        }
    }

	#region INSPECTOR
    [SerializeField] private float _pushForce = 37.5f;
	public float _pushInterval = .1f;
    [SerializeField] private float _maxSpeedMultiplier = 3f;
    [SerializeField] private float _minDragSpeed = 8.0f;
    [SerializeField] private float _sensivity = .018f;

    // swiping
    [SerializeField] private float _lastTap = -1f;
    [SerializeField] private float _doubleTapTimeOut = .25f;
	[SerializeField] private float _maxSwipeTime = 1f;
	/// <summary>
	/// Set from Screen.width when the field is initialised, using integer halving: a width of 1080
	/// gives 540 * .5 = 270 pixels. A serialized value replaces it, and the threshold is compared
	/// with the touch's screen displacement.
	/// </summary>
	[SerializeField] private float _minSwipeDistance = Screen.width / 2 * .5f;
	[SerializeField] private float _maxLongSwipeTime = .5f;
	/// <summary>
	/// With a width of 1080 this is 540 * .9 = 486 pixels.
	/// </summary>
	[SerializeField] private float _minLongSwipeDistance = Screen.width / 2 * .9f;
    public Action OnBackButtonPressed;
    public Action<bool> OnSwipeLeft;
    public Action<bool> OnSwipeRight;
    public Action<bool> OnLongSwipeLeft;
    public Action<bool> OnLongSwipeRight;
    private float _lastFingerTouchTime;
    /// <summary>
    /// Highest number of fingers down at once during the current multi-touch. It is reported and
    /// reset to zero once every finger has lifted.
    /// </summary>
    private int _highestFingerCount;
    public Action<int> OnMultiTouch;
    public Action OnTap;
    public Action OnDoubleTap;
    public Action<bool> OnSwipeUp;
    public Action<bool> OnSwipeDown;
    #endregion

	private GameObject _activeItem = null;
    public GameObject ActiveItem
    {
        get
        {
            return _activeItem;
        }
    }
	private Rigidbody _activeItemRb;
	private Transform _tempTransform;
	private Transform _activeItemTransform;
	private Vector3 _activeItemHeading;
	private Vector3 _activeItemDirection;
    private Planet _activePlanet;

    public AudioClip inputSound;
    public bool onlyPlayInMenu;

	/// <summary>
	/// Built in Awake from layers 9 and 20. It limits the overlap and sphere casts to colliders on
	/// those layers.
	/// </summary>
	private int _layerMask;

    public float MinDragSpeed
    {
        get { return _minDragSpeed; }
        set { _minDragSpeed = value; }
    }

    public float Sensivity
    {
        get { return _sensivity; }
        set { _sensivity = value; }
    }
	
	private bool _isDragging = false;
    private bool _isPushing = false;

	private float _dragStartTime;
	private float _dragDistanceToTarget;

	private Transform _touchCircle;

	private Vector3 _selectionInWorld;

    public Transform TouchCircle
    {
        get { return _touchCircle; }
    }

	// raycasting
	private RaycastHit[] _hit;
	private Collider[] _checkResults;

	// blocking
	private static Dictionary<string, int> _blockers;
	private static Dictionary<string, int> _blockerLocks;
	private Vector3 _direction = Vector3.zero;
	private Vector3 _heading = Vector3.zero;
	private Vector3 _lastPosition;

    private Vector2 _touchStartPos;
	private float _touchStartTime;

    private void Awake()
    {
        useGUILayout = false;

        // calculate the layermask
		_layerMask = 1 << 9 | 1 << 20;

		// Needs a scene object named "Selection". It stays hidden until a touch begins in the
		// Playing state.
		_touchCircle = GameObject.Find("Selection").transform;
		_touchCircle.gameObject.SetActive(false);

        // Needs a child named "Input Block" with a collider. That collider is enabled while input
        // is locked.
        _inputBlock = transform.FindChild("Input Block").collider;
    }

    private Collider _inputBlock;
    private int _lock;
    /// <summary>
    /// Locks nest: each call adds one to the count, and the block collider stays on until the count
    /// drops back.
    /// </summary>
    public void LockInput()
    {
        _inputBlock.enabled = true;
        _lock++;
    }
    /// <summary>
    /// With two locks, one unlock leaves the count at 1 and the block stays on. Once the count
    /// falls below 1, the count is clamped to 0, so extra unlocks never go negative. Passing forced
    /// clears every lock at once.
    /// </summary>
    public void UnlockInput( bool forced = false )
    {
        _lock--;

        if( _lock < 1 || forced )
        {
            _inputBlock.enabled = false;
            _lock = 0;
        }
    }
    public bool IsLocked 
    { 
        get
        {
            return _lock > 0;
        }
    }

    /// <summary>
    /// Lets callers drive the same path with a world position. The flattened world point drives
    /// selection, and the screen point only records the swipe start. LateUpdate overwrites the
    /// world point whenever a real touch is present.
    /// </summary>
    public void ArtificialTouchBegin( Vector3 touchPosition )
    {
		_selectionInWorld = touchPosition;
        _selectionInWorld = new Vector3( _selectionInWorld.x, 5, _selectionInWorld.z );
		_touchCircle.position = _selectionInWorld;

        OnBegin( GalvoTix.CameraManager.MainCamera.WorldToScreenPoint( touchPosition ) );
    }
    public void ArtificialTouchMove( Vector3 nextPosition )
    {
		_selectionInWorld = nextPosition;
        _selectionInWorld = new Vector3( _selectionInWorld.x, 5, _selectionInWorld.z );
		_touchCircle.position = _selectionInWorld;
    }
    /// <summary>
    /// Ends the touch only if the touch circle is showing, meaning a begin ran during play and
    /// nothing cancelled it since. Like a real touch end, it also stops pushing.
    /// </summary>
    public void ArtificialTouchEnd( Vector3 endPosition )
    {
        if( _touchCircle.gameObject.activeSelf )
        {
            OnEnd( GalvoTix.CameraManager.MainCamera.WorldToScreenPoint( endPosition ) );
            _isPushing = false;
        }
    }

	/// <summary>
	/// Start position and time are recorded in every state, so swipes still work in menus.
	/// Selection and pushing happen only while Playing.
	/// </summary>
	private void OnBegin( Vector2 position )
	{
        _touchStartPos = position;
		_touchStartTime = Time.time;

		if( GalvoTix.instance.CurrentState != GalvoTix.States.Playing )
			return;

		_touchCircle.gameObject.SetActive( true );
        // Releases any planet still selected before a new one is chosen.
        ResetSelectedObject();

		_touchCircle.position = _selectionInWorld;

		_checkResults = Physics.OverlapSphere(_selectionInWorld, 1f, _layerMask );

		GameObject tempGO = null;
		float minSqrDistance = float.MaxValue;
		float distance;
		for( int i = 0; i < _checkResults.Length; i++)
		{
			switch( _checkResults[i].gameObject.tag )
			{
                case "TouchArea":
                    // A meteor's touch area destroys the meteor at once and never becomes a drag
                    // target. Other touch areas compete by squared distance, so areas at 0.4 and
                    // 0.9 pick the 0.4 one's parent.
                    if( _checkResults[i].name.Equals( "Meteor Touch Area" ) )
                    {
                        _checkResults[i].transform.parent.GetComponent<Meteor>().DestructByUser( false );
                    }
                    else
                    {
    					distance = ( _selectionInWorld - _checkResults[ i ].transform.position ).sqrMagnitude;
    					if( distance < minSqrDistance )
    					{
    						minSqrDistance = distance;
    						tempGO = _checkResults[ i ].transform.parent.gameObject;
    					}
                    }
				break;
				default:
				break;
			}
		}

		if( tempGO != null )
		{
			_activeItem = tempGO;
	        _activeItemRb = _activeItem.rigidbody;
			_activeItemTransform = _activeItem.transform;
			tempGO = null;

			_dragStartTime = Time.realtimeSinceStartup;

            _isDragging = true;

			{
	            // The chosen parent must carry a Planet component. Its held-recently flag is
	            // cleared again in OnCancel.
	            _activePlanet = _activeItem.GetComponent<Planet>();
	            _activePlanet.IsHeldRecently = true;
			}
		}
		else if( !_isPushing )
        {
            // Pushing starts only when no planet was grabbed.
            StartPushing();
        }
	}

    private void PlayInputSound()
    {
        GalvoTix.Audio.Play(inputSound, Vector3.zero, false, 128, false);
    }

	/// <summary>
	/// The final push runs first so the last stretch of the finger path is still swept.
	/// </summary>
	private void OnEnd( Vector2 position )
	{
        if( _isPushing )
        {
            Push();
        }

        // Measured in scaled Time.time, unlike drag and tap timing, which use
        // realtimeSinceStartup.
        float dT = Time.time - _touchStartTime;
		float dX;

		// Checked independently of the ordinary swipe. With a width of 1080, a move of dX -500 in
		// 0.3 s passes 486 and fires OnLongSwipeLeft, and it also passes 270 within 1 s, so
		// OnSwipeLeft fires too.
		if( dT < _maxLongSwipeTime
			&& ( OnLongSwipeLeft != null || OnLongSwipeRight != null ) )
		{
			dX = position.x - _touchStartPos.x;
			if( Mathf.Abs( dX ) > _minLongSwipeDistance )
	        {
	            var direction = Mathf.Sign(dX);
				if( direction < 0 )
				{
					if( OnLongSwipeLeft != null )
                        OnLongSwipeLeft( _isDragging );
				}
				else if( direction > 0 )
				{
					if( OnLongSwipeRight != null )
                        OnLongSwipeRight( _isDragging );
				}
			}
		}

		if( dT < _maxSwipeTime )
		{
			// Vertical swipes are tested only when no horizontal swipe handler is set.
			if( OnSwipeLeft != null || OnSwipeRight != null )
			{
				dX = position.x - _touchStartPos.x;

		        if (Mathf.Abs(dX) > _minSwipeDistance)
		        {

		            var direction = Mathf.Sign(dX);

		            if (direction < 0)
					{
						if( OnSwipeLeft != null )
							OnSwipeLeft( _isDragging );
					}
		            else if (direction > 0)
					{
						if( OnSwipeRight != null )
							OnSwipeRight( _isDragging );
					}
		        }
			}
			else if( OnSwipeUp != null || OnSwipeDown != null )
			{
				// dX is reused for the vertical displacement. Screen y grows upward, so a positive
				// value means up.
				dX = position.y - _touchStartPos.y;

				if( Mathf.Abs( dX ) > _minSwipeDistance )
				{
					var direction = Mathf.Sign( dX );
					if( direction < 0 )
					{
						if( OnSwipeDown != null )
							OnSwipeDown( _isDragging );
					}
					else if( direction > 0 )
					{
						if( OnSwipeUp != null )
							OnSwipeUp( _isDragging );
					}
				}
			}
		}
		
        // The selection is cleared on touch end only during play.
        if( GalvoTix.instance.CurrentState == GalvoTix.States.Playing )
        {
		    OnCancel();
        }
	}

	/// <summary>
	/// Hides the circle, clears the planet's held flags and stops dragging. Any push in progress is
	/// left running.
	/// </summary>
	public void OnCancel()
	{
		if( _activeItem && _activePlanet )
		{
			_activePlanet.IsHeldRecently = false;
		}

        _touchCircle.gameObject.SetActive( false );
        ResetSelectedObject();
        _isDragging = false;
	}

	/// <summary>
	/// Dragging stops when the item is deactivated, its planet is no longer held, or the drag flag
	/// was cleared.
	/// </summary>
	private void FixedUpdate()
	{
		if( _activeItem )
		{
			if( !_activeItem.activeSelf
				|| !_activePlanet.IsHeld
                || !_isDragging )
			{
				OnCancel();
			}
	        else if( Time.realtimeSinceStartup - _dragStartTime > _sensivity && !_activeItemRb.isKinematic )
	        {
				_activeItemHeading = _selectionInWorld - _activeItemTransform.position;
		        _dragDistanceToTarget = _activeItemHeading.sqrMagnitude;

	    		if( _dragDistanceToTarget > 0f )
	    		{
			        _dragDistanceToTarget = Mathf.Sqrt( _dragDistanceToTarget );
			        _activeItemDirection = _activeItemHeading / _dragDistanceToTarget;

			        // Speed grows with distance: 2 units gives 6. The floor applies only beyond 3
			        // units, but with the defaults of 3 and 8 any such distance already yields
			        // over 9.
			        var speedToApply = _maxSpeedMultiplier * _dragDistanceToTarget;
			        if( speedToApply < _minDragSpeed && _dragDistanceToTarget > 3f )
			            speedToApply = _minDragSpeed;

			        _activeItemRb.velocity = _activeItemDirection * speedToApply;
			    }
			}
		}

        // While the finger stays down, the path is swept every physics step.
        if( _isPushing )
        {
            Push();
        }
	}

	private void LateUpdate()
	{
        if( _autoPilot && _autoPilot.IsAutoPilotActive )
            return;

        // In this state any selection is dropped every frame, but the rest of the input still
        // runs.
        if( GalvoTix.instance.CurrentState == GalvoTix.States.Ouroburos )
        {
            OnCancel();
        }

		// A single tap is reported only after the timeout passes without a second tap. With a .25
		// timeout, a tap at 10.0 fires OnTap once real time passes 10.25.
		if( _lastTap != -1f && Time.realtimeSinceStartup - _lastTap > _doubleTapTimeOut )
        {
            if( GalvoTix.Tutorial.IsEnabled )
            {
                if( GalvoTix.Tutorial.CurrentInGameTutorial == TutorialManager.InGameTutorialType.Meteor 
                    || GalvoTix.Tutorial.CurrentInGameTutorial == TutorialManager.InGameTutorialType.SpecialPlanet 
                    || GalvoTix.Tutorial.CurrentInGameTutorial == TutorialManager.InGameTutorialType.AsteroidField )
                {
                    // During these tutorial steps, a tap more than .5 s after a tutorial object
                    // spawned ends slow motion.
                    if( Time.realtimeSinceStartup - GalvoTix.Tutorial.LastTutorialObjectSpawned > .5f )
                        GalvoTix.Game.ForceExitSlowMotion();
                }
            }

            if( OnTap != null )
                OnTap();

			_lastTap = -1f;
        }

		if( Input.GetKeyUp (KeyCode.Escape) )
        {
            // The lock is checked through GalvoTix.Input, together with the UI block flag and the
            // popup state.
            if( OnBackButtonPressed != null && !GalvoTix.GUI.UiManager.blockInput && !GalvoTix.Input.IsLocked && !GalvoTix.GUI.PopUp.IsShown )
                OnBackButtonPressed();
        }
        
        // Counts fingers that have not ended or been cancelled and keeps the peak. When exactly
        // one touch remains, neither branch runs, so the peak survives until all fingers lift. For
        // example, two fingers and then three report OnMultiTouch(3).
        if( Input.touchCount > 1 )
        {
            var fingerCount = 0;
            for (int i = 0; i < Input.touches.Length; i++)
            {
                if( Input.touches[i].phase != TouchPhase.Canceled
                  && Input.touches[i].phase != TouchPhase.Ended )
                {
                    ++fingerCount;
                }

            }

            if( fingerCount > 1 )
            {
                if( _highestFingerCount <= fingerCount )
                    _highestFingerCount = fingerCount;
            }
        }
        else if( Input.touchCount == 0 && _highestFingerCount > 1 )
        {
            if( OnMultiTouch != null )
                OnMultiTouch( _highestFingerCount );

            _highestFingerCount = 0;
        }

		// Only the first touch drives selection, drag and push.
		if( Input.touchCount > 0 )
        {
      		// get a touch
    		var touch = Input.GetTouch(0);
		  	
		  	// calculate it's projection in the world
		    _selectionInWorld = GalvoTix.CameraManager.MainCamera.ScreenToWorldPoint( touch.position );
		    _selectionInWorld = new Vector3( _selectionInWorld.x, 5, _selectionInWorld.z );

            switch (touch.phase)
            {
                case TouchPhase.Began:
					// Tap timing is updated before OnBegin for each new touch.
					DetectTapDoubleTaps();
                    OnBegin(touch.position);
                    break;

                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    OnEnd(touch.position);
                    _isPushing = false;

                    // With onlyPlayInMenu set, the sound plays only outside the Playing state;
                    // otherwise it plays on every touch end.
                    if( onlyPlayInMenu )
                    {
                        if( GalvoTix.instance.CurrentState != GalvoTix.States.Playing )
                            PlayInputSound();
                    }
                    else
                        PlayInputSound();
                break;
            }

        }
		else if( _touchCircle.gameObject.activeSelf )
		{
			// A selection left showing with no touches is cancelled.
			OnCancel();
		}

		// The circle follows the last projected point every frame, even with no touch.
		_touchCircle.position = _selectionInWorld;
	}

	/// <summary>
	/// A value of -1 means no tap is pending. The first tap stores its time; a second tap within
	/// the timeout fires OnDoubleTap, or OnTap if no double-tap handler exists, and clears the
	/// pending tap.
	/// </summary>
	private void DetectTapDoubleTaps()
	{
        if( Time.realtimeSinceStartup - _lastTap < _doubleTapTimeOut )
        {
            if( OnDoubleTap != null )
                OnDoubleTap();
            else if( OnTap != null )
                OnTap();

            _lastTap = -1f;
        }
        else
        {
            _lastTap = Time.realtimeSinceStartup;
        }
	}

    /// <summary>
    /// Records where the first sweep starts.
    /// </summary>
    private void StartPushing()
    {
        _lastPosition = _selectionInWorld;
        _isPushing = true;
    }

	/// <summary>
	/// Sweeps a sphere of radius 1.5 from the previous point. If the move is at most sqrt(15),
	/// about 3.87 units, it casts 1.5 units along world forward instead. A move of 5 units gives
	/// sqrMagnitude 25 and casts 5 units along the path.
	/// </summary>
	private void Push()
	{
        _heading = _selectionInWorld - _lastPosition;

		var distance = _heading.sqrMagnitude;
		if( distance > 15f )
		{
			distance = Mathf.Sqrt( distance );
            _direction = _heading / distance;
		}
		else
		{
			distance = 1.5f;
            _direction = Vector3.forward;
		}

        _hit = Physics.SphereCastAll( _lastPosition, 1.5f, _direction, distance, _layerMask );

        for (int i = 0; i < _hit.Length; i++)
		{
			_tempTransform = _hit[i].transform;
			switch(_tempTransform.tag)
			{
				case "Meteor":
                    // Meteors are swept away only when no planet is being dragged.
                    if( !_activeItem )
                    {
					    _tempTransform.GetComponent<Meteor>().DestructByUser( false );
                    }
				break;
				case "Asteroid":
					if( _tempTransform.collider.enabled )
					{
                        // An asteroid within 1 unit of the sweep start is destroyed outright.
                        // Otherwise it is blown away from that point and then handed to
                        // WaitAndDestroy.
                        if( ( _lastPosition - _tempTransform.position ).sqrMagnitude < 1.0f )
                        {
						    _tempTransform.GetComponent<Asteroid>().DestructByUser ();
                        }
                        else
                        {
	                        _tempTransform.rigidbody.AddExplosionForce( _pushForce, _lastPosition, 0 );

	                        _tempTransform.GetComponent<Asteroid>().WaitAndDestroy();
                        }
					}
				break;
				default:
				break;
			}
		}
        // The next sweep starts where this one ended.
        _lastPosition = _selectionInWorld;
	}

	/// <summary>
	/// Forces the planet's release and drops the item and drag start time.
	/// </summary>
	private void ResetSelectedObject()
	{
		if( _activePlanet )
		{
			_activePlanet.CancelHeldForced( false );
		}
		_activeItem = null;
		
		_dragStartTime = 0;
	}
}
