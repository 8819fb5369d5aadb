/*
 * Each LateUpdate moves the object to SnapTarget's position plus Offset, after targets have moved
 * in Update. Disabling drops the target, and Awake zeroes the offset.
 */
using UnityEngine;

public class SnapToGameObject : MonoBehaviour
{
	private Transform _transform;
	private Transform _snapTarget;
	private Vector3 _offset;

	public Transform SnapTarget
	{
		get { return _snapTarget; }
		set { _snapTarget = value; }
	}

	public Vector3 Offset
	{
		get { return _offset; }
		set { _offset = value; }
	}

	private void Awake()
	{
		_transform = transform	;
		_offset = Vector3.zero;
	}

	private void OnDisable()
	{
		_snapTarget = null;
	}

	private void LateUpdate () {
		if (_snapTarget)
		{
			_transform.position = _snapTarget.position + _offset;
		}
	}
}
