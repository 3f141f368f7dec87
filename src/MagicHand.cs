/*
 * Spawns particlePrefab at this object's position when the observed fighter's current action has
 * just started and its tag appears in actionTags.
 */
using UnityEngine;

public class MagicHand : ModelObservingComponent {
    public Object particlePrefab;
	private TrailRenderer trails;

    public string[] actionTags;

	// Use this for initialization
	void Start () {
        base.Start();

		trails = this.GetComponent<TrailRenderer>();
	}
	
	// Update is called once per frame
	void LateUpdate () 
	{
        bool shouldSpark = false;
		
		if(isReady && fighterState.currentAction != null) {		

			ActionInstance action = fighterState.currentAction;
			FightAction type = action.action;

			string tag = type.tag;
			foreach(string another in actionTags) {
				// Any single match sets the flag, so duplicate entries in actionTags change
				// nothing.
				shouldSpark |= another.Equals(tag);
			}

			shouldSpark &= action.justStarted();
        }
		
		if(shouldSpark) {
            Instantiate(particlePrefab, transform.position, Quaternion.identity);
        }
	}
}
