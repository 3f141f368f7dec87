/*
 * Labels a TextMesh with the one-based round number and sets active to false on round one
 * (iteration 0).
 */
using UnityEngine;

public class NewGamePlusIndicator : MonoBehaviour {

	// Use this for initialization
	void Start () {
		TextMesh tm = GetComponent<TextMesh>();
		tm.text = "Round " + ( NewGamePlus.iteration + 1 );
		if ( NewGamePlus.iteration == 0 ) {
			active = false;
		}
	}
}
