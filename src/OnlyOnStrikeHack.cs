/*
 * Enables the sibling BFHurter only while an animation state with the strike clip is close to
 * contactTime.
 */
using UnityEngine;
using System;

public class OnlyOnStrikeHack : MonoBehaviour {

	public Animation animator;
	
	public string strikeAnimationTag;
	
	public float contactTime;
	
	public float range;
	
	private BFHurter hurter;
	
	// Use this for initialization
	void Start ()
	{
		hurter = GetComponent<BFHurter>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		bool strikeDetected = false;
		
		foreach(AnimationState state in animator) {
			if(state.clip.name.Equals(strikeAnimationTag)) {
				// With contactTime 0.5 and range 0.1, damage is active for state times between 0.4
				// and 0.6.
				strikeDetected|= Mathf.Abs(state.time - contactTime) < range;	
			}
		}
		
		hurter.enabled = strikeDetected;
	}
}
