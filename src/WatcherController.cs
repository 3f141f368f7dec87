/*
 * Camera that follows TargetObject: it snaps to the target the first time it sees it, then eases
 * toward it and sits at a fixed offset turned by the FightPositioner transform. It looks at the
 * smoothed point plus the inherited jolt offset. Start provides the rotation for jolt directions.
 */
using UnityEngine;

public class WatcherController : JoltKit
{
    [HideInInspector]
    public Transform TargetObject;

    public float TrackTime = 0.25f;
    public float MoveTime = 0.3f;

    private bool IsWatchingNothing = true;
    private Transform Positioner;
    private Matrix4x4 Transformer;

    private Vector3 Target;
    private Vector3 Velocity;

    void Start()
    {
        GameObject PositionerObject = GameObject.Find("FightPositioner");
        if( PositionerObject != null )
        {
            Positioner = PositionerObject.transform;
        }

        if( Positioner == null )
        {
            Transformer = Matrix4x4.identity;
        }
        else
        {
            // MultiplyVector ignores translation, so only rotation and scale affect the camera
            // offset.
            Transformer = Matrix4x4.TRS( Positioner.position, Positioner.rotation, Positioner.localScale );
        }

        SetJoltRotator( Positioner == null ? Matrix4x4.identity : Matrix4x4.TRS( Vector3.zero, Positioner.rotation, Positioner.localScale ) );
    }

    public void Reset()
    {
        // Makes the next update snap to the target instead of easing from the old point.
        IsWatchingNothing = true;
    }

    // Update is called once per frame
    void Update()
    {
        if( TargetObject != null )
        {
            if( IsWatchingNothing )
            {
                Target.x = TargetObject.position.x;
                Target.y = TargetObject.position.y;
                Target.z = TargetObject.position.z;
                IsWatchingNothing = false;
            }
            else
            {
                // Velocity persists per axis between frames so the damping stays smooth; TrackTime
                // sets roughly how long catching up takes.
                Target.x = Mathf.SmoothDamp( Target.x, TargetObject.position.x, ref Velocity.x, TrackTime );
                Target.y = Mathf.SmoothDamp( Target.y, TargetObject.position.y, ref Velocity.y, TrackTime );
                Target.z = Mathf.SmoothDamp( Target.z, TargetObject.position.z, ref Velocity.z, TrackTime );
            }

            camera.fieldOfView = 12.0f;
            {
                // Example: with no positioner, the camera sits at target plus (-13, 2, 17).
                transform.position = Target + Transformer.MultiplyVector( new Vector3( -13.0f, 2.0f, 17.0f ) );
            }
            transform.LookAt( Target + JoltOffset() );
        }
        else
        {
            // Losing the target makes the next one snap instead of gliding from the last position.
            IsWatchingNothing = true;
        }
    }
}
