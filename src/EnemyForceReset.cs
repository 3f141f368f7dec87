using UnityEngine;

public class EnemyForceReset : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Unconditionally zeroes these enemy keys every time this script starts.
		PlayerPrefs.SetInt("Enemy8",0);
		PlayerPrefs.SetInt("Enemy7",0);
		PlayerPrefs.SetInt("Enemy9",0);
		PlayerPrefs.SetInt("Enemy6",0);
		PlayerPrefs.SetInt("Enemy5",0);
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
