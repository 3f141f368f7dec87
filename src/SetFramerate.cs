/*
 * Sets Application.targetFrameRate from targetFramerate on start, then destroys its whole game
 * object.
 */
using UnityEngine;

public class SetFramerate : MonoBehaviour {
    public bool always = false;
    public int targetFramerate = 30;

    void Start() {
        Application.targetFrameRate = targetFramerate;
        Destroy( gameObject );
    }
	
	void Update() {
	}
}
