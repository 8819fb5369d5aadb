using UnityEngine;

/// <summary>
/// Base for spawned objects. Awake caches the transform and then calls OnAwake, the hook subclasses
/// override.
/// </summary>
public abstract class Spawnable : ExtendedMonoBehaviour
{
	internal Transform _transform;
	
	public int damage;
	
	void Awake ()
	{
		useGUILayout = false;
		
		_transform = transform;
		
		OnAwake();
	}
	
	protected virtual void OnAwake ()
	{
	}
}
