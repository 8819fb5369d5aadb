/*
 * Levelled timed perk whose effect, combo chance and duration come from six-entry tables indexed
 * by Level. Activation sets the Magneto tail style, parents this object to the outer comet and
 * starts the countdown. Activating again while active resets the remaining time to the full
 * duration instead.
 */
using UnityEngine;

public class Magneto : TimedPerk
{
	private int _level = 0;
	
	private float[] _effect = {
		0f,
		0.25f,
		0.25f,
		0.5f,
		0.5f,
		0.75f,
	};
	
	private int[] _comboChance = {
		0,
		0,
		0,
		0,
		0,
		50,
	};
	
	private float[] _duration = {
		8f, 
		8f, 
		10f, 
		10f,
		12f,
		12f,
	};
	
	public Magneto()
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
	
	public int ComboChance {
		get {
			return _comboChance[_level];
		}
	}
	
	public int Level
	{
		get{
			return _level;
		}
		
		// Level indexes the tables, so it must stay within 0 to 5. Level 0 gives no effect and
		// leaves the perk disabled.
		set{
			_isEnabled = value > 0;
			_level = value;
		}
	}
	
	public override void ActivatePerk()
	{
		if(!IsActive){
            GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.tailMagneto;
			
			if (_particleIndicator == null) {
				_particleIndicator = GalvoTix.Customize.ActiveTail.particleSystem;
			}
			
			if (_particleIndicator != null && _emissionRate != 0) {
				_particleIndicator.emissionRate = _emissionRate;
			}
			
			// Just in case
			StopCoroutine("EffectDuration");
			
			_isActive = true;
			_durationLeft = this.Duration;
			
			StartCoroutine("EffectDuration");
			
			transform.parent = OuterComet.transformInstance;
			transform.position = OuterComet.transformInstance.position;
			
			if(OnActivated != null)
				OnActivated(this);
			
			//Save statistics
			this.SaveActivatedStat();
		} else {
			// Increase the duration if the effect was already active
			_durationLeft = this.Duration;
		}

		this.ActivateIndicators();
	}
	
	public override void DeactivatePerk()
	{
		if(_isActive){
			// Detach from the comet before the base deactivation so this object stops following
			// it.
			transform.parent = null;
			base.DeactivatePerk();
		}
	}
}
