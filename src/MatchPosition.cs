using UnityEngine;

/// <summary>
/// Copies the matchee's world position every frame, doing nothing while it is unset.
/// </summary>
public class MatchPosition : MonoBehaviour {

	public GameObject Matchee;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		if(Matchee != null)
			transform.position = Matchee.transform.position;
	
	}
}
