using UnityEngine;

/// <summary>
/// If attached to a game object that tracks movement, randomly selects from provided clips and plays a whoosh sound as it accelerates. Useful for attacks and similar movements, if animation or particles don't suffice. 
/// </summary>
public class Whoosher : MonoBehaviour {
	
	public bool observeInWorldSpace = false;
	public Transform observedEntity;
	
	public float minimumUnitsPerSecond = 1f;
	public AudioClip[] clips;
	AudioSource source;
	
	Vector3? priorPosition;
	float priorMagnitude;
	
	void Start() {
		source = GetComponent<AudioSource>();
		if(source == null) {
			Debug.LogWarning("Warning: whoosher has no prepared audio source and is using automatically generated. ("+Application.loadedLevelName+"/"+gameObject.name+")");
			gameObject.AddComponent<AudioSource>();
			source = GetComponent<AudioSource>();
		}
		source.loop = false;
	}
	void Update() {
		if(observedEntity == null) {
			enabled = false;
			return;
		}
		
		Vector3 position = observeInWorldSpace ? observedEntity.position : observedEntity.localPosition;
		
		// Speed is only measured while no clip plays, so a fast swing triggers one whoosh rather
		// than one per frame.
		if(priorPosition != null && source.isPlaying == false) {
			// Units per second; a position change of 0.5 in a 0.02 s frame gives 25.
			float movementThisFrame = (position - priorPosition.Value).magnitude/Time.deltaTime;
			
			// Fires only while speed is rising, that is, on acceleration, not on steady fast
			// motion.
			if(movementThisFrame > minimumUnitsPerSecond && movementThisFrame > priorMagnitude) {
				// Range with integer bounds excludes the upper bound, so every index is valid; an
				// empty clips array throws here.
				AudioClip clip = clips[UnityEngine.Random.Range(0, clips.Length)];
				source.clip = clip;
				source.Play();
			}
			
			// Left unchanged while a clip plays, so the next comparison is against speed from
			// before playback.
			priorMagnitude = movementThisFrame;
		}
		
		priorPosition = position;
	}
}
