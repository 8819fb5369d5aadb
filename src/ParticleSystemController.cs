/*
 * Turns emission off for, or emits one particle from, each ParticleSystem in the list; a null list
 * does nothing.
 */
using UnityEngine;

public class ParticleSystemController : ExtendedMonoBehaviour {
  
  public ParticleSystem[] particleSystems;


  // Disables emitting particles.
  void Stop() {
    if (particleSystems != null) {
      for (int i=0; i<particleSystems.Length; i++) {
        particleSystems[i].enableEmission = false;
      }
    }
  }
  
  // Emits another particle.
  void EmitParticle() {
    if (particleSystems != null) {
      for (int i=0; i<particleSystems.Length; i++) {
        particleSystems[i].Emit(1);
      }
    }
  }
}
