using UnityEngine;

/// <summary>
/// Moves the object forward along its local Z by one unit per second.
/// </summary>
public class MoveForward : MonoBehaviour {


	// Use this for initialization
	void Awake () {
		useGUILayout = false;
	}
	
	// Update is called once per frame
	void Update () {
	
		transform.Translate (Vector3.forward * Time.deltaTime);

	}
}
