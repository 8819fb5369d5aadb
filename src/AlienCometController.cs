/*
 * Plays turn or idle animations from how much OuterComet's reported angle changed since the last
 * change. Start gathers the bones of both arm meshes into one joint array, skipping each mesh's
 * first bone.
 */
using UnityEngine;

public class AlienCometController : MonoBehaviour
{
	public SkinnedMeshRenderer arm1;
	
	public SkinnedMeshRenderer arm2;
	
	public float _lerpSpeed = 3f;

	public float rotationTrigger = 2f;

	public float maxAngle = 30f;


	private Transform[] _allJoints;
	
	private Transform _parent;
	
	private float _angle;
	
	private float _previousAngle;
	
	public float _angleDiff;
	
	public float _angleSet;
	
	public float _angleNoClamp;
	
	private Animation _anim;
	void Start ()
	{
		_parent = transform.parent;

		_anim = animation;

		// Bone 0 of each mesh is left out, so the size is two less than the total. For example, 5
		// and 4 bones give 7 joints.
		_allJoints = new Transform[arm1.bones.Length + arm2.bones.Length - 2];
		
		int l = 0;
		
		for (int i = 1; i < arm1.bones.Length; i++)
		{
			_allJoints[l] = arm1.bones[i];
			
			l++;
		}
		
		for (int i = 1; i < arm2.bones.Length; i++)
		{
			_allJoints[l] = arm2.bones[i];
			
			l++;
		}
	}
	
	void LateUpdate()
	{
		// Nothing happens while the angle is unchanged, so the animation only reacts on frames
		// where the angle moves.
		if (!OuterComet.instance || OuterComet.instance.CurrentAngle == _angle)
		{
			return;
		}
		
		_previousAngle = _angle;
		
		_angle = OuterComet.instance.CurrentAngle;
		
		_angleDiff = _angle - _previousAngle;
		
		// A turn plays only if the jump is larger than rotationTrigger and the angle is on the
		// same side. With trigger 2, going from 10 to 13 gives a diff of 3 and picks
		// TurnRightSlight. Smaller moves fall through to Idle.
		if (_angleDiff > rotationTrigger && _angle > 0f)
		{
			if (!_anim.IsPlaying("TurnRightSlight"))
			{
				_anim.CrossFade("TurnRightSlight", 0.5f);
			}
		}
		else if (_angleDiff < -rotationTrigger && _angle < 0f)
		{
			if (!_anim.IsPlaying("TurnLeftSlight"))
			{
				_anim.CrossFade("TurnLeftSlight", 0.5f);
			}
		}
		else
		{
			_anim.CrossFade("Idle", 0.5f);
		}
	}
}
