/*
 * Rebuilds the horizontal shop list. Each call destroys the previous panels and 3D item previews,
 * then creates one ItemPurchaser panel per currency that passes the filter, side by side, and
 * moves minimumPosition to mirror the last panel's offset.
 */
using System.Collections.Generic;
using UnityEngine;

public class ListPopulator : MonoBehaviour {
	public UnityEngine.Object ItemPanelPrefab;
	public UILabel DescriptionLabel;
	public StrokePanel strokePanel;
    public Transform minimumPosition;
	
	private const float panelWidth = 0.3f;

    private List<GameObject> visualizers = new List<GameObject>();

    /// <summary>
    /// Clears both the panel children and the preview objects, which are not parented under this
    /// transform.
    /// </summary>
    private void clear() {
        foreach (Transform c in transform) {
            Destroy(c.gameObject);
        }
        foreach (GameObject o in visualizers) {
            Destroy(o);
        }
        visualizers.Clear();
    }

	
	public void populate(CurrencyModel currencyModel, bool isEquipPanel) {
        clear();
        
		Vector3 parentPos = new Vector3(0, 0, -1);
        Vector3 parentScale = new Vector3(0.25f, 0.55f, 1f);
		
		foreach (CurrencyMetadata cm in ContentModel.Singleton.currencies) {
            
            if (cm.unshoppable) {
                continue;
            }
			
			// The equip panel lists only owned equippable items; the store skips alwaysHave items
			// and owned single-copy equippables.
			if (isEquipPanel) { // No filters yet besides equippable
				bool isOwnedEquippable = cm.equippable && currencyModel.checkCurrency(cm.tag, 1);
				if (!isOwnedEquippable) {
					continue;
				}
			} else {
				if (cm.alwaysHave) {
					continue;
				}
				bool own = currencyModel.checkCurrency(cm.tag, 1);
                
                // If EITHER onlyOne, INVALID (no dupes in store)
				if (cm.onlyOne && own && cm.equippable) {
					continue;
				}
			}
			
			GameObject itemPanel = (GameObject) UnityEngine.Object.Instantiate(ItemPanelPrefab);
            ItemPurchaser ip = itemPanel.GetComponent<ItemPurchaser>();
            ip.strokePanel = strokePanel;
	    	ip.currencyGroupTag = cm.tag;
			ip.descriptionLabel = DescriptionLabel;
            
            itemPanel.transform.parent = transform;
	        itemPanel.transform.localPosition = parentPos;
	        itemPanel.transform.localScale = parentScale;
            
            // A preview is optional; a loaded object without a TrackPanel is destroyed, otherwise
            // it follows the panel's DisplayTarget child.
            Object v = Resources.Load("Items/" + cm.tag);
            if (v != null) {
                GameObject visualizerObject = (GameObject) Instantiate(v);
                TrackPanel tp = visualizerObject.GetComponent<TrackPanel>();
                
                if (tp == null) {
                    Destroy(visualizerObject);
                } else {
                    tp.target = itemPanel.transform.FindChild("DisplayTarget");
                    visualizers.Add(visualizerObject);
                }
            } 
            
			UIDragObject uido = itemPanel.GetComponent<UIDragObject>();

	        uido.target = transform;
	        // Panels step 0.3 apart along x, starting from 0.
	        parentPos.x  += panelWidth;
            
		}
        Vector3 p = minimumPosition.localPosition;
        // Example: three panels sit at 0, 0.3 and 0.6, leaving parentPos.x at 0.9, so p.x is -0.6;
        // with no panels, p.x becomes 0.3.
        p.x = -(parentPos.x - panelWidth);
        minimumPosition.localPosition = p;
		
        
	}
	
	// Use this for initialization
	void Start () {		
	}
	
	// Update is called once per frame
	void Update () {
	}
}
