/*
 * Usable perk triggered by a two-finger touch that pushes away and destroys hazards and planets
 * around the outer comet. ActivatePerk sets the cooldown, raises the combo and runs MosesEffect
 * once. EffectDuration then locks input, speeds the game up and runs MosesEffect four more times
 * at 0.1-second real-time intervals. A shared list remembers colliders already hit, so each is
 * handled once per activation, and it is cleared at the end. Deactivation starts the cooldown
 * coroutine, and a two-second invulnerability follows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MosesOfTheUniverse : UsablePerk
{
	private float _radius = 6.5f;
	private float _speed = 20f;
	private float _cooldown = 30f;
	private List<Collider> _collidersTouched = new List<Collider>(8);
	
	public MosesOfTheUniverse()
	{
	}
	
	public float Radius {
		get {
			return _radius;
		}
	}
	
	void Awake()
	{
		GalvoTix.Input.OnMultiTouch += OnMultiTouch;
	}
	
	void OnMultiTouch(int fingerCount)
	{
		if(fingerCount == 2) 
		{
			this.ActivatePerk();
		}
	}

	public override bool CanActivate() 
	{
		// Besides the base checks, activation is blocked during any in-game tutorial other than
		// ShockWave.
		return (base.CanActivate() && (GalvoTix.Tutorial.CurrentInGameTutorial == TutorialManager.InGameTutorialType.None || GalvoTix.Tutorial.CurrentInGameTutorial == TutorialManager.InGameTutorialType.ShockWave));
	}
	
	public override void ActivatePerk()
	{
		if(this.CanActivate())
		{
			_durationLeft = _initialDuration;
			StopCoroutine("EffectCooldown");
			
			_isActive = true;
			// The cooldown is set here, but EffectCooldown only starts counting it down on
			// deactivation.
			_cooldownLeft = _cooldown;
			GalvoTix.Combo.IncreaseCombo();

			//spawn effect
			GalvoTix.Effect.SpawnEffect(OuterComet.transformInstance, new Vector3(0.0f,2.0f,0.0f), "Effect.SonicWave", true, false, true);
			
			MosesEffect();
			if(OnActivated != null)
				OnActivated(this);
			
			StartCoroutine("EffectDuration");
			
			SaveActivatedStat();
		}
	}
	
	private void MosesEffect()
	{		
		Vector3 position = OuterComet.transformInstance.position;
		
		// Only colliders on layer 9 (mask 1 << 9 = 512) within _radius are found.
		Collider[] anomalyTriggers = Physics.OverlapSphere(position, _radius, 1 << 9);
		
		foreach (Collider col in anomalyTriggers)
		{			
			Transform trigger = col.transform;
			if (!_collidersTouched.Contains(col)) 
			{
				_collidersTouched.Add(col);
				switch(trigger.tag)
				{
				case "AsteroidArea":
					GalvoTix.Combo.IncreaseCombo();
					break;
					
				case "Asteroid":
					if(trigger.collider.enabled)
					{
						Vector3 direction = trigger.position - position;
						// The impulse shrinks with distance: at 3.25 units, 1 - 10.5625/42.25 =
						// 0.75, so the force is 7.5 * 0.75 = 5.625.
						direction = direction.normalized * 7.5f * Mathf.Abs (1 - direction.sqrMagnitude / (_radius * _radius));
						
						trigger.rigidbody.AddForce(direction, ForceMode.Impulse);
						trigger.GetComponent<Asteroid>().WaitAndDestroy();
					}
					break;
					
				case "TouchArea":
					if(trigger.name.Equals("Meteor Touch Area"))
					{
						GalvoTix.Combo.IncreaseCombo();
						trigger.parent.GetComponent<Meteor>().DestructByUser(false);
					}
					else if(trigger.name.Equals("Planet Touch Area"))
					{
						GalvoTix.Combo.IncreaseCombo();
						trigger.parent.GetComponent<Destructable>().WaitAndDestroy();
						
						switch(trigger.parent.tag)
						{
						case "HiValuePlanet":
						case "LowValuePlanet":
						case "MidValuePlanet":
						case "GenericPlanet":
							// The planet scatters resources now and is destructed one real second
							// later.
							StartCoroutine(TimeBombGenericPlanet(trigger.parent.GetComponent<GenericPlanet>()));
							break;
						case "SpecialPlanet":
							StartCoroutine(TimeBombSpecialPlanet(trigger.parent.GetComponent<SpecialPlanet>()));
							break;
						}
						
						Vector3 direction = trigger.position - position;
						// This uses the same falloff, scaled by 100 and clamped to 0.35..1, so
						// planets near the edge still get an impulse of at least 35.
						direction = direction.normalized * 100f * Mathf.Clamp(Mathf.Abs(1 - direction.sqrMagnitude / (_radius * _radius)), 0.35f, 1f);
						
						trigger.parent.rigidbody.AddForce(direction, ForceMode.Impulse);
					}
					break;					
				}
			}
		}
	}
	
	protected override IEnumerator EffectDuration()
	{		
		// Make sure there will be no input while the effect is active
		GalvoTix.GUI.UiManager.blockInput = true;
		GalvoTix.Input.LockInput();

		OuterComet.colliderInstance.isTrigger = true;
		
		// Handle timescale
		GalvoTix.Level.SetGameSpeed(_speed, true);
		
		// Four more passes, 0.4 real seconds in total, catch objects that enter the radius after
		// the first pass.
		for(int x = 0; x < 4; x++){
			// Apply the effect at interval
			yield return StartCoroutine(WaitForSecondsRealTime(0.1f, false));
			
			MosesEffect();
		}
		
		_collidersTouched.Clear();
		
		// Return to normal timescale
		GalvoTix.Level.SetGameSpeed(1f, true);
		
		// Make sure Indicators are inactive
		_durationLeft = 0;
		
		if (uiIndicator)
		{
			uiIndicator.SetToggleState(0);
		}
		
		OuterComet.instance.ToggleIsTrigger(false);

		// Deactivation comes before the invulnerability grant, which makes the collider a trigger
		// again right after the toggle above.
		DeactivatePerk();

		GalvoTix.Perk.Invulnurability.ActivatePerk(2f);

		GalvoTix.GUI.UiManager.blockInput = false;
		// Input is unlocked only after the loop finishes, so touches during the effect are
		// ignored.
		GalvoTix.Input.UnlockInput(false);
	}
	
	private IEnumerator TimeBombGenericPlanet(GenericPlanet planet)
	{
		planet.ScatterResourcesBySeed(2f);
		yield return StartCoroutine(this.WaitForSecondsRealTime(1f, false));
		
		planet.Destruct();
	}
	
	private IEnumerator TimeBombSpecialPlanet(SpecialPlanet planet)
	{
		planet.ScatterResourcesBySeed(2f);
		yield return StartCoroutine(this.WaitForSecondsRealTime(1f, false));
		
		planet.IsHeldRecently = true;
		planet.Destruct();
	}
	
	public override void DeactivatePerk()
	{
		if(_isActive){
			GalvoTix.Flurry.PerkDeactivatedEvent(this.gameObject.name);
			_isActive = false;
			
			// Stop the coroutines
			StopCoroutine("EffectDuration");
			StartCoroutine("EffectCooldown");
			
			if(OnDeactivated != null)
				OnDeactivated(this);
		}
	}	
}
