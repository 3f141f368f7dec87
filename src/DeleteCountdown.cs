using UnityEngine;

/// <summary>
/// Removes its object once duration seconds have passed since Start.
/// </summary>
public class DeleteCountdown : MonoBehaviour {

	private float tossAt;
	public float duration = 5f;
	
	// Use this for initialization
	void Start () {
		tossAt = Time.time + duration;
	}
	
	// Update is called once per frame
	void Update () {
		// The strict comparison means removal lands on the first frame after the deadline.
		if (Time.time > tossAt)
		{
			Destroy(gameObject);
		}
	}
}
