using UnityEngine;

public class AspectWidener : MonoBehaviour {
	
	public Camera c;
	
	private Transform _transform;

	// Use this for initialization
	void Start () {
		_transform = transform;
	}
	
	// Update is called once per frame
	void Update () {
		// Retried every frame until the overlay camera is found.
		if(c == null) {
			c = CommonOverlayCamera.Singleton.camera;
		}
		if(c != null) {
			// Stretches x by width over height, e.g. 1.78 on a 16:9 screen.
			_transform.localScale = new Vector3(c.aspect,1,1);
		}
	}
}
