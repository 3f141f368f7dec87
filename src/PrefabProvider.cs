/*
 * Holds a persistent singleton that reads attachable item definitions from the Attachables text
 * resource. Each definition is a currency tag, a prefab tag, and an attach point. The definitions
 * go into a static list. One providePrefabs overload loads the prefabs of the items the player
 * owns. Another resolves the generic hero tag to an owned hero, fetches the action figure, and
 * fills in default currencies. A third returns the figure's body prefab.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class PrefabProvider : MonoBehaviour {
    public static PrefabProvider singleton;
    public string heroTag = "hero";
    public List<string> heroTags;

    private class AttachableItem {
        public string CurrencyTag;
        public string PrefabTag;
        public string Where;
    }

    /// <summary>
    /// The list is static and built only by the first instance's Start, so the other calls need
    /// that Start to have run.
    /// </summary>
    private static List<AttachableItem> attachableItems;

    void Start() {
        if ( singleton == null ) {
            singleton = this;
            DontDestroyOnLoad( gameObject );
            // The list is created before loading, so a missing resource leaves it empty rather
            // than null.
            attachableItems = new List<AttachableItem>();

            TextAsset xmlFile = (TextAsset)Resources.Load("Attachables");

            if( xmlFile == null ){
                Debug.Log("Not readable or found");
                return;
            }

            var reader = new System.IO.StringReader(xmlFile.text);
            var xmlReader = new XmlTextReader( reader );
            // A null resolver stops the reader from fetching external entities or DTDs.
            xmlReader.XmlResolver = null;

            while ( xmlReader.Read() ) {
                if ( xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.Equals( "Attachable" ) ) {
                    AttachableItem item = new AttachableItem();
                    item.CurrencyTag = xmlReader.GetAttribute( "Item" );
                    item.PrefabTag = xmlReader.GetAttribute( "Prefab" );
                    item.Where = xmlReader.GetAttribute( "Where" );
                    // An entry needs all three attributes. An entry missing any of them is logged
                    // with its line number and dropped.
                    bool valid = item.CurrencyTag != null;
                    valid &= item.PrefabTag != null;
                    valid &= item.Where != null;
                    if ( valid ) {
                        attachableItems.Add( item );
                    }
                    else {
                        Debug.LogWarning( "Invalid attachable on line " + xmlReader.LineNumber.ToString() + " in Attachables.xml" );
                    }
                }
            }

        }
        else if ( singleton != this ) {
            Destroy( gameObject );
        }
    }

    /// <summary>
    /// Only items with at least one unit of their currency are loaded, from Resources under
    /// Attachables. A later item with the same Where replaces an earlier one in the dictionary.
    /// </summary>
    public void providePrefabs( CurrencyModel currencies, out Dictionary<string, Object> attachables ) {
        attachables = new Dictionary<string, Object>();
        foreach ( var item in attachableItems ) {
            bool have = currencies.checkCurrency( item.CurrencyTag, 1 );
            if ( have ) {
                var resource = Resources.Load( "Attachables/" + item.PrefabTag );
                attachables[ item.Where ] = resource;
            }
        }
    }
    
    /// <summary>
    /// currencies is passed by ref so that, when it arrives null, the caller receives the figure's
    /// default model created below.
    /// </summary>
    public void providePrefabs( string actionFigureTag, ref CurrencyModel currencies, out ActionFigure actionFigure ) {
		// handle generic heroes first
        if ( actionFigureTag == heroTag ) {
            if ( currencies == null ) {
                Debug.LogError( "ProvidePrefabs was asked to provide a hero but was not provided currencies!" );
                // Without currencies, the first listed hero is used, so heroTags needs at least
                // one entry here.
                actionFigureTag = heroTags[0];
            }
            else {
                currencies.verifyState();
                currencies.equipMasked = true;
                // The first owned hero in heroTags order wins. If none is owned, the tag stays the
                // generic hero tag.
                foreach ( var heroOption in heroTags ) {
                    if ( currencies.checkCurrency( heroOption, 1 ) ) {
                        actionFigureTag = heroOption;
                        break;
                    }
                }
            }
        }

		actionFigure = ContentModel.Singleton.getActionFigureByTag(actionFigureTag);
		
		// now ensure that the current currency model has at least the default values for this figure
		if (currencies == null) {
	    	currencies = actionFigure.DefaultCurrencyModel();
		} else {
	    	CurrencyModel defaultCurrencies = actionFigure.DefaultCurrencyModel();
	    	// Merging keeps the player's values while adding at least the figure's defaults.
	    	currencies.mergeWithDefault(defaultCurrencies);
		}
		currencies.verifyState();
		currencies.equipMasked = true;
    }

    /// <summary>
    /// Returns the figure's body prefab.
    /// </summary>
    public void providePrefabs( ActionFigure actionFigure, out Object bodyFab ) {
        bodyFab = actionFigure.Prefab;
    }
}
