using UnityEngine;

/// <summary>
/// Keeps this camera's viewport fitted to the screen area between two world markers as seen by the
/// source camera, and scales its orthographic size to match.
/// </summary>
[RequireComponent(typeof(Camera)), ExecuteInEditMode, AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;
    private Camera mCam;
    private void Start()
    {
        this.mCam = base.camera;
        if (this.sourceCamera == null)
        {
            // Without an assigned source camera, the main camera is used.
            this.sourceCamera = Camera.main;
        }
    }
    
    private void LateUpdate()
    {
        if (this.topLeft != null && this.bottomRight != null)
        {
            Vector3 topLeftOnScreen = this.sourceCamera.WorldToScreenPoint(this.topLeft.position);
            Vector3 bottomRightOnScreen = this.sourceCamera.WorldToScreenPoint(this.bottomRight.position);
            // Viewport values are normalised to 0 to 1. The bottom edge comes from bottomRight
            // because screen y grows upward.
            Rect rect = new Rect(topLeftOnScreen.x / Screen.width, bottomRightOnScreen.y / Screen.height, (bottomRightOnScreen.x - topLeftOnScreen.x) / Screen.width, (topLeftOnScreen.y - bottomRightOnScreen.y) / Screen.height);
            // fullSize is the orthographic size at full screen height: with fullSize 1 and a
            // viewport half the screen tall, the size is 0.5.
            float size = this.fullSize * rect.height;
            // Values are written only when they change.
            if (rect != this.mCam.rect)
            {
                this.mCam.rect = rect;
            }
            if (this.mCam.orthographicSize != size)
            {
                this.mCam.orthographicSize = size;
            }
        }
    }
}
