/*
 * Adds a fading camera shake: Jolt stores a start time, a strength and a direction, and subclasses
 * call JoltOffset each frame to get a displacement that swings back and forth and dies out after
 * one second. SetJoltRotator should be set before Jolt, because Jolt turns its direction with
 * whatever matrix is stored at that moment.
 */
using UnityEngine;

public class JoltKit : MonoBehaviour {
	private Vector3 JoltDirection;
	private float JoltStartTime;
	private float JoltDuration;
	private float JoltStrength;
	private Matrix4x4 _Rotator;

	public void SetJoltRotator( Matrix4x4 __Rotator )
	{
		_Rotator = __Rotator;
	}

    public void Jolt( float Intensity, Vector2 Direction )
    {
        JoltStartTime = Time.time;
        JoltDuration = 1.0f;
        JoltStrength = Intensity;
		// The random point inside the unit circle perturbs the requested direction; for a
		// unit-length Direction the sum always stays within 90 degrees of it.
		Vector2 direction = Random.insideUnitCircle + Direction;
		direction.Normalize();
		Vector3 direction3 = new Vector3( direction.x, direction.y, 0.0f );
		direction3 = _Rotator.MultiplyVector( direction3 );
		JoltDirection = direction3;
    }

    protected Vector3 JoltOffset()
    {
        float t = Time.time - JoltStartTime;
        float Progress = t / JoltDuration;
        if( Progress > 1.0f )
        {
            return Vector3.zero;
        }
        // Example: with strength 2 at Progress 0.5 the scale is 1; the sine runs 1.5 cycles, so
        // the offset is zero at the start and at the end.
        float Scale = JoltStrength * ( 1.0f - Progress );
        float Wave = Mathf.Sin( Progress * Mathf.PI * 3.0f );
        return JoltDirection * ( Wave * Scale );
    }

}
