/*
 * One-shot perk that plays a revive sequence for the comet. It resets time scale and combo,
 * disables the Ouroburos perk, turns off the comet's collider and physics and clears its comet and
 * tail styles. It then waits, restores the player's selected styles, returns to the Playing state
 * and grants three seconds of invulnerability. With fastForward set the wait is a fixed 1.5 real
 * seconds. Otherwise a pooled shatter object records and reverses the comet, and the sequence
 * waits until it stops running.
 */
using UnityEngine;
using System.Collections;

public class Ouroburos : PerkBase {

	public bool fastForward;
	
	public Ouroburos()
	{
		
	}
	
	public override void ActivatePerk()
	{	
		// The coroutine starts before the base call, so its steps up to the first yield run before
		// the activation event and statistic.
		StartCoroutine("Effect");
		
		base.ActivatePerk();
	}
	
	private IEnumerator Effect()
	{
		if(fastForward){
			Time.timeScale = 1;
			GalvoTix.instance.CurrentState = GalvoTix.States.Ouroburos;
			GalvoTix.Combo.Reset();
			// Disabling the Ouroburos perk held by GalvoTix.Perk keeps it from being used again
			// until something re-enables it.
			GalvoTix.Perk.Ouroburos.IsEnabled = false;
			OuterComet.transformInstance.collider.enabled = false;
			OuterComet.transformInstance.rigidbody.isKinematic = true;
            GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.None;
            GalvoTix.Customize.CometStyle = CustomizationManager.CometStyles.None;
            GalvoTix.Customize.TailStyle = CustomizationManager.TailStyles.None;
			
			// Just wait 1,5s, no animations
			yield return StartCoroutine(WaitForSecondsRealTime(1.5f, false));
			
			GalvoTix.instance.CurrentState = GalvoTix.States.Playing;
			OuterComet.transformInstance.collider.enabled = true;
			OuterComet.transformInstance.rigidbody.isKinematic = false;
            GalvoTix.Customize.CometStyle = GalvoTix.Customize.SelectionComet;
            GalvoTix.Customize.TailStyle = GalvoTix.Customize.SelectionTail;
			
			GalvoTix.Flurry.PerkDeactivatedEvent(this.gameObject.name);

			GalvoTix.Perk.Invulnurability.ActivatePerk(3f);
		}else{
			Time.timeScale = 1;
			
			GameObject effect = GalvoTix.Pool.GetObjectForName("Effect.Ouroburos", false, OuterComet.transformInstance.position, Quaternion.identity);
			effect.transform.localRotation = Quaternion.Euler(270,0,0);
			GalvoTix.instance.CurrentState = GalvoTix.States.Ouroburos;
			GalvoTix.Combo.Reset();
			
			GalvoTix.Perk.Ouroburos.IsEnabled = false;
			
			GameObject shatterObj = GalvoTix.Pool.GetObjectForName(GalvoTix.Customize.shatterObject, true, OuterComet.transformInstance.position, OuterComet.transformInstance.rotation);
			if (shatterObj==null) {
				Debug.Log ("Shatter null");
			}
			
			// The shatter copy takes the inner comet's rotation, not the outer transform's.
			shatterObj.transform.rotation = OuterComet.transformInstance.GetComponentInChildren<InnerComet>().transform.rotation;
			
			CometShatter shatter = shatterObj.GetComponent<CometShatter>();
			shatter.RecordAndReverse(2f, 3f);
			 
			OuterComet.transformInstance.collider.enabled = false;
			OuterComet.transformInstance.rigidbody.isKinematic = true;
			
            GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.None;
            GalvoTix.Customize.CometStyle = CustomizationManager.CometStyles.None;
            GalvoTix.Customize.TailStyle = CustomizationManager.TailStyles.None;

			// Polls once per frame until the shatter reports that its record-and-reverse run has
			// finished.
			while(shatter.isRunning)
				yield return null;
			
			GalvoTix.Pool.Recycle(shatterObj);
			GalvoTix.Pool.Recycle(effect);
			
			GalvoTix.instance.CurrentState = GalvoTix.States.Playing;
			OuterComet.transformInstance.collider.enabled = true;
			OuterComet.transformInstance.rigidbody.isKinematic = false;
            GalvoTix.Customize.CometStyle = GalvoTix.Customize.SelectionComet;
            GalvoTix.Customize.TailStyle = GalvoTix.Customize.SelectionTail;
			
			GalvoTix.Flurry.PerkDeactivatedEvent(this.gameObject.name);

            // No invulnerability is granted while the initial tutorial is active.
            if (!GalvoTix.Tutorial.IsInitialTutorialActive)
            {
                GalvoTix.Perk.Invulnurability.ActivatePerk(3f);
            }
		}
	}
	
}
