using UnityEngine;

public class Experiment : MonoBehaviour {

	// Use this for initialization
	void Start () {
		int hits = 0;
		
		
		int mod = 7;
		
		int iterations = 10000000;
		
		int expected = iterations/mod;
		
		for(int i=0;i<iterations;i++) {
			
			// The integer Range excludes the max, giving 0 to 6, so each draw hits about 1 time in
			// 7, around 1,428,571 hits expected.
			if(Random.Range(0,mod)==(mod-1)) {
				hits++;	
			}
			
		}
		
		Debug.Log(hits + " hits against expected " + expected);
			
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
