/*
 * When run as an event, plays a named clip on the object cached in Awake, either cross-fading into
 * it or after a hard stop; puppet swaps can retarget that cached object.
 */
using UnityEngine;

public class AnimationStart : EventScript
{
	public Animation Widget;
	public string Sequence;
	public AnimationClip SequenceAsClip;
	private Transform Target;
	public bool fade;
	public float fadeTime;
	
	public void Awake()
	{
		Target = Widget.transform;
	}
	
	public override void swapReferences(Transform a, Transform b)
	{
		if(Target == a) Target = b;
	}
	
	protected override void RunEvent()
	{	
		Animation anim = Target.GetComponent<Animation>();
		if(anim == null) return;
		
		if(SequenceAsClip != null)
		{
			// An assigned clip asset overrides Sequence and is registered under its own name so
			// the name-based play calls below can find it.
			Sequence = SequenceAsClip.name;
			anim.AddClip(SequenceAsClip, Sequence);
			anim.clip = SequenceAsClip;
		}
		
		if(fade)
			anim.CrossFadeQueued(Sequence, fadeTime, QueueMode.PlayNow);
		else
		{
			anim.Stop();
			anim.PlayQueued(Sequence, QueueMode.PlayNow);
		}
	}
}
