using UnityEngine;

/// <summary>
/// Hit points with automatic destruction. Setting CurrentHp to zero or less spawns the explosion
/// effect and recycles the object.
/// </summary>
public abstract class Destructable : Spawnable
{
	public int maximumHp;
	
	public string explosionPrefab = "Explosion";
	
	public float explosionForce;
	
	public bool explosionIsTag;

	private int _currentHp;
	
	internal int CurrentHp
	{
		get
		{
			return _currentHp;
		}
		set
		{
			_currentHp = value;
			
			if (_currentHp <= 0)
			{
				Destruct();
			}
		}
	}
	
	protected float ExplosionForce (float hitterSize, float victimSize, float factor = 1)
	{
		// For example, explosionForce 10, hitter size 2, victim size 4 and factor 1 give 5.
		return (explosionForce * hitterSize / victimSize * factor);
	}
	
	protected void ResetHP ()
	{
		// Goes through the setter, so a maximumHp of zero or less destructs at once.
		CurrentHp = maximumHp;
	}

	public virtual void Destruct ()
	{
		GalvoTix.Effect.SpawnEffect(_transform.position, explosionPrefab, false, explosionIsTag, true);

		GalvoTix.Pool.Recycle(gameObject);
	}

	public virtual void WaitAndDestroy ()
	{
		// Invoke runs on scaled time, so a paused time scale also delays this.
		Invoke("Destruct", 0.5f);
	}

	void OnDisable()
	{
		// A disabled or recycled object drops any pending delayed destruction.
		CancelInvoke("Destruct");
	}
}
