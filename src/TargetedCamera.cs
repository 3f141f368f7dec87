/*
 * Turns to face the target after each frame's movement, and stays still when there is no target.
 */
using UnityEngine;

public class TargetedCamera : MonoBehaviour {
    public GameObject target;

	// Use this for initialization
	void Start () {
	}
	
	void LateUpdate () {
		if (target != null) {
			transform.LookAt(target.transform.position);
		}
	}
}
