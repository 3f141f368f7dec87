/*
 * Each frame after movement, places follower at the target plus offset, and deactivates this
 * object once the target goes inactive.
 */
using UnityEngine;



public class TrackPanel : MonoBehaviour {
	public Transform follower;
	public Transform target;
    public Vector3 offset;

	// Use this for initialization
	void Start () {
	}
	
	void LateUpdate () {
        follower.position = target.position + offset;
        if (!target.gameObject.active) {
            gameObject.SetActiveRecursively(false);
        }
	}
}
