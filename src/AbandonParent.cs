using UnityEngine;

public class AbandonParent : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Moves the object to the scene root, keeping its world position.
        transform.parent = null;
        // Removed immediately so it never runs again.
        DestroyImmediate( this );
	}
}
