/*
 * Places target on the overlay camera's view at the spot where source appears to the standing
 * camera. Start disables the component if source or target is missing. LateUpdate keeps looking up
 * each camera until it is found, and moves target only once all four references exist.
 */
using UnityEngine;

public class SpaceMapper : MonoBehaviour {
	
	public Camera sourceCamera;
	public bool findStandingCamera = true;
	private Camera targetCamera;
	
	public Transform source, target;
	
	public bool lookAt;
	
	// Use this for initialization
	void Start () {
		bool isAllRight = false;
		if (source == null)
		{
			LogIdentityString.warning(this, "has no source!");
		}
		else if (target == null)
		{
			LogIdentityString.warning(this, "has no target!");
		}
		else
		{
			isAllRight = true;
		}
		
		if (!isAllRight)
		{
			enabled = false;
		}
	}
	
	void LateUpdate () {
		// Find cameras.
		if (sourceCamera == null && findStandingCamera)
		{
			Object standCam = FindObjectOfType(typeof(StandingCamera));
			if (standCam != null)
			{
				StandingCamera castCam = (StandingCamera)standCam;
				sourceCamera = castCam.GetComponent<Camera>();
			}
		}
		
		if (targetCamera == null && CommonOverlayCamera.Singleton != null)
		{
			targetCamera = CommonOverlayCamera.Singleton.camera;
		}
		
		// Update transforms
		
		bool hasAllReferences = source != null && target != null && sourceCamera != null && targetCamera != null;
		
		if (hasAllReferences)
		{
			Vector3 v = sourceCamera.WorldToViewportPoint(source.position);
			
			// Maps viewport 0..1 to -1..1, then scales by half-height and half-width. For example,
			// with orthographicSize 5 and aspect 1.5, viewport x 1 gives 7.5. A point behind the
			// source camera gets local z of -10 times the size, otherwise 0.
			v *= 2;
			v.x -=1;
			v.y -=1;
			v.z = v.z > 0 ? 0 : -10;
			v *= targetCamera.orthographicSize;
			v.x *= targetCamera.aspect;
			
			Matrix4x4 m = targetCamera.transform.localToWorldMatrix;
			target.position = m.MultiplyPoint3x4(v);
			
			if(lookAt) {
				target.LookAt(targetCamera.transform);
			}
		}
	}
}
