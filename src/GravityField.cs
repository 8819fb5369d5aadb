using UnityEngine;

/// <summary>
/// Pulls rigidbodies toward this object's center. The field size comes from the object's
/// SphereCollider radius. The pull is recalculated at most every 0.1 real seconds per target and
/// otherwise reused. The cap on the pull grows with the level's SpeedMultiplier.
/// </summary>
public class GravityField : MonoBehaviour
{
	public float PullStrenghtFactor
	{
		get
		{
			return _pullStrenghtFactor;
		}
		set
		{
			_pullStrenghtFactor = value;
		}
	}

	private Transform _previousTransform;
	
	protected Transform _transform;
	
	private Vector3 _pullStrenght = Vector3.zero;
	
	private Vector3 _direction = Vector3.zero;
	
	private Vector3 _heading = Vector3.zero;
	
	private Vector3 _lastCalculatedForce;
	
	private float _lastGravityCalculation;
	
	private float _sqrMaximumPullStrenght;
	
	private float _distance;
	
	private float _distanceMultiplier;

	private float _gravityFieldSize;

	private float _gravityCalculationInterval = 0.1f;

	private float _pullStrenghtFactor = 5.2f;

	private float _initialMaximumPullStrenght = 20f;

	private float _currentMaximumPullStrenght = 2.5f;

	// This is the "shield" (don't want to get too close to the core)
	private float _minimumDistanceFactor = 1.5f;

	void Awake ()
	{
		useGUILayout = false;
		
		_transform = transform;
		
		// The cast throws unless the collider is a SphereCollider.
		_gravityFieldSize = ((SphereCollider)_transform.collider).radius;
		
		OnAwake();
	}
	
	internal virtual void OnAwake()
	{
	}

	void OnEnable()
	{
		_previousTransform = null;

		_lastGravityCalculation = 0f;

		CalculateStrenght();
	}

	protected virtual void CalculateStrenght ()
	{
		// With SpeedMultiplier 1 the cap is 20. The squared value lets Pull compare lengths
		// without a square root.
		_currentMaximumPullStrenght = _initialMaximumPullStrenght * GalvoTix.Level.SpeedMultiplier;
		
		_sqrMaximumPullStrenght = _currentMaximumPullStrenght * _currentMaximumPullStrenght;
	}
	
	internal virtual void Pull (Transform target, float power)
	{
		// The cache holds only one target. Alternating between two targets therefore recalculates
		// on every call.
		if (!target.Equals(_previousTransform) || Time.realtimeSinceStartup - _lastGravityCalculation > _gravityCalculationInterval)
		{
			_lastGravityCalculation = Time.realtimeSinceStartup;

			_previousTransform = target;
			
			CalculateStrenght();
			
			// The heading points from the target to the field center, so the force pulls inward.
			_heading = _transform.position - target.position;
			
			_distance = _heading.magnitude;
			
			_direction = _heading / _distance;
			
			// Closer targets get a larger multiplier. It never drops below 1.5, even at or beyond
			// the edge of the field.
			_distanceMultiplier = _gravityFieldSize - _distance;
			
			if (_distanceMultiplier < _minimumDistanceFactor)
			{
				_distanceMultiplier = _minimumDistanceFactor;
			}
			
			_pullStrenght = _gravityFieldSize * _distanceMultiplier * _direction * _pullStrenghtFactor;
			
			// For example, radius 10 and distance 4 give a multiplier of 6, so the pull is 10 × 6
			// × 5.2 = 312. That is over the cap of 20, so the force becomes 20 in the inward
			// direction.
			if (_pullStrenght.sqrMagnitude > _sqrMaximumPullStrenght)
			{
				_pullStrenght = _direction * _currentMaximumPullStrenght;
			}
			
			_lastCalculatedForce = _pullStrenght * power;
		}
		
		// The force is applied on every call, even when the cached value is reused.
		target.rigidbody.AddForce(_lastCalculatedForce);
	}
}
