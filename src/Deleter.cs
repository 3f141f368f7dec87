/*
 * Destroys every object in its list when the event runs; a puppet swap replaces any entry whose
 * transform is the swapped-out one.
 */
using UnityEngine;
using System.Collections.Generic;

public class Deleter : EventScript
{
	public List<GameObject> deletionQueue = new List<GameObject>();
	
	public override void swapReferences(Transform a, Transform b)
	{
		for(int i=0; i<deletionQueue.Count; i++)
			if(deletionQueue[i].transform == a) deletionQueue[i] = b.gameObject;
	}
	
	protected override void RunEvent()
	{
		foreach(GameObject go in deletionQueue)
			Destroy(go);
	}
}
