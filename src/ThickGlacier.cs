/*
 * Levelled timed perk with six-entry effect, duration and bonus-seconds tables indexed by Level.
 * Activation ends any invulnerability, sets the ThickGlacier tail style and starts the countdown.
 * From level 3 the comet's collider also becomes a trigger until deactivation. Activating again
 * while active resets the remaining time to the full duration.
 */
using UnityEngine;

public class ThickGlacier : TimedPerk
{
	private int _level = 0;
	
	private float[] _effect = {
		0f,
		0.5f,
		0.5f,
		0.75f,
		0.75f,
		1f,
	};

	private float[] _secstoAdd = {
		0f,
		0f,
		0f,
		0f,
		0f,
		0.35f,
	};
	
	private float[] _duration = {
		8f, 
		8f, 
		10f, 
		10f,
		12f,
		12f,
	};
	
	public ThickGlacier()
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

	public void AddCooldown()
	{
		// Only level 5 has a nonzero entry, so this adds 0.35 seconds at that level and nothing
		// below it, though the text still appears.
		_durationLeft += _secstoAdd[_level];

		GalvoTix.GUI.InGameHud.SpawnInGameText(OuterComet.transformInstance.position, string.Format("+{0} secs", _secstoAdd[_level]), new Color(1f, 1f, 0.2f), InGameHud.TextEffect.StrokeText, new string[] {"FadeOut"});
	}
	
	public override void ActivatePerk()
	{
		// Disable Invulnurability if active
		GalvoTix.Perk.Invulnurability.DeactivatePerk();

		if(!IsActive){
            GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.tailThickGlacier;
			
			if (_particleIndicator == null) {
				_particleIndicator = GalvoTix.Customize.ActiveTail.particleSystem;
			}
			
			if (_particleIndicator != null && _emissionRate != 0) {
				_particleIndicator.emissionRate = _emissionRate;
			}
			
			// Just in case
			_isActive = true;
			
			if(this.Level >= 3)
			{
				OuterComet.colliderInstance.isTrigger = true;
			}
			
			// Just in case
			StopCoroutine("EffectDuration");
			
			_durationLeft = this.Duration;

			StartCoroutine("EffectDuration");
			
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
			// Restores the collider from trigger at every level, not only from level 3.
			OuterComet.instance.ToggleIsTrigger(false);
			
			base.DeactivatePerk();
		}
	}
}
