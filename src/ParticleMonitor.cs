using UnityEngine;

/// <summary>
/// Removes its object once the child particle system's duration has passed.
/// </summary>
public class ParticleMonitor : MonoBehaviour {

	public ParticleSystem child;
	private float deathTime;
	
	// Use this for initialization
	void Start () {
		deathTime = Time.time + child.duration;
	}
	
	// Update is called once per frame
	void Update () {
		if(deathTime < Time.time)
		{
			Destroy(gameObject);
		}
	}
}
