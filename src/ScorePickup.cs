/*
 * One-shot perk that adds a score bonus and shows it as floating text at the comet.
 */
using UnityEngine;

public class ScorePickup : PerkBase
{
	private int _level = 0;
	private int _effect = 10000;
	private int _minEffect = 500;
	
	public ScorePickup()
	{		
	}
	
	protected override void SaveActivatedStat()
	{
		GalvoTix.Flurry.PerkActivatedEvent(this.gameObject.name, _level, false);
	}
	
	public int Effect {
		get {
			// The bonus grows linearly from 500 with completed achievements: with 10 of 40
			// objectives and secrets done, 500 + 9500 * 10 / 40 = 2875.
			return _minEffect + (int)((float)(_effect - _minEffect) * GalvoTix.Objectives.completedAchievements / (GalvoTix.Objectives.Objectives.Count + GalvoTix.Objectives.Secrets.Count));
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
		_isActive = false;

		GalvoTix.Score.AddScore(Effect);

		GalvoTix.GUI.InGameHud.SpawnInGameText(OuterComet.transformInstance.position, Effect.ToString(), new string[] {"ZibankSmall"});
		
		base.ActivatePerk();
		// Activating and deactivating back to back raises both events and leaves the perk
		// inactive.
		base.DeactivatePerk();
	}
}
