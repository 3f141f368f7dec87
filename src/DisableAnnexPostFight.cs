/*
 * Checks the current game event each frame and, once a fight event is current, disables the
 * sibling AnnexPuppet and then itself for good. Without an AnnexPuppet it logs a warning and stays
 * off.
 */
using UnityEngine;

public class DisableAnnexPostFight : MonoBehaviour
{
	AnnexPuppet annexor;
	
	// Use this for initialization
	void Start ()
	{
		annexor = this.GetComponent<AnnexPuppet>();
		if(annexor == null) {
			Debug.LogWarning("DisableAnnexPostFight script couldn't find annexor. Name = " + name + ", Scene = " + Application.loadedLevelName);
			enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(GameEvents.Singleton != null)
		{
			GameEvent current = GameEvents.Singleton.currentEvent;
			if(current != null && current is FightEvent)
			{
				annexor.enabled = false;
				enabled = false;
			}	
		}
	}
}
