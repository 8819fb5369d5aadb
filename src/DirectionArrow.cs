/*
 * Shows an arrow at the screen edge pointing toward a target that is off-screen but near
 * OuterComet.transformInstance. Once a second, CanUpdate decides whether the arrow should show.
 * While it does, Update places the arrow on a circle around the UI camera's centre in the target's
 * direction, clamps it horizontally, and turns it toward the target.
 */
using UnityEngine;

public class DirectionArrow : MonoBehaviour
{
    /// <summary>
    /// Each circle variant sits exactly 10 above its base state (RageCircle is 10,
    /// ThickGlacierCircle 11, and so on), which ToggleCircle relies on when it adds or subtracts
    /// 10.
    /// </summary>
    public enum States
    {
        Rage,
        ThickGlacier,
        Magneto,
        Rare,
        RageCircle = Rage + 10,
        ThickGlacierCircle,
        MagnetoCircle,
        RareCircle
    }

    private Transform _transform;
    public Transform _target;

    public float maxDistance;
    private float _currentDistance;

    private float _leftBorder;
    private float _rightBorder;

    private float _maxDimeter;

    private bool _update;

    private Vector3 _screenCenter;
    private Vector3 _targetPosInUICamera;
    private Vector2 _targetPosInUI;
    private Vector2 _arrowPosInUI;
    private Vector2 _arrowItemDistance;

    private States _currentState;

    private UIStateToggleBtn _arrow;
    private SnapToGameObject _snap;
    private RotateAround _rotate;

    private void Awake()
    {
        _transform = transform;

        _leftBorder = Screen.width * .1f;
        _rightBorder = Screen.width * .9f;

        _screenCenter = GalvoTix.CameraManager.UiCamera.ViewportToWorldPoint(new Vector3(.5f, .5f, GalvoTix.CameraManager.UiCamera.nearClipPlane));
        // World-space distance on the UI camera from the viewport centre to 90% of its height; it
        // is the radius of the circle the arrow sits on.
        _maxDimeter = GalvoTix.CameraManager.UiCamera.ViewportToWorldPoint(new Vector3(.5f, .9f, GalvoTix.CameraManager.UiCamera.nearClipPlane)).y - _screenCenter.y;

        _arrow = GetComponent<UIStateToggleBtn>();
        _snap = GetComponent<SnapToGameObject>();
        _rotate = GetComponent<RotateAround>();
    }

    void OnEnable()
    {
        _update = false;
        // Starts hidden and checks immediately, then every second.
        InvokeRepeating("CanUpdate", 0, 1);
    }

    void OnDisable()
    {
        _snap.enabled = false;
        _snap.SnapTarget = null;
        // Layer 14 is one of the two layers DrawSplashScreen sets the UI camera to render.
        gameObject.layer = 14;
        CancelInvoke("CanUpdate");
    }

    public void SetState(States state)
    {
        _currentState = state;
        // The toggle button is addressed by the enum name, so its state names must match the
        // States members.
        _arrow.SetToggleState(state.ToString());
    }

    private void ToggleCircle(bool toggle)
    {
        // Switching on snaps the arrow to the target, starts rotating it and moves to the Circle
        // state; any call that finds the snap already enabled reverts all of this instead.
        if (toggle && !_snap.enabled)
        {
            gameObject.layer = 0;
            _transform.rotation = Quaternion.Euler(0, 0, 90);

            _snap.enabled = true;
            _rotate.enabled = true;

            _snap.SnapTarget = _target;

            SetState(_currentState + 10);
        }
        else if (_snap.enabled)
        {
            gameObject.layer = 14;
            _snap.enabled = false;
            _rotate.enabled = false;

            _snap.SnapTarget = null;

            SetState(_currentState - 10);
        }
    }

    private void CanUpdate()
    {
        if (_target && _target.gameObject.activeSelf && OuterComet.transformInstance)
        {
            // This is a squared distance, so maxDistance is in squared units: 100 means within 10
            // units.
            _currentDistance = (OuterComet.transformInstance.position - _target.position).sqrMagnitude;

            // Visibility is tested on bounds shrunk to a quarter, so a target only partly at the
            // screen edge still counts as off-screen.
            if (!_target.collider.IsVisibleFrom(GalvoTix.CameraManager.MainCamera, .25f))
            {
                // Distance matters only for showing the arrow; once shown, it stays until the
                // target becomes visible.
                if (_currentDistance < maxDistance && !_update)
                {
                    _update = true;
                    _arrow.Hide(false);
                }
            }
            else
            {
                if (_update)
                {
                    _update = false;
                    _arrow.Hide(true);
                }
            }
        }

    }

    private void Update()
    {
        if (_update)
        {
            _targetPosInUI = GalvoTix.CameraManager.MainCamera.WorldToScreenPoint(_target.position);
            // Assigning the screen point to a Vector2 dropped its depth, so ScreenToWorldPoint
            // gets z 0.
            _targetPosInUICamera = GalvoTix.CameraManager.UiCamera.ScreenToWorldPoint(_targetPosInUI);

            _arrowPosInUI = GalvoTix.CameraManager.UiCamera.WorldToScreenPoint(((_targetPosInUICamera - _screenCenter).normalized * _maxDimeter) + _screenCenter);

            if (_arrowPosInUI.x > _rightBorder)
            {
                _arrowPosInUI.x = _rightBorder;
            }
            else if (_arrowPosInUI.x < _leftBorder)
            {
                _arrowPosInUI.x = _leftBorder;
            }

            _transform.position = GalvoTix.CameraManager.UiCamera.ScreenToWorldPoint(_arrowPosInUI);
            // The arrow and its look point are both set to z 80, so LookAt turns within that
            // plane.
            _transform.position = new Vector3(_transform.position.x, _transform.position.y, 80);
            _targetPosInUICamera = new Vector3(_targetPosInUICamera.x, _targetPosInUICamera.y, 80);

            _transform.LookAt(_targetPosInUICamera);

            // Folds LookAt's y angle into x: it is subtracted when the arrow lies right of the
            // target's screen x and added otherwise.
            if (_arrowPosInUI.x - _targetPosInUI.x > 0)
            {
                _transform.rotation = Quaternion.Euler(_transform.rotation.eulerAngles.x - _transform.rotation.eulerAngles.y, _transform.rotation.eulerAngles.y, _transform.rotation.eulerAngles.z);
            }
            else
            {
                _transform.rotation = Quaternion.Euler(_transform.rotation.eulerAngles.x + _transform.rotation.eulerAngles.y, _transform.rotation.eulerAngles.y, _transform.rotation.eulerAngles.z);
            }
        }
    }
}
