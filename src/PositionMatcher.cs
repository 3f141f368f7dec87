/*
 * Copies another transform's position and rotation in LateUpdate, after Update calls have run, so
 * this object follows it within the same frame.
 */
using UnityEngine;

public class PositionMatcher : MonoBehaviour {
    
    public Transform other;
    private Transform _transform;

	void Start () {
        _transform = transform;
	}
	
	void LateUpdate () {
        _transform.position = other.position;
        _transform.rotation = other.rotation;
	}
}
