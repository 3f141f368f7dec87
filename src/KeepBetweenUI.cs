using UnityEngine;

public class KeepBetweenUI : MonoBehaviour {
	
	public Transform minPosition;
	public Transform maxPosition;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		// Only x is tested, but each clamp copies the whole bound position, so y and z snap too.
		if(transform.position.x < minPosition.position.x){
			transform.position = minPosition.position;
		}
		if(transform.position.x > maxPosition.position.x){
			transform.position = maxPosition.position;
		}
	
	}
}
