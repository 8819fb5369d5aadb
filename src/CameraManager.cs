/*
 * Drives the game's camera rig. Awake finds the cameras by name, and each LateUpdate runs whatever
 * per-frame routine the _update delegate holds: LockToTarget, Playing or DoNothing. GalvoTix state
 * changes choose that routine, the lock rotation mode and the clip planes, and they start
 * coroutines that blend between the locked and playing views, each ending by setting _update. A
 * separate looping coroutine smooths the focus point into _tempTransformPosition, which
 * LockToTarget reads each frame. The kill-cam zoom coroutines also drive Time.timeScale, and when
 * they finish they move the game to GameOver.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Manages the camera system for the game
/// </summary>
public class CameraManager : StateMachineBase {
	#region Fields

	/// <summary>
	/// World point at viewport (0.9, 0.9) on the main camera's near plane, refreshed from
	/// LateUpdate about every 0.1 s of real time.
	/// </summary>
	private Vector3 _screenTopRight;
	private GameCameraMode cameraMode;
	private GameObject _target;
	/// <summary>
	/// Fixed point followed when no GameObject target is set; read by TransitionBetweenTransforms
	/// and TransitionFromPlayingToLock.
	/// </summary>
	private Vector3 _targetPosition;
	/// <summary>
	/// Rotation approached in Fixed lock mode; set only by SetTarget(Vector3, Quaternion).
	/// </summary>
	private Quaternion _targetRotation;
	private CameraLockMode _randomCameraMode;
	private Transform _transform;
	/// <summary>
	/// Rotation approached in Random lock mode; re-rolled by SetRandomLockRotation every 7 s while
	/// Random is active.
	/// </summary>
	private Quaternion _lockRotation;
	private bool _slowMo;

	/// <summary>
	/// These two slow-motion values take effect only in Smart mode while SlowMo is set.
	/// </summary>
	public float slowMotionRotateSpeed;
	public float slowMotionFollowSpeed;
	/// <summary>
	/// Progress gained per second by the lock/playing transitions; 0.5 makes a transition last
	/// about 2 s.
	/// </summary>
	private float _lockToPlayingTransitionSpeed;
	private float _lockMainCameraOrtoZoom;
	/// <summary>
	/// Z offset behind the focus in the locked view; in locked mode _currentFollowSpeed is lerped
	/// toward this value and used as that offset.
	/// </summary>
	private float _lockFollowDistance;
	public float _currentRotateSpeed;
	public float _currentFollowSpeed;
	/// <summary>
	/// Real-time stamps that LateUpdate uses to throttle the two viewport calculations.
	/// </summary>
	private float _lastCenterUpdate;
	private float _lastTopRightUpdate;
	private Vector3 _position;
	private Transform _targetTransform;
	private Rigidbody _targetRb;
	/// <summary>
	/// Per-frame camera routine called from LateUpdate; states and transitions swap it between
	/// LockToTarget, Playing and DoNothing.
	/// </summary>
	private System.Action _update;
	private Vector3 _pos;

	private Camera _mainCamera;
	private Camera _perspectiveCamera;
	private Camera _uiCamera;
	private Camera _cloudCamera;

	/// <summary>
	/// Set in Awake to Cross(up, forward) = (1, 0, 0); its dot product with the target velocity
	/// decides the sign of the yaw angle.
	/// </summary>
	private Vector3 _referenceRight;
	private Vector3 _targetDirection;
	/// <summary>
	/// Read and updated by PlayingOld.
	/// </summary>
	private float _currentSpeedMultiplier;
	private float _targetSpeedMultiplier;
	/// <summary>
	/// Captured when leaving InitialLoading; restored when Random mode starts and used as the
	/// fallback in SetLockZoom.
	/// </summary>
	private float _initialSizeMainCam;
	/// <summary>
	/// Smoothed focus point, written each frame by TransitionBetweenTransforms and read by
	/// LockToTarget.
	/// </summary>
	private Vector3 _tempTransformPosition;

	// Animation of time scale during zoom effects
	// If this is false, the animation will be interrupted and the game will play normally
	private bool _animateTimeScale = true;

	/// <summary>
	/// Defaults only; the CameraMode setter overwrites the distance and the rotate speed.
	/// </summary>
	public float cameraFollowDistance = 10f;
	public float normalRotateSpeed = 2f;
	public float normalFollowSpeed = 2f;
	public float zoomSpeed = 1f;
	/// <summary>
	/// Added to the slow-motion follow speed in Smart mode; recomputed by
	/// CalculateDistanceFromCenter.
	/// </summary>
	private float _dtcFollowFactor = 1f;
	/// <summary>
	/// Duration in real seconds of TransitionBetweenTransforms' blend toward a new focus.
	/// </summary>
	private float _targetTransitionTime = 1f;

	#endregion

	#region Enums

	/// <summary>
	/// Chooses the locked-view rotation: Normal faces along the target's velocity, Fixed uses
	/// _targetRotation, Random uses _lockRotation.
	/// </summary>
	public enum CameraLockMode {
		Normal,
		Fixed,
		Random,
	}

	/// <summary>
	/// Smart mode enables the slow-motion follow and rotate speeds and the distance-from-center
	/// factor.
	/// </summary>
	public enum GameCameraMode {
		Normal,
		Smart,
	}

	#endregion

	#region Properties

	public Vector3 ScreenTopRight {
		get {
			return _screenTopRight;
		}
	}

	public GameCameraMode CameraMode {
		get {
			return cameraMode;
		}

		// Normal sets follow distance 3.4 and rotate speed 1, Smart sets 2 and 0.7; any other
		// value is only stored.
		set {
			switch(value) {
				case GameCameraMode.Normal:
					cameraFollowDistance = 3.4f;
					normalRotateSpeed = 1f;
					break;

				case GameCameraMode.Smart:
					cameraFollowDistance = 2f;
					normalRotateSpeed = 0.7f;
					break;
			}

			cameraMode = value;
		}
	}

	public GameObject Target {
		get {
			return _target;
		}
	}

	public CameraLockMode RandomCameraMode {
		get {
			return _randomCameraMode;
		}

		// Normal and Fixed stop the rotation re-rolls and reset the follow speed, but they leave
		// the clip planes as they are; PlayingMode restores those.
		set {
			switch(value) {
				case CameraLockMode.Normal:
					CancelInvoke("SetRandomLockRotation");
					_randomCameraMode = value;
					_currentFollowSpeed = normalFollowSpeed;
					break;

				case CameraLockMode.Fixed:
					CancelInvoke("SetRandomLockRotation");
					_randomCameraMode = value;
					_currentFollowSpeed = normalFollowSpeed;
					break;

				case CameraLockMode.Random:
					// Already Random: returning here keeps a second InvokeRepeating from stacking
					// on the running 7 s re-roll.
					if(_randomCameraMode == CameraLockMode.Random) {
						break;
					}

					_randomCameraMode = value;
					CancelInvoke("PlayingMode");
					// PlayingMode later sets these back to 150 and 0.3; the pending PlayingMode
					// call was cancelled just above.
					_perspectiveCamera.farClipPlane = 2000f;
					_mainCamera.nearClipPlane = -10f;
					InvokeRepeating("SetRandomLockRotation", 0, 7);
					_mainCamera.orthographicSize = _initialSizeMainCam;
					_update = LockToTarget;
					break;
			}
		}
	}

	public bool SlowMo {
		get {
			return _slowMo;
		}

		set {
			_slowMo = value;
		}
	}

	public Camera MainCamera {
		get {
			return _mainCamera;
		}
	}

	public Camera PerspectiveCamera {
		get {
			return _perspectiveCamera;
		}
	}

	public Camera UiCamera {
		get {
			return _uiCamera;
		}
	}

	public Camera CloudCamera {
		get {
			return _cloudCamera;
		}
	}

	#endregion

	/// <summary>
	/// Cameras are matched by exact name; any field with no match stays null, and later code
	/// dereferences the main and perspective cameras.
	/// </summary>
	void Awake() {
		useGUILayout = false;

		_transform = transform;

		// Automatically get cameras
		for(var i = 0; i < Camera.allCameras.Length; i++) {
			switch(Camera.allCameras[i].name) {
				case "Main Camera":
					_mainCamera = Camera.allCameras[i];
					break;

				case "Perspective":
					_perspectiveCamera = Camera.allCameras[i];
					break;

				case "Clouds":
					_cloudCamera = Camera.allCameras[i];
					break;

				case "[]UI Camera":
					_uiCamera = Camera.allCameras[i];
					break;
			}

			// An eventMask of 0 stops every active camera from sending mouse events to objects.
			Camera.allCameras[i].eventMask = 0;
		}

		// Nothing moves the camera until a state change picks a routine.
		_update = DoNothing;
		_currentSpeedMultiplier = 0.01f;

		// Set the random rotation for the lock mode
		SetRandomLockRotation();

		_referenceRight = Vector3.Cross(Vector3.up, Vector3.forward);
	}

	void OnEnable() {
		GalvoTix.instance.OnStateChanged += GalvoTix_OnStateChanged;
	}

	void OnDisable() {
		GalvoTix.instance.OnStateChanged -= GalvoTix_OnStateChanged;
	}

	/// <summary>
	/// Acts only when the target actually changes. A null target clears the references and stops
	/// the smoothing coroutine, which leaves _tempTransformPosition at its last value. A new target
	/// restarts the smoothing from the camera's current position. A target without a rigidbody
	/// leaves Playing doing nothing.
	/// </summary>
	public void SetTarget(GameObject target) {
		if(_target != target) {
			StopCoroutine("TransitionBetweenTransforms");

			if(!target) {
				_target = null;
				_targetTransform = null;
				_targetRb = null;
				return;
			}

			_target = target;
			_targetTransform = _target.transform;
			_targetRb = _target.rigidbody;

			StartCoroutine("TransitionBetweenTransforms");
		}
	}

	public void SetTarget(Vector3 targetPosition, Quaternion targetRotation) {
		// Clearing the GameObject target first makes the point-following branches use the position
		// set below.
		if(_target)
			SetTarget((GameObject)null);
		
		_targetRotation = targetRotation;
		SetTarget(targetPosition);
	}

	/// <summary>
	/// Unlike the GameObject overload, this restarts the blend even when the position is unchanged.
	/// </summary>
	public void SetTarget(Vector3 targetPosition) {
		if(_target)
			SetTarget((GameObject)null);
		
		_targetPosition = targetPosition;
		StopCoroutine("TransitionBetweenTransforms");
		StartCoroutine("TransitionBetweenTransforms");
	}

	public void SetTargetTransitionTime(float value) {
		// Negative durations become 1 s. Zero is kept and makes the focus jump straight to the
		// target, because the dividing branch needs the current time to be before targetTime.
		if(value < 0) {
			value = 1f;
		}

		_targetTransitionTime = value;
		StopCoroutine("TransitionBetweenTransforms");
		StartCoroutine("TransitionBetweenTransforms");
	}

	void SetRandomLockRotation() {
		// The integer Random.Range excludes its maximum, so pitch falls in 45–89, roll in 0–44,
		// and yaw anywhere in 0–360.
		_lockRotation = Quaternion.Euler(Random.Range(45, 90), Random.value * 360f, Random.Range(0, 45));
	}

	// Use this for initialization
	void Start() {
		// Management of camera settings.
		_perspectiveCamera.fieldOfView = 45;
	}

	/// <summary>
	/// Restores the playing-view clip planes; called directly, or from MainMenu after 5 s unless
	/// Random mode cancels it first.
	/// </summary>
	void PlayingMode() {
		_perspectiveCamera.farClipPlane = 150f;
		_mainCamera.nearClipPlane = 0.3f;
	}

	/// <summary>
	/// A speed of zero or less falls back to 0.5. Both transitions are stopped before one starts,
	/// so only one of them sets _update. During a transition _update is DoNothing, so a repeated
	/// call restarts the transition. Calling for the playing view while already in Playing
	/// re-applies Normal mode and the clip planes without a transition.
	/// </summary>
	public void LockMode(bool isLocked = true, float speed = 0.5f) {
		if(speed <= 0) {
			_lockToPlayingTransitionSpeed = 0.5f;
		} else {
			_lockToPlayingTransitionSpeed = speed;
		}

		if(isLocked) {
			if(_update != LockToTarget) {
				StopCoroutine("TransitionFromLockToPlaying");
				StopCoroutine("TransitionFromPlayingToLock");
				StartCoroutine("TransitionFromPlayingToLock");
			} else {
				_update = LockToTarget;
			}
		} else {
			if(_update != Playing) {
				StopCoroutine("TransitionFromLockToPlaying");
				StopCoroutine("TransitionFromPlayingToLock");
				StartCoroutine("TransitionFromLockToPlaying");
			} else if(_update != DoNothing) {
				RandomCameraMode = CameraLockMode.Normal;
				PlayingMode();
				_update = Playing;
			}
		}
	}

	/// <summary>
	/// Re-applies the camera setup for the current state as if it had just been entered.
	/// </summary>
	public void AutoMode() {
		GalvoTix_OnStateChanged();
	}

	/// <summary>
	/// Speeds are reset first, based on the state being left. Leaving InitialLoading also captures
	/// the starting orthographic size and zeroes the lock offset.
	/// </summary>
	void GalvoTix_OnStateChanged() {
		if(GalvoTix.instance.PreviousState == GalvoTix.States.InitialLoading) {
			_initialSizeMainCam = _mainCamera.orthographicSize;
			_lockMainCameraOrtoZoom = _initialSizeMainCam;
			_lockFollowDistance = 0f;
			_currentFollowSpeed = cameraFollowDistance;
			_currentFollowSpeed = normalFollowSpeed;
			_currentRotateSpeed = normalRotateSpeed;
		} else if(GalvoTix.instance.PreviousState == GalvoTix.States.CustomizationPreview) {
			_currentFollowSpeed = normalFollowSpeed;
			_currentRotateSpeed = normalRotateSpeed;
		}

		switch(GalvoTix.instance.CurrentState) {
			case GalvoTix.States.KillCam:
				// DoNothing leaves the camera to the CameraZoomIn coroutine alone.
				_update = DoNothing;
				RandomCameraMode = CameraLockMode.Normal;
				SlowMo = false;
				StartCoroutine("CameraZoomIn");
				break;

			case GalvoTix.States.MainMenu:
				// Do only this if we are coming directy from loading.
				if(GalvoTix.instance.PreviousState != GalvoTix.States.Countdown) {
					RandomCameraMode = CameraLockMode.Normal;
					Invoke("PlayingMode", 5f);
				}
				
				_update = LockToTarget;
				
				// Do only the random once if we are not resetting MainMenu
				if(GalvoTix.instance.PreviousState != GalvoTix.States.Restarting) {
					RandomCameraMode = CameraLockMode.Random;
				}
				break;

			case GalvoTix.States.OneShot:
				_update = LockToTarget;
				RandomCameraMode = CameraLockMode.Random;
				break;

			case GalvoTix.States.Ouroburos:
				// A speed of 0.1 makes the move into the locked view take about 10 s.
				LockMode(true, 0.1f);
				break;

			case GalvoTix.States.Stats:
			case GalvoTix.States.Secrets:
			case GalvoTix.States.Info:
			case GalvoTix.States.ResourceMarket:
			case GalvoTix.States.Store:
			case GalvoTix.States.Achivements:
			case GalvoTix.States.GameOver:
			case GalvoTix.States.Closing:
			case GalvoTix.States.LeaderBoard:
				_update = LockToTarget;
				RandomCameraMode = CameraLockMode.Random;
				break;

			case GalvoTix.States.Objectives:
			case GalvoTix.States.Settings:
				// Coming from Paused, the camera stays frozen where it was.
				if(GalvoTix.instance.PreviousState != GalvoTix.States.Paused) {
					_update = LockToTarget;
					RandomCameraMode = CameraLockMode.Random;
				} else {
					_update = DoNothing;
				}
				break;

			case GalvoTix.States.Playing:
				// && binds tighter than ||, so the playing view is used when the tutorial is
				// disabled, completed, or in its initial part; otherwise the camera stays locked.
				if(!GalvoTix.Tutorial.IsEnabled || (GalvoTix.Tutorial.IsEnabled && GalvoTix.Tutorial.isTutorialCompleted || GalvoTix.Tutorial.IsInitialTutorialActive)) {
					if(GalvoTix.instance.PreviousState == GalvoTix.States.Ouroburos) {
						LockMode(false, 0.1f);
					} else {
						LockMode(false, 0.5f);
					}
				} else {
					LockMode(true, 0.5f);
				}
				break;

			case GalvoTix.States.CustomizationPreview:
				_update = LockToTarget;
				RandomCameraMode = CameraLockMode.Normal;
				_lockRotation = Quaternion.Euler(90f, 0f, 0f);
				break;

			case GalvoTix.States.Restarting:
				// Freezes the camera but arms Random mode, so its rotation re-rolls keep running.
				_update = DoNothing;
				RandomCameraMode = CameraLockMode.Random;
				break;

			default:
				_update = DoNothing;
				RandomCameraMode = CameraLockMode.Normal;
				break;
		}
	}

	/// <summary>
	/// Runs only in Smart mode during slow motion. It takes the viewport center at height 5 and
	/// scales its distance to the target. Example: a distance of 10 with slowMotionFollowSpeed 0.2
	/// gives 10 / 5 * 0.3 = 0.6. The timestamp is updated in every case, so calls stay throttled.
	/// </summary>
	void CalculateDistanceFromCenter() {
		if(cameraMode == GameCameraMode.Smart && _slowMo) {
			_pos = _mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, _mainCamera.nearClipPlane));
			_pos = new Vector3(_pos.x, 5f, _pos.z);

			if(_targetTransform != null) {
				_dtcFollowFactor = (_pos - _targetTransform.position).magnitude / 5f * (0.5f - slowMotionFollowSpeed);
			}
		}
		
		_lastCenterUpdate = Time.realtimeSinceStartup;
	}

	void CalculateTopRight() {
		_screenTopRight = _mainCamera.ViewportToWorldPoint(new Vector3(0.9f, 0.9f, _mainCamera.nearClipPlane));
		_lastTopRightUpdate = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Leaves _animateTimeScale as it is and forces normal time at once.
	/// </summary>
	public void StopKillCamAnimations() {
		StopCoroutine("CameraZoomIn");
		StopCoroutine("CameraZoomOut");
		Time.timeScale = 1f;
	}

	/// <summary>
	/// Needs _target to be set. It steps over exactly 100 frames, not seconds. The orthographic
	/// size shrinks by zoom²/5, reaching 5 at the end; halfway, zoom is 2.5, so the size is 1.25
	/// smaller. The camera moves to above the target at height 10.
	/// </summary>
	IEnumerator CameraZoomIn() {
		_animateTimeScale = true;

		Vector3 firstPos = _mainCamera.transform.position;
		Vector3 targetPos = _target.transform.position;
		targetPos = new Vector3(targetPos.x, 10f, targetPos.z);

		float zoomStartMain = _mainCamera.orthographicSize;
		float anim = 0f;
		float rotation = 0f;
		float zoom = 0f;

		float maximumAnim = 1f;
		float maximumRotate = 0.07f;
		float maximumZoom = 5f;
		float totalSteps = 100;

		float animRate = (maximumAnim - anim) / totalSteps;
		float zoomRate = (maximumZoom - zoom) / totalSteps;
		float rotationRate = (maximumRotate - rotation) / totalSteps;

		for(int i = 0; i < totalSteps; i++) {
			anim += animRate;
			rotation += rotationRate;
			zoom += zoomRate;

			float scale = zoom * zoom / maximumZoom;
			_mainCamera.orthographicSize = zoomStartMain - scale;
			_mainCamera.transform.position = MathS.Vector3Lerp(firstPos, targetPos, anim);

			scale = anim * anim / maximumAnim;

			// Leaving KillCam mid-zoom clears the flag, so the zoom-out eases time back to normal
			// instead of running the GameOver hand-off.
			if(GalvoTix.instance.CurrentState != GalvoTix.States.KillCam) {
				_animateTimeScale = false;
				StartCoroutine(CameraZoomOut());
				break;
			}

			// (1 - scale) * 0.1 never exceeds 0.1, so with the clamp below, time runs at 0.1
			// throughout the zoom-in.
			Time.timeScale = (1f - scale) * 0.1f;
			if(Time.timeScale < 0.1f) {
				Time.timeScale = 0.1f;
			}

			yield return null;

			// Applied after the yield. The spin grows quadratically to 0.07² / 0.07 = 0.07 degrees
			// per frame on the last step.
			scale = rotation * rotation / maximumRotate;
			_mainCamera.transform.Rotate(Vector3.up, scale);
		}

		yield return null;

		// When interrupted, the zoom-out was already started inside the loop.
		if(_animateTimeScale) {
			StartCoroutine("CameraZoomOut");
		}
	}

	/// <summary>
	/// The zoom-out grows the orthographic size to exactly 12 over 35 frames, since maximumZoom is
	/// 12 minus the starting size.
	/// </summary>
	IEnumerator CameraZoomOut() {
		float zoomStartMain = _mainCamera.orthographicSize;
		float timeScaleStart = 0.4f;

		if(_animateTimeScale) {
			yield return StartCoroutine(WaitForSecondsRealTime(0.3f));
		}

		float anim = 0f;
		float zoom = 0f;
		float maximumAnim = 0.6f;
		float maximumZoom = 12f - zoomStartMain;
		float totalSteps = 35;

		float animRate = (maximumAnim - anim) / totalSteps;
		float zoomRate = (maximumZoom - zoom) / totalSteps;

		for(int i = 0; i < totalSteps; i++) {
			anim += animRate;
			zoom += zoomRate;

			_mainCamera.orthographicSize = zoomStartMain + zoom * zoom / maximumZoom;

			if(!_animateTimeScale) {
				// totalSteps is a float, so i / totalSteps is a fraction from 0 to about 0.97.
				Time.timeScale = MathS.Lerp(Time.timeScale, 1f, i / totalSteps);
				yield return null;
			} else if(GalvoTix.instance.CurrentState != GalvoTix.States.KillCam) {
				_animateTimeScale = false;
				yield return null;
			} else {
				// This rises from 0.4 to 0.4 + 0.36 / 0.6 = 1.0 on the last step.
				Time.timeScale = timeScaleStart + anim * anim / maximumAnim;
				yield return null;
			}
		}

		Time.timeScale = 1f;

		yield return null;

		Debug.Log("End : " + GalvoTix.instance.CurrentState);
		
		// Only an uninterrupted kill-cam, still in KillCam after a further 0.5 s, moves the game
		// to GameOver.
		if(_animateTimeScale && GalvoTix.instance.CurrentState == GalvoTix.States.KillCam) {
			yield return StartCoroutine(WaitForSecondsRealTime(0.5f));

			yield return null;

			GalvoTix.instance.CurrentState = GalvoTix.States.GameOver;
		}
	}

	public void SetLockZoom(float mainCameraZoom) {
		// Negative values restore the size captured when leaving InitialLoading.
		if(mainCameraZoom < 0) {
			_lockMainCameraOrtoZoom = _initialSizeMainCam;
		} else {
			_lockMainCameraOrtoZoom = mainCameraZoom;
		}
	}

	public void SetLockFollowDistance(float followDistance) {
		// LockToTarget and TransitionFromPlayingToLock reach this offset gradually, not at once.
		_lockFollowDistance = followDistance;
	}

	/// <summary>
	/// Sets the orthographic size from a speed multiplier clamped to 7–9; multiplier 0 gives 7 and
	/// 4 gives 8. It places the camera along the target's velocity, scales the follow speed by the
	/// multiplier, and faces along the heading.
	/// </summary>
	void PlayingOld() {
		if(cameraMode == GameCameraMode.Smart) {
			if(_slowMo) {
				_currentRotateSpeed = MathS.LerpUnclamped(_currentRotateSpeed, slowMotionRotateSpeed, Time.fixedDeltaTime);
			} else {
				_currentRotateSpeed = MathS.LerpUnclamped(_currentRotateSpeed, normalRotateSpeed, Time.deltaTime);
			}
		} else {
			_currentRotateSpeed = MathS.LerpUnclamped(_currentRotateSpeed, normalRotateSpeed, Time.deltaTime);
		}

		_currentSpeedMultiplier = MathS.Lerp(_currentSpeedMultiplier, _targetSpeedMultiplier, Time.deltaTime);

		_mainCamera.orthographicSize = MathS.LerpUnclamped(_mainCamera.orthographicSize, Mathf.Clamp(4f + _currentSpeedMultiplier, 7f, 9f), Time.deltaTime * zoomSpeed);

		if(_targetRb) {
			_targetDirection = _targetRb.velocity;
			_targetSpeedMultiplier = _targetDirection.magnitude;
			_position = _targetTransform.position + _targetDirection.normalized * cameraFollowDistance;
			_position.y = 10f;
		} else {
			_targetDirection = Vector3.zero;
		}

		_transform.position = MathS.Vector3Lerp(_transform.position, _position, Time.deltaTime * _currentFollowSpeed * _currentSpeedMultiplier);
		_transform.rotation = Quaternion.Lerp(_transform.rotation, Quaternion.Euler(90f, (Vector3.Dot(_targetDirection, _referenceRight) > 0 ? 1f : -1f) * Vector3.Angle(_targetDirection, Vector3.forward), 0), Time.deltaTime * _currentRotateSpeed);
	}

	void Playing() {
		// Without a rigidbody there is no velocity to steer by, so the camera keeps its last pose.
		if(!_targetRb) {
			return;
		}

		_targetDirection = _targetRb.velocity;

		// Zoom target example: a SpeedMultiplier of 2 gives Clamp(10, 9, 11) = 10.
		_mainCamera.orthographicSize = MathS.LerpUnclamped(_mainCamera.orthographicSize, Mathf.Clamp(8f + GalvoTix.Level.SpeedMultiplier, 9f, 11f), Time.deltaTime * zoomSpeed);

		if(cameraMode == GameCameraMode.Smart) {
			if(_slowMo) {
				_currentFollowSpeed = MathS.LerpUnclamped(_currentFollowSpeed, slowMotionFollowSpeed + _dtcFollowFactor, Time.deltaTime);
				_currentRotateSpeed = MathS.LerpUnclamped(_currentRotateSpeed, slowMotionRotateSpeed, Time.fixedDeltaTime);
			} else {
				_currentFollowSpeed = MathS.LerpUnclamped(_currentFollowSpeed, normalFollowSpeed, Time.deltaTime);
				_currentRotateSpeed = MathS.LerpUnclamped(_currentRotateSpeed, normalRotateSpeed, Time.deltaTime);
			}
		} else {
			_currentFollowSpeed = MathS.LerpUnclamped(_currentFollowSpeed, normalFollowSpeed, Time.deltaTime);
			_currentRotateSpeed = MathS.LerpUnclamped(_currentRotateSpeed, normalRotateSpeed, Time.deltaTime);
		}

		// Signed yaw from world forward to the velocity: (1, 0, 1) gives +45 and (-1, 0, 0) gives
		// -90.
		float wantedRotationAngle = (Vector3.Dot(_targetDirection, _referenceRight) > 0 ? 1f : -1f) * Vector3.Angle(_targetDirection, Vector3.forward);
		float currentRotationAngle = _transform.eulerAngles.y;

		currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, _currentRotateSpeed * Time.deltaTime);
		Quaternion rotation = Quaternion.Euler(90, currentRotationAngle, 0);

		// Pitching by 90 turns Vector3.up into the heading direction, so the camera sits
		// cameraFollowDistance ahead of the target along its travel.
		_transform.position = _targetTransform.position + (rotation * Vector3.up) * cameraFollowDistance;
		_transform.rotation = rotation;

		_transform.position = new Vector3(_transform.position.x, 10, _transform.position.z);
	}

	/// <summary>
	/// Needs both the target rigidbody and the target transform. _targetPos starts at zero to force
	/// the first pass. The loop ends once the camera is within 0.1 of the computed spot, or once
	/// progress has reached 1. Only then do Normal mode, the playing clip planes and Playing take
	/// over.
	/// </summary>
	IEnumerator TransitionFromLockToPlaying() {
		_update = DoNothing;

		Vector3 _targetPos = Vector3.zero;
		float _startRot = _transform.eulerAngles.y;
		float progress = 0f;
		float nonLinearProgress = 0f;

		yield return null;

		while(Vector3.Distance(_transform.position, _targetPos) > 0.1f && (_targetPos == Vector3.zero || progress < 1f)) {
			progress += Time.deltaTime * _lockToPlayingTransitionSpeed;

			if(progress > 1f) {
				progress = 1f;
			}

			nonLinearProgress = EZAnimation.quadraticOut(progress, 0f, 1f, 1f);

			_mainCamera.orthographicSize = MathS.LerpUnclamped(_mainCamera.orthographicSize, Mathf.Clamp(8f + GalvoTix.Level.SpeedMultiplier, 9f, 11f), progress);

			// Update position and rotation
			_targetDirection = _targetRb.velocity;

			float wantedRotationAngle = (Vector3.Dot(_targetDirection, _referenceRight) > 0 ? 1f : -1f) * Vector3.Angle(_targetDirection, Vector3.forward);

			Quaternion currentRotation = Quaternion.Euler(90, Mathf.LerpAngle(_startRot, wantedRotationAngle, nonLinearProgress), 0);
			_targetPos = _targetTransform.position + (currentRotation * Vector3.up) * cameraFollowDistance;
			_targetPos.y = 10f;

			// Lerping by the eased progress each frame closes the remaining gap faster as progress
			// grows.
			_transform.position = MathS.Vector3Lerp(_transform.position, _targetPos, nonLinearProgress);
			_transform.rotation = currentRotation;

			yield return null;
		}

		RandomCameraMode = CameraLockMode.Normal;
		PlayingMode();

		_update = Playing;
	}

	/// <summary>
	/// Handles a missing target by using _targetPosition and zero velocity. Unlike the reverse
	/// transition, it runs until progress reaches 1 and the camera is also within 0.1 of the locked
	/// spot. Its position lerp uses only Time.deltaTime, so the approach is gradual.
	/// </summary>
	IEnumerator TransitionFromPlayingToLock() {
		_update = DoNothing;
		Vector3 _targetPos = Vector3.zero;
		Quaternion _startRot = _transform.rotation;
		float progress = 0f;
		
		while(_targetPos == Vector3.zero || (Vector3.Distance(_transform.position, _targetPos) > 0.1f || progress < 1f)) {
			progress += Time.deltaTime * _lockToPlayingTransitionSpeed;
			
			if(progress > 1f) {
				progress = 1f;
			}

			if(!_targetRb) {
				_targetDirection = Vector3.zero;
			} else {
				_targetDirection = _targetRb.velocity;
			}

			_currentFollowSpeed = MathS.LerpUnclamped(_currentFollowSpeed, _lockFollowDistance, progress);

			if(_targetTransform) {
				_targetPos = new Vector3(_targetTransform.position.x, 10f, _targetTransform.position.z - _currentFollowSpeed);
			} else {
				_targetPos = new Vector3(_targetPosition.x, 10f, _targetPosition.z - _currentFollowSpeed);
			}

			_transform.position = MathS.Vector3Lerp(_transform.position, _targetPos, Time.deltaTime);

			switch(RandomCameraMode) {
				case CameraLockMode.Normal:
					_transform.rotation = Quaternion.Slerp(_startRot, Quaternion.Euler(90f, (Vector3.Dot(_targetDirection, _referenceRight) > 0 ? 1f : -1f) * Vector3.Angle(_targetDirection, Vector3.forward), 0), progress);
					break;

				case CameraLockMode.Fixed:
					_transform.rotation = Quaternion.Slerp(_startRot, _targetRotation, progress);
					break;

				case CameraLockMode.Random:
					_transform.rotation = Quaternion.Slerp(_startRot, _lockRotation, progress);
					break;
			}

			_mainCamera.orthographicSize = MathS.LerpUnclamped(_mainCamera.orthographicSize, _lockMainCameraOrtoZoom, progress);

			yield return null;
		}

		_update = LockToTarget;
	}

	/// <summary>
	/// Runs until stopped, which happens on every target change. Example: with a 1 s duration and
	/// 0.25 s elapsed, targetTime - now is 0.75, so percentage is 0.25 before expOut easing. Once
	/// the time is up, the focus follows the target exactly.
	/// </summary>
	IEnumerator TransitionBetweenTransforms() {
		float targetTime = Time.realtimeSinceStartup + _targetTransitionTime;
		float percentage;
		Vector3 _startPos = _transform.position;

		while(true) {
			if(_targetTransform) {
				if(Time.realtimeSinceStartup - targetTime < 0) {
					percentage = 1 - (targetTime - Time.realtimeSinceStartup) / _targetTransitionTime;
					if(percentage < 0) {
						percentage = 0;
					} else if(percentage > 1) {
						percentage = 1;
					}
					_tempTransformPosition = MathS.Vector3Lerp(_startPos, _targetTransform.position, EZAnimation.expOut(percentage, 0, 1, 1));
				} else {
					_tempTransformPosition = _targetTransform.position;
				}
			} else {
				if(Time.realtimeSinceStartup - targetTime < 0) {
					percentage = 1 - (targetTime - Time.realtimeSinceStartup) / _targetTransitionTime;
					if(percentage < 0) {
						percentage = 0;
					} else if(percentage > 1) {
						percentage = 1;
					}
					_tempTransformPosition = MathS.Vector3Lerp(_startPos, _targetPosition, EZAnimation.expOut(percentage, 0, 1, 1));
				} else {
					_tempTransformPosition = _targetPosition;
				}
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Camera following focus object
	/// Comes in defense against camera transitions and preview mode.
	/// </summary>
	void LockToTarget() {
		// The locked view holds still during InitialLoading.
		if(GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading) {
			if(!_targetRb) {
				_targetDirection = Vector3.zero;
			} else {
				_targetDirection = _targetRb.velocity;
			}

			_currentFollowSpeed = MathS.LerpUnclamped(_currentFollowSpeed, _lockFollowDistance, Time.deltaTime);

			// Locked view: above the smoothed focus at height 10, offset back along z by the
			// current lock offset.
			_transform.position = new Vector3(_tempTransformPosition.x, 10f, _tempTransformPosition.z - _currentFollowSpeed);

			switch(RandomCameraMode) {
				case CameraLockMode.Normal:
					_transform.rotation = Quaternion.Slerp(_transform.rotation, Quaternion.Euler(90f, (Vector3.Dot(_targetDirection, _referenceRight) > 0 ? 1f : -1f) * Vector3.Angle(_targetDirection, Vector3.forward), 0), Time.deltaTime * _currentRotateSpeed);
					break;

				case CameraLockMode.Fixed:
					_transform.rotation = Quaternion.Slerp(_transform.rotation, _targetRotation, Time.deltaTime * _currentRotateSpeed);
					break;

				case CameraLockMode.Random:
					_transform.rotation = Quaternion.Slerp(_transform.rotation, _lockRotation, Time.deltaTime * _currentRotateSpeed);
					break;
			}

			_mainCamera.orthographicSize = MathS.LerpUnclamped(_mainCamera.orthographicSize, _lockMainCameraOrtoZoom, Time.deltaTime * zoomSpeed);
		}
	}

	void LateUpdate() {
		// Top-right takes priority, so the center calculation runs only on frames when the
		// top-right refresh is not due. Running in LateUpdate lets the camera follow positions
		// already updated this frame.
		if(Time.realtimeSinceStartup - _lastTopRightUpdate > 0.1f) {
			CalculateTopRight();
		} else if(Time.realtimeSinceStartup - _lastCenterUpdate > 0.5f) {
			CalculateDistanceFromCenter();
		}

		_update();
	}

	void OnDrawGizmos() {
	}
}
