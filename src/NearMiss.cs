/*
 * When a Player-tagged collider enters this trigger during play, with no initial tutorial and no
 * invulnerability or head-start perk active, it waits 0.15 s of real time. If the parent is still
 * active it waits again, then increases the combo and calls OnNearMiss.
 */
using UnityEngine;
using System.Collections;

public class NearMiss : ExtendedMonoBehaviour
{

	public System.Action OnNearMiss;
	private GameObject _parent;

	private void Awake()
	{
		_parent = transform.parent.gameObject;	
	}

	private void OnTriggerEnter(Collider c)
	{
		if (GalvoTix.Tutorial.IsInitialTutorialActive == false && 
		    GalvoTix.instance.CurrentState == GalvoTix.States.Playing && 
		    _parent.activeSelf && 
		    !GalvoTix.Perk.Invulnurability.IsActive &&
			!GalvoTix.Perk.HeadStart.IsActive && 
		    c.CompareTag("Player"))
		{
			StartCoroutine("OnNearMissDelayed");
		}
	}

	private IEnumerator OnNearMissDelayed()
	{
		yield return StartCoroutine(WaitForSecondsRealTime(.15f));
		if (_parent.activeSelf)
		{
			yield return StartCoroutine(WaitForSecondsRealTime(.15f));
			if (OuterComet.transformInstance && OnNearMiss != null)
			{
				GalvoTix.Combo.IncreaseCombo();
				OnNearMiss();
			}
		}
	}

}
