/*
 * One-shot perk that spawns a pooled resource bomb at the comet and scatters Ultra resources
 * according to its level.
 */
using UnityEngine;

public class ResourceSatelite : PerkBase
{
	private int _level = 0;
	
	private float[] _effect = {
		0f,
		2f,
		4f,
		6f,
		8f,
		10f,
	};
	
	public ResourceSatelite()
	{		
	}
	
	protected override void SaveActivatedStat()
	{
		GalvoTix.Flurry.PerkActivatedEvent(this.gameObject.name, _level, false);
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
		
		// The count is the level's table entry rounded up: level 3 gives 6 resources, level 0
		// gives none.
		GalvoTix.Pool.GetObjectForName("ResourceBomb", false, OuterComet.transformInstance.position, Quaternion.identity).GetComponent<ScatterResources>().Scatter(Mathf.CeilToInt(_effect[_level]), Resource.Resources.Ultra);
		
		base.ActivatePerk();
	}
}
