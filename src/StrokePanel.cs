/*
 * Shows the gesture hint for an item and flashes when the player draws the matching stroke. Start
 * reads hints from the ItemGestureHints text resource into two tables keyed by currency tag,
 * subscribes HandleGesture to the Gesture component and hides the panel. ShowHint opens the panel
 * for one tag and turns off the visualization camera; Close reverses both.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml;

public class StrokePanel : MonoBehaviour {
    public UISprite strokeIcon;
    private Dictionary<string, string> gestureSequenceByCurrency;
    private Dictionary<string, string> spriteByCurrency;
    private string currentCurrency;
    public Flasher flasher;
    public PanelSwitch panelSwitcher;
    public Camera visualizationCamera;
    public HeroVisualizer heroVizualizer;
    
    /*
    <?xml version="1.0"?>
    <Hints>
    	<Hint currencyTag="arthur_glasses" strokeSprite="down" gesture="d" />
    	<Hint currencyTag="arthur_sword" strokeSprite="two_finger_across_up" gesture="d" />
    </Hints>
    */
    
    public bool hasHintForCurrency(string currencyTag) {
        return this.spriteByCurrency.ContainsKey(currencyTag);
    }
    
    /// <summary>
    /// The tag must have a hint, since the sprite lookup throws for an unknown key.
    /// </summary>
    public void ShowHint(string currencyTag) {
        currentCurrency = currencyTag;
		strokeIcon.spriteName = spriteByCurrency[currencyTag];
		gameObject.SetActiveRecursively(true);
        setVisualizationVisibility(false);
    }
    
    private void setVisualizationVisibility(bool visible) {
        visualizationCamera.enabled = visible;
    	// The hero view follows the active panel, not the argument; only the camera uses visible.
    	heroVizualizer.visible = panelSwitcher.shouldShowEquipPanel;
    }
    
    /// <summary>
    /// Matches only sequences of the same length, with '_' in the target accepting any character;
    /// for example, the target "d_u" accepts "dlu" but not "dl". Only the last tag passed to
    /// ShowHint is checked, and nothing happens before the first ShowHint.
    /// </summary>
    public void HandleGesture(string sequence, bool startedOnRight) {
        if (currentCurrency != null) {
            bool match = true;
            string targetSequence = gestureSequenceByCurrency[currentCurrency];
            if (targetSequence.Length == sequence.Length) {
                for (int a = 0; a < sequence.Length; ++ a) {
                    match &= sequence[a] == targetSequence[a] || targetSequence[a] == '_';
                }
            } else {
                match = false;
            }
            if (match) {
                flasher.flash();
            }
        }
    }
    
    public void Close() {
        gameObject.SetActiveRecursively(false);
        setVisualizationVisibility(true);
    }
    
	// Use this for initialization
	void Start () {
        TextAsset hintsAsset = (TextAsset) Resources.Load("ItemGestureHints");
        if (hintsAsset == null) {
            Debug.Log("Not readable or found");
            // Returns before building the tables or attaching the gesture handler.
            return;
        }
        StringReader sr = new StringReader(hintsAsset.text);
        XmlTextReader reader = new XmlTextReader(sr);
        // With no resolver, the reader does not fetch external entities or DTDs.
        reader.XmlResolver = null;
        gestureSequenceByCurrency = new Dictionary<string, string>();
        spriteByCurrency 		= new Dictionary<string, string>();
        while (reader.Read()) {
            // A later Hint with the same currencyTag overwrites the earlier one's gesture and
            // sprite.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Hint") {
                string currencyTag 		= reader.GetAttribute("currencyTag");
                string strokeSprite 	= reader.GetAttribute("strokeSprite");
                string gesture			= reader.GetAttribute("gesture");
                // A hint missing currencyTag throws here, because the attributes are never checked.
                gestureSequenceByCurrency[currencyTag] 	= gesture;
                spriteByCurrency[currencyTag]		= strokeSprite;
            }
        }
        gameObject.GetComponent<Gesture>().GestureHandlers += new GestureSequenceHandler(HandleGesture);
        // Stays hidden until ShowHint activates it.
        gameObject.SetActiveRecursively(false);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
