/*
 * Turns the fighter each frame toward target on the horizontal plane, and stops turning once its
 * BFHurtable reaches zero health.
 */
using UnityEngine;
using System;

public class TurningFighter : MonoBehaviour {

	public Transform target;
	
	public float speed = 2f;
	
	private Vector3 forward;
	
	private Vector3 delta;
	
	private Transform _transform;
	
	private BFHurtable hurtable;
	
	// Use this for initialization
	void Start () {
		_transform = transform;
		forward = _transform.forward.normalized;
		delta = Vector3.zero;
		hurtable = gameObject.GetComponentInChildren<BFHurtable>();
		if(hurtable == null) {
			Debug.LogWarning ("Bird fighter script can't find BFHurtable component; can't die.");	
		}
	}
	
	// Update is called once per frame
	void Update (){
		bool isDown = hurtable != null && hurtable.health == 0;
		
		if(!isDown) {
		
		
			Vector3 towardTarget = target.position - _transform.position;
			
			// Within 5 units the heading holds still. Only x and z are eased, so forward keeps its
			// starting y, and speed is the smoothing time, so larger values turn more slowly.
			if(towardTarget.magnitude > 5) {
				towardTarget.Normalize();
				forward.x = Mathf.SmoothDamp(forward.x,towardTarget.x,ref delta.x,speed);
				forward.z = Mathf.SmoothDamp(forward.z,towardTarget.z,ref delta.z,speed);
				
				_transform.forward = forward;
			} 
		
		}
		
	}
}
