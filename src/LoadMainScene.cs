/*
 * Loads the scene at build index 1 as soon as this component awakes, replacing the current scene.
 */
using UnityEngine;

public class LoadMainScene : MonoBehaviour {
	void Awake(){
		Application.LoadLevel(1);
	}
}
