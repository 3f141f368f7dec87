/*
 * Switches a scene into standing mode. Activate takes over the puppet through an optional
 * AnnexPuppet, plays the optional standing clip on the puppet root at once, points the standing
 * camera at the puppet root, and enables it. Deactivate disables the camera. swapReferences
 * retargets puppetRoot when the old root is replaced.
 */
using UnityEngine;

public class StandingController : SwappableReferences {
    public AnimationClip standingSequence;
    public StandingCamera standingCamera;
    public Transform puppetRoot;
    private AnnexPuppet annexor;

    public override void swapReferences(Transform a, Transform b) {
        if ( a == puppetRoot ) {
            puppetRoot = b;
        }
    }

	void Start () {
        if ( standingCamera == null ) {
            // Without an assigned camera, the first StandingCamera among its children is used.
            standingCamera = GetComponentInChildren<StandingCamera>();
        }
        annexor = GetComponent<AnnexPuppet>();
	}
	
	public void Activate() {
        if ( annexor != null ) {
            annexor.AnnexNow();
        }
		if (standingSequence != null) {
			Animation anim = puppetRoot.animation;
			// The clip is added under its own name before playing, so the puppet's Animation need
			// not already have it.
			anim.AddClip( standingSequence, standingSequence.name );
			anim.clip = standingSequence;
			anim.PlayQueued( standingSequence.name, QueueMode.PlayNow );
        }
        standingCamera.target = puppetRoot;
        standingCamera.enabled = true;
	}

    public void Deactivate() {
        standingCamera.enabled = false;
    }

	void Update () {
	}
}
