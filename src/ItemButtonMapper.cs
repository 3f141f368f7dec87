/*
 * Tap handlers that pass a fixed sequence name and the isForRight side flag to
 * GestureHandlers.Invoke.
 */
using UnityEngine;

public class ItemButtonMapper : MonoBehaviour {

	public GestureSequenceHandler GestureHandlers;
	public bool isForRight;
	
	// Use this for initialization
	public void Start () {
	
	}
	
	public void OnTapHeal () {
		GestureHandlers.Invoke("Bhealingpotion", isForRight);
	}
	
	public void OnTapBoost () {
		GestureHandlers.Invoke("Bboost", isForRight);
	}
	
	void Update()
	{
	}
}
