/*
 * Emits a 30-particle gas burst from the Gas Pump child: every 7 seconds in the customization
 * preview, and in play when the comet is within squared distance 15.
 */
using UnityEngine;

public class AlienStinkyPlanet : MonoBehaviour {

  // Cache
  private Transform _transform;
  private ParticleSystem _ps;
  
  // Internal
  private float _lastGasPump;

  /////////////////////////////////
  // Unity Internal
  /////////////////////////////////

  void Awake() {
    _transform = transform;
    _ps = _transform.FindChild("Gas Pump").particleSystem;
  }

  void OnEnable() {
    // Check game mode
    if (GalvoTix.instance.CurrentState == GalvoTix.States.CustomizationPreview) {
      InvokeRepeating("CustomizationPanelBehaviour", 0f, 7f);
    } else {
      InvokeRepeating("ProximityCheck", 0f, 0.25f);
    }
  }
  
  void OnDisable() {
    CancelInvoke("ProximityCheck");
    CancelInvoke("CustomizationPanelBehaviour");
  }
  
  void ProximityCheck() {
    if ((OuterComet.transformInstance.position - _transform.position).sqrMagnitude < 15f && 
      (Time.realtimeSinceStartup - _lastGasPump) > 9f) {
      _lastGasPump = Time.realtimeSinceStartup;
      _ps.Emit(30);
    }
  }

  void CustomizationPanelBehaviour() {
    _ps.Emit(30);
  }

}
