/*
 * Handles a collectible resource that credits its value on enable and then animates toward the
 * HUD. Outside loading, OnEnable adds pointValue to the score, plus a resource value of 2 with the
 * Fertility perk and 1 otherwise. LateUpdate then plays the spawn sound and throws the object
 * Distance units forward over 0.25 s with quartic ease-out, or toward the comet when Distance is
 * 0. It then flies to the screen's top-right point over 0.45 s, updates the shown count, plays the
 * vanish sound and recycles. Setting State starts each phase, timed in real seconds.
 */
using UnityEngine;

public class Resource : MonoBehaviour {
	public enum Resources{
		None,
		Low,
		Medium,
		High,
		Ultra
	}
	
	private enum States{
		None,
		Throw,
		MoveToGem
	}
	
	private States _state;
	
	private States State{
		get {
			return _state;
		}
		set {
			_state = value;
			switch(value){
				case States.Throw:
					_duration = 0.25f;
					_targetTime = Time.realtimeSinceStartup + _duration;
				
					_startPosition = _transform.position;
					
					if(_distance > 0){
						_targetPosition = _startPosition + (_transform.forward * _distance);
					} else {
						// A Distance of 0 aims at the comet's position as captured at this moment.
						_targetPosition = OuterComet.transformInstance.position;
					}
				
					break;
				case States.MoveToGem:
					_duration = 0.45f;
					
					_transform.LookAt(GalvoTix.CameraManager.ScreenTopRight);
					_startPosition = _transform.position;
					
					_targetTime = Time.realtimeSinceStartup + _duration;
				
					break;
			}
		}
	}
	
	public float pointValue = 1;
	
	
	public AudioClip spawnSound;
	public AudioClip vanishSound;
	
	/// <summary>
	/// Stays -1 until an enable outside loading sets it to 1 or 2.
	/// </summary>
	private int resourceValue = -1;
	
	
	
	private Transform _transform;
	private Vector3 _startPosition;
	private Vector3 _targetPosition;
	
	private float _targetTime;
	private float _duration;
	
	private float _distance;
	public float Distance{
		get {
			return _distance;
		}
		set {
			_distance = value;
		}
	}
	
	private float _t;
	
	void Awake(){		
		useGUILayout = false;
		
		_transform = transform;
	}
	
	void OnEnable () {
		if(!GalvoTix.instance.IsLoading){
			if(GalvoTix.Perk.Fertility.IsEnabled){
				resourceValue = 2;
			} else {
				resourceValue = 1;
			}

			GalvoTix.Score.AddScore (pointValue);
			GalvoTix.Score.AddResource(resourceValue);
		}
	}
	
	void OnDisable () {
		// Clearing distance and state makes the next enable replay the throw from None.
		_distance = 0;
		State = States.None;
	}
	
	void LateUpdate () {
		//wait until the resource is initialized to skip basically the state switch
		if(resourceValue == -1){
			return;
		}
		
		switch(State){
			case States.None:
				if(GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading){
					GalvoTix.Audio.Play(spawnSound, Vector3.zero, false, 256, true);	
					State = States.Throw;
				}
				break;
			case States.Throw:
				if(Time.realtimeSinceStartup < _targetTime){
					// Elapsed seconds in the phase. Example: a duration of 0.25, a target of 10.25
					// and a current time of 10.1 give 0.1.
					_t = _duration-(_targetTime - Time.realtimeSinceStartup);
					_transform.position = MathS.Vector3Lerp(_startPosition, _targetPosition,
					                                      EZAnimation.quarticOut(_t, 0f, 1f, _duration));
				} else {
					State = States.MoveToGem;
				}
				break;
			case States.MoveToGem:
				if(Time.realtimeSinceStartup < _targetTime){
					_transform.position = MathS.Vector3Lerp(_startPosition, GalvoTix.CameraManager.ScreenTopRight,
					                                      (_duration-(_targetTime - Time.realtimeSinceStartup))/_duration);
				} else {
					// The value was already credited in OnEnable; this only updates the shown
					// count.
					GalvoTix.Score.InGameResourcesForShow += resourceValue;
                    GalvoTix.GUI.InGameHud.GemPingPong();
					
					GalvoTix.Audio.Play(vanishSound, Vector3.zero, false, 256, true);	
					
					GalvoTix.Pool.Recycle(gameObject);
				}
				break;
		}
	}
}
