/*
 * Handles a collectible perk pickup. When enabled outside initial loading, it finds its perk
 * object by arrowType under a fixed scene path, takes a pooled "Perk Arrow" that points at itself,
 * and removes the perk from the spawnable set. OnDisable puts the perk back, recycles the arrow
 * and records tutorial state. Grab turns the collider into a trigger and makes Update pull the
 * pickup toward OuterComet while playing. Entering the object named "Collector" activates the
 * perk, spawns an effect and optional text, and recycles the pickup.
 */
using UnityEngine;

public class Pickup : MonoBehaviour {
	public DirectionArrow.States arrowType;
	public float maxArrowDistance;
	public string textTranslationKey;
	public Color textColor;
	
	private PerkBase _connectedPerk;

	private Transform _transform;
	private Collider _collider;
	private DirectionArrow _arrow;
	private bool _isGrabbed = false;
	private float _followT;
	
	void Awake () {
		_transform = transform;
		_collider = collider;
		
		// Example: a maxArrowDistance of 20 gives an auto-pool distance of 25 and 7 behind.
		GetComponent<AutoPoolByDistance>().distance = maxArrowDistance*1.25f;
		GetComponent<AutoPoolByDistance>().maxDistanceBehind = maxArrowDistance*0.35f;
	}
	
	void OnEnable () {
		if(GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading){
			_collider.isTrigger = false;
			_isGrabbed = false;
			_followT = 0;
			
			// The perk child must be named exactly as the arrowType enum value.
			_connectedPerk = GameObject.Find("[]GalvoTix/Perk Manager/Perks[]/"+arrowType.ToString()).GetComponent<PerkBase>();
			
			if(GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading){
				_arrow = GalvoTix.Pool.GetObjectForName("Perk Arrow", true, Vector3.zero, Quaternion.Euler(90,0,0), null).GetComponent<DirectionArrow>();
				_arrow.SetState(arrowType);
				_arrow.maxDistance = maxArrowDistance;
				_arrow._target = _transform;
			}
			
			if(_connectedPerk){
				GalvoTix.Perk.RemovePerkFromSpawnables(_connectedPerk);
			}
		}
	}
	
	void OnDisable () {
		if(_connectedPerk){
			GalvoTix.Perk.MarkPerkSpawnable(_connectedPerk);
		}
		
		if(_arrow){
			GalvoTix.Pool.Recycle(_arrow.gameObject);	
			_arrow = null;
		}
		
		GalvoTix.Tutorial.isAnyPerkCollectArrowActive = false;
		GalvoTix.Tutorial.LastPerkDisabledTime = Time.realtimeSinceStartup;
	}

	void Update(){
		if(GalvoTix.instance.CurrentState == GalvoTix.States.Playing){
			if(OuterComet.transformInstance && _isGrabbed){
				Follow();
			}
		}
	}
	
	public void Grab(){
		_collider.isTrigger = true;
		_isGrabbed = true;
	}
	
	private void Follow(){
		// The factor grows with elapsed time and lerps from the current position, so each frame
		// closes a larger share of the remaining gap.
		_followT += Time.deltaTime;
		_transform.position = MathS.Vector3Lerp(_transform.position, OuterComet.transformInstance.position, _followT);
	}
	
	void OnTriggerEnter (Collider c) {
		// Contact is ignored during initial loading and while paused.
		if(GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading && GalvoTix.instance.CurrentState != GalvoTix.States.Paused){
			switch(c.gameObject.name){
				case "Collector":
				// Counted for the tutorial only for Rare pickups, and only before the perk-collect
				// tutorial is completed.
				if(arrowType == DirectionArrow.States.Rare && !GalvoTix.Tutorial.isPerkCollectCompleted) {
					print("Perk collected.");
					GalvoTix.Tutorial.PerkCollectedCount += 1;
				}

				_connectedPerk.ActivatePerk();
				GalvoTix.Effect.SpawnEffect(OuterComet.transformInstance, new Vector3(0,2,0), "Effect.Pickup");
				
				// An empty key shows no floating text.
				if(textTranslationKey != string.Empty){
					GalvoTix.GUI.InGameHud.SpawnInGameText(OuterComet.transformInstance.position,
					                                    new Vector3(0.1f, -1f),
					                                    GalvoTix.Language.GetTranslation(textTranslationKey),
					                                    textColor,
					                                    InGameHud.TextEffect.GradientText,
					                                    new string[]{"Achievement", "ScaleDown"});
				}
				
				GalvoTix.Pool.Recycle(gameObject);
				break;	
			}
		}
	}
}
