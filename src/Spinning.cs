using UnityEngine;

public class Spinning : MonoBehaviour {
	
	public Vector3 spinRate;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update (){		
		// spinRate is Euler degrees per second per axis; deltaTime makes it frame-rate
		// independent.
		transform.Rotate(spinRate*Time.deltaTime);
		
	}
}
