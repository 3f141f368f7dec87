/*
 * Shows the hero model in the item shop, built from the store event's currency model. Start reads
 * that model, builds the puppet and collects child cameras, then hides the toggled objects;
 * updateHero swaps in a freshly built puppet, and perform plays an item's animation on it.
 */
using System;
using UnityEngine;

public class HeroVisualizer : MonoBehaviour {
	public Transform heroPuppet;
	private CurrencyModel currencyModel;
    public TargetedCamera targetedCamera;
    public GameObject[] toggles = new GameObject[0];
    private Camera[] cameras = new Camera[0];
    public string standardSequence = "PickingUpIdle";

	// Use this for initialization
	void Start () {
        // Requires the current event to be a PointStoreEvent; the cast throws for any other event
        // type.
        PointStoreEvent p = (PointStoreEvent) GameEvents.Singleton.currentEvent;
        currencyModel = p.currencyModel;
        
        if (currencyModel == null) {
            Debug.LogWarning("Equip screen hero visualizer can't find currency model.");
        } else {
            updateHero();
        }
        cameras = GetComponentsInChildren<Camera>();
        visible = false;
	}
    
    /// <summary>
    /// Sets every object in toggles active or inactive; there is no getter.
    /// </summary>
    public bool visible {
        set {
            foreach (GameObject o in toggles) {
                o.active = value;
            }
        }
    }
    
    public void perform(CurrencyMetadata currency) {
    	if (currency.theatric != null) {
        	// Cross-fades over 0.5 seconds and falls back to standardSequence when the item has no
        	// animation of its own.
        	heroPuppet.animation.CrossFadeQueued(currency.theatric, 0.5f, QueueMode.PlayNow);
        } else {
            heroPuppet.animation.CrossFadeQueued(standardSequence, 0.5f, QueueMode.PlayNow);
        }
	}
	
	public void updateHero () {
		if (currencyModel != null) {
			ActionFigure f;
			PrefabProvider.singleton.providePrefabs(PrefabProvider.singleton.heroTag, ref currencyModel, out f);
			
			UnityEngine.Object body;
			PrefabProvider.singleton.providePrefabs(f, out body);
			
			// The new puppet takes the old one's parent with zero local position and rotation,
			// then the old one is destroyed and replaced.
			Transform newHeroPuppet = ((GameObject) GameObject.Instantiate(body)).transform;
			newHeroPuppet.parent = heroPuppet.parent;
			newHeroPuppet.localPosition = Vector3.zero;
			newHeroPuppet.localRotation = Quaternion.identity;
			Destroy(heroPuppet.gameObject);
			heroPuppet = newHeroPuppet;
			View.HandleAnimations(heroPuppet.gameObject);
			View.HandleAttachables(heroPuppet, currencyModel);
			heroPuppet.animation.PlayQueued(standardSequence, QueueMode.PlayNow);
			if (targetedCamera != null) {
				targetedCamera.target = View.FindChild(heroPuppet, "ribs").gameObject;
			}
			currencyModel.equipMasked = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
