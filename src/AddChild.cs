/*
 * Instantiates prefab as a child of target at zero local position and identity rotation;
 * swapReferences moves target from a to b.
 */
using UnityEngine;

public class AddChild : EventScript
{
	public Transform target;
	public Object prefab;
	
	public override void swapReferences(Transform a, Transform b)
	{
		if(target == a) target = b;
	}
	
	protected override void RunEvent()
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		Transform t = go.transform;
		t.parent = target;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
	}
}
