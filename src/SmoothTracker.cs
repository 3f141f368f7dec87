using UnityEngine;
/// <summary>
/// Like SmoothFollow but it speeds up to catch up and implements recursive swapping
/// </summary>
public class SmoothTracker : SwappableReferences {
	/// <summary>
	/// Permits relative tracking as well, in alignment with a non-identity transform. World space equivalent to absolute tracking.
	/// </summary>
	public Transform target;
	private Transform _transform;
	/// <summary>
	/// Offset in transformed space, permitting relative following.
	/// </summary>
	public Vector3 relativeOffset;
	/// <summary>
	/// Offset this in world space.
	/// </summary>
	public Vector3 offset;
	/// <summary>
	/// Kept as state rather than read back from the transform, so anything else moving this object
	/// is overwritten every frame.
	/// </summary>
	public Vector3 position;
	public Vector3 delta;
	
	
	public float dampening = 1f;
	public float snapDistance = 3f;
	
	/// <summary>
	/// Object may recursively reference a replaced transform and overwrite it to track its replacement instead.
	/// </summary>
	/// <param name="a">Transform that is getting replaced.</param>
	/// <param name="b">The replacement transform.</param>
	public override void swapReferences(Transform a, Transform b) {
		if(target == a)
			target = b;
	}
	
	void Start() {
		_transform = transform;
	}
	
	void Update() {
		// Needs target to be non-null by the first Update; a swap to null would throw here.
		Matrix4x4 transformToWorld = target.localToWorldMatrix;
		Vector3 transformedOffset = target.position + transformToWorld.MultiplyVector(relativeOffset);	
		Vector3 desired = transformedOffset + offset;
		
		// Compares squared lengths to avoid a square root; with snapDistance 3, a gap over 3 units
		// (squared 9) jumps straight to the target instead of easing.
		if((desired - position).sqrMagnitude > snapDistance * snapDistance) {
			position = desired;
			// Clearing the velocity stops the damping from carrying stale speed past the new point
			// after a snap.
			delta = Vector3.zero;
		} else {
			// Each axis keeps its own velocity in delta; dampening is the approximate time in
			// seconds to close the gap.
			position.x = Mathf.SmoothDamp(position.x, desired.x, ref delta.x, dampening);
			position.y = Mathf.SmoothDamp(position.y, desired.y, ref delta.y, dampening);
			position.z = Mathf.SmoothDamp(position.z, desired.z, ref delta.z, dampening);
		}
		
		_transform.position = position;
	}
}
