using UnityEngine;
public class HandleStupidWalkinProblem : EventScript
{
	public Transform puppet, destinationOverride;
	public float step = 12.0f;
	public override void swapReferences(Transform a, Transform b)
	{
		if(puppet == a) puppet = b;
	}
	
	protected override void RunEvent()
	{
		// An override destination wins; otherwise the puppet moves step units along its forward
		// axis, in world space like the override.
		if(destinationOverride != null)
			puppet.position = destinationOverride.position;
		else
			puppet.position = puppet.position + puppet.forward * step;
	}
}
