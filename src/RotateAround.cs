using UnityEngine;

/// <summary>
/// Spins the object around its own up axis at 150 degrees per second.
/// </summary>
public class RotateAround : ExtendedMonoBehaviour {
	private Transform _transform;

	// Use this for initialization
	void Awake () {
		useGUILayout = false;
		_transform = transform;
	}
	
	// Update is called once per frame
	void Update () {
		_transform.Rotate (_transform.up,150 * Time.deltaTime,UnityEngine.Space.World);
	}
}
