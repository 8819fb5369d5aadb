/*
 * Sets the contract for pooled objects: suspending, timed suspending and forced destruction, with
 * shared flags and a cached transform for subclasses to use.
 */
using UnityEngine;
using System.Collections;

public abstract class AutoPoolBase : ExtendedMonoBehaviour
{
	protected bool _suspend = false;
	
	protected bool _lockRoutine = false;
	protected bool _forced = false;
	
	protected Transform _transform;
	
	public float destroyObjectIn = 1f;
	
	public bool _hardPool = true;
	
	public abstract void Suspend(bool suspend);
	
	public abstract void SuspendFor(bool suspend, float suspendLenght);

	/// <summary>
	/// This coroutine overload is told apart from the public Suspend only by its extra float
	/// parameter.
	/// </summary>
	protected abstract IEnumerator Suspend(bool suspend, float wait);
	
	public abstract void DestroyForced();
	
	protected abstract void DestroySequence();
}
