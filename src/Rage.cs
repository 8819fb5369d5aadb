/*
 * Levelled timed perk with six-entry duration and effect tables indexed by Level, where every
 * effect entry is 1. Activation sets the Rage tail style and starts the countdown. A repeat
 * activation while active resets the remaining time to the full duration.
 */
using UnityEngine;

public class Rage : TimedPerk
{
	private int _level = 0;
	
	private float[] _effect = {
		1f,
		1f,
		1f,
		1f,
		1f,
		1f,
	};
	
	private float[] _duration = {
		8f, 
		8f, 
		10f, 
		10f,
		12f,
		12f,
	};
	
	public Rage()
	{		
	}
	
	protected override void SaveActivatedStat()
	{
		GalvoTix.Flurry.PerkActivatedEvent(this.gameObject.name, _level, true);
	}
	
	public float Duration {
		get {
			return _duration[_level];
		}
	}
	
	public float Effect {
		get {
			return _effect[_level];
		}
	}
	
	public int Level
	{
		get{
			return _level;
		}
		
		set{
			_isEnabled = value > 0;
			_level = value;
		}
	}
	
	public override void ActivatePerk()
	{
		if(!IsActive){
            GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.tailRage;
			
			// Unlike the other timed perks, the cached emission rate is not reapplied here.
			// ActivateIndicators below does that once a rate has been recorded.
			if (_particleIndicator == null) {
				_particleIndicator = GalvoTix.Customize.ActiveTail.particleSystem;
			}
			
			// Just in case
			_isActive = true;
			StopCoroutine("EffectDuration");
			
			_durationLeft = this.Duration;
			
			if(OnActivated != null)
				OnActivated(this);
			
			StartCoroutine("EffectDuration");
			
			//Save statistics
			this.SaveActivatedStat();
		} else {
			// Increase the duration if the effect was already active
			_durationLeft = this.Duration;
		}

		this.ActivateIndicators();
	}
}
