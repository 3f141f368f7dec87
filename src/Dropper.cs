/*
 * Detaches an object, or optionally its first child, from its parent and gives it a collider and a
 * gravity-driven rigidbody so it falls freely. The static dropNow can also be called without
 * running the event.
 */
using UnityEngine;

public class Dropper : EventScript
{
	public GameObject itemToDrop;
	public bool dropFirstChild;
	
	protected override void RunEvent()
	{
		dropNow(itemToDrop, dropFirstChild);
	}
	
	public static void dropNow(GameObject go, bool firstChild)
	{
		if(firstChild && go != null)
		{
			Transform tr = go.transform.GetChild(0);
			if(tr == null) go = null;
			else go = tr.gameObject;
		}
		
		if(go == null)
		{
			Debug.LogWarning("Item dropper was called upon to drop an empty!");
			return;
		}
		
		if(go.collider == null) go.AddComponent<BoxCollider>();
		if(go.rigidbody == null) go.AddComponent<Rigidbody>();
		go.rigidbody.useGravity = true;
		
		go.transform.parent = null;
	}
}
