/*
 * Drives the fight camera. Each frame it places the camera at an aspect-dependent offset from
 * heroPuppetRoot, turned by the FightPositioner transform, and aims it at a weighted average of
 * the registered targets. Position and aim are each smoothed per axis with SmoothDamp, and
 * vertical movement eases five times more slowly. Nothing moves until addTarget has been called at
 * least once. heroPuppetRoot is hidden from the inspector and must be assigned by other code.
 */
using System;
using System.Collections.Generic;
using UnityEngine ;

public class CameraController : JoltKit
{
	public UnityEngine.Camera fightCamera;
    public float TrackTime = .2f;
    public float MoveTime = .3f;
    [HideInInspector]
    public Transform heroPuppetRoot;

    private Transform Positioner ;
	private Matrix4x4 Transformer ;
	private Matrix4x4 Rotator ;
	
	private Nullable<Vector3> Target ;
	private Vector3 Velocity ;
	
	private Nullable<Vector3> Position ;
	private Vector3 PosVelocity ;
	/// <summary>
	/// Maps each tracked transform to its weight in the aim average; adding the same transform
	/// again replaces its weight.
	/// </summary>
	private Dictionary<Transform, float> targetWeights = new Dictionary<Transform,float>();

    private Vector3 offset43 = new Vector3(-3 , 2.5f,4);
    private Vector3 offset169 = new Vector3(1 , 3,1);

    public void addTarget(Transform t, float weight)
    {
        targetWeights[t] = weight;
    }

    public bool NeedsTargets()
    {
        return targetWeights.Count < 1;
    }
    
    Vector3 GetCenter()
    {
        return heroPuppetRoot.position;
    }

	void Start()
	{
		GameObject go = GameObject.Find( "FightPositioner" ) ;
		if( go != null )
			Positioner = go.transform;
	}
	
    void ReadPositioner()
	{
		if( Positioner == null )
		{
			Transformer = Matrix4x4.identity;
			Rotator = Matrix4x4.identity;
		}
		else
		{
			Transformer = Matrix4x4.TRS( Positioner.position, Positioner.rotation, Positioner.localScale );
			// Rotator keeps only rotation and scale, and it is passed to SetJoltRotator on every
			// frame.
			Rotator = Matrix4x4.TRS( Vector3.zero, Positioner.rotation, Positioner.localScale );
		}
		
		SetJoltRotator( Rotator );
    }
	
	void Update()
	{
        if (LoadingState.isAnythingLoading)
        {
            return;
        }
        Vector3 offset;
        if (fightCamera != null)
        {
            // The clamped aspect runs from 0 at 4:3 to 1 at 16:9, blending the two offsets.
            float aspectBlend = (Mathf.Clamp(fightCamera.aspect  , 4f/3f, 16f/9f ) -(4f/3f)) / (16f/9f - 4f/3f) ;
            offset = Vector3.Lerp(offset43, offset169, aspectBlend);
        }
        else
        {
            offset = offset43;
        }
        ReadPositioner();
        camera.fov = 50f;
		
		if (NeedsTargets())
        {
            return;
        }
		Vector3 average = Vector3.zero ;
		float sum = 0 ;
		foreach(KeyValuePair<Transform ,float> entry in targetWeights)
		{
			average += entry.Key.position * entry.Value;
			sum += entry.Value;
		}

	    // Weighted mean: targets at x=0 with weight 1 and x=4 with weight 3 give (0+12)/4 = 3.
	    average /= sum ;

        // MultiplyVector ignores the positioner's translation, so the offset only turns and scales
        // with it.
        Vector3 TargetPos = heroPuppetRoot.position  +  Transformer.MultiplyVector( offset ) ;
		// The first frame with targets snaps to the goal, and later frames ease toward it.
		if( Position.HasValue ) {
			Vector3 temp = Position.Value ;
			temp.x = Mathf.SmoothDamp( temp.x, TargetPos.x, ref PosVelocity.x, MoveTime ) ;
			// Vertical smoothing time is 1.5 s with the default MoveTime of 0.3, so height settles
			// more slowly than ground movement.
			temp.y = Mathf.SmoothDamp( temp.y, TargetPos.y, ref PosVelocity.y, MoveTime *5f) ;
			temp.z = Mathf.SmoothDamp( temp.z, TargetPos.z, ref PosVelocity.z, MoveTime ) ;
			Position = temp ;
		} else {
			Position = TargetPos ;
		}

		transform.position = Position.Value ;
		
		if( Target.HasValue ) {
			Vector3 temp = Target.Value ;
			temp.x = Mathf.SmoothDamp( temp.x, average.x, ref Velocity.x, TrackTime ) ;
			temp.y = Mathf.SmoothDamp( temp.y, average.y, ref Velocity.y, TrackTime * 5f) ;
			temp.z = Mathf.SmoothDamp( temp.z, average.z, ref Velocity.z, TrackTime ) ;
			Target = temp ;
		} else {
			Target = average ;
		}
		
		transform.LookAt( Target.Value + JoltOffset());
	}
}
