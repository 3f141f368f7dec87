using UnityEngine;
using System;

/// <summary>
/// BFHurtable ignores this while it is disabled or shares the victim's alliance.
/// </summary>
public class BFHurter : MonoBehaviour {

	public int alliance;
	
	public int damage = 10;
	
	public UnityEngine.Object particlePrefab;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
