/*
 * Simulates player input for the comet: while active, a coroutine runs once per frame, finds the
 * nearest "TouchArea" collider near the comet and sends artificial touch begin, move and end
 * events to GalvoTix.Input. A meteor parent gets a short tap, while a planet is dragged toward a
 * target point chosen from its squared distance and ResourceLeft, with States picking the offset
 * scale. Lerp position and speed build up while the same object stays selected and are reset when
 * the selection changes or is lost. ActivateAutoPilot starts the loop; DeactivateAutoPilot stops
 * it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AutoPilot : MonoBehaviour {
	private float _distance;
	
	private float _currentSelectionLerpPosition;
	private float _lerpMoveSpeed;
	
	/// <summary>
	/// Lerp speed starts at the minimum, grows by the step on each frame spent on the same object,
	/// and is capped at the maximum.
	/// </summary>
	private float _minLerpMoveSpeed = .75f;
	private float _maxLerpMoveSpeed = 4.0f;
	private float _lerpMoveSpeedStep = .15f;
	
	private Transform _previousObject;
	
	private float _nearestDistance;
	private Collider[] _checkResults;
	private TriggerField _activePlanetTrigger;
	private bool _isAutoPilotActive;

    /// <summary>
    /// None marks that no target has been chosen; ResetStates puts all three state fields back to
    /// it.
    /// </summary>
    public enum States{None=-1,Throw=0,Critical,Outwards,Inwards, Hold};

    public States _prevState=States.None;
    public States _currState=States.None;
    public States _targetState=States.None;
	
	public bool IsAutoPilotActive {
		get {
			return _isAutoPilotActive;
		}
	}
	
	private Vector3 _targetSelection=Vector3.zero;
	
	private Transform _currentObject;
	private Vector3 _actualSelection;
	private Vector3 _dragStart=Vector3.zero;
	
	public void ActivateAutoPilot() {
		OuterComet.instance.ToggleIsTrigger(true);
		GalvoTix.Spawn.ChangeParameters(0,0,95,10,0,0,5,0,0,.35f,10,false);
		_lerpMoveSpeed=_minLerpMoveSpeed;
		_isAutoPilotActive=true;
		// The coroutine is started by name so the StopCoroutine("Controller") call in
		// DeactivateAutoPilot can stop it.
		StartCoroutine("Controller");
	}
	
	public void DeactivateAutoPilot() {
		_isAutoPilotActive=false;
		OuterComet.instance.ToggleIsTrigger(false);
		// Stopping the coroutine means its own Level.Reset after the loop is not reached, so the
		// reset is done here.
		this.StopCoroutine("Controller");
		GalvoTix.Level.Reset();
	}

	IEnumerator Controller () {
		while (_isAutoPilotActive) {
			yield return null;
			
			_currentObject=null;
			
			// The layer mask selects layers 9 and 20; the search radius is 6 units around the
			// comet.
			_checkResults = Physics.OverlapSphere(OuterComet.transformInstance.position, 6f, (1 << 9) | (1 << 20));
			
			_nearestDistance=float.MaxValue;

			for (int n = 0; n<_checkResults.Length; n++)
			{
				// Only colliders tagged "TouchArea" count, and the selected object is the
				// collider's parent transform.
				switch(_checkResults[n].gameObject.tag)
				{
					case "TouchArea":
						break;
					default:
						continue;
				}
				
				// Squared distances avoid a square root, so every threshold below is squared: 30
				// is about 5.48 units, as the gizmo radius Mathf.Sqrt(30) shows.
				_distance=(OuterComet.transformInstance.position-_checkResults[n].transform.position).sqrMagnitude;
				
				if (_distance<_nearestDistance)
				{
					_nearestDistance=_distance;
					_currentObject=_checkResults[n].transform.parent;
				}
			}
			
			if (_currentObject)
			{
				// A meteor within squared distance 30 is tapped for 0.1 seconds, then the loop
				// skips to the next frame.
				if (_currentObject.tag.Equals("Meteor")) {
					if ((_currentObject.position-OuterComet.transformInstance.position).sqrMagnitude<30) {
						GalvoTix.Input.ArtificialTouchBegin(_currentObject.position);
						
						yield return new WaitForSeconds(.1f);
						
						GalvoTix.Input.ArtificialTouchEnd(_currentObject.position);
					}
					_currentObject=null;
					continue;
				}
				
				_activePlanetTrigger = _currentObject.GetComponent<Planet>().TriggerField;
				_distance=(_currentObject.position-OuterComet.transformInstance.position).sqrMagnitude;
				
				// Example: squared distance 20 with ResourceLeft 3 passes through the third
				// clause; distance 20 with ResourceLeft 0 passes through the second.
				if ((_distance<=11 || (_activePlanetTrigger.ResourceLeft == 0 && _distance <= 30)
						|| (_distance>9 && _distance<30 && _activePlanetTrigger.ResourceLeft>0))) {

					// The first frame on a new object takes the else branch, which restarts the
					// touch; later frames advance the drag.
					if (_previousObject!=null && _previousObject.Equals(_currentObject)) {
						
						// Example: speed 0.75 and deltaTime 0.02 add 0.015 to the position, then
						// the speed becomes 0.9.
						_currentSelectionLerpPosition+=Time.deltaTime*_lerpMoveSpeed;
						_lerpMoveSpeed+=_lerpMoveSpeedStep;
						if (_lerpMoveSpeed>_maxLerpMoveSpeed) _lerpMoveSpeed=_maxLerpMoveSpeed;
						
						if (_currentSelectionLerpPosition>1) _currentSelectionLerpPosition=1;
						
						// The depleted check runs first, so a depleted planet farther than squared
						// distance 5 is thrown even when it is within 7.
						if (_distance<=11 || _activePlanetTrigger.ResourceLeft==0) {
							_targetSelection=(_currentObject.position-OuterComet.transformInstance.position).normalized;
							if (_activePlanetTrigger.ResourceLeft==0 && _distance > 5) {
                                _targetState = States.Throw;
                                _targetSelection *=13;
							} else if (_distance <= 5) {
								_targetState = States.Critical;
								_targetSelection *=30;
							}
							else if (_distance <= 7) {
                                _targetState = States.Outwards;
                                _targetSelection *=5;
							} else {
                                _targetState = States.Hold;
                                _targetSelection *=2;
							}
                            // The target lies past the planet on the comet-to-planet line; Throw,
                            // for example, puts it 13 units beyond the planet.
                            _targetSelection+=_currentObject.position;
						} else if (_distance<30 && _distance>11 && _activePlanetTrigger.ResourceLeft>0 && _checkResults.Length<2) {
							_targetSelection=(OuterComet.transformInstance.position-_currentObject.position).normalized*3;
                            _targetSelection+=_currentObject.position;
                            _targetState = States.Inwards;
						}
						
						// _targetState is not cleared each frame, so if neither branch set it, the
						// previous value is kept.
						if (_targetState!=States.None)
						{
                            if (_prevState != _targetState)
                            {
                                _prevState = _currState;
                                // A turn of 45 degrees or more snaps straight to the new target
                                // unless the previous state was Hold; otherwise the target is
                                // eased in at deltaTime times 2.
                                if (_prevState != States.Hold && Vector3.Angle(_actualSelection, _targetSelection) >= 45)
								{
									_actualSelection = _targetSelection;
								} else {
	                                _actualSelection = Vector3.Lerp(_actualSelection, _targetSelection, Time.deltaTime * 2);
								}
                            } else {
								_actualSelection = Vector3.Lerp(_actualSelection, _targetSelection, Time.deltaTime * 2);
							}

                            _currState = _targetState;

							// The touch moves from the drag start, which is the planet position at
							// selection, toward the eased target as the lerp position rises from 0
							// to 1.
							GalvoTix.Input.ArtificialTouchMove(Vector3.Lerp(_dragStart, _actualSelection, _currentSelectionLerpPosition));
							
							_previousObject = _currentObject;
						}
					} else {
						GalvoTix.Input.ArtificialTouchEnd(_currentObject.position);
						
						yield return null;

						GalvoTix.Input.ArtificialTouchBegin(_currentObject.position);
						
						ResetLerpState();
                        ResetStates();
						
						_previousObject=_currentObject;
						
						_actualSelection=Vector3.zero;
						_dragStart = _currentObject.position;
					}
				} else if (_distance>30 && _currentObject && !_dragStart.Equals(Vector3.zero)) {
					ResetLerpState();
					
					GalvoTix.Input.ArtificialTouchEnd(_currentObject.position);
					_previousObject=null;
					_currentObject=null;
                    ResetStates();
					_actualSelection=Vector3.zero;
					_dragStart=Vector3.zero;
				}
			} else {
				ResetLerpState();
				
				_previousObject=null;
				_actualSelection=Vector3.zero;
				_dragStart = Vector3.zero;
			}
		}
		GalvoTix.Level.Reset();
	}
	
	private void ResetLerpState() {
		// The starting speed scales with the collider count: 3 results give 2.25, while 6 give
		// 4.5, which is capped to 4.
		_lerpMoveSpeed=_minLerpMoveSpeed*_checkResults.Length;
		if(_lerpMoveSpeed>_maxLerpMoveSpeed) _lerpMoveSpeed=_maxLerpMoveSpeed;
		
		_currentSelectionLerpPosition=0;
	}
    private void ResetStates()
    {
        _prevState = States.None;
        _targetState = States.None;
        _currState = States.None;
    }
	
	/// <summary>
	/// The editor gizmos show the 6-unit search sphere and the square roots of the thresholds 30,
	/// 11 and 9.
	/// </summary>
	private void OnDrawGizmos() {
		if (_currentObject)
		{
			Gizmos.color=Color.white;
			Gizmos.DrawLine(_currentObject.position,_actualSelection);
			Gizmos.DrawWireSphere(new Vector3(_actualSelection.x,5,_actualSelection.z),.5f);
			
			Gizmos.color=Color.magenta;
			Gizmos.DrawLine(_currentObject.position,_targetSelection);
			Gizmos.DrawWireSphere(new Vector3(_targetSelection.x,5,_targetSelection.z),.5f);
			
			Gizmos.color=Color.green;
			Gizmos.DrawWireSphere(OuterComet.transformInstance.position,6);

			
			Gizmos.color=Color.yellow;
			Gizmos.DrawWireSphere(OuterComet.transformInstance.position,Mathf.Sqrt(30));
			
			Gizmos.color=Color.cyan;
			Gizmos.DrawWireSphere(OuterComet.transformInstance.position,Mathf.Sqrt(11));
			
			Gizmos.color=Color.red;
			Gizmos.DrawWireSphere(OuterComet.transformInstance.position,Mathf.Sqrt(9));
		}
	}
}
