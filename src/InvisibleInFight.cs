using UnityEngine;

public class InvisibleInFight : MonoBehaviour {

	private Renderer renderer;
	
	// Use this for initialization
	void Start () {
		renderer = GetComponent<Renderer>();
	}
	
	// Update is called once per frame
	void Update () {
		// Visible unless the current event is a fight; also visible when there is no event system
		// or no event.
		bool requestedState = GameEvents.Singleton == null || GameEvents.Singleton.currentEvent == null || !(GameEvents.Singleton.currentEvent is FightEvent);
			
		// Writes only on a change, so the renderer is not touched every frame.
		if (renderer.enabled != requestedState)
		{
			renderer.enabled = requestedState;
		}
	}
}
