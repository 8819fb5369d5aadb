using UnityEngine;
using System.Collections;

/// <summary>
/// Turns the inner comet mesh, either to face away from OuterComet's motion, to spin on its own, or
/// both. Updates come from a repeating SlowUpdate every 0.035 seconds. Prepare starts that loop
/// only once OuterComet's rigidbody is available, if facing is needed.
/// </summary>
public class InnerComet : ExtendedMonoBehaviour
{
	private Rigidbody _cometRb;

	private Transform _transform;

	public float rotationSpeed = 1f;
	
	public bool rotateAround;
	
	public bool lookForward;

	private float _rotateX;

	private float _rotateY;

	private float _rotateZ;

	void Awake()
	{
		useGUILayout = false;

		_transform = transform;
	}

	void OnEnable ()
	{
		if (OuterComet.gameObjectInstance && OuterComet.gameObjectInstance.activeSelf)
		{
			_cometRb = OuterComet.rigidBodyInstance;
		}

		if (lookForward || rotateAround)
		{
			StartCoroutine("Prepare");
		}
	}
	
	void OnDisable ()
	{
		StopCoroutine("Prepare");
		CancelInvoke("SlowUpdate");
	}

	private IEnumerator Prepare ()
	{
		if (lookForward)
		{
			// Waits frame by frame until the active OuterComet has given a rigidbody. The break
			// happens on the pass after it is assigned.
			while (true)
			{
				if (OuterComet.gameObjectInstance && OuterComet.gameObjectInstance.activeSelf)
				{
					if (_cometRb)
					{
						break;
					}
					_cometRb = OuterComet.rigidBodyInstance;
				}
				yield return null;
			}
		}

		InvokeRepeating("SlowUpdate", 0f, 0.035f);
	}

	private void SlowUpdate()
	{
		if (lookForward && _cometRb)
		{
			// While paused, facing stops and only the spin keeps advancing.
			if (GalvoTix.Game.IsPaused)
			{
				if (rotateAround)
				{
					_rotateX -= rotationSpeed;
					_rotateY ++;
					_rotateZ += rotationSpeed * 0.05f;
				}
			}
			else
			{
				// Faces away from the velocity. The final Euler assignment then replaces this
				// rotation with the stored angles.
				_transform.LookAt(_transform.position + (-_cometRb.velocity.normalized * 5f));

				if (rotateAround)
				{
					// Keeps the facing yaw while X and Z keep spinning. With rotationSpeed 1, each
					// tick turns X by -1 degree and Z by 0.05.
					_rotateX -= rotationSpeed;
					_rotateY = transform.eulerAngles.y;
					_rotateZ += rotationSpeed * 0.05f;
				}
				else
				{
					_rotateX = transform.eulerAngles.x;
					_rotateY = transform.eulerAngles.y;
					_rotateZ = transform.eulerAngles.z;
				}
			}
		}
		else if (rotateAround)
		{
			// Spinning without facing also turns Y by one degree per tick.
			_rotateX -= rotationSpeed;
			_rotateY ++;
			_rotateZ += rotationSpeed * 0.05f;
		}
		_transform.rotation = Quaternion.Euler(_rotateX, _rotateY, _rotateZ);
	}
}
