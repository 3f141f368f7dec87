using UnityEngine;

public class DoneOrFight : MonoBehaviour {
	
	
	// Use this for initialization
	void Start () {

		GameEvent e = GameEvents.Singleton.Peek();
		
		bool isFight = e != null && e is FightEvent;
		
		// Shows Fight when Peek returns a FightEvent, otherwise Done.
		string content = isFight ? "Fight" : "Done";
		
		GetComponent<UILabel>().text = content;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
