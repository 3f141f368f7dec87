/*
 * Eases each health bar toward its fighter's current health fraction every frame, starting both
 * full, so a hit drains the bar smoothly instead of jumping.
 */
using UnityEngine;

public class BFHealthBars : MonoBehaviour {
	
	public BFHurtable birdHealth;
	
	public BFHurtable manHealth;
	
	public UIFilledSprite birdBar;
	
	public UIFilledSprite manBar;
	
	private float leftFill;
	
	private float leftFillDelta;
	
	private float rightFill;
	
	private float rightFillDelta;
	
	public float transitionSpeed = .33f;
	
	// Use this for initialization
	void Start () {
		leftFill = 1;
		rightFill = 1;
		leftFillDelta = 0;
		rightFillDelta = 0;
	}
	
	// Update is called once per frame
	void Update () {
		// The float cast prevents integer division, so 40 of 100 gives 0.4 instead of 0. The delta
		// fields carry SmoothDamp's velocity from one frame to the next.
		leftFill = Mathf.SmoothDamp(leftFill, (float) birdHealth.health/birdHealth.maximumHealth, ref leftFillDelta, transitionSpeed);
		rightFill = Mathf.SmoothDamp(rightFill, (float) manHealth.health/manHealth.maximumHealth, ref rightFillDelta, transitionSpeed);
		
		birdBar.fillAmount = leftFill;
		manBar.fillAmount = rightFill;

	}
}
