/*
 * Animates a floating label for two seconds after creation. It narrows, rises, and faces the main
 * camera, then destroys itself.
 */
using UnityEngine;
public class PointAnnouncement : MonoBehaviour {
    private Vector3 startPosition;
    private Vector3 startScale;
    /// <summary>
    /// Awake takes the time when the object is created.
    /// </summary>
    private float startTime;
    private float duration = 2.0F;

    void Awake() {
        startTime = Time.time;
    }

    void Start() {
        startPosition = transform.position;
        startScale = transform.localScale;
    }

    void Update() {
        float when = Time.time - startTime;
        float t = when / duration;
        if ( t > 1.0F ) {
            Destroy( gameObject );
        } else {
            // The cubic curve keeps the width nearly full early on. For example, at t = 0.5 the
            // width is 0.875 of the start width.
            float widthShrink = 1.0F - Mathf.Pow( t, 3 );
            transform.localScale = new Vector3( startScale.x * widthShrink, startScale.y, 1.0F );
            // The cube-root curve rises fast and then slows. For example, at t = 0.5 the label is
            // about 0.79 units up.
            float yScroll = Mathf.Pow( t, 0.333F );
            transform.position = startPosition + new Vector3( 0.0F, yScroll, 0.0F );

            transform.LookAt( Camera.main.transform );
            // LookAt points the forward axis at the camera, and this half turn about the local up
            // axis points it away instead.
            transform.localRotation *= Quaternion.Euler( new Vector3( 0, 180.0F, 0.0F ) );
        }
    }
}
