/*
 * Switches the shop list between the store and equip views. It rebuilds the list through
 * ListPopulator with the currency model from the current PointStoreEvent and resets the scroller
 * to its starting position. lastMode remembers the view, so updateItemList rebuilds the same one.
 */
using UnityEngine;

public class PanelSwitch : MonoBehaviour {
	private CurrencyModel currencyModel;
	public ListPopulator listPopulator;
	public Transform scroller;
    private Vector3 scrollerZeroPoint;
    public HeroVisualizer heroVisualizer;
    
    private bool lastMode;
    
    public bool shouldShowEquipPanel {
        get {
            return lastMode;
        }
    }
	
	// Use this for initialization
	void Start () {
		PointStoreEvent storeEvent = (PointStoreEvent) GameEvents.Singleton.currentEvent;
        currencyModel = storeEvent.currencyModel;
        
        scrollerZeroPoint = scroller.localPosition;
        
		switchToItemPanel();
	}
	
	public void switchToItemPanel() {
        heroVisualizer.visible = false;
		listPopulator.populate(currencyModel, false);
        lastMode = false;
        scroller.localPosition = scrollerZeroPoint;
	}
	
	public void switchToEquipPanel() {
        heroVisualizer.visible = true;
		listPopulator.populate(currencyModel, true);
        lastMode = true;
        scroller.localPosition = scrollerZeroPoint;
	}
	
	public void updateItemList() {
        listPopulator.populate(currencyModel, lastMode);
	}

	/// <summary>
	/// Leaves the shop by returning to the current stage.
	/// </summary>
	public void doneButton() {
		StageSelector.singleton.GoToCurrentStage();
	}
}
