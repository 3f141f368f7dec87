/*
 * Keeps the first instance alive across scene loads as Singleton and destroys the game object of
 * any later duplicate.
 */
using UnityEngine;

public class OrientationStateSingleton : MonoBehaviour {
    public static OrientationStateSingleton Singleton;

	void Start () {
		if ( Singleton == null ) {
            DontDestroyOnLoad( gameObject );
            Singleton = this;
        }
        else if ( Singleton != this ) {
            Destroy( gameObject );
        }
	}
	
	void Update () {
		
	}
}
