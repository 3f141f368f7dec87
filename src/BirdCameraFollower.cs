/*
 * Places the camera each frame according to the fight state. While both fighters live, it sits on
 * the far side of a center point from the bird, looking through the center at it. Once one fighter
 * is down, it moves to that fighter's death watch viewpoint. Position and facing ease toward the
 * chosen view with SmoothDamp, except on the first frame, which snaps.
 */
using UnityEngine;

public class BirdCameraFollower : MonoBehaviour {
	
	private const float transitionSpeed = .777f;

	public Transform bird;
	
	public BFHurtable birdHealth;
	
	public BFHurtable manHealth;
	
	public float orbitalDistance = 10f;
	
	public Vector3 zeroPoint = Vector3.zero;
	
	public Transform manDeathWatchPosition;
	
	public Transform manDeathWatchTarget;
	
	public Transform birdDeathWatchPosition;
	
	public Transform birdDeathWatchTarget;
	
	private Vector3 position;
	private Vector3 deltaPosition;
	private Vector3 forward;
	private Vector3 deltaForward;
	
	private Transform _transform;
	
	private bool firstCycle = true;
	
	// Use this for initialization
	void Start () {
		if(bird == null) {
			Debug.LogError("Bird camera has no bird!");
		}
		_transform = transform;
	}
	
	// Update is called once per frame
	void Update () {
	
		
		Vector3 battleViewForward = Vector3.zero;
		
		Vector3 battleViewPosition = Vector3.zero;
		
		Transform t = transform.parent;
		// zeroPoint is read in the parent's local space when there is a parent, and in world space
		// otherwise.
		Vector3 worldZero = t == null ? zeroPoint : t.localToWorldMatrix.MultiplyPoint3x4(zeroPoint);
		
		if(birdHealth.health > 0 && manHealth.health > 0) {
		
			//"Raccoon cam"
			battleViewForward = ((bird.transform.position - worldZero).normalized);
			// Stepping back orbitalDistance along the center-to-bird direction keeps the center
			// between camera and bird. The right offset shifts the view two units sideways.
			battleViewPosition = worldZero - battleViewForward * orbitalDistance;		
			battleViewPosition += _transform.right*2f;
			
		} else if(manHealth.health == 0) {
			
			// If both fighters are down, the man's view is used because it is checked first.
			battleViewPosition = manDeathWatchPosition.position;
			battleViewForward = (manDeathWatchTarget.position - manDeathWatchPosition.position).normalized;
			
		} else if(birdHealth.health == 0) {
			
			battleViewPosition = birdDeathWatchPosition.position;
			battleViewForward = (birdDeathWatchTarget.position - birdDeathWatchPosition.position).normalized;
			
		}		
		
		// Snapping on the first frame stops the camera sweeping in from the origin.
		if(firstCycle) {
			forward = battleViewForward;
			position = battleViewPosition;
			firstCycle = false;
		} else {
			// Every axis of position and facing shares the 0.777 second smoothing time, so both
			// ease on the same timescale.
			forward.x = Mathf.SmoothDamp(forward.x,battleViewForward.x,ref deltaForward.x,transitionSpeed);
			forward.y = Mathf.SmoothDamp(forward.y,battleViewForward.y,ref deltaForward.y,transitionSpeed);
			forward.z = Mathf.SmoothDamp(forward.z,battleViewForward.z,ref deltaForward.z,transitionSpeed);
			position.x = Mathf.SmoothDamp(position.x,battleViewPosition.x,ref deltaPosition.x,transitionSpeed);
			position.y = Mathf.SmoothDamp(position.y,battleViewPosition.y,ref deltaPosition.y,transitionSpeed);
			position.z = Mathf.SmoothDamp(position.z,battleViewPosition.z,ref deltaPosition.z,transitionSpeed);
		}
		
		_transform.position = position;
		
		_transform.forward = forward;
		
	}
}
