/*
 * Base for perks that run for a limited time. ActivatePerk starts EffectDuration, which counts
 * _durationLeft down in 0.1-second real-time steps while the game is not paused and then calls
 * DeactivatePerk. Near the end it blinks the UI toggle and the tail particle emission.
 * Deactivation resets the UI, raises the event and picks the tail style of another timed perk that
 * is still active. Subclasses set the duration, particle system and tail style before starting the
 * coroutine.
 */
using UnityEngine;
using System.Collections;

public class TimedPerk : PerkBase
{
	public UIStateToggleBtn uiIndicator;
	protected ParticleSystem _particleIndicator;
	protected float _initialDuration = 0f;
	protected float _durationLeft = 0f;
	protected float _emissionRate = 0f;
	
	public TimedPerk()
	{
	}
	
	public virtual bool CanActivate()
	{
		return _isEnabled && !IsActive && !GalvoTix.Tutorial.IsInitialTutorialActive
			&& !GalvoTix.Perk.HeadStart.IsActive && GalvoTix.instance.CurrentState == GalvoTix.States.Playing;
	}
	
	public override void ActivatePerk()
	{
		if(!IsActive)
		{
			// Stopping by name first keeps only one countdown running.
			StopCoroutine("EffectDuration");
			
			_durationLeft = _initialDuration;
			
			StartCoroutine("EffectDuration");
			
			this.ActivateIndicators();
			
			base.ActivatePerk();
		}
	}
	
	protected virtual IEnumerator EffectDuration()
	{
		// Blink Count
		int _blinkCount = 0;
		
		// Blink loop lenghts
		int _blinkLoopLenght = 5;
		
		float _blinkStartTime = 3f;
		
		// Remember the particle emission rate
		if (_particleIndicator != null && _emissionRate == 0) {
			_emissionRate = _particleIndicator.emissionRate;
		}
		
		while(_durationLeft > 0){
			// Decrease time left and handle blinking if not paused
			if (!GalvoTix.Game.IsPaused) {
				_durationLeft -= 0.1f;
				
				//One blink every 5 loop (5/10s) + duration left is less than 3s
				if(_durationLeft < _blinkStartTime){
					// Below 3 seconds the blink interval shrinks by one tick per blink, down to 1.
					// Toggles come after 6, 5, 4 and 3 ticks, then every 2 ticks.
					if(_blinkCount++ == _blinkLoopLenght){
						if (_blinkLoopLenght > 1) _blinkLoopLenght--;
						_blinkCount = 0;
						if (uiIndicator)
						{
							uiIndicator.ToggleState();
						}
						
						if (_particleIndicator != null) {
							if (_particleIndicator.emissionRate != 0) {
								_particleIndicator.emissionRate = 0;
							} else {
								_particleIndicator.emissionRate = _emissionRate;
							}
						}
					}
				}
			}

			yield return StartCoroutine(WaitForSecondsRealTime(0.1f, false));
		}
		
		// Emission is restored in case the countdown ended on a blink-off.
		if (_particleIndicator != null) {
			_particleIndicator.emissionRate = _emissionRate;
		}

		DeactivatePerk();
	}
	
	public override void DeactivatePerk()
	{
		if(_isActive){			
			GalvoTix.Flurry.PerkDeactivatedEvent(this.gameObject.name);
			
			_durationLeft = 0;
			StopCoroutine("EffectDuration");

			if (uiIndicator)
			{
				uiIndicator.SetToggleState(0);
			}
			
			base.DeactivatePerk();
			
			this.SwitchTail();
		}
	}

	protected virtual void SwitchTail()
	{
		// When several perks are active, the order is ThickGlacier, Rage, Magneto, then NoHurry.
		// Otherwise the temporary style is cleared.
		if (GalvoTix.instance.CurrentState == GalvoTix.States.Playing) {
			if (GalvoTix.Perk.ThickGlacier.IsActive) {
                GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.tailThickGlacier;
			} else if (GalvoTix.Perk.Rage.IsActive) {
                GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.tailRage;
            } else if (GalvoTix.Perk.Magneto.IsActive) {
                GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.tailMagneto;
            } else if (GalvoTix.Perk.NoHurry.IsActive){
                GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.tailNoHurry;
            } else {
                GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.None;
			}
		}
	}

	protected void ActivateIndicators()
	{
		//Animate particles if required
		if(_particleIndicator != null && _emissionRate != 0) {
			_particleIndicator.emissionRate = _emissionRate;
		}

		if (uiIndicator)
		{
			uiIndicator.SetToggleState(1);
		}
	}

	protected override void SaveActivatedStat()
	{
		GalvoTix.Flurry.PerkActivatedEvent(this.gameObject.name, 0, true);
	}
}
