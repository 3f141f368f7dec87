/*
 * Keeps the first AudioListener alive across loads, destroys objects with a different one, then
 * disables itself.
 */
using UnityEngine;

public class SoleListener : MonoBehaviour {

	public static AudioListener singleton;
	
	// Use this for initialization
	void Start () {
		if(singleton == null)
		{
			singleton = GetComponent<AudioListener>();
			DontDestroyOnLoad(gameObject);
		}
		else if (singleton != GetComponent<AudioListener>())
		{
			Destroy(gameObject);
		}
		
		enabled = false;
	}
}
