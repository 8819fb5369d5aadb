/*
 * Extends and retracts a planet's thorns. In play this happens when the comet comes within reach,
 * checked four times a second; in the customization preview it runs on a two-second cycle.
 */
using UnityEngine;

public class AlienSpikePlanet : MonoBehaviour {

  // Cache
  private Transform _transform;

  // Internal
  private float _progress;
  private bool isThornsOut;

  /////////////////////////////////
  // Unity Internal
  /////////////////////////////////

  void Awake() {
    _transform = transform;
  }

  void OnEnable() {
    // Check game mode
    if (GalvoTix.instance.CurrentState == GalvoTix.States.CustomizationPreview) { 
      InvokeRepeating("CustomizationPanelBehaviour", 0f, 2f);
    } else {
      InvokeRepeating("ProximityCheck", 0f, 0.25f);
    }
  }

  void OnDisable() {
    CancelInvoke("ProximityCheck");
    CancelInvoke("CustomizationPanelBehaviour");
  }


  void CustomizationPanelBehaviour() {
    //Customization panel logic
    if (animation.IsPlaying("ThornsOut")) {
      animation.Stop();
      animation.Play("ThornsIn");
    } else if (animation.IsPlaying("ThornsIn")) {
      //10% chance to play the ThornOut animation
      if (Random.Range(0, 100) < 10) {
        animation.Stop();
        animation.Play("ThornsOut");
      } else {
        animation.CrossFade("Idle");
      }
    } else if (animation.IsPlaying("Idle")) {
      animation.Stop();
      animation.Play("ThornsOut");
    }
  }

  void ProximityCheck() {
    if (!isThornsOut) {
      // Thorns come out below squared distance 15 and go back in only above 25, so they do not
      // toggle at the boundary; retracting queues Idle after ThornsIn.
      if ((OuterComet.transformInstance.position - _transform.position).sqrMagnitude < 15f) {
        isThornsOut = true;
        animation.Stop();
        animation.Play("ThornsOut");
      }
    } else {
      if ((OuterComet.transformInstance.position - _transform.position).sqrMagnitude > 25f) {
        isThornsOut = false;
        animation.Stop();
        animation.Play("ThornsIn");
        animation.PlayQueued("Idle");
      }
    }
  }
}
