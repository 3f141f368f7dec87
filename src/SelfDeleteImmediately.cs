using UnityEngine;

/// <summary>
/// Removes its object on the first frame after Start.
/// </summary>
public class SelfDeleteImmediately : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Destroy (gameObject);
	}
}
