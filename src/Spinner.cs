using UnityEngine;

public class Spinner : MonoBehaviour {
    public Vector3 delta = Vector3.zero;
	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
        // delta is in degrees per second on each axis, so the spin is independent of frame rate.
        transform.Rotate( delta * Time.deltaTime );
	}
}
