/*
 * Teleports one transform to another's position, and optionally its rotation, when the event runs;
 * puppet swaps can retarget either reference.
 */
using UnityEngine;

public class MoveObject : EventScript
{
	public Transform objectToMove;
	public Transform destination;
	public bool applyRotation;
	
	public override void swapReferences(Transform a, Transform b)
	{
		if(objectToMove == a) objectToMove = b;
		if(destination == a) destination = b;
	}
	
	protected override void RunEvent()
	{
		objectToMove.position = destination.position;
		
		if(applyRotation) objectToMove.rotation = destination.rotation;
	}
}
