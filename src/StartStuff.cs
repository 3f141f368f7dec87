/*
 * When the event runs, activates each listed object and starts whatever animation, audio, legacy
 * emitter or particle system it carries. A puppet swap replaces any entry that is the swapped-out
 * object.
 */
using UnityEngine;
using System.Collections.Generic;

public class StartStuff : EventScript
{
	public List<GameObject> Startables = new List<GameObject>();
	
	public override void swapReferences(Transform a, Transform b)
	{
		for(int i=0; i<Startables.Count; i++)
		{
			if(Startables[i] == a.gameObject) Startables[i] = b.gameObject;
		}
	}
	
	protected override void RunEvent()
	{
		foreach(GameObject startable in Startables)
		{
			if(!startable.active) startable.SetActiveRecursively(true);
			
			if(startable.animation != null) startable.animation.Play();
			if(startable.audio != null) startable.audio.Play();
			if(startable.particleEmitter != null) startable.particleEmitter.emit = true;
			if(startable.GetComponent<ParticleSystem>() != null) startable.GetComponent<ParticleSystem>().Play();
		}
	}
}
