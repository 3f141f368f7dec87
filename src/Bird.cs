/*
 * Moves the bird each frame along a path chosen by its mode. It orbits on a wobbling circle, dives
 * at attackTarget, climbs away after a hit or a dive, or flies off once health is gone. Mode
 * changes come from timers, distance checks and health drops seen through the child BFHurtable.
 * Each change cross-fades an animation and enables the child BFHurter only while attacking.
 * Positions are local and eased per axis with SmoothDamp, whose smoothing time the code calls
 * speed.
 */
using UnityEngine;
using System;

public class Bird : MonoBehaviour {
	
	#region Modes
	
	public enum BirdMode {
		Orbit,
		Attack,
		Egress,
		Fail
	}

	#endregion
	
	#region Twiddles
	
	private const float egressionDuration = 3f;

	public bool autoAttack = true;
	
	public float maxSpeed = 50f;
	
	public Vector3 attackTarget = Vector3.zero;
	
	public float altitude = 10f;
	
	public float primaryOrbitalRadius = 20f;
	
	public float secondaryOrbitalRadius = 5f;
	
	public float bounceDistance = 1f;
	
	private Vector3 egressionTarget = Vector3.zero;		

	#endregion
	
	private Transform _transform;
	
	public BirdMode mode;
	
	public BirdMode priorMode;
	
	private Vector3? priorPoint;
	
	private Vector3 delta;
	
	private float? egressionStart;
	
	public AnimationClip orbiting;
	
	public AnimationClip climbing;
	
	public AnimationClip diving;
	
	private float? nextAttack;
	
	public float minimumAttackWait = 5f;
	
	public float maximumAttackWait = 3f;
	
	private BFHurtable hurtable;

	private BFHurter hurter;
	
	private int rememberedHealth;
	
	// Use this for initialization
	void Start () {
	
		_transform = transform;
		
		hurtable = GetComponentInChildren<BFHurtable>();
		if(hurtable == null) {
			Debug.LogWarning("Can't find bird health state; cannot perform fail state animation.");
		} else {
			rememberedHealth = hurtable.health;	
		}
		
		
		hurter = GetComponentInChildren<BFHurter>();
		if(hurter == null) {
			Debug.LogWarning ("Bird can't find its BFHurter component.");
		}
	
	}
	
	// Update is called once per frame
	void Update () {
		
		//Debugging hack
		if(Input.GetKeyDown("a"))mode = BirdMode.Attack;
		else if(Input.GetKeyDown("f"))mode = BirdMode.Fail;
		
		// A drop to zero health switches to Fail, and any smaller drop sends the bird into Egress,
		// pulling it out of a dive.
		if(hurtable != null && rememberedHealth != hurtable.health) {
			if(hurtable.health == 0) {
				mode = BirdMode.Fail;
			} else if(hurtable.health < rememberedHealth) {
				mode = BirdMode.Egress;
			}
			rememberedHealth = hurtable.health;
		}
		
		
		
		Vector3 p = _transform.localPosition;
		
		Vector3 target = Vector3.zero;
		
		float speed = 1f;
		
		//update position, depending on mode.
		if(mode==BirdMode.Orbit || mode == BirdMode.Egress) {
			
			// Two circles combine into an epicycle: the large one turns about every 56.5 seconds,
			// and the small one turns 19 times faster, about every 3 seconds.
			float wobble = Time.time / 9f;
			
			Vector3 wobbleVector0 = new Vector3(Mathf.Cos(wobble),0f,Mathf.Sin(wobble));
			Vector3 wobbleVector1 = new Vector3(Mathf.Cos(wobble*19f),0f,Mathf.Sin(wobble*19f));
			target = wobbleVector0 * primaryOrbitalRadius + wobbleVector1 * secondaryOrbitalRadius;
			target.y = altitude;
			
			if(mode == BirdMode.Orbit) {
				
				speed = 1f;
				
				// An attack is scheduled only when none is pending, and firing it clears the
				// schedule so a later Orbit frame can draw a new one.
				if(nextAttack != null && nextAttack.Value < Time.time) {
					nextAttack = null;
					mode = BirdMode.Attack;
				} else if(autoAttack && nextAttack == null) {
					nextAttack = Time.time + minimumAttackWait + UnityEngine.Random.value*(maximumAttackWait - minimumAttackWait);
				}
				
			} else if(mode == BirdMode.Egress) {
				
				// The exit point is set once per Egress: primaryOrbitalRadius ahead along the
				// current heading, at orbit altitude.
				if(egressionStart == null) {
					egressionStart = Time.time;
					egressionTarget = _transform.forward.normalized * primaryOrbitalRadius;
					egressionTarget.y = altitude;
				}
				
				float egressionProgress = (Time.time - egressionStart.Value)/egressionDuration;
				
				// Lerp clamps progress to 0..1, so the target slides from the exit point onto the
				// orbit path over three seconds. At 1.5 seconds, progress is 0.5 and the smoothing
				// time is 0.6.
				target = Vector3.Lerp(egressionTarget,target,egressionProgress);
				
				speed = Mathf.Lerp(.2f,1f,egressionProgress);
				
				if(egressionStart!=null && Time.time - egressionStart.Value > egressionDuration){
					mode = BirdMode.Orbit;
					egressionStart = null;
					Debug.Log ("Going to orbit");
				}	
				
			}
			
		} else if(mode == BirdMode.Attack) {
			
			target = attackTarget;
			
			float d = (target - p).magnitude;
			// Raising distance over orbit radius to the fourth power keeps smoothing slow far out
			// and quick near the target. At 10 units of 20, the mixer is 0.0625 and the smoothing
			// time is about 0.47.
			float mixer = d / primaryOrbitalRadius;
			mixer *= mixer;
			mixer *= mixer;
			
			float speedScaler = 3f;
			float speedMaximum = .3f;
			speed = Mathf.Lerp(speedMaximum,speedScaler,mixer);

			if((p-target).magnitude < bounceDistance) {
				
				mode = BirdMode.Egress;
				Debug.Log ("Going to egress");
				
			}
			
		} else if(mode == BirdMode.Fail) {
			
			target = new Vector3(100f,0f,100f);
			speed = 3f;
			
		}
		
		// Clearing the start time outside Egress makes the next Egress pick a fresh exit point and
		// timer.
		if(mode != BirdMode.Egress) {
			egressionStart = null;
		}
		
		//use velocity smoothing to actually move transform
		if(priorPoint!=null) {
			p.x = Mathf.SmoothDamp(p.x,target.x,ref delta.x,speed,maxSpeed);
			p.y = Mathf.SmoothDamp(p.y,target.y,ref delta.y,speed,maxSpeed);
			p.z = Mathf.SmoothDamp(p.z,target.z,ref delta.z,speed,maxSpeed);
			
			Debug.DrawLine(priorPoint.Value,p,Color.white,100f);
			
			// Facing the step just taken points the bird along its direction of travel.
			_transform.forward = p-priorPoint.Value;
		} else {
			// The first frame has no prior point, so the bird snaps to the target with zero
			// velocity.
			delta = Vector3.zero;
			p = target;
		}
		
		_transform.localPosition = p;
		
		priorPoint = p;
		
		
		// Animation and hurter state change only on the frame the mode changes, and Fail reuses
		// the climbing clip.
		if(priorMode != mode) {

			if(mode == BirdMode.Attack) {
				animation.CrossFade(diving.name);
			} else if(mode == BirdMode.Egress) {
				animation.CrossFade(climbing.name);
			} else if(mode == BirdMode.Orbit) {
				animation.CrossFade(orbiting.name);
			} else if(mode == BirdMode.Fail) {
				animation.CrossFade(climbing.name);
			}
			
			hurter.enabled = mode == BirdMode.Attack;
			
		}
		
		priorMode = mode;
		
	}
}
