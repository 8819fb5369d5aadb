/*
 * Returns a pooled object to GalvoTix.Pool, hard or soft per _hardPool, once it leaves the camera
 * view widened by safeZoneMultiplier, or when forced. From 5 s after enabling, CheckAndDestroy
 * polls once a second while Playing and calls DestroySequence now or after a delay.
 * DestroySequence re-tests visibility before recycling, because the object may be back in view by
 * then. Suspend holds recycling off; DestroyForced lifts the hold and ignores visibility.
 */
using UnityEngine;

public class AutoPool : AutoPoolBase
{
	public bool isPerspective;
	private Camera _cam;
	private Collider _collider;
	public float safeZoneMultiplier = 2f;
	private int _startDelay = 5;
	/// <summary>
	/// -1 turns off the behind rule. Once the object counts as behind, 0 recycles at once and a
	/// positive value waits that many seconds; otherwise destroyObjectIn decides.
	/// </summary>
	public float maxLifeTimeBehind = -1;

	private void Awake()
	{
		useGUILayout = false;
		_collider = collider;
		_transform = transform;

		if (isPerspective)
		{
			_cam = GalvoTix.CameraManager.PerspectiveCamera;
		}
		else { _cam = Camera.main; }
	}

	private void OnEnable()
	{
		_forced = false;
		_lockRoutine = false;
		_suspend = false;
		InvokeRepeating("CheckAndDestroy", _startDelay, 1);
	}

	private void OnDisable()
	{
		CancelInvoke("CheckAndDestroy");
		CancelInvoke("DestroySequence");
	}

	public override void Suspend(bool suspend)
	{
		_suspend = suspend;
	}

	public override void SuspendFor(bool suspend, float suspendLenght)
	{
		StartCoroutine(Suspend(suspend, suspendLenght));
	}

	protected override System.Collections.IEnumerator Suspend(bool suspend, float wait)
	{
		_suspend = suspend;
		yield return StartCoroutine(WaitForSecondsRealTime(wait, true));
		// After the real-time wait it sets the opposite value, so SuspendFor(true, 2) suspends for
		// two seconds and then resumes.
		_suspend = !suspend;
		yield break;
	}

	public override void DestroyForced()
	{
		_forced = true;
		_suspend = false;
	}

	private void CheckAndDestroy()
	{
		if (!_lockRoutine && GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
		{
			if (!_collider.IsVisibleFrom(_cam, safeZoneMultiplier) || _forced)
			{
				if (gameObject.activeSelf)
				{
					if (_suspend == false)
					{
						if (maxLifeTimeBehind > -1)
						{
							// A positive dot product of the object's position with the unit
							// direction toward OuterComet.transformInstance counts as behind.
							if (Vector3.Dot (_transform.position, (OuterComet.transformInstance.position - _transform.position).normalized) > 0) {
								if (maxLifeTimeBehind > 0)
								{
									
									Invoke ("DestroySequence", maxLifeTimeBehind);
								}
								else
								{
									DestroySequence();
								}
							} else if (destroyObjectIn > 0)
							{

								Invoke ("DestroySequence", destroyObjectIn);

							} else
							{
								DestroySequence ();
							}


						} else if (destroyObjectIn > 0)
						{

							Invoke("DestroySequence", destroyObjectIn);

						} else
						{
							DestroySequence();
						}
					}
				}
			}
		}
	}

	protected override void DestroySequence()
	{
		if (GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
		{
			// _lockRoutine keeps CheckAndDestroy from scheduling while this runs and is cleared
			// again on every path out.
			_lockRoutine = true;

			if (!_suspend)
			{
				if (gameObject.activeSelf)
				{
					// Might have been destructed
					if (!_collider.IsVisibleFrom(_cam, safeZoneMultiplier) || _forced)
					{
						CancelInvoke("CheckAndDestroy");

						_lockRoutine = false;
						if (_hardPool)
						{
							GalvoTix.Pool.Recycle(gameObject);
						}
						else
						{
							GalvoTix.Pool.RecycleSoft(gameObject);
						}
					}
				}
			}
			_lockRoutine = false;
		}
	}
}
