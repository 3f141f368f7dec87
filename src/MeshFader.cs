/*
 * Running the event records a start time. Each following frame maps elapsed time over duration
 * through alphaCurve and applies white at that alpha. Once elapsed time passes duration, it forces
 * alpha to 0 and stops.
 */
using UnityEngine;

public class MeshFader : EventScript
{	
	public MeshTranslucencyController meshTranslucencyController;
	public float duration;
	public AnimationCurve alphaCurve;
	
	private float? startTime;
	
	protected override void RunEvent()
	{
		startTime = Time.time;
	}
	
	void Update()
	{
		if(startTime.HasValue)
		{
			float tick = Time.time - startTime.Value;
			float normalized_tick = tick / duration;
			bool done = normalized_tick > 1.0f;
			float normalized_alpha = done ? 0f : alphaCurve.Evaluate(normalized_tick);
			Color nowColor = Color.white;
			nowColor.a = normalized_alpha;
			meshTranslucencyController.setColor(nowColor);
			if(done) startTime = null;
		}
	}
}
