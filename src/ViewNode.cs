/*
 * Drives one camera shot in a chain of shots. Activate makes this camera the main one, switches
 * off other ViewNode cameras, restores annexed poses and schedules sibling EventScripts. For
 * shiftDuration seconds, Update eases position, field of view and look-at from the first values to
 * the second, then holds for linger. It then deactivates, runs end-of-shot scripts, and activates
 * next or launches the next game event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ViewNode : SwappableReferences
{
	public ViewNode next;
	public Transform target1, target2;
	public Transform position1, position2;
	public float fov1, fov2;
	public AnimationCurve easingCurve;
	public float shiftDuration = 5.0f, linger = 2.0f;
	
	Vector3 startPosition;
	float cycleTime = float.MaxValue;
	
	bool isLive;
	bool wasExplicitlyActivated;
	
	Dictionary<EventScript,float> scriptTimes = new Dictionary<EventScript, float>();
	
	public override void swapReferences(Transform a, Transform b)
	{
		if(target1 == a) target1 = b;
		if(target2 == a) target2 = b;
		if(position1 == a) position1 = b;
		if(position2 == a) position2 = b;
	}
	
	void Start()
	{
		// The ease always starts from this captured position. With fov1 at 1 or less and fov2 set,
		// fov1 borrows the camera's current value.
		startPosition = position1 == null ? transform.position : position1.transform.position;
		if(target1 != null) transform.LookAt(target1);
		if(fov1 > 1.0f) camera.fov = fov1;
		else if(fov2 > 1.0f) fov1 = camera.fov;
		// A node activated before its Start runs keeps its camera on.
		if(!wasExplicitlyActivated)
			camera.enabled = false;
	}
	
	public void Activate()
	{
		wasExplicitlyActivated = true;
		AnnexPuppet[] annexors = gameObject.GetComponents<AnnexPuppet>();
		foreach(AnnexPuppet annexor in annexors)	annexor.AnnexNow();
		
		// Other cameras lose the MainCamera tag, and those on other ViewNodes are switched off;
		// plain cameras stay enabled.
		Object[] gameObjects = FindObjectsOfType(typeof(GameObject));
		foreach(Object o in gameObjects)
		{
			Camera c = (o as GameObject).camera;
			if(c != null && c != camera)
			{	
				c.tag = "Untagged";
				if(c.GetComponent<ViewNode>() != null)
					c.enabled = false;
			}
		}		

		camera.enabled = true;
		camera.tag = "MainCamera";
		// Example: shiftDuration 5 and linger 2, activated at time 10, end the shot at 17.
		cycleTime = Time.time + shiftDuration + linger;
		isLive = true;
		
		// get scripts
		EventScript[] scripts = GetComponents<EventScript>();
		// Each script is reset and becomes due executionTime seconds from now.
		foreach(EventScript scr in scripts)
		{
			scr.Reset();
			float t = Time.time + scr.executionTime;
			if(t > cycleTime) Debug.LogWarning ("Script scheduled to execute after camera disables itself; please review scheduling.");
			scriptTimes[scr] = t;
		}
		
		base.enabled = true;
	}
	
	public void Deactivate()
	{
		// Before any activation every EventScript is checked; afterwards only those still pending
		// get their end-of-shot run.
		IEnumerable<EventScript> itr = !wasExplicitlyActivated ? GetComponents<EventScript>() as IEnumerable<EventScript> : scriptTimes.Keys;
		foreach(EventScript scr in itr)
		{
			if(scr.executeOnEnd) scr.StartEvent();
		}
		
		base.enabled = false;
		this.camera.enabled = false;
		camera.tag = "Untagged";
	}
	
	void Update()
	{
		if(isLive)
		{
			bool cycleOver = Time.time > cycleTime;
			
			// check scripts
			
			List<EventScript> targetsHit = new List<EventScript>();
			foreach(KeyValuePair<EventScript, float> kvp in scriptTimes)
			{
				float scrStart = kvp.Value;
				// Ordinary scripts fire on the first frame past their time, and execute-on-end
				// scripts fire on the ending frame. Hits are collected before removal because
				// scriptTimes cannot change while it is enumerated. Removal also stops Deactivate
				// from firing them again.
				bool wasHit = Time.time > scrStart && !kvp.Key.executeOnEnd;
				bool wasLastCall = cycleOver && kvp.Key.executeOnEnd;
				if(wasHit || wasLastCall) targetsHit.Add(kvp.Key);
			}
			foreach(EventScript scr in targetsHit)
			{
				scriptTimes.Remove(scr);
				scr.StartEvent();
			}
			
			
			if(cycleOver)
			{
				isLive = false;
				Deactivate();
				if(next != null) next.Activate();
				else if(GameEvents.Singleton != null) GameEvents.Singleton.LaunchNextGameEvent(FightResults.DidNotFight);
			}
			else
			{
				// Example: shiftDuration 5, linger 2 and cycleTime 17 give a start of 10, so at
				// time 12.5 the curve is sampled at 0.5. Past t of 5, nothing moves during the
				// linger.
				float totalTime = shiftDuration + linger;
				float startHere = cycleTime - totalTime;
				float t = Time.time - startHere;
			
				if(t <= shiftDuration)
				{
					float p = easingCurve.Evaluate(t / shiftDuration);
					if(position2	 != null)
					{
						Vector3 pos = startPosition + (position2.transform.position - startPosition) * p;
						transform.position = pos;
					}
					else if(position1 != null)
					{
						transform.position = position1.position;
					}
				
					// -- fov
					if(fov2 > 0)
					{
						float fov = Mathf.Lerp(fov1, fov2, p);
						camera.fov = fov;
					}
				
					// -- lookat
					if(target1 != null)
					{
						Vector3 trg = Vector3.zero;
						if(target2 != null)
						{
							trg = target1.position + (target2.position - target1.position) * p;
						}
						else
						{
							trg = target1.position;
						}
						transform.LookAt(trg);
					}
				}
			}
		}
	}
}
