/*
 * Tracks a fighter's health, starting at maximumHealth, and lowers it when an enabled BFHurter of
 * another alliance enters its trigger.
 */
using UnityEngine;

public class BFHurtable : MonoBehaviour {
	
	public int alliance;
	
	private int _health;
	
	public int health {
		get {
			return _health;
		}
	}
	
	public int maximumHealth = 100;

	void Start(){
		_health = maximumHealth;
	}
	
	void Update(){
	}
	
	void OnTriggerEnter(Collider other){
		BFHurter hurter = other.GetComponent<BFHurter>();
		if(hurter!=null && hurter.enabled && hurter.alliance!=alliance){
			_health -= hurter.damage;
			// Health floors at zero, so 5 health hit for 10 becomes 0, the value the fight scripts
			// check for defeat.
			if(_health < 0) _health = 0;
			Instantiate(hurter.particlePrefab,hurter.transform.position,Quaternion.identity);
		}
	}
	
}
