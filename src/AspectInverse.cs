using UnityEngine;

/// <summary>
/// Scales x by the inverse aspect ratio, e.g. 1/1.5 ≈ 0.667 on a 3:2 screen.
/// </summary>
public class AspectInverse : MonoBehaviour {
	
	public Camera camera;
	
	// Use this for initialization
	void Start () 
	{
		transform.localScale = new Vector3(1f/camera.aspect, 1, 1);
	}
}
