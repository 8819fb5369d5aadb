/*
 * Returns a pooled object to GalvoTix.Pool once it is too far from OuterComet.transformInstance,
 * or when forced. From one second after enabling, CheckPosition polls once a second while Playing
 * and while that transform exists. It picks the limit, then calls DestroySequence at once or after
 * destroyObjectIn seconds. DestroySequence repeats the test before recycling, since the object may
 * have moved closer during the delay. OnDisable clears the suspend, forced and lock flags so a
 * reused object starts fresh.
 */
using UnityEngine;

public class AutoPoolByDistance : AutoPoolBase
{
	public float distance;
	private Vector3 _tempVector;
	/// <summary>
	/// -1 turns off the separate limit. When it is on, an object whose position dotted with the
	/// unit direction to the comet is positive is held to this limit instead of distance.
	/// </summary>
	public float maxDistanceBehind = -1;

	private void Awake()
	{
		useGUILayout = false;
		_transform = transform;
	}

	private void OnEnable()
	{
		InvokeRepeating("CheckPosition", 1f, 1f);
	}

	private void OnDisable()
	{
		CancelInvoke("CheckPosition");
		CancelInvoke("DestroySequence");
		_suspend = false;
		_forced = false;
		_lockRoutine = false;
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
		_suspend = !suspend;
		yield break;
	}

	public override void DestroyForced()
	{
		_forced = true;
		_suspend = false;
	}

	private void CheckPosition()
	{
		if (!_lockRoutine &&
		    GalvoTix.instance.CurrentState == GalvoTix.States.Playing &&
		    OuterComet.transformInstance)
		{
			if (maxDistanceBehind > -1) {
				_tempVector = OuterComet.transformInstance.position - _transform.position;

				if (Vector3.Dot (_transform.position, _tempVector.normalized) > 0) {

					if (_suspend == false) {

						// Both limits are compared with sqrMagnitude, so they are in squared
						// units: a limit of 100 recycles beyond 10 units.
						if (_tempVector.sqrMagnitude > maxDistanceBehind || _forced) {
							if (destroyObjectIn > 0) {
															
								Invoke ("DestroySequence", destroyObjectIn);
							
							} else {

								DestroySequence ();

							}

						}

					}

				} else {

					if (_suspend == false) {

						// Objects not behind fall back to the general distance limit, with the
						// same immediate or delayed recycling.
						if ((OuterComet.transformInstance.position - _transform.position).sqrMagnitude > distance || _forced) {
							if (destroyObjectIn > 0) {

								Invoke ("DestroySequence", destroyObjectIn);

							} else {

								DestroySequence ();
								
							}
							
						}

					}

				}

			} else {

				if (_suspend == false) {
					
					if ((OuterComet.transformInstance.position - _transform.position).sqrMagnitude > distance || _forced) {
						if (destroyObjectIn > 0) {
							
							Invoke ("DestroySequence", destroyObjectIn);
							
						} else {
							
							DestroySequence ();
							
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
			// The lock keeps CheckPosition from scheduling during this call and is released on
			// every path out.
			_lockRoutine = true;
			if (OuterComet.transformInstance && !_suspend)
			{
				if (gameObject.activeSelf)
				{
					// Might have been destructed; an object behind is held to maxDistanceBehind, as in CheckPosition
					_tempVector = OuterComet.transformInstance.position - _transform.position;
					if (_tempVector.sqrMagnitude > (maxDistanceBehind > -1 && Vector3.Dot(_transform.position, _tempVector.normalized) > 0 ? maxDistanceBehind : distance) || _forced)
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
