/*
 * Watches both health values. When one reaches zero, it shows Failure or Victory and plays the
 * announcement animation. Eight seconds later it starts the next game event with the result and
 * disables itself.
 */
using UnityEngine;

public class BirdFightController : MonoBehaviour {
	
	public BFHurtable birdHealth;
	
	public BFHurtable manHeath;
	
	public GameObject announceRoot;
	
	public UILabel announceLabel;
	
	private float? bailAt;
	
	// Use this for initialization
	void Start () {
	
		
	
	}
	
	// Update is called once per frame
	void Update () {
		
		if(bailAt != null) {
			
			if(bailAt.Value < Time.time) {
				
				GameEvents.Singleton.LaunchNextGameEvent(manHeath.health == 0 ? FightResults.Failed : FightResults.Won);
				
				enabled = false;
				
			}
			
		} else {
		
			string announceString = null;
			
			// Setting bailAt makes this announcement branch run only once. The man is checked
			// first, so both at zero reads as Failure.
			if(manHeath.health == 0) {
				announceString = "Failure";
				bailAt = Time.time + 8f;
			} else if(birdHealth.health == 0) {
				announceString = "Victory";
				bailAt = Time.time + 8f;
			} 
			
			if(announceString != null) {
				
				announceLabel.text = announceString;
				
				announceRoot.animation.Play();
				
			}
		}
	
	}
}
