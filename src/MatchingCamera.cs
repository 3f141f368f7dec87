/*
 * Keeps this object's camera matched to the main camera after each frame's updates, copying field
 * of view, position and rotation, and turns itself off while no main camera exists.
 */
using UnityEngine;

public class MatchingCamera : MonoBehaviour
{
	private Transform _transform;
	private Camera _camera;
	
	public MatchingCamera ()
	{
	}

	void  Start () {
		this._transform = transform;
		this._camera = camera;
	}

	void LateUpdate () {
		Camera target = UnityEngine.Camera.mainCamera;
		
		this._camera.enabled = target != null;
		if (target != null && target.enabled) {
			_camera.fov = target.fov;
			Transform targetTransform = target.transform;
			_transform.position = targetTransform.position;
			_transform.rotation = targetTransform.rotation;
		}
	}
}
