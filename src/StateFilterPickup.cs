/*
 * Gives a click-to-collect object its state through filters. A click on its collider counts only
 * while both filters read true. The hit sets assignmentFilter's stored flag, turns the collider
 * off, and can spawn a text message.
 */
using UnityEngine;

public class StateFilterPickup : MonoBehaviour {

    public PersistentStateFilter assignmentFilter;
    public PersistentStateFilter permissionFilter;
    private StandingCamera standingCamera;
    public TextMessage textMessage;

    void Start() {
        standingCamera = (StandingCamera) FindObjectOfType( typeof( StandingCamera ) );
    }
	
	void Update() {
        // The setter stores the value without applying negative. With negative set on
        // assignmentFilter, it reads true before pickup and false after. If assignmentFilter is
        // readOnly, the write is ignored.
        if ( permissionFilter.state && assignmentFilter.state && Input.GetMouseButtonDown( 0 ) ) {
            Camera camera = standingCamera.camera;
            RaycastHit hit;
            Ray ray = camera.ScreenPointToRay( Input.mousePosition );
            if ( collider.Raycast( ray, out hit, 200.0f ) ) {
                assignmentFilter.state = true;
                // Turning the collider off stops further raycast hits, so the pickup fires only
                // once.
                collider.enabled = false;
                if ( textMessage != null ) {
                    Instantiate( textMessage );
                }
            }
        }
	}
}
