using UnityEngine;

public class DefaultSettings : MonoBehaviour {
	
	/// <summary>
	/// Writes a value only when the key is absent, so the player's saved choices are kept.
	/// </summary>
	void SetDefault(string key , int figure){
		if (PlayerPrefs.HasKey(key) == false){PlayerPrefs.SetInt(key , figure);}
	}
	// Use this for initialization
	
	void Start () {
		SetDefault("Music" , 1);
		SetDefault("Sound",1);
		SetDefault("Difficulty",1);
		// destroy the DefaultSettings game object...we don't need him anymore...
		Destroy(this.gameObject);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
