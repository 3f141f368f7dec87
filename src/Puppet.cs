/*
 * In the editor outside play mode, an antagonist puppet snaps its position and rotation every
 * update to an object named Enemy Positioner, when one exists.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Puppet : MonoBehaviour
{
	public IWho Who;
	
	public Puppet ()
	{
	}

	void Update() {
		if (!Application.isPlaying)
			if (this.Who == IWho.Antagonist) {
				GameObject target = GameObject.Find ("Enemy Positioner");
				if (target != null) {
					transform.position = target.transform.position;
					transform.rotation = target.transform.rotation;
				}
			}
	}

	public enum IWho {
		Unconfigured,
		Protagonist,
		Antagonist
	}
}
