/*
 * Only turns off GUILayout handling for this component and adds no other behaviour.
 */
using UnityEngine;

public class TouchArea : MonoBehaviour {
	void Awake () {
		useGUILayout = false;
	}
}
