/*
 * Turns the object 90 degrees about its local X axis while the current event is a FightEvent, and
 * restores its starting rotation otherwise. It writes only when the fight state changes, and a
 * null event leaves the rotation unchanged.
 */
using UnityEngine;

public class SwordFixer : MonoBehaviour {

	private Transform transform;
	private bool wasInFight = false;
	
	private Quaternion baseRotation, tweakedRotation;
	
	// Use this for initialization
	void Start () {
		transform = GetComponent<Transform>();
		baseRotation = transform.localRotation;
		tweakedRotation = baseRotation * Quaternion.Euler(90f, 0f, 0f);
	}
	
	// Update is called once per frame
	void Update () {
		if (GameEvents.Singleton != null)
		{
			GameEvents ge = GameEvents.Singleton;
			
			if (ge.currentEvent != null)
			{
				bool isInFight = ge.currentEvent is FightEvent;
				if (isInFight != wasInFight)
				{
					transform.localRotation = isInFight ? tweakedRotation : baseRotation;
					wasInFight = isInFight;
				}
			}
		}
	}
}
