/*
 * Loads the scene named Gold Shop when GoToGoldShop is called.
 */
using UnityEngine;

public class GoToGoldStore : MonoBehaviour {
	
	public void GoToGoldShop(){
		Application.LoadLevel("Gold Shop");
	}

}
