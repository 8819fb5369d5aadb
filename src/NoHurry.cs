/*
 * Usable perk triggered by a three-finger touch. It runs for 12 seconds on TimedPerk's countdown
 * and then starts a 60-second cooldown. Activation sets the NoHurry tail style, reapplies a
 * recorded particle emission rate and shows combo text at the comet.
 */
using UnityEngine;

public class NoHurry : UsablePerk
{
	private float _duration = 12f;
	private float _cooldown = 60f;
	
	public NoHurry()
	{
	}
	
	void Awake()
	{
		GalvoTix.Input.OnMultiTouch += OnMultiTouch;
	}
	
	void OnMultiTouch(int fingerCount)
	{
		if(fingerCount == 3) 
		{
			this.ActivatePerk();
		}
	}
	
	public override bool CanActivate() {
		// Besides the base checks, activation is blocked during any in-game tutorial except
		// NoHurry.
		return (base.CanActivate() && (GalvoTix.Tutorial.CurrentInGameTutorial == TutorialManager.InGameTutorialType.None ||
		GalvoTix.Tutorial.CurrentInGameTutorial == TutorialManager.InGameTutorialType.NoHurry));
	}
	
	public override void ActivatePerk()
	{		
		if(this.CanActivate())
		{
			_durationLeft = _duration;
			StopCoroutine("EffectCooldown");
			_isActive = true;
            GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.tailNoHurry;
			
			if (_particleIndicator == null) {
				_particleIndicator = GalvoTix.Customize.ActiveTail.particleSystem;
			}
			
			if (_particleIndicator != null && _emissionRate != 0) {
				_particleIndicator.emissionRate = _emissionRate;
			}
			
			// Calculate new cooldown time
			_cooldownLeft = _cooldown;

            GalvoTix.Combo.QueueComboText(OuterComet.transformInstance.position, 1);
			
			if(OnActivated != null)
				OnActivated(this);
			
			StartCoroutine("EffectDuration");
			
			//Save statistics
			this.SaveActivatedStat();
		}
	}
	
	public override void DeactivatePerk()
	{
		if(_isActive)
		{
			base.DeactivatePerk();
			// The cooldown starts only if the perk was active, after the base has cleared the
			// active flag.
			StartCoroutine("EffectCooldown");
		}
	}	
}
