using UnityEngine;

/// <summary>
/// Keeps one overlay camera across scene loads; later copies remove themselves.
/// </summary>
public class CommonOverlayCamera : MonoBehaviour {

	public static CommonOverlayCamera Singleton = null;
	
	// Use this for initialization
	void Start () {
		// Registration happens in Start, so other scripts reading Singleton during Awake can still
		// see null.
		if(Singleton == null)
		{
			Singleton = this;
			DontDestroyOnLoad(gameObject);
		}
		else if(Singleton != this)
		{
			Destroy(gameObject);
			return;
		}
	}
	
	// Update is called once per frame
	void Update () {

	}
}
