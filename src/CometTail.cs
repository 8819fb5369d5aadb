/*
 * Manages a comet tail's particle effect and returns it to the pool. Destroy stops the particles,
 * waits, then detaches the tail and recycles it.
 */
using UnityEngine;
using System.Collections;

public class CometTail : ExtendedMonoBehaviour
{
	private bool _isDestroying;
	
	public bool IsDestroying
	{
		get
		{
			return _isDestroying;
		}
	}

	public void Start ()
	{
		_isDestroying = false;

		// Stops any pending recycle left over from an earlier Destroy.
		StopCoroutine("WaitAndPool");

		particleSystem.Play();
	}
	
	public void Destroy ()
	{
		// Unity cannot start coroutines on inactive objects, so inactive tails are skipped.
		if (gameObject.activeSelf)
		{
			_isDestroying = true;

			// Stopping before starting means repeated Destroy calls leave a single pending
			// recycle.
			StopCoroutine("WaitAndPool");

			StartCoroutine("WaitAndPool");
		}
	}
	
	private IEnumerator WaitAndPool ()
	{
		particleSystem.Stop();

		// During the kill cam the tail stays until that state ends. Otherwise it waits one
		// real-time second.
		if (GalvoTix.instance.CurrentState == GalvoTix.States.KillCam)
		{
			while(GalvoTix.instance.CurrentState == GalvoTix.States.KillCam)
			{
				yield return null;
			}
		}
		else
		{
			yield return StartCoroutine(WaitForSecondsRealTime(1f));
		}

		transform.parent = null;
		
		GalvoTix.Pool.Recycle(gameObject);
	}
}
