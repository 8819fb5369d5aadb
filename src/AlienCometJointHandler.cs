/*
 * Keeps the "Joints" child in its starting local pose until loading ends. It then re-seats the
 * joints under this object and hands them over to OuterComet's transform. Awake records the poses,
 * OnEnable starts the handover and OnDisable hides the joints.
 */
using UnityEngine;
using System.Collections;

public class AlienCometJointHandler : MonoBehaviour
{
	private Transform _joints;
	
	private Vector3[] _initPos;
	
	private Quaternion[] _initRot;
			
	void Awake()
	{
		_joints = transform.FindChild("Joints");
		
		// Slot 0 holds the Joints transform itself and slots 1 and up hold its direct children, so
		// deeper descendants are not recorded.
		_initPos = new Vector3[_joints.childCount + 1];
		
		_initRot = new Quaternion[_joints.childCount + 1];
		
		_initPos[0] = _joints.localPosition;
		
		_initRot[0] = _joints.localRotation;
		
		for (int i = 0; i < _joints.childCount; i++)
		{
			_initPos[i + 1] = _joints.GetChild(i).transform.localPosition;
			
			_initRot[i + 1] = _joints.GetChild(i).transform.localRotation;
		}
	}

	void OnEnable()
	{
		// Started by name, so the coroutine runs again on each enable.
		StartCoroutine("ChangeParent");
	}

	void OnDisable()
	{
		_joints.gameObject.SetActive(false);
	}

	private IEnumerator ChangeParent ()
	{
		// Polls once per frame until GalvoTix leaves InitialLoading.
		while(GalvoTix.instance.CurrentState == GalvoTix.States.InitialLoading)
		{
			yield return null;
		}

		_joints.parent = transform;

		_joints.localPosition = _initPos[0];

		_joints.localRotation = _initRot[0];

		for (int i = 0; i < _joints.childCount; i++) 
		{
			_joints.GetChild(i).transform.localPosition = _initPos[i + 1];
			
			_joints.GetChild(i).transform.localRotation = _initRot[i + 1];
		}

		// Five physics steps pass in the restored pose before the joints are moved to OuterComet
		// and shown.
		for (int i = 0; i < 5; i++)
		{
			yield return new WaitForFixedUpdate();
		}
		
		_joints.parent = OuterComet.transformInstance;

		_joints.gameObject.SetActive(true);
	}
}
