/*
 * Plays the clip on a new, unparented object that also gets a PlaySoundThenOffSelf component.
 */
using UnityEngine;

public class PlaySound : EventScript
{
	public AudioClip clip;
	protected override void RunEvent()
	{
		GameObject sound = new GameObject();
		sound.AddComponent<AudioSource>();
		AudioSource audioSource = sound.GetComponent<AudioSource>();
		audioSource.clip = clip;
		audioSource.Play();
		sound.AddComponent<PlaySoundThenOffSelf>();
	}
}
