using UnityEngine;
using System;

/// <summary>
/// This script is about the glass container look that is shrinking and is filling up. It has 
/// rotateCounterClockWise to change the orientation. It has hourGlassMode to invert the filling up.
/// </summary>
public class RotatingProgressBar : MonoBehaviour {
	/// <summary>
	/// -999 marks Max as never set, so the first assignment also becomes initialMax. Awake
	/// overwrites this marker with initialMax.
	/// </summary>
	private float _max = -999;
	public float Max {
		get {
			return _max;
		}
		set {
			if(_max == -999){
				initialMax = value;
			}
			
			_max = value;
		}
	}
	[HideInInspector]
	private float _value;
	public float Value {
		get {
			return _value;
		}
		set {
			_value = Mathf.Clamp(value, 0, Max);
			// A full bar turns 90° from initialZ, e.g. 5 of 10 gives 45°. directionFactor +1 turns
			// counter-clockwise, -1 clockwise.
			_transform.rotation = Quaternion.Euler(0,0,initialZ+((_value/_max) * 90f * directionFactor));
		}
	}
	
	public float initialMax;
	
	public Action OnBarFilled;
	
	private int directionFactor;
	
	public bool hourGlassMode;
	
	public bool rotateCounterClockWise;
	public bool autoReset;
	
	public bool locked;
	
	private Transform _transform;
	
	public float initialZ;
	
	public void ResetProgress(){
		_max = initialMax;
		
		if(hourGlassMode){
			_value = _max;
		} else {
			_value = 0;
		}
		
		_transform.rotation = Quaternion.Euler(0,0,initialZ);
	}
	
	/// <summary>
	/// Fires when _value reaches _max, e.g. 3+3+4 of 10; 3+3+5 of 10 stops at 10 and fires too.
	/// </summary>
	public void AddProgress(float value){
		if(locked){
			return;
		}
		
		_value = Mathf.Min(_value + value, _max);
		
		if(!hourGlassMode && _value >= _max){
			// The reset happens before the callback, so the handler sees an emptied bar.
			if(autoReset){
				ResetProgress();
			}
			if(OnBarFilled != null){
				OnBarFilled();
			}
		}
		
		if(_value <= 0){
			_transform.rotation = Quaternion.Euler(0,0,initialZ);
		} else {
			_transform.rotation = Quaternion.Euler(0,0,initialZ+((_value/_max) * 90f * directionFactor));
		}
	}
	
	
	void Awake(){
		_transform = transform;
		
		// Read only in Awake; later changes to rotateCounterClockWise have no effect.
		directionFactor = (rotateCounterClockWise ? 1 : -1);
		
		_max = initialMax;
	}
}
