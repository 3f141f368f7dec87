/*
 * Applies battle activation one frame after battleActive is set: the setter records the change and
 * copies the value into the loading flag, then Update switches the shunt and the positioner's
 * object and clears that flag on later frames. Preload is requested once, on the first frame a
 * content model exists.
 */
using UnityEngine;

public class BattleActivator : MonoBehaviour
{
	public GameObject activationShunt;
	bool _battleActive;
	bool _justChanged;
	public Metacontroller metacontroller;
	public LoadingState loadingState;
	
	bool hasCalledForPreload;
	
	public bool battleActive
	{
		set
		{
			_justChanged = true;
			loadingState.isLoading = value;
			_battleActive = value;
		}
	}
	
	void Awake()
	{
		activationShunt.SetActiveRecursively(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!hasCalledForPreload && ContentModel.Singleton != null)
		{
			metacontroller.Preload();
			hasCalledForPreload = true;
		}
	
		if(_justChanged)
		{
			_justChanged = false;
			
			activationShunt.SetActiveRecursively(_battleActive);
			
			GameObject foolsPuppetInScene = metacontroller.Positioner.gameObject;
			foolsPuppetInScene.SetActiveRecursively(_battleActive);
		}
		else
		{
			loadingState.isLoading = false;
		}
	}
}
