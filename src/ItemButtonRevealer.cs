/*
 * Each frame shows the potion button only when the lifepotion check with amount 1 passes. Each
 * boost icon follows its own currency check, and the boost button shows when either icon does.
 */
using UnityEngine;

public class ItemButtonRevealer : MonoBehaviour {

	public GameObject boostButton,
					  speedIcon,
					  strengthIcon,
					  potionButton;
	
	
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		potionButton.SetActiveRecursively(
			GlobalModel.singleton.currencies.checkCurrency("lifepotion",1)
		);	
		
		speedIcon.active = GlobalModel.singleton.currencies.checkCurrency("speedBoost",1);
		strengthIcon.active = GlobalModel.singleton.currencies.checkCurrency("strengthBoost",1);
		
		boostButton.SetActiveRecursively(speedIcon.active || strengthIcon.active);
	}
}
