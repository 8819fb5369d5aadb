using UnityEngine;
using System.Collections;

public class HeadStart : TimedPerk
{
	private float _effect = 0.5f;
	private float _speed = 5f;
	
	public HeadStart()
	{
	}
	
	public float Speed {
		get {
			return _speed;
		}
	}
	
	public float Effect {
		get {
			return _effect;
		}
	}
	
	/// <summary>
	/// Only acts when inactive, so repeated pickups neither restart the speed-up nor log a second
	/// activation.
	/// </summary>
	public override void ActivatePerk()
	{
		if (!IsActive) {
			GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.tailHeadStart;

			if (_particleIndicator == null) {
				_particleIndicator = GalvoTix.Customize.ActiveTail.particleSystem;
			}

			if (_particleIndicator != null && _emissionRate != 0) {
				_particleIndicator.emissionRate = _emissionRate;
			}

			// Start the duration coroutine
			StopCoroutine("EffectDuration");
			StartCoroutine("EffectDuration");
			base.ActivatePerk();
		}
	}

	public override void DeactivatePerk()
	{
		GalvoTix.Level.SetGameSpeedOverTime(1f);
		base.DeactivatePerk();
	}

	/// <summary>
	/// Snaps speed back to 1 without easing, for callers that cannot wait for a gradual slowdown.
	/// </summary>
	public void DeactivatePerkInstantly()
	{
		GalvoTix.Level.SetGameSpeed(1f, false);
		base.DeactivatePerk();
	}
	
	/// <summary>
	/// Runs at the boosted speed until the level index reaches 1, then eases back to normal and
	/// hands off to a 5 second invulnerability.
	/// </summary>
	protected override IEnumerator EffectDuration()
	{
		// At first move trigger to avoid meteors
		OuterComet.colliderInstance.isTrigger = true;

		// Handle timescale
		GalvoTix.Level.SetGameSpeed(_speed, false);

		// Wait for the first real level to start
		while(GalvoTix.Level.IndexOfLevel < 1){
			yield return null;
		}

		// Set the game speed to normal over time
		GalvoTix.Level.SetGameSpeedOverTime(1f);

		// Also give invulnurability, so that it will last even if the perk ends up short
		GalvoTix.Perk.Invulnurability.ActivatePerk(5f);
		
		// The perk stays active for the real-time 5 second wait after the UI indicator is cleared,
		// so other perks still see HeadStart as active.
		_durationLeft = 0;
		if (uiIndicator)
		{
			uiIndicator.SetToggleState(0);
		}

		SwitchTail();
		yield return StartCoroutine(WaitForSecondsRealTime(5f, false));

		_isActive = false;
		OuterComet.instance.ToggleIsTrigger(false);
		StopCoroutine("EffectDuration");

		if(OnDeactivated != null)
			OnDeactivated(this);

		GalvoTix.Flurry.PerkDeactivatedEvent(this.gameObject.name);
	}
}
