/*
 * Each frame, while the tracked clip plays, its speed is set from the curve sampled at the clip's
 * position within the current loop. Start turns the component off when the Animation component or
 * the clip is missing.
 */
using UnityEngine;

public class AnimationSpeedCurve : MonoBehaviour {
    private string trackedAnimationName;
    private Animation _animation;
    public AnimationClip trackedAnimation;
    public AnimationCurve speedCurve;

	// Use this for initialization
	void Start () {
        _animation = animation;
        if ( _animation == null ) {
            Debug.LogWarning( "AnimationSpeedCurve can't find animation component." );
            enabled = false;
        }
        if ( trackedAnimation == null ) {
            Debug.LogWarning( "AnimationSpeedCurve has no specified animation to track." );
            enabled = false;
        }
        else {
            trackedAnimationName = trackedAnimation.name;
        }
	}
	
	// Update is called once per frame
	void Update () {
        // Assumes the named clip exists.
        AnimationState state = _animation[ trackedAnimationName ];
        if ( state.enabled ) {
            float when = state.normalizedTime;
            // Keeps only the fractional part. For example, a normalizedTime of 2.3 becomes 0.3, so
            // the curve is sampled over 0 to 1 on every loop.
            when -= Mathf.FloorToInt( when );
            state.speed = speedCurve.Evaluate( when );
        }
	}
}
