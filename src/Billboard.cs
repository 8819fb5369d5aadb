/*
 * Each frame aims the object's forward along the camera's up and its up along the camera's back,
 * using Camera.main when none is assigned.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
	public Camera targetCamera;
	private Transform _transform;
	private Transform _cameraTransform;

	void Awake () {
		if (!targetCamera) { targetCamera = Camera.main; };
		_transform = transform;
		_cameraTransform = targetCamera.transform;
	}

	void Update () {
		_transform.LookAt (_transform.position + _cameraTransform.rotation * Vector3.up, _cameraTransform.rotation * Vector3.back);
	}
}
