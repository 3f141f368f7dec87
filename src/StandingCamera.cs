/*
 * Orbits a camera around a target transform at a set distance with vertical and lateral offsets.
 * Dragging the mouse rotates the view, and the drag is added to a stored base angle only when the
 * button is released. Setting target adopts the target's rotation as the base angle. For about its
 * first second with a target, the camera eases in from further out and higher up. Enabling or
 * disabling the component turns the camera on or off, which Pickupable reads to decide whether
 * clicks count.
 */
using UnityEngine;

public class StandingCamera : MonoBehaviour {
    private Transform transform;
    private Camera camera;
    public float yMinimum = -30.0f;
    public float yMaximum = 30.0f;
    public float distance = 10.0F;
    public float verticalOffset = 6.0f;
    public float lateralOffset = 3.0f;
    public float degreesPerScreenWidth = 90.0f;
    public float degreesPerScreenHeight = 45.0f;
    private Transform _target;
    public Transform target {
        set {
            _target = value;
            // The base angle restarts from the target's rotation whenever a new target is
            // assigned.
            angle = value.rotation.eulerAngles;
        }
    }
    /// <summary>
    /// Counts down in seconds and drives the ease-in. It is never reset, so the ease-in plays once
    /// per component.
    /// </summary>
    private float snapIn = 1.0f; // so snappy!

    private Vector3 angle;
    private Vector3? touchPosition = null;

    void Start() {
    }

    void updateTransform( Quaternion idealRotation ) {
        // With no target yet there is nothing to follow; the camera keeps its pose until one is set.
        if ( _target == null ) {
            return;
        }
        float snapOffset = 0.0f;
        if ( snapIn > 0.0f ) {
            // With snapIn at 1, the offset is 1, pushing the camera 5 units further and 1 unit
            // higher. At 0.5 it is 1/3.5², about 0.08. Once snapIn drops to 0 or below, the offset
            // is 0.
            snapOffset = 1.0f / Mathf.Pow( ( 1.0f - snapIn ) * 5 + 1.0f, 2 );
            snapIn -= Time.deltaTime;
        }
        Matrix4x4 frustumMotion = Matrix4x4.TRS( Vector3.zero, idealRotation, Vector3.one );
        Vector3 frontVector = frustumMotion.MultiplyVector( Vector3.forward );
        // The lateral shift uses the camera's right axis from before this frame's rotation is
        // applied.
        Vector3 offset = ( _target.position - frontVector * ( distance + snapOffset * 5 ) ) + transform.right * lateralOffset;
        offset.y += verticalOffset;
        offset.y += snapOffset * 1.0f;
        transform.position = offset;
        transform.rotation = idealRotation;
    }

    void OnEnable() {
        camera = GetComponent<Camera>();
        camera.enabled = true;
        transform = GetComponent<Transform>();
        // Places the camera at once so it doesn't show a stale pose on its first enabled frame.
        updateTransform( Quaternion.Euler( angle ) );
    }

    void OnDisable() {
        camera.enabled = false;
    }

    void Update() {
        if ( !camera.enabled ) {
            return;
        }
        if ( Menu.isPaused ) {
            // Pausing drops an unfinished drag without committing it.
            touchPosition = null;
            return;
        }

        if ( Input.GetMouseButtonDown( 0 ) ) {
            touchPosition = Input.mousePosition;
        }

        if ( touchPosition.HasValue ) {
            var delta = Input.mousePosition - touchPosition.Value;
            var eulerDelta = Vector3.zero;
            // The clamp limits the vertical drag itself, not the total pitch. For example, half a
            // screen height at 45 degrees per height is 22.5 degrees, while a full screen width
            // turns 90 degrees.
            eulerDelta.x = Mathf.Clamp( ( delta.y / Screen.height * degreesPerScreenHeight ), yMinimum, yMaximum );
            eulerDelta.y = ( delta.x / Screen.width * degreesPerScreenWidth );
            Quaternion idealRotation = Quaternion.Euler( angle + eulerDelta );
            updateTransform( idealRotation );
        }
        else {
            updateTransform( Quaternion.Euler( angle ) );
        }

        if ( Input.GetMouseButtonUp( 0 ) ) {
            // Releasing commits the dragged pose as the new base angle, so the next drag starts
            // from there.
            angle = transform.rotation.eulerAngles;
            touchPosition = null;
        }
    }
}
