using UnityEngine;

/// <summary>
/// Plays the attached audio (unless it already plays), then removes the object once it stops.
/// </summary>
public class PlaySoundThenOffSelf : MonoBehaviour {

	// Use this for initialization
	void Start () {
		if(!audio.isPlaying)
			audio.Play();
	}
	
	// Update is called once per frame
	void Update () {
		if(!audio.isPlaying)
		{
			Destroy (gameObject);
		}
	}
}
