/*
 * Runs only in the editor outside play mode. It gives this object a 10-unit sphere collider if it
 * has none. It then moves every object tagged Snappable whose position lies within the collider's
 * bounds to this object's position and rotation.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Snapper : MonoBehaviour {
    void Update() {
        if ( !Application.isPlaying ) {
            if ( collider == null ) {
                gameObject.AddComponent<SphereCollider>();
                ( (SphereCollider) collider ).radius = 10.0f;
            }

            var allSnappables = GameObject.FindGameObjectsWithTag( "Snappable" );
            foreach ( GameObject snappable in allSnappables ) {
                Transform transform = snappable.transform;

                // bounds is an axis-aligned box, so points in its corners, beyond the sphere
                // itself, also snap.
                if ( collider.bounds.Contains( transform.position ) ) {
                    transform.position = this.transform.position;
                    transform.rotation = this.transform.rotation;
                }
            }
        }
    }
}
