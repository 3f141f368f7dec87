/*
 * Turns every child renderer on or off to match all this object's PersistentStateFilters combined
 * with And. Renderers are only touched when the result changes. Unless testContinually is set, the
 * component disables itself after its first Update, so the check runs only once.
 */
using UnityEngine;

public class StateFilterVisibility : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Renderers are gathered once, so children added later are not affected.
        renderers = GetComponentsInChildren<Renderer>();
	}

    public bool testContinually = false;
    private Renderer[] renderers;
    /// <summary>
    /// Starting from true means the first Update only writes to the renderers when the filters say
    /// hidden.
    /// </summary>
    private bool priorVisibility = true;

    private bool getIdealState() {
        return PersistentStateFilter.pollFilters( gameObject, PersistentStateFilter.FilterOp.And, true );
    }

    private void setVisibility( bool visible ) {
        foreach ( Renderer renderer in renderers ) {
            renderer.enabled = visible;
        }
    }

	// Update is called once per frame
	void Update () {
        bool idealState = getIdealState();
        if ( idealState != priorVisibility ) {
            setVisibility( idealState );
            priorVisibility = idealState;
        }

        // With testContinually false, Update runs once.
        this.enabled = testContinually;
	}
}
