/*
 * Records each puppet's world position and rotation at Awake and snaps them back to those poses
 * when AnnexNow is called while the component is enabled. Null slots are skipped both times, and a
 * swap keeps the slot, so a replacement puppet is restored to the original's recorded pose.
 */
using UnityEngine;

public class AnnexPuppet : SwappableReferences
{
	public Transform[] puppets;
	private Vector3[] position;
	private Quaternion[] orientation;
	
	public override void swapReferences(Transform a, Transform b)
	{
		for(int i=0; i<puppets.Length; i++)
		{
			if(puppets[i] == a)	puppets[i] = b;
		}
	}
	
	void Update ()
	{	
		
	}
	
	void Awake ()
	{
		position = new Vector3[puppets.Length];
		orientation = new Quaternion[puppets.Length];
		
		for(int i=0; i<puppets.Length; i++)
		{
			if(puppets[i] == null) continue;
			position[i] = puppets[i].position;
			orientation[i] = puppets[i].rotation;
		}
	}
	
	public void AnnexNow()
	{
		if(enabled == false) return;

		for(int i=0; i<puppets.Length; i++)
		{
			if(puppets[i] == null) continue;
			puppets[i].position = position[i];
			puppets[i].rotation = orientation[i];
		}
	}
}
