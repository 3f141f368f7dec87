using UnityEngine;

public class Orbiter : MonoBehaviour {
	public float radius = 10;
	public float temporalScaleFactor = 1;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// One orbit takes 2π divided by the scale seconds, in the local XZ plane.
		float currentTime = Time.time * temporalScaleFactor;
		transform.localPosition = new Vector3(radius * Mathf.Sin(currentTime), 0, radius * Mathf.Cos(currentTime));
	}
}
