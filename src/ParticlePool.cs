/*
 * On each enable, waits for the particle system's duration in scaled time, then destroys the
 * object if destroy is set and recycles it otherwise.
 */
using UnityEngine;
using System.Collections;

public class ParticlePool : MonoBehaviour {
	public bool destroy;
	
	void Awake(){
		useGUILayout = false;
	}
	
	void OnEnable () {
		StartCoroutine("WaitAndDestroy");
	}
	
	internal IEnumerator WaitAndDestroy(){
	    yield return new WaitForSeconds(particleSystem.duration);
		
		if(destroy){
			Destroy(gameObject);
		} else {
			GalvoTix.Pool.Recycle(gameObject);
		}
	}
}
