/*
 * Spins the object every frame at xSpeed, ySpeed and zSpeed degrees per second about its local
 * axes.
 */
using UnityEngine;

public class RotateAxis : MonoBehaviour {
	private Transform _transform;
	
	public float xSpeed;
	public float ySpeed;
	public float zSpeed;
	
	void Start(){
		_transform = transform;
	}
	
	void Update(){
		_transform.Rotate(xSpeed*Time.deltaTime, ySpeed*Time.deltaTime, zSpeed*Time.deltaTime);
	}
}
