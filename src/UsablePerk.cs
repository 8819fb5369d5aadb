/*
 * Timed perk with a cooldown, counted down by EffectCooldown, which raises OnPerkIsReady at zero
 * if the perk is enabled.
 */
using UnityEngine;
using System.Collections;

public class UsablePerk : TimedPerk
{
	protected float _cooldownLeft;
	
	public System.Action<UsablePerk> OnPerkIsReady;
	
	public UsablePerk()
	{
	}
	
	protected virtual IEnumerator EffectCooldown()
	{		
		while(_cooldownLeft > 0){
			// Each 0.1-second real-time wait removes 0.1 times the time scale, so at time scale
			// 0.5 a 60-second cooldown takes 120 real seconds.
			_cooldownLeft -= 0.1f * Time.timeScale;
			yield return StartCoroutine(WaitForSecondsRealTime(0.1f, false));
		}
		if(OnPerkIsReady != null && IsEnabled)
			OnPerkIsReady(this);
	}
	
	public override bool CanActivate() {
		return _isEnabled && !IsActive && _cooldownLeft <= 0 && !GalvoTix.Tutorial.IsInitialTutorialActive
			&& !GalvoTix.Perk.HeadStart.IsActive && GalvoTix.instance.CurrentState == GalvoTix.States.Playing;
	}
	
	public virtual void Reset()
	{
		StopCoroutine("EffectCooldown");
		_isActive = false;
		_cooldownLeft = 0;
	}
}
