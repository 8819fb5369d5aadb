/*
 * Pulls shattered pieces back into place. The pieces are the grandchildren of this object.
 * OnEnable records where each piece starts. RecordAndReverse waits, freezes the pieces and records
 * where they ended up, and Update then moves them from those end poses back to the start over real
 * time. Every pass walks the hierarchy in the same child-then-grandchild order, so one index
 * points to the same piece in all five arrays.
 */
using UnityEngine;
using System.Collections;

public class CometShatter : MonoBehaviour
{
	private Vector3[] _childInitPositions;
	
	private Quaternion[] _childInitRotations;
	
	private Transform[] _childTransforms;
	
	private Vector3[] _childFinalPositions;
	
	private Quaternion[] _childFinalRotations;
	
	private Transform _transform;
	
	private Transform _temp;

	private float _timePerStep;

	private int _count;
	
	private float _reverseProgress;

	private bool reverse;
	
	public float reverseSpeed = 1f;
	
	public bool isRunning;
	float _reverseStartTime;
	float _reverseDuration;
	
	public void Awake ()
	{
		_transform = transform;

		// The arrays are sized once here. The hierarchy is expected to keep the same grandchild
		// count afterwards.
		int childCount = 0;
		
		for (int i = 0; i < _transform.childCount; i++)
		{
			childCount += _transform.GetChild(i).childCount;
		}
		
		_childInitPositions = new Vector3[childCount];
		
		_childInitRotations = new Quaternion[childCount];
		
		_childFinalPositions = new Vector3[childCount];
		
		_childFinalRotations = new Quaternion[childCount];
		
		_childTransforms = new Transform[childCount];
	}

	void OnEnable()
	{
		reverse = false;

		_count = 0;

		_reverseDuration = 0f;
		_reverseStartTime = 0f;

		for (int i = 0; i < _transform.childCount; i++)
		{
			_temp = _transform.GetChild(i);
			
			for (int j = 0; j < _temp.childCount; j++)
			{
				_childTransforms[_count] = _temp.GetChild(j);
				
				// World-space pose, recorded fresh on every enable.
				_childInitPositions[_count] = _childTransforms[_count].position;
				
				_childInitRotations[_count] = _childTransforms[_count].rotation;
				
				_count++;
			}
		}
	}

	void OnDisable()
	{
		// Disabling snaps every piece straight back to its recorded start pose.
		for (int i = 0; i < _childTransforms.Length; i++)
		{
			_childTransforms[i].position = _childInitPositions[i];
			
			_childTransforms[i].rotation = _childInitRotations[i];
		}
	}

	public void RecordAndReverse(float waitTime, float reverseTime)
	{
		isRunning = true;
		
		// Clearing reverse stops any earlier rewind while the new wait runs.
		reverse = false;

		StartCoroutine(WaitAndEnableReverse(waitTime, reverseTime));
	}
	
	private IEnumerator WaitAndEnableReverse(float waitTime, float reverseTime)
	{
		yield return new WaitForSeconds(waitTime);
		
		_count = 0;
		
		for (int i = 0; i < _transform.childCount; i++)
		{
			_temp = _transform.GetChild(i);
			
			for (int j = 0; j < _temp.childCount; j++)
			{
				// Making the piece kinematic stops physics from fighting the interpolation. Update
				// turns physics back on when the rewind finishes.
				_childTransforms[_count].rigidbody.isKinematic = true;
				
				_childFinalPositions[_count] = _childTransforms[_count].position;
				
				_childFinalRotations[_count] = _childTransforms[_count].rotation;
				
				_count++;
			}
		}
		
		_reverseProgress = 0.01f;
		
		// Uses real time, so Time.timeScale does not slow the rewind down.
		_reverseStartTime = Time.realtimeSinceStartup;

		_reverseDuration = reverseTime;

		reverse = true;
	}

	void Update()
	{
		if (reverse)
		{
			// Passes elapsed real time, the 0.01 start, 1 and the duration to EZAnimation.expIn.
			// Its result is the blend weight from the end pose back to the start pose.
			_reverseProgress = EZAnimation.expIn(Time.realtimeSinceStartup - _reverseStartTime, 0.01f, 1f, _reverseDuration);
			
			for (int i = 0; i < _childTransforms.Length; i++)
			{
				_childTransforms[i].position = MathS.Vector3Lerp(_childFinalPositions[i], _childInitPositions[i], _reverseProgress);
				
				_childTransforms[i].rotation = Quaternion.Lerp(_childFinalRotations[i], _childInitRotations[i], _reverseProgress);
			}

			// The rewind counts as done once progress is within 0.01 of 1. The pieces are then
			// left at almost exactly their start pose.
			if (1f - _reverseProgress < 0.01f)
			{
				isRunning = false;
			
				reverse = false;
			
				for (int i = 0; i < _childTransforms.Length; i++)
				{
					_childTransforms[i].rigidbody.isKinematic = false;
				}
			}
		}
	}
}
