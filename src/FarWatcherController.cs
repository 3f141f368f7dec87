/*
 * Keeps a distant, narrow-angle camera framed on the midpoint between TargetOne and TargetTwo,
 * which other code assigns. The FightPositioner transform is read only in Start, so moving it
 * later has no effect here. Whenever either target is missing, the next frame with both present
 * snaps to the midpoint instead of easing toward it.
 */
using UnityEngine ;

public class FarWatcherController : JoltKit
{
	public float TrackTime = .25f;
	public float MoveTime = .3f;
	
	private Transform Positioner ;
	private Matrix4x4 Transformer ;
	
	[HideInInspector]
	public Transform TargetOne ;
	[HideInInspector]
    public Transform TargetTwo;
	
	private Vector3 Target ;
	private Vector3 Velocity ;
	private bool IsWatchingNothing = true ;
    private const float FOV = 12f;
	
	void Start()
	{
		GameObject go = GameObject.Find( "FightPositioner" ) ;
		if( go != null )
			Positioner = go.transform;
		
		if( Positioner == null )
			Transformer = Matrix4x4.identity;
		else
			Transformer = Matrix4x4.TRS( Positioner.position, Positioner.rotation, Positioner.localScale );
		
		SetJoltRotator( Positioner == null ? Matrix4x4.identity : Matrix4x4.TRS( Vector3.zero, Positioner.rotation, Positioner.localScale ) );
	}

	/// <summary>
	/// Makes the next frame with both targets jump straight to their midpoint.
	/// </summary>
	public void Reset()
	{
		IsWatchingNothing = true ;
	}
	
	void Update()
	{
		if( TargetOne != null && TargetTwo != null )
		{
			Vector3 pos = ( TargetOne.position + TargetTwo.position ) / 2f;
			if( IsWatchingNothing )
			{
				Target = pos ;
				IsWatchingNothing = false ;
			}
			else
			{
				Target.x = Mathf.SmoothDamp( Target.x, pos.x, ref Velocity.x, TrackTime ) ;
				Target.y = Mathf.SmoothDamp( Target.y, pos.y, ref Velocity.y, TrackTime ) ;
				Target.z = Mathf.SmoothDamp( Target.z, pos.z, ref Velocity.z, TrackTime ) ;
			}

			camera.fieldOfView = FOV;
			
			// The position follows the smoothed target at 2 units up and 35 back, turned and
			// scaled by the positioner; JoltOffset shifts only the look point.
			this.transform.position = Target + Transformer.MultiplyVector( new Vector3( 0f, 2f, -35f ) ) ;
			this.transform.LookAt( Target + JoltOffset()) ;
		}
		else
		{
			IsWatchingNothing = true ;
		}
	}
}
