/*
 * Activates this object's ViewNode on start when no GameEvents singleton exists.
 */
using UnityEngine;

public class Autostart : MonoBehaviour
{
	public Autostart ()
	{
	}

	void Start()
	{
		if (GameEvents.Singleton == null) {
			GetComponent<ViewNode> ().Activate ();
		}
	}
	
	void Update () {
	
	}
}
