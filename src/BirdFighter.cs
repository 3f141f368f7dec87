/*
 * Turns mouse or touch swipes into fighter animations and reacts to health from the child
 * BFHurtable. A downward swipe ducks, a sideways one punches, and a health drop plays a stun. Zero
 * health knocks the fighter flat and disables the script. Each action returns to the standing clip
 * afterwards.
 */
using UnityEngine;

public class BirdFighter : MonoBehaviour {
	
	public float deadzone = 30f;
	
	private Vector3? touchStartPosition;
	
	private BFHurtable hurtable;
	
	private int rememberedHealth;
	
	// Use this for initialization
	void Start () {
	
		hurtable = gameObject.GetComponentInChildren<BFHurtable>();
		rememberedHealth = hurtable.health;
	
	}
	
	// Update is called once per frame
	void Update (){
		
		if(Input.GetMouseButtonDown(0)) {
			
			touchStartPosition=Input.mousePosition;
			
		} else if(Input.GetMouseButtonUp(0)) {
			
			touchStartPosition=null;	
			
		}
		
		if(rememberedHealth != hurtable.health) {
			if(hurtable.health < rememberedHealth) {
				animation.CrossFadeQueued("stunmajor",.3f,QueueMode.PlayNow);
				// CompleteOthers queues standing to start once the stun ends.
				animation.CrossFadeQueued("standing",.3f,QueueMode.CompleteOthers);
			}
			rememberedHealth = hurtable.health;
		}
		
		
		if(hurtable != null && hurtable.health == 0) {
			animation.CrossFadeQueued("knockedflat",.3f,QueueMode.PlayNow);
			enabled = false;
		} else if(touchStartPosition!=null) {
			
			Vector3 swipe = Input.mousePosition - touchStartPosition.Value;
			
			// Comparing squared lengths avoids a square root. With the default deadzone of 30, a
			// swipe of (20, -25) measures 1025, passes the 900 limit and, being mostly downward,
			// ducks.
			bool isCast = swipe.sqrMagnitude > deadzone*deadzone;
			
			if(isCast) {

				bool isVertical = Mathf.Abs(swipe.y) > Mathf.Abs(swipe.x);
				
				bool isHorizontal = !isVertical;
				
				if(isVertical && swipe.y < 0) {
					animation.CrossFadeQueued("CSduck",.3f,QueueMode.PlayNow);
					animation.CrossFadeQueued("standing",1f,QueueMode.CompleteOthers);
				}
				
				if(isHorizontal) {
					
					bool isRight = swipe.x > 0;
					
					Debug.Log (isRight ? "right" : "left");
					
					animation.CrossFadeQueued("punch",.3f,QueueMode.PlayNow);
					animation.CrossFadeQueued("standing",1f,QueueMode.CompleteOthers);
				}
				
				// Clearing the start point ends the gesture, so each press fires at most one
				// action; an upward swipe also ends the gesture but does nothing.
				touchStartPosition=null;
				
			} 
			
		}
	
	}
}
