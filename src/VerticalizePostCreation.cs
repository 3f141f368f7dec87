using UnityEngine;

/// <summary>
/// Sets a fixed world rotation once at Start, whatever the parent's orientation.
/// </summary>
public class VerticalizePostCreation : MonoBehaviour {

	public Vector3 globalOrientation = Vector3.zero;
	
	// Use this for initialization
	void Start () {
		transform.rotation = Quaternion.Euler(globalOrientation);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
