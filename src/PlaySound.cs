using UnityEngine;

public class PlaySound : EventScript
{
	public AudioClip clip;
	protected override void RunEvent()
	{
		GameObject sound = new GameObject();
		sound.AddComponent<AudioSource>();
		AudioSource ass = sound.GetComponent<AudioSource>();
		ass.clip = clip;
		ass.Play();
		// The clip plays on a new, unparented object, so the sound outlives this script's object.
		sound.AddComponent<PlaySoundThenOffSelf>();
	}
}
