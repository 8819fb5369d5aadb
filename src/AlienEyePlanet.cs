/*
 * Turns an eye toward a target each frame, easing toward it while its roll sways back and forth.
 * In the customization preview the target is mostly the camera, with occasional glances at sibling
 * planets. In play it is picked once at random, and becomes the comet while the parent planet is
 * held. If the target goes inactive after being seen, the eye plays a surprise animation and stops
 * moving.
 */
using UnityEngine;

public class AlienEyePlanet : MonoBehaviour {

  // Serialized
  public float speed = 0.35f;
  public float maxAngleZ = 20f;

  // Private
  private Planet _planet;

  // Cache
  private Transform _transform;
  private Transform _target;
  private Quaternion _prevAngle;
  private Quaternion _lookAngle;

  // Internal
  private float _progress;
  private bool _isSurprized;
  private bool _isTargetSeen;
  
  /////////////////////////////////
  // Unity Internal
  /////////////////////////////////
  
  void Awake() {
    _transform = transform;
    // Cache
    _planet = _transform.parent.GetComponent<Planet>();
  }
  
  void OnDisable() {
    CancelInvoke("CustomizationPanelBehaviour");
  }

  void OnEnable() {
    // Clears the surprise state so a re-enabled eye tracks again, and resets the parent's
    // rotation.
    _isSurprized = false;
    _isTargetSeen = false;
    _transform.parent.rotation = Quaternion.identity;
    // Check game mode
    if (GalvoTix.instance.CurrentState == GalvoTix.States.CustomizationPreview) {
      InvokeRepeating("CustomizationPanelBehaviour", 0f, 1f);
      _target = GalvoTix.CameraManager.MainCamera.transform;
      _transform.LookAt(_target);
    } else {
      SelectTarget();
    }
  }
  
  void CustomizationPanelBehaviour() {
    // 15% chance to look at something else
    int x = Random.Range(0, 100);
    // Random.Range(0, 100) yields 0 to 99, so the glance chance is 15 in 100 while watching the
    // camera and 5 in 100 while looking elsewhere; a failed roll returns to the camera.
    if (x < (_target == GalvoTix.CameraManager.MainCamera.transform ? 15 : 5)) {
      // Randomly select a planet
      int y = Random.Range(0, 3);
      switch (y) {
        case 0:  _target = _transform.parent.parent.FindChild("Classic.Special"); break;
        case 1:  _target = _transform.parent.parent.FindChild("Lava.Special");    break;
        case 2:  _target = _transform.parent.parent.FindChild("Toxic.Special");   break;
      }
    } else {
      _target = GalvoTix.CameraManager.MainCamera.transform;
    }
  }
  
  void SelectTarget() {
    float x = Random.Range(0f, 1f);
    // Target comet
    if (x < 0.33f) {
      _target = OuterComet.transformInstance;
    }
    // Target touch
    else if (x > 0.33f && x < 0.66f) {
      _target = GalvoTix.Input.TouchCircle;
    }
    // Target camera center
    else {
      _target = GalvoTix.CameraManager.MainCamera.transform;
    }
  }
  
  void Update() {
    if (_isSurprized) {
      return;
    }
    
    // Central logic
    _progress += Time.deltaTime * speed;
    // _progress ping-pongs between 0 and 1 by flipping the sign of speed; at 0.35 one sweep takes
    // about 2.9 seconds.
    if (_progress > 1f) {
      _progress = 1f;
      speed *= -1f;
    } else if (_progress < 0f) {
      _progress = 0f;
      speed *= -1f;
    }
    
    if (_planet.IsHeld) {
      _target = OuterComet.transformInstance;
    }
    
    // Rotate the eye in a dummy way first
    _prevAngle = transform.rotation;
    // LookAt followed by restoring the old rotation yields the target rotation without showing it;
    // only the eased result is seen this frame.
    _transform.LookAt(_target);
    _lookAngle = transform.rotation;
    transform.rotation = _prevAngle;
    // Now lerp the angles, the z factor will be lerped between "random" values
    _transform.rotation = Quaternion.Lerp(_prevAngle, Quaternion.Euler(new Vector3(_lookAngle.eulerAngles.x, _lookAngle.eulerAngles.y, 
      MathS.Lerp(-maxAngleZ, maxAngleZ, _progress))), Time.deltaTime * 5f);
    
    
    // Surprised case
    if (!_target.gameObject.activeSelf) {
      // Surprise needs the target to have been active in an earlier frame, so a target inactive
      // from the start never triggers it.
      if (_isTargetSeen) {
        animation.Play("Surprised");
        _isSurprized = true;
      }
    } else {
      _isTargetSeen = true;
    }
  }

}
