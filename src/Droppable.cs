/*
 * Knocks this item off its fighter once the observed fighter is no longer alive, or when D is
 * pressed. The item is unparented and given a box collider and a rigidbody pushed away from the
 * puppet root. If a BreakableShield on the same object has already broken, nothing is thrown, but
 * the component still disables itself.
 */
using UnityEngine;

public class Droppable : ModelObservingComponent
{

    public string currencyCode;
    private BreakableShield breakable;

    public Droppable()
    {
    }
    void Start()
    {
        base.Start();
        breakable = GetComponent<BreakableShield>();
    }

    // Update is called once per frame
    void Update()
    {
        base.Update();
        if (isReady && !fighterState.isAlive)
        {
            Drop();
        }
        if (Input.GetKeyDown(KeyCode.D))
        {
            Drop();
        }
    }
    private void Drop()
    {
        if(breakable == null || !breakable.broken)
        {
            Transform transform = this.transform;
            transform.parent = null;
            GameObject go = transform.gameObject;
            go.AddComponent<BoxCollider>();
            go.AddComponent<Rigidbody>();
            go.rigidbody.AddExplosionForce(5, puppetRoot.position, 5);
            go.rigidbody.AddTorque(UnityEngine.Random.insideUnitSphere * 0.25f);
        }
        enabled = false;
    }
}
