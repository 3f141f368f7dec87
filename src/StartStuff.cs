using UnityEngine;
using System.Collections.Generic;

public class StartStuff : EventScript
{
	public List<GameObject> Startables = new List<GameObject>();
	
	public override void swapReferences(Transform a, Transform b)
	{
		for(int i=0; i<Startables.Count; i++)
		{
			// Compares GameObjects, so only a swap of a listed object's root transform is picked
			// up.
			if(Startables[i] == a.gameObject) Startables[i] = b.gameObject;
		}
	}
	
	protected override void RunEvent()
	{
		foreach(GameObject x in Startables)
		{
			// Inactive objects are activated first, so the animation, audio and particle calls
			// below act on live components.
			if(!x.active) x.SetActiveRecursively(true);
			
			if(x.animation != null) x.animation.Play();
			if(x.audio != null) x.audio.Play();
			if(x.particleEmitter != null) x.particleEmitter.emit = true;
			if(x.GetComponent<ParticleSystem>() != null) x.GetComponent<ParticleSystem>().Play();
		}
	}
}
