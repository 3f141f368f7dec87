/*
 * Breaks the shield apart once the observed fighter fails a check for one "block" currency after
 * the first turn, or when S is pressed. Each child is detached and thrown outward as a separate
 * physics body.
 */
using UnityEngine;

public class BreakableShield : ModelObservingComponent
{

    bool _broken = false;

    public bool broken
    {
        get { return _broken; }
    }

    public BreakableShield(){
        
    }
	
	// Update is called once per frame
	void Update () {
        base.Update();
        if (isReady && !model.firstTurn && !fighterState.currencies.checkCurrency("block", 1))
        {
            Disperse();
        }
        if (Input.GetKeyDown(KeyCode.S))
        {
            Disperse();
        }
	}
    private void Disperse()
    {
        _broken = true;
        // Unparenting a child removes it from this transform's children, so index 0 holds the next
        // remaining child until none are left.
        while (transform.childCount > 0)
        {
            Transform child = transform.GetChild(0);
            child.parent = null;
            GameObject go = child.gameObject;
            go.AddComponent<BoxCollider>();
            go.AddComponent<Rigidbody>();
            go.rigidbody.AddExplosionForce(75, transform.position + new Vector3(0, 0.02f), 1);
            go.rigidbody.AddTorque(UnityEngine.Random.insideUnitSphere * 0.25f);
        }
        // Disabling the component stops Update, so dispersal runs once; broken stays true for
        // Droppable to read.
        enabled = false;
    }
}
