/*
 * One persistent instance checks for Escape each frame. It quits on a standing event or in level
 * 1, does nothing during a cutscene, and otherwise returns to the current stage.
 */
using UnityEngine;

public class EscapeHandler : MonoBehaviour {
	
	static EscapeHandler singleton;
	
	// Use this for initialization
	void Start () {
		if (singleton == null)
		{
			singleton = this;	
			DontDestroyOnLoad(gameObject);
		}
		else if (singleton != this)
		{
			Destroy (gameObject);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape))
		{
            // && binds before ||, so level 1 quits even when GameEvents is absent.
            if (GameEvents.Singleton != null && GameEvents.Singleton.currentEvent is StandingEvent || 
	           Application.loadedLevel == 1)
            {
                Application.Quit();
            }
            else if (GameEvents.Singleton == null || !(GameEvents.Singleton.currentEvent is CutsceneEvent))
            {
                StageSelector.singleton.GoToCurrentStage();
            }
		}
	}
}
