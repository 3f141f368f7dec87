/*
 * Builds a scrollable column of buttons for the items that the protagonist or the antagonist can
 * use in a fight. An item gets a button when it is not onlyOne, not ignored, owned at least once,
 * and spent by some fight action with a gesture sequence starting with "B". Each button is
 * registered with the parent's Gesture under that sequence and paired with a 3D item model that
 * tracks it. Update clamps the scroll position between the bounds buildList computed, hides the
 * potion button once no life potion is left, and rebuilds the whole list when any listed item runs
 * out.
 */
using UnityEngine;
using System.Collections.Generic;

public class InFightItemListPopulator : MonoBehaviour {
    public bool isForAntagonist;
    public Transform visualizationParent;
    public Transform itemParent;
    public Camera itemVisualizationCamera;
    public GameObject potionButton;
    /// <summary>
    /// Each instance needs a collider and a UIDragObject, both used in buildList.
    /// </summary>
    public Object itemButtonPrefab;

    public Vector3 cursorStart;
    public Vector3 cursorStep;
    public Vector3 itemScale;

    /// <summary>
    /// Local Y limits of the visible area; buildList turns them into minY and maxY.
    /// </summary>
    public float lowerBound;
    public float upperBound;
    private float minY, maxY;

    Metacontroller metacontroller;

    public List<string> ignoreList = new List<string>();
    /// <summary>
    /// Button to the item tag it spends; Update checks these every frame to spot used-up items.
    /// </summary>
    Dictionary<GameObject, string> buttonCurrencies = new Dictionary<GameObject, string>();
    /// <summary>
    /// Finds the Metacontroller under the "BattleKit" object on first use and caches it. The side's
    /// model is read again on every access.
    /// </summary>
    CurrencyModel currencies {
        get {
            if (metacontroller == null) {
                metacontroller = GameObject.Find("BattleKit").GetComponentInChildren<Metacontroller>();
            }
            return isForAntagonist ? metacontroller.AntagonistCurrencies : metacontroller.ProtagonistCurrencies;
        }
    }

    /// <summary>
    /// True when any effect in the list is a SpendCurrency of the given tag; other effect types
    /// don't count.
    /// </summary>
    bool checkForCurrencyInList(List<ActionEffect> effects, string currency) {
        bool result = false;
        foreach (ActionEffect effect in effects) {
            result |= effect.Type == ActionEffectType.SpendCurrency && effect.StringParameter.Equals(currency);
        }
        return result;
    }

    /// <summary>
    /// Colliders are removed from Gesture before their objects are destroyed, so no destroyed
    /// button stays mapped to a sequence.
    /// </summary>
    void clearList() {
        List<Transform> dispose = new List<Transform>();
        for (int i = 0; i < itemParent.childCount; i++) {
            dispose.Add(itemParent.GetChild(i));
        }
        for (int i = 0; i < visualizationParent.childCount; i++) {
            dispose.Add(visualizationParent.GetChild(i));
        }
        var gesture = transform.parent.GetComponentInChildren<Gesture>();
        foreach (var t in dispose) {
            if (t.collider != null) { gesture.removeButton(t.collider); }
            Destroy(t.gameObject);
        }
        buttonCurrencies.Clear();
    }

    void buildList() {
        Gesture gesture = transform.parent.GetComponentInChildren<Gesture>();
        Vector3 cursor = cursorStart;
        float totalAmountToScroll = 0;
        foreach (CurrencyMetadata cm in ContentModel.Singleton.currencies) {
            string sequence = null;
            bool include = true;
            include &= !cm.onlyOne;
            include &= !ignoreList.Contains(cm.tag);
            include &= currencies.checkCurrency(cm.tag, 1);
            if (include) {
                // When several actions spend the item, the last "B" sequence found across all of
                // them is used.
                foreach (FightAction fa in ContentModel.Singleton.actions) {
                    bool affectsCurrency = false;
                    affectsCurrency |= checkForCurrencyInList(fa.OnFulfill, cm.tag);
                    affectsCurrency |= checkForCurrencyInList(fa.OnSecondaryFulfill, cm.tag);
                    affectsCurrency |= checkForCurrencyInList(fa.OnComplete, cm.tag);
                    affectsCurrency |= checkForCurrencyInList(fa.OnStart, cm.tag);
                    if (affectsCurrency) {
                        foreach (string s in fa.gestureSequences) {
                            if (s.StartsWith("B")) { sequence = s; }
                        }
                    }
                }
                include &= sequence != null;
            }
            if (include) {
                // Prefabs load from Resources/Items/<tag>; a missing prefab only logs a warning
                // and the item is skipped.
                Object itemPrefab = Resources.Load("Items/" + cm.tag);
                if (itemPrefab != null) {
                    GameObject itemObject = (GameObject)Instantiate(itemPrefab);
                    itemObject.transform.parent = visualizationParent;
                    // The item prefab must carry a TrackPanel, which makes the model follow its
                    // button at half a step's offset.
                    TrackPanel tp = itemObject.GetComponent<TrackPanel>();
                    if (itemObject.GetComponent<Spinner>() != null) {
                        itemObject.GetComponent<Spinner>().enabled = false;
                    }
                    GameObject itemButton = (GameObject)Instantiate(itemButtonPrefab);
                    buttonCurrencies[itemButton] = cm.tag;
                    tp.target = itemButton.transform;
                    tp.offset = cursorStep / 2;
                    itemObject.transform.localScale = itemScale;
                    itemButton.transform.parent = itemParent;
                    // The cursor and the scroll length only advance when a button is actually
                    // placed, so a missing prefab leaves no gap.
                    totalAmountToScroll += Mathf.Abs(cursorStep.y);
                    itemButton.transform.localPosition = cursor;
                    itemButton.transform.localScale = Vector3.one;
                    gesture.addButton(this.itemVisualizationCamera, itemButton.collider, sequence);
                    // Dragging any button moves itemParent, so the whole list scrolls together.
                    UIDragObject drager = itemButton.GetComponent<UIDragObject>();
                    drager.target = itemParent;
                    cursor += cursorStep;
                } else {
                    Debug.LogWarning("Item prefab missing: " + cm.tag);
                }

            }
        }
        // Example: upperBound 100, lowerBound -200, step y -60. Seven items give 420, so maxY =
        // max(100 + 420 - 300, 100) = 220 and the list can scroll 120. Five items give 300, so
        // maxY = 100 and there is no scrolling.
        minY = upperBound;
        Debug.Log(totalAmountToScroll.ToString());
        maxY = Mathf.Max((upperBound + totalAmountToScroll) - (upperBound - lowerBound), minY);

    }

    void Start() {
        buildList();
    }

    /// <summary>
    /// Keeps itemParent's Y inside the range from buildList, undoing drags past either end.
    /// </summary>
    void Update() {
        var pos = itemParent.transform.localPosition;
        if (pos.y > maxY) {
            pos.y = maxY;
            itemParent.transform.localPosition = pos;
        } else if (pos.y < minY) {
            pos.y = minY;
            itemParent.transform.localPosition = pos;
        }
        // Once the button is inactive this check stops, so it is hidden only once.
        if (potionButton.active && !currencies.checkCurrency("lifepotion", 1)) {
            potionButton.SetActiveRecursively(false);
        }
        // A rebuild keeps itemParent's current position, and the next frames clamp it to the new
        // bounds.
        bool stale = false;
        foreach (GameObject go in buttonCurrencies.Keys) {
            stale |= !currencies.checkCurrency(buttonCurrencies[go],1);
        }
        if (stale) {
            clearList();
            buildList();
        }
    }
}
