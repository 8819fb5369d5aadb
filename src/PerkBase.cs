/*
 * Base for perks: holds the enabled and active flags and raises OnActivated and OnDeactivated.
 * ActivatePerk records a statistic and raises the event even if the perk is already active, while
 * DeactivatePerk acts only on an active perk.
 */
using UnityEngine;

public class PerkBase : ExtendedMonoBehaviour
{
	protected bool _isEnabled = false;
	protected bool _isActive = false;
	public System.Action<PerkBase> OnActivated;
	public System.Action<PerkBase> OnDeactivated;
	
	public bool IsEnabled {
		get {
			return this._isEnabled;
		}
		set{
			_isEnabled = value;
		}
	}
	
	public bool IsActive {
		get {
			return this._isActive;
		}
	}
	
	public virtual void DeactivatePerk()
	{
		if(_isActive){
			_isActive = false;

			if(OnDeactivated != null)
				OnDeactivated(this);
		}
	}
	
	public virtual void ActivatePerk()
	{
		SaveActivatedStat();
		
		_isActive = true;
		if(OnActivated != null)
			OnActivated(this);
	}

	protected virtual void SaveActivatedStat()
	{
		GalvoTix.Flurry.PerkActivatedEvent(this.gameObject.name, 0, false);
	}
}
