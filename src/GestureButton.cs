using UnityEngine;

/// <summary>
/// Passes its gesture sequence and side to the metacontroller when fired.
/// </summary>
public class GestureButton : MonoBehaviour {

	public Metacontroller metacontroller;
	public bool isOnRight;
	public string gestureSequence = string.Empty;
	
	// Use this for initialization
	void Start () {
	}
	
	public void fireNow()
	{
		metacontroller.HandleGesture(gestureSequence, isOnRight);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
