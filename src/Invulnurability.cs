/*
 * Timed perk that makes the comet's collider a trigger and blinks the comet for a given time, then
 * restores collision and visibility. Other perks call ActivatePerk(duration) to grant it after
 * their own effects.
 */
using UnityEngine;
using System.Collections;

public class Invulnurability : TimedPerk
{
	public Invulnurability ()
	{		 
	}
	
	public bool ActivatePerk(float duration) {
		// Returns false without extending the time when the perk is already active.
		if (!IsActive) {
			_isActive = true;
			
			StopCoroutine("EffectDuration");
			
			_durationLeft = duration;
			
			StartCoroutine("EffectDuration");
			
			if(OnActivated != null)
				OnActivated(this);
			
			//Save statistics
			this.SaveActivatedStat();
			
			return true;
		}
		
		return false;
	}
	
	protected override IEnumerator EffectDuration()
	{
		float _step = 0.1f;
		OuterComet.colliderInstance.isTrigger = true;
		bool state = true;

		// Each pass waits the current step, then grows it and subtracts it: 0.15, 0.2, 0.25 and so
		// on, so an unpaused 2-second grant ends after seven passes.
		while(_durationLeft > 0){
			yield return StartCoroutine(WaitForSecondsRealTime(_step, false));

			OuterComet.instance.SetVisibility(state);
			state = !state;
			
			if (!GalvoTix.Game.IsPaused) {
				// Lengthen the blink interval over time
				_step += 0.05f;

				// Decrease time left
				_durationLeft -= _step;
			}
			yield return null;
		}

		OuterComet.instance.SetVisibility(true);
		DeactivatePerk();
	}
	
	public override void DeactivatePerk()
	{
		if (_isActive) {
			// Stop the coroutine
			_durationLeft = 0;
			StopCoroutine("EffectDuration");

			if (uiIndicator)
			{
				uiIndicator.SetToggleState(0);
			}
			
			_isActive = false;
			OuterComet.instance.ToggleIsTrigger(false);
			
			if(OnDeactivated != null)
				OnDeactivated(this);

			GalvoTix.Flurry.PerkDeactivatedEvent(this.gameObject.name);

			// Make sure we are visible after this.
			OuterComet.instance.SetVisibility(true);
		}
	}
}
