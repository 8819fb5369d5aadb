/*
 * Makes a monster planet face a point 15 units above its target and open its mouth when the comet
 * comes near. In the customization preview it faces the camera and alternates OpenMouth and Idle
 * every 2 seconds. In play it faces the comet and polls the distance four times a second. While
 * the comet is close it turns fully toward it instead of swaying its roll.
 */
using UnityEngine;

public class AlienMonsterPlanet : MonoBehaviour {
  
  // Serialized
  public float speed = 0.35f;
  public float maxAngleZ = 20f;
  
  // Cache
  private Transform _transform;
  private Transform _target;
  private Vector3 _lookAtOffset;
  private Quaternion _prevAngle;
  private Quaternion _lookAngle;

  // Internal
  private float _progress;
  private bool _isNoticed;
  
  /////////////////////////////////
  // Unity Internal
  /////////////////////////////////

  void Awake() {
    _transform = transform;
    _lookAtOffset = Vector3.up * 15f;
  }

  void OnEnable() {
    // Check game mode
    if (GalvoTix.instance.CurrentState == GalvoTix.States.CustomizationPreview) {
      _target = GalvoTix.CameraManager.MainCamera.transform;
      InvokeRepeating("CustomizationPanelBehaviour", 0f, 2f);
    } else {
      _target = OuterComet.transformInstance;
      InvokeRepeating("ProximityCheck", 0f, 0.25f);
      // The doubled OpenMouth speed is set only on the gameplay path.
      animation["OpenMouth"].speed = 2f;
    }
    if (_target) {
      _transform.LookAt(_target.position + _lookAtOffset);
    }
  }
  
  void OnDisable() {
    CancelInvoke("ProximityCheck");
    CancelInvoke("CustomizationPanelBehaviour");
  }
  
  void CustomizationPanelBehaviour() {
    if (animation.IsPlaying("OpenMouth")) {
      animation.PlayQueued("Idle");
    } else if (animation.IsPlaying("Idle")) {
      animation.Stop();
      animation.Play("OpenMouth");
    }
  }
  
  void ProximityCheck() {
    if (!_isNoticed) {
      // Squared distances give hysteresis: noticed below 15 (about 3.9 units), forgotten above 25
      // (5 units), so the mouth does not flicker at one edge.
      if ((OuterComet.transformInstance.position - _transform.position).sqrMagnitude < 15f) {
        _isNoticed = true;
        _progress = 0f;
        animation.Stop();
        animation.Play("OpenMouth");
      }
    } else {
      if ((OuterComet.transformInstance.position - _transform.position).sqrMagnitude > 25f) {
        _isNoticed = false;
        _progress = 0f;
        animation.PlayQueued("Idle");
      }
    }
  }

  void Update() {
    if (_isNoticed) {
      // At rate 5, _progress reaches 1 in 0.2 seconds and stays there, so the lerp factor ends at
      // 1 and the face locks onto the target.
      _progress += Time.deltaTime * 5f;
      if (_progress > 1f) {
        _progress = 1f;
      }
      _prevAngle = transform.rotation;
      _transform.LookAt(_target.position + _lookAtOffset);
      _lookAngle = transform.rotation;
      transform.rotation = _prevAngle;
      _transform.rotation = Quaternion.Lerp(_prevAngle, _lookAngle, _progress);
    } else {
      // When not noticed, _progress ping-pongs between 0 and 1 to sway the roll, restarting from 0
      // after each change of the noticed flag.
      _progress += Time.deltaTime * speed;
      if (_progress > 1f) {
        _progress = 1f;
        speed *= -1f;
      } else if (_progress < 0f) {
        _progress = 0f;
        speed *= -1f;
      }
      _prevAngle = transform.rotation;
      _transform.LookAt(_target.position + _lookAtOffset);
      _lookAngle = transform.rotation;
      transform.rotation = _prevAngle;
      _transform.rotation = Quaternion.Lerp(_prevAngle, Quaternion.Euler(new Vector3(_lookAngle.eulerAngles.x, _lookAngle.eulerAngles.y, 
        MathS.Lerp(-maxAngleZ, maxAngleZ, _progress))), Time.deltaTime * 5f);
    }
  }
  
}
