/*
 * Per-scene clips that MusicWidget reads on load for its stage and fight sources.
 */
using UnityEngine;

public class MusicConfiguration : MonoBehaviour {

	public AudioClip stage;
	public AudioClip fight;
	
}
