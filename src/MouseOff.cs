/*
 * Hides the mouse cursor once on start. Update does nothing.
 */
using UnityEngine;

public class MouseOff : MonoBehaviour {
	private void Start () {
		Screen.showCursor = false;
	}
	
	void Update () {
	}
}
