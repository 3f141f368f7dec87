using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives one item panel in the shop. It looks up the item's metadata by tag, takes the currency
/// model from the current PointStoreEvent and redraws its labels and buttons every frame from that
/// state. The tap handlers buy, sell and equip by changing points and the model, then rebuild the
/// list or the hero through PanelSwitch and HeroVisualizer when those exist in the scene.
/// </summary>
public class ItemPurchaser : MonoBehaviour {
	public string currencyGroupTag;
	public UILabel nameLabel;
	public UILabel descriptionLabel;
	public UILabel costLabel;
	public UILabel purchasedLabel;
	public GameObject equipButton;
	public GameObject equipped;
	public GameObject buyButton;
	public GameObject sell;
    public GameObject practiceButton;
	public StrokePanel strokePanel;
	
	private CurrencyMetadata cm;
	private CurrencyModel 	 model;
    private PanelSwitch panelSwitcher;
	private HeroVisualizer heroVisualizer;
    
    // Look up the currency metadata and take the currency model 
	// off of the game event. Set up labels to an 
	// initial state.
	void Start () {
	    
        Object o = FindObjectOfType(typeof(PanelSwitch));
        if (o != null) {
            panelSwitcher = (PanelSwitch) o;
        }
        
        Object v = FindObjectOfType(typeof(HeroVisualizer));
		if (v != null) {
			heroVisualizer = (HeroVisualizer) v;
		}
		
		cm = ContentModel.Singleton.getCurrencyByTag(currencyGroupTag);
		
		nameLabel.text = cm.displayName;
		costLabel.text = cm.cost.ToString();

		// If the current event is not a PointStoreEvent, model stays null.
		GameEvent e = GameEvents.Singleton.currentEvent;
		if (e != null && e is PointStoreEvent) {
			PointStoreEvent p = (PointStoreEvent)e;
			model = p.currencyModel;
		}
		
		reviseLabels();
	}
	
	/// <summary>
	/// Equip shows for an owned equippable that is not equipped in its group, and equipped shows
	/// when it is; buy hides for an owned onlyOne item or when points fall short of the cost.
	/// </summary>
	void reviseLabels() {
		purchasedLabel.text = model.getCurrency(currencyGroupTag).ToString();
		
		bool have = model.checkCurrency(cm.tag, 1);
		
		bool isOwnedEquippable = cm.equippable && have;
		bool equippedFigsAreFine;
		
		if (cm.equippable) {
			// A group with no entry in equipList raises KeyNotFoundException, which counts as not
			// equipped.
			try {
				equippedFigsAreFine = isOwnedEquippable && model.equipList[cm.currencyGroup].Equals(cm.tag);
			} catch (KeyNotFoundException) {
				equippedFigsAreFine = false;
			}
		} else {
			equippedFigsAreFine = false;
		}
		
        practiceButton.SetActiveRecursively(have && strokePanel.hasHintForCurrency(cm.tag));
		equipButton.SetActiveRecursively(cm.equippable && isOwnedEquippable && !equippedFigsAreFine);
		equipped.SetActiveRecursively(cm.equippable && equippedFigsAreFine);
		bool isItemSellable = model.mayAlterCurrency(cm.tag, -1);
		sell.SetActiveRecursively(isItemSellable);
	
		bool isOwnedSingleCopy = cm.onlyOne && have;
		costLabel.gameObject.SetActiveRecursively(!isOwnedSingleCopy);
		buyButton.SetActiveRecursively(canAfford() && !isOwnedSingleCopy);
	}
    
    void OnTapPractice() {
        strokePanel.ShowHint(cm.tag);
    }

	void OnTapAnywhere() {
		descriptionLabel.text = cm.description;
		if (heroVisualizer != null) {
			heroVisualizer.perform(cm);
		}
	}
	                                      
	bool canAfford() {
		return GlobalModel.singleton.points >= cm.cost;
	}
	
	void refreshItemList() {
		if (panelSwitcher != null) {
            panelSwitcher.updateItemList();
        }
        refreshHero();
	}
	
	void refreshHero() {
		if (cm.equippable && heroVisualizer != null) {
			heroVisualizer.updateHero();
		}
	}
	
	void OnTapSell() {
		if (model.spendCurrency(cm.tag, 1)) {
            // The refund is the cost times the numerator, then divided by the denominator; for
            // example, a cost of 100 with 1 and 2 adds 50 points.
            GlobalModel.singleton.points += (cm.cost * ContentModel.Singleton.intFigures["SellPriceNumerator"] / ContentModel.Singleton.intFigures["SellPriceDenominator"]);
		
            model.verifyState();
            refreshItemList();
        }
	}

	void OnTapBuy() {
		if (canAfford()) {
			GlobalModel.singleton.points -= cm.cost;			
			model.grantCurrency(cm.tag, 1);
			// Items that must be equipped go into their group's slot at purchase.
			if (ContentModel.Singleton.mustEquipCurrency(cm.tag)) {
				model.equipList[cm.currencyGroup] = cm.tag;
			}
			OnTapAnywhere();
			refreshItemList();
		}
	}
	
	void OnTapEquip() {
		// Replaces any item already in the group's slot.
		model.equipList[cm.currencyGroup] = cm.tag;
		refreshHero();
		OnTapAnywhere();
	}

	// Called once per frame
	void Update () {
		reviseLabels();
	}
}
