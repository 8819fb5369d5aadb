/*
 * Makes an asteroid that damages what it hits and reports clearing through OnAsteroidCleaned. It
 * is hidden rather than destroyed, so EnableObject can reset it and place it back at
 * initialPosition. It is cleared either at once by DestructByUser, or by WaitAndDestroy, which
 * reports and then runs Destruct after a random delay to spawn an explosion and hide it.
 */
using System;
using UnityEngine;

public class Asteroid : Destructable
{
	private Collider _collider;
	private Rigidbody _rb;
	private Renderer _renderer;
	public Action<int> OnAsteroidCleaned;
	/// <summary>
	/// True once OnAwake has cached the renderer.
	/// </summary>
	public bool isInitialized
	{
		get
		{
			return _renderer != null;
		}
	}

	public bool isRendererEnabled
	{
		get
		{
			return _renderer.enabled;
		}
	}

	public Vector3 initialPosition;

	protected override void OnAwake()
	{
		_collider = collider;
		_rb = rigidbody;
		_renderer = renderer;
	}

	public void EnableObject()
	{
		_renderer.enabled = true;
		_collider.enabled = true;
		ResetHP();
		_transform.localPosition = initialPosition;
	}

	private void DisableObject()
	{
		_collider.enabled = false;
		_rb.velocity = Vector3.zero;
		_rb.angularVelocity = Vector3.zero;
		_renderer.enabled = false;
	}

	public override void WaitAndDestroy()
	{
		if (OnAsteroidCleaned != null)
		{
			OnAsteroidCleaned(1);
		}
		_collider.enabled = false;
		GalvoTix.Combo.AddCooldown(0.02f);
		// Destruct runs 0.7 to 1.2 s later; because the collider was disabled above, that call
		// skips its negative report.
		Invoke("Destruct", UnityEngine.Random.Range(0.7f, 1.2f));
	}

	public void DestructByUser()
	{
		if (OnAsteroidCleaned != null)
		{
			OnAsteroidCleaned(1);
		}
		GalvoTix.Combo.AddCooldown(0.02f);
		DisableObject();
	}

	public override void Destruct()
	{
		// This fires only when HP hit zero while the collider is still on, so never after
		// WaitAndDestroy. Integer Random.Range excludes its maximum, so it passes -4, -3 or -2.
		if(CurrentHp == 0 && _collider.enabled && OnAsteroidCleaned != null)
		{
			OnAsteroidCleaned(UnityEngine.Random.Range(-4,-1));
		}
		GalvoTix.Effect.SpawnEffect(_transform.position, explosionPrefab, false, explosionIsTag, true);
		DisableObject();

	}

	private void OnCollisionEnter(Collision c)
	{
		// Collisions do nothing during initial loading or while loading.
		if (GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading && !GalvoTix.instance.IsLoading)
		{
			switch (c.gameObject.tag)
			{
				case "Moon":
					c.gameObject.GetComponent<Destructable>().CurrentHp -= damage;
					break;

				case "Meteor":
				case "GenericPlanet":
				case "LowValuePlanet":
				case "MidValuePlanet":
				case "HiValuePlanet":
				case "SpecialPlanet":
					c.gameObject.GetComponent<Destructable>().CurrentHp -= damage;
					// The push is applied only while this asteroid is visible from the main
					// camera. It points from this asteroid's centre to the other body's, is scaled
					// by ExplosionForce of both x scales, and acts at the first contact point.
					if (_collider.IsVisibleFrom(Camera.main))
					{
						c.transform.rigidbody.AddForceAtPosition((c.transform.position - _transform.position) * ExplosionForce(_transform.localScale.x, c.transform.localScale.x),
						                                            c.contacts[0].point);
					}
					break;

				case "Asteroid":
					c.gameObject.GetComponent<Destructable>().CurrentHp -= damage;
					break;

				// Hitting the player resets the combo and zeroes this asteroid's own HP.
				case "Player":
					GalvoTix.Combo.Reset();
					CurrentHp = 0;
					break;
			}
		}
	}

}
