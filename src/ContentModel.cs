/*
 * Loads fight content from an XML text resource into one process-wide ContentModel: actions with
 * their timed effects, gestures and relational rules, tap specials, currencies and currency
 * groups, tuning figures, action chains and per-fighter ActionFigure records. ContentModelLoader,
 * a Unity component, creates the singleton on Start. It hands over its inspector-assigned stages
 * and projectile prefabs, parses the "ContentModel" resource, then collects animation clips.
 * Parsing is one forward pass in which child elements attach to the most recently read Action,
 * ActionFigure, TapSpecial or ActionChain, so a tag reference only resolves to an action declared
 * earlier in the file. After loading, ActionFigure currency defaults and mustEquipCurrency read
 * currency metadata back through the singleton.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;
using System.IO;


/// <summary>
/// A fighter definition: the actions it may use, its automatic blockers, per-action speeds, skill
/// levels and currency loadout, plus the puppet prefab that represents it.
/// </summary>
[System.Serializable]
public class ActionFigure
{
	public string Face;
	public string PrefabTag;
    public UnityEngine.Object Prefab
	{
		// Loads from Resources on every access rather than caching, so each read costs a lookup;
		// Resources.Load yields null when no asset exists at that path.
		get { return Resources.Load("Fighters/Puppets/" + PrefabTag); }
	}
	public string Tag;
	/// <summary>
	/// Filled from AutoBlock elements that follow this figure's ActionFigure element in the file.
	/// </summary>
	public List<Blocker> Blockers = new List<Blocker>();
	/// <summary>
	/// Both ActionSpeed and ValidAction elements append here, and a clone of "common" starts with
	/// its list, so nothing here stops one action appearing more than once.
	/// </summary>
	public List<FightAction> ValidActions = new List<FightAction>();
	/// <summary>
	/// Keyed by FightAction instance, and FightAction does not override Equals or GetHashCode, so
	/// lookups must use the same object stored in ContentModel.actions.
	/// </summary>
	public Dictionary<FightAction, float> ActionSpeed = new Dictionary<FightAction, float>();
	// PRIVATE
    Dictionary<string, int> DefaultLevels = new Dictionary<string, int>();
    /// <summary>
    /// Currency tag to starting amount; read only by DefaultCurrencyModel and, unlike the skill
    /// maps, not carried over by Clone.
    /// </summary>
    Dictionary<string, int> DefaultCurrencies = new Dictionary<string, int>();
	/// <summary>
	/// Current per-skill levels; only skills named in a SkillDefault (or inherited) have an entry.
	/// </summary>
	Dictionary<string, int> SkillLevels = new Dictionary<string, int>();
	public string DisplayName = "Action Figure";

    public ActionFigure() { }
    /// <summary>
    /// Copies only blockers, valid actions, speeds, default levels and current skill levels. Tag,
    /// Face, PrefabTag, DisplayName and currency defaults start fresh on the clone, so a figure
    /// inheriting from "common" gets none of those from it.
    /// </summary>
    public ActionFigure Clone()
    {   // Manually implement copy constructor used by serializer.
        // The new collections are independent, but the FightAction and Blocker objects inside them
        // are the same references as the source's, so editing a Blocker on a clone also changes
        // the template's.
        ActionFigure clone = new ActionFigure();
        clone.Blockers = new List<Blocker>(Blockers);
        clone.ValidActions = new List<FightAction>(ValidActions);
        clone.ActionSpeed = new Dictionary<FightAction,float>(ActionSpeed);
		clone.DefaultLevels = new Dictionary<string,int>(DefaultLevels);
		clone.SkillLevels = new Dictionary<string,int>(SkillLevels);
        
        return clone;
    }

	/// <summary>
	/// Sums every current skill level, e.g. defense 2 and kick 3 give 5; a figure with no skill
	/// entries gives 0.
	/// </summary>
	public int GetSkillMagnitude()
	{
		int magnitude = 0;
		foreach (int level in SkillLevels.Values)
			magnitude += level;
		
		return magnitude;
	}
    public void AddCurrencyDefault(string currencyTag, int amount)
    {   // For initial character loadout, some amount of currency in some category.
        // A later CurrencyDefault for the same tag replaces the earlier amount rather than adding
        // to it.
        DefaultCurrencies[currencyTag] = amount;
    }
    /// <summary>
    /// Builds a fresh CurrencyModel from the figure's currency defaults, so ContentModel.Singleton
    /// must already be loaded.
    /// </summary>
    public CurrencyModel DefaultCurrencyModel()
    {
        CurrencyModel ret = new CurrencyModel(true);
        foreach (KeyValuePair<string, int> k in DefaultCurrencies)
        {
            CurrencyMetadata meta = ContentModel.Singleton.getCurrencyByTag(k.Key);
            // Tags with no loaded metadata are skipped with no warning, so a misspelt CurrencyTag
            // just leaves that currency out.
            if (meta != null)
            {
                ret.grantCurrency(k.Key, k.Value);
                // Each grouped currency is made the equipped item of its group; if two defaults
                // share a group, whichever the dictionary enumerates last ends up equipped.
                if (meta.currencyGroup != null && meta.currencyGroup.Length > 0)
                    ret.equipList[meta.currencyGroup] = k.Key; // Equip it.
            }
        }
        ret.verifyState(); // At this point we know the mandatory currencies are equipped,
        // so just verify to equip the defaults in anything that still isn't equipped.
        return ret;
    }
    /// <summary>
    /// Result always starts with "defense" and "chi", then adds each distinct non-empty skillDomain
    /// in ValidActions order. Actions whose domains are "kick", "", "kick", "punch" give defense,
    /// chi, kick, punch, and an action whose domain is "chi" adds nothing new.
    /// </summary>
    public List<string> GetAllSkillDomains()
    {   // Just the skill stuff for the decide loop.
        // First get all skill names.
        List<string> ret = new List<string>();
        ret.Add("defense");
        ret.Add("chi");
        foreach (FightAction action in ValidActions)
        {
            if (action.skillDomain.Length == 0)
                continue;
            if (ret.Contains(action.skillDomain))
                continue;
            ret.Add(action.skillDomain);
        }
        return ret;
    }
    /// <summary>
    /// The default is recorded and the current level set to it, so a figure's own default replaces
    /// the level it inherited from "common".
    /// </summary>
    public void SetDefaultSkillLevel(string skill, int figure)
    {
        DefaultLevels[skill] = figure;
		SkillLevels[skill] = figure;
    }
    public void ResetSkillLevels()
    {   // Unequip everything, and reset level to 0 for each skill in list.
        // Keys are copied first because assigning through the indexer while enumerating
        // SkillLevels.Keys would invalidate the enumerator and throw.
        List<string> keys = new List<string>();
        keys.AddRange(SkillLevels.Keys);
        foreach (string k in keys)
            SkillLevels[k] = DefaultLevels.ContainsKey(k)? DefaultLevels[k] : 0;
    }
	public int GetSkillLevel(string skill)
	{
        // Skills the figure never defined read as level 0 rather than throwing.
        return SkillLevels.ContainsKey(skill)? SkillLevels[skill] : 0;
	}
}

/// <summary>
/// Rather than a literal sequence, a tap special puts a generated code into its action's
/// gestureSequences, and targets names where the taps apply.
/// </summary>
public class TapSpecial
{   // Composite gesture that counts a tap as a special.
    public string tag;
    /// <summary>
    /// Unity's integer Random.Range excludes its maximum, so each instance gets "TS" followed by a
    /// nine-digit number drawn when the object is constructed.
    /// </summary>
    public readonly string gestureCode = "TS" + UnityEngine.Random.Range(100000000, 999999999);
    /// <summary>
    /// Defaults used when the XML's HardDuration (short) or EasyDuration (long) attribute is absent
    /// or not a number.
    /// </summary>
    public float shortDuration = 0.2f;
    public float longDuration = 0.33f;
    public FightAction action;
    public List<string> targets = new List<string>(); // Where affected.

    public float duration {
        get {
            // Needs LocalFightConfiguration.singleton to exist when read; out-of-range difficulty
            // is clamped into 0 to 1.
            float difficulty = Mathf.Clamp(LocalFightConfiguration.singleton.adjustedDifficulty, 0, 1); // 0 is easiest, 1 is hardest.
            // Interpolates from the easy (long) toward the hard (short) window: with 0.33 and 0.2
            // at difficulty 0.5 the window is 0.265 seconds, and difficulty 1.5 clamps to 1,
            // giving 0.2.
            return Mathf.Lerp(longDuration, shortDuration, difficulty);
        }
    }
}

/// <summary>
/// Holds everything parsed from the content XML; lookups by tag are linear scans that return the
/// first match in file order.
/// </summary>
public class ContentModel {
    // All active actions.
    public List<FightAction> actions = new List<FightAction>();
    /// <summary>
    /// Tuning values from Figure elements, split by their type attribute; a repeated key keeps the
    /// last value read.
    /// </summary>
    public Dictionary<string, float> floatFigures = new Dictionary<string, float>();
    public Dictionary<string, int> intFigures = new Dictionary<string, int>();
    public Dictionary<string, string> stringFigures = new Dictionary<string, string>();
    public List<ActionFigure> ActionFigures = new List<ActionFigure>();
    /// <summary>
    /// Not parsed; ContentModelLoader assigns its inspector list here by reference.
    /// </summary>
    public List<string> allStages;
    public List<CurrencyMetadata> currencies = new List<CurrencyMetadata>();
    /// <summary>
    /// Keyed by CurrencyGroup tag; a group redefined later in the file overwrites its name and
    /// mandatory flag.
    /// </summary>
    public Dictionary<string, string> currencyGroupNames = new Dictionary<string, string>();
    public Dictionary<string, bool> currencyGroupIsMandatory = new Dictionary<string, bool>();
    /// <summary>
    /// Each inner list is one ActionChain element's ChainedAction references in file order.
    /// </summary>
    public List<List<FightAction>> actionChains = new List<List<FightAction>>();
    public List<TapSpecial> tapSpecials = new List<TapSpecial>();
    /// <summary>
    /// Set once by ContentModelLoader.LoadContentModel; code such as
    /// ActionFigure.DefaultCurrencyModel and mustEquipCurrency reads through it.
    /// </summary>
    public static ContentModel Singleton;
    /// <summary>
    /// Starts as "CM" and every ContentModel element's version attribute is appended, so version
    /// "7" yields "CM7" and a second load appends again.
    /// </summary>
    string _version = "CM"; // Not a public setting; use private functions to access.
    
    // Used by the engine for looking up animations by name.
    // I was hoping not to add public fields here to avoid accidentally performing actions with empty
    // consequences, but this is completely unavoidable for animations.
    public List<AnimationClip> allAnimations = new List<AnimationClip>();

    // Similarly, the free-floating actions need to be managed by ContentModelLoader because they can't
    // be prefabs because the source prefabs would also be flung into the scene at arbitrary times (or not).
    public List<GameObject> projectilePrefabs = new List<GameObject>();
    
    public string compatibilityString {
        get { return _version; }
    }
    /// <summary>
    /// Empties only floatFigures and actions; figures, currencies, chains and tap specials keep
    /// their entries and go on referring to the removed actions.
    /// </summary>
    public void Clear()
	{	
		floatFigures.Clear();
		actions.Clear();
	}
    public CurrencyMetadata getCurrencyByTag(string tag)
    {
        // Calls Equals on the argument, so a null tag must not be passed while any currency is
        // loaded.
        foreach (CurrencyMetadata mtd in currencies)
        {
            if (tag.Equals(mtd.tag))
                return mtd;
        }
        return null;
    }
    public bool mustEquipCurrency(string currencyTag)
    {   
        CurrencyMetadata meta = ContentModel.Singleton.getCurrencyByTag(currencyTag);
        // True only for a known, equippable currency whose group is declared mandatory. Because
        // equippable is false whenever the group is null, the short-circuit keeps a null key from
        // reaching ContainsKey, which would throw. It looks through Singleton rather than this
        // instance.
        return meta != null && meta.equippable && (currencyGroupIsMandatory.ContainsKey(meta.currencyGroup) && currencyGroupIsMandatory[meta.currencyGroup]);
    }
	public ActionFigure getActionFigureByTag(string tag)
	{	
		// Explicit null guard, since the loop calls Equals on the tag.
		if (tag == null) return null;
		
		foreach (ActionFigure actor in ActionFigures)
			if (tag.Equals(actor.Tag))
				return actor;
			
		return null;
	}
	public FightAction getActionByTag(string tag)
	{
		// Parsed actions always have a non-null tag, empty when absent, so a null argument just
		// finds nothing and an empty one matches the first untagged action.
		foreach (FightAction action in actions)
			if (action.tag.Equals(tag))
				return action;
		
		return null;
	}
    public TapSpecial getTapSpecialByTag(string tag)
    {
        foreach (TapSpecial gesture in tapSpecials)
            if (gesture.tag.Equals(tag))
                return gesture;

        return null;
    }
    /// <summary>
    /// Appends to whatever the model already holds; it does not clear first, so loading twice
    /// duplicates actions, currencies and figures. Malformed numbers in float.Parse or int.Parse,
    /// an unknown Relational rule, or a missing required attribute throw out of the loop and leave
    /// the model partly filled.
    /// </summary>
    public void LoadContentModelFromXML(string file)
    {
        // ------------------------------------
        // Do setup work.
        ActionFigure defaultActionFigure = new ActionFigure(); // Needed for tool's inheritance type.
        // "Preclude" is the only rule name known; any other Rule value throws KeyNotFoundException
        // at the Relational branch.
        Dictionary<string, RelationalRule> ruleStringDictionary = new Dictionary<string, RelationalRule>();
        ruleStringDictionary["Preclude"] = RelationalRule.Preclude;

        // Maps an Effect's Command attribute to its type; an unknown command is caught below and
        // only marks the effect invalid.
        Dictionary<string, ActionEffectType> effectStringDictionary = new Dictionary<string, ActionEffectType>();
        effectStringDictionary["Block"] = ActionEffectType.Block;
        effectStringDictionary["Dodge"] = ActionEffectType.Dodge;
        effectStringDictionary["EndDodge"] = ActionEffectType.EndDodge;
        effectStringDictionary["Heal"] = ActionEffectType.Heal;
        effectStringDictionary["Hurt"] = ActionEffectType.Hurt;
        effectStringDictionary["Intercept"] = ActionEffectType.Intercept;
        effectStringDictionary["InduceAction"] = ActionEffectType.InduceAction;
        effectStringDictionary["StartAction"] = ActionEffectType.StartAction;
        effectStringDictionary["SpendCurrency"] = ActionEffectType.SpendCurrency;
        effectStringDictionary["SpendCurrencyOther"] = ActionEffectType.SpendCurrencyOther;
        effectStringDictionary["Throw"] = ActionEffectType.Throw;
        effectStringDictionary["InducePoison"] = ActionEffectType.InducePoison;
        effectStringDictionary["SkillBoost"] = ActionEffectType.SkillBoost;
        effectStringDictionary["GrantCurrency"] = ActionEffectType.GrantCurrency;
        effectStringDictionary["InduceReaction"] = ActionEffectType.InduceReaction;
        effectStringDictionary["TapSpecial"] = ActionEffectType.TapSpecial;

        // The resource is looked up by its Resources path without extension; a missing asset gives
        // null here and ends the load with nothing changed.
        TextAsset TxtXmlAsset = (TextAsset) Resources.Load(file);
        
        if (TxtXmlAsset == null)
        {
            Debug.Log("Not readable or found");
            return;
        }
        StringReader SReader = new StringReader(TxtXmlAsset.text);
        XmlTextReader TxtReader = new XmlTextReader(SReader);
        // With no resolver, DTDs and external entities in the text are not fetched from anywhere.
        TxtReader.XmlResolver = null;
        
        // Enter state A - not parsing anything else, waiting for content model.
        FightAction parseAction = null;        
        // Each parse variable holds the latest element of its kind and is never reset on end tags,
        // so children attach by document order, not nesting: an Effect written after an
        // ActionFigure still goes to the last Action read.
        ActionFigure parseFigure = null;
        List<FightAction> parseActionChain = null; // Chain we're currently adding to.
        TapSpecial parseSpecial = null;
        // ------------------------------------
        
        while (TxtReader.Read())
        {
            // Only start tags (including self-closing ones) carry the attributes read below; end
            // tags, text and comments are skipped.
            if (TxtReader.NodeType != XmlNodeType.Element)
                continue;
            
            // Using this unergonomic descriptive keyword approach because it doesn't seem to support
            // any sort of RTTI.
            if (TxtReader.Name == "Action")
            {
                parseAction = new FightAction();
                // Added before its attributes are read, so it is in the list for tag lookups by
                // any later element.
                actions.Add(parseAction);
                
                string performAtStart = TxtReader.GetAttribute("PerformAtStart");
                // Boolean attributes compare case-insensitively against "true"; any other value,
                // such as "yes", counts as false.
                parseAction.performAtStart = performAtStart != null && performAtStart.ToLower().Equals("true");
                parseAction.requiresItem = TxtReader.GetAttribute("RequiresItem");
                parseAction.precludedByItem = TxtReader.GetAttribute("PrecludedByItem");
                parseAction.customHitReaction = TxtReader.GetAttribute("HitReactionOverride");
				parseAction.customHitReactionBlock = TxtReader.GetAttribute("HitReactionBlockOverride");
				
                string sStart = TxtReader.GetAttribute("StartPriority");
                // TryParse writes 0 on a missing or non-integer value, so priorities default to 0.
                int.TryParse(sStart, out parseAction.startPriority);
                
                string sContinuousPriority = TxtReader.GetAttribute("ContinuousPriority");
                int.TryParse(sContinuousPriority, out parseAction.continuousPriority);
                
                string dualAction = TxtReader.GetAttribute("DualAction");
                parseAction.dualAction = dualAction == null ? false : dualAction.ToLower().Equals("true");
                    
                parseAction.displayName = TxtReader.GetAttribute("DisplayName");

                string sContact = TxtReader.GetAttribute("ContactTime");
                // A missing ContactTime means contact at 0, but a present non-number throws
                // FormatException and aborts the load.
                if (sContact == null)
                    parseAction.contactTime = 0.0f;
                else
                    parseAction.contactTime = float.Parse(sContact);


                string sSecondaryContact = TxtReader.GetAttribute("SecondaryContactTime");
                // Null, rather than 0, marks an action with no secondary contact.
                if (sSecondaryContact == null)
                    parseAction.secondaryContactTime = null;
                else
                    parseAction.secondaryContactTime = float.Parse(sSecondaryContact);

                string sSpeed = TxtReader.GetAttribute("Speed");
                // TryParse stores 0 on failure, so the scale is reset to 1 to avoid a stopped
                // action.
                if (!float.TryParse(sSpeed, out parseAction.speedScale))
                   parseAction.speedScale = 1.0f;
                    
                string sAdvancedStart = TxtReader.GetAttribute("AdvancedStart");
                if (!float.TryParse(sAdvancedStart, out parseAction.advancedStart))
                   parseAction.advancedStart = 0.0f;

                string sOnlyOnce = TxtReader.GetAttribute("OnlyOnce");
                parseAction.onlyOnce = sOnlyOnce == null? 
                                        false : sOnlyOnce.ToLower().Equals("true");

                string sUnrepeatable = TxtReader.GetAttribute("Unrepeatable");
                parseAction.unrepeatable = sUnrepeatable == null? 
                                        false : sUnrepeatable.ToLower().Equals("true");

                string sBlockInduce = TxtReader.GetAttribute("BlockInduce");
                // When the attribute is absent the field keeps its class default of false.
                if (sBlockInduce != null)
                    parseAction.blockInduce = sBlockInduce.ToLower().Equals("true");

                string isSubsequent = TxtReader.GetAttribute("IsSubsequent");
                if (isSubsequent != null)
                    parseAction.isSubsequent = isSubsequent.ToLower().Equals("true");

                string retainOnRelease = TxtReader.GetAttribute("RetainOnRelease");
                if (retainOnRelease != null)
                    parseAction.retainOnRelease = retainOnRelease.ToLower().Equals("true");

                // Subsequent actions always retain on release, even when RetainOnRelease says
                // "false".
                parseAction.retainOnRelease |= parseAction.isSubsequent;
                    
                string mayBeCutShort = TxtReader.GetAttribute("MayBeCutShort");
                if (mayBeCutShort != null)
                    parseAction.mayBeCutShort = mayBeCutShort.ToLower().Equals("true");

                string alwaysInterceptable = TxtReader.GetAttribute("AlwaysInterceptable");
                if (alwaysInterceptable != null)
                    parseAction.alwaysInterceptable = alwaysInterceptable.ToLower().Equals("true");

                string sCompletion = TxtReader.GetAttribute("Duration");
                if (sCompletion == null)
                    parseAction.completionTime = 0.0f;
                else if (sCompletion.Equals("infinity"))
                    parseAction.completionTime = Mathf.Infinity;
                else
                    parseAction.completionTime = float.Parse(TxtReader.GetAttribute("Duration"));
                    
                // The damn spreadsheet doesn't have a dodge column.
                string sDomain = TxtReader.GetAttribute("Domain");
                // Domain and SkillDomain are normalised to empty strings, which GetAllSkillDomains
                // relies on when it tests Length.
                parseAction.domain = sDomain == null? string.Empty : sDomain;
                string sSkillDomain = TxtReader.GetAttribute("SkillDomain");
                parseAction.skillDomain = sSkillDomain == null? string.Empty : sSkillDomain;

                // A missing DodgeDomain stores null, which makes the dodgeDomain property fall
                // back to domain.
                parseAction.dodgeDomain = TxtReader.GetAttribute("DodgeDomain");
                parseAction.animation = TxtReader.GetAttribute("Animation");

                string sVerify = TxtReader.GetAttribute("VerifyStatePostLaunch");
                // Absent means true; when present, only "true" keeps state verification on.
                parseAction.verifyStatePostLaunch = sVerify == null? true : sVerify.ToLower().Equals("true");

                string sTag = TxtReader.GetAttribute("Tag");
                parseAction.tag = sTag == null ? string.Empty : sTag;
            }
            else if (TxtReader.Name.Equals("TapSpecial"))
            {
                TapSpecial gesture = new TapSpecial();
                string tag = TxtReader.GetAttribute("Tag");
                string actionTag = TxtReader.GetAttribute("ActionTag");
                string easier = TxtReader.GetAttribute("EasyDuration");
                string harder = TxtReader.GetAttribute("HardDuration");

                // The named action must appear earlier in the file, because lookup searches only
                // actions parsed so far.
                FightAction action = getActionByTag(actionTag);
                if (action != null)
                {
                    gesture.tag = tag;
                    gesture.action = action;
                    // A missing or bad duration attribute keeps that duration's class default.
                    float duration;
                    if (float.TryParse(easier, out duration))
                        gesture.longDuration = duration;
                    if (float.TryParse(harder, out duration))
                        gesture.shortDuration = duration;
                    parseSpecial = gesture;
                    tapSpecials.Add(parseSpecial);
                    // Matching this code through the action's gesture list is how the special
                    // triggers its action.
                    action.gestureSequences.Add(gesture.gestureCode); // Special uppercase ts serial code.
                }
                else
                {
                    Debug.LogWarning("Tap special on line " + TxtReader.LineNumber + " refers to an invalid action!");
                    // Cleared so that Tapper elements after a rejected special are dropped instead
                    // of attaching to the previous one.
                    parseSpecial = null;
                }
            }
            else if (TxtReader.Name.Equals("Tapper") && parseSpecial != null)
            {
                // "Tapper" is simply a target of a TapSpecial's action; all special needs is the string tag.
                string tapper = TxtReader.GetAttribute("Where");
                // Where values are appended in order; duplicates are kept.
                if (tapper != null)
                    parseSpecial.targets.Add(tapper);
                else
                    Debug.LogWarning("Tapper on line " + TxtReader.LineNumber + " has no Where attribute!");
            }
            else if (TxtReader.Name.Equals("ContentModel"))
            {
                string version = TxtReader.GetAttribute("version");
                if (version == null)
                    Debug.LogError("Content model '" + file + "' has no version string; may cause multiplayer problems!");
                else
                    _version += version;
            }
            else if (TxtReader.Name.Equals("Currency"))
            {
                CurrencyMetadata cm = new CurrencyMetadata();  
                cm.displayName = TxtReader.GetAttribute("displayName");
                // Attributes overwrite the class defaults even when absent, so a currency with no
                // group attribute ends up with a null group.
                cm.currencyGroup = TxtReader.GetAttribute("group");
                cm.tag = TxtReader.GetAttribute("tag");
                cm.description = TxtReader.GetAttribute("description");
                string alwaysHave = TxtReader.GetAttribute("alwaysHave");
                cm.alwaysHave = alwaysHave != null && alwaysHave.ToLower().Equals("true");
                string unshoppable = TxtReader.GetAttribute("unshoppable");
                cm.unshoppable = unshoppable != null && unshoppable.ToLower().Equals("true");
                string transient = TxtReader.GetAttribute("transient");
                cm.transient = transient != null && transient.ToLower().Equals("true");
                string onlyOne = TxtReader.GetAttribute("onlyOne");
                cm.onlyOne = onlyOne != null && onlyOne.ToLower().Equals("true");
                string sCost = TxtReader.GetAttribute("cost");
                // On a missing or malformed cost TryParse leaves cost at 0, and bCost records
                // whether it parsed.
                bool bCost = int.TryParse(sCost, out cm.cost);
                cm.theatric = TxtReader.GetAttribute("theatric");
                string sFreebies = TxtReader.GetAttribute("freebies");
                if (sFreebies != null)
                    int.TryParse(sFreebies, out cm.freebies);
                // A currency needs a parseable cost or the unshoppable flag, plus a displayName:
                // unshoppable="true" with no cost is kept with cost 0, while a shoppable one
                // without cost is rejected.
                bool valid = bCost || cm.unshoppable;
                valid &= cm.displayName != null;
				// Being equippable means only that the currency belongs to a group.
				cm.equippable = cm.currencyGroup != null;
                
                if (valid)
                    currencies.Add(cm);
                else
                    Debug.LogWarning("Invalid currency metadata on line " + TxtReader.LineNumber);
            }
            else if (TxtReader.Name.Equals("CurrencyGroup"))
            {
                string tag = TxtReader.GetAttribute("tag");
                string displayName = TxtReader.GetAttribute("displayName");
                string mustEquip = TxtReader.GetAttribute("mustEquip");
                // Absent mustEquip means the group is optional.
                bool mandatory = mustEquip == null ? false : mustEquip.ToLower().Equals("true");
                bool valid = tag != null && displayName != null;
                if (valid)
                {
                    currencyGroupNames[tag] = displayName;
                    currencyGroupIsMandatory[tag] = mandatory;
                }
                else
                    Debug.Log("Invalid currency metadata on line " + TxtReader.LineNumber);
            }
            else if (TxtReader.Name.Equals("Relational") && parseAction != null)
            {
                string rule = TxtReader.GetAttribute("Rule");
                string what = TxtReader.GetAttribute("What");
                // One rule per target tag; a later Relational naming the same What replaces the
                // earlier rule.
                parseAction.RelationalRules[what] = ruleStringDictionary[rule];
            }
            else if (TxtReader.Name.Equals("Gesture") && parseAction != null)
            {
                string sequence = TxtReader.GetAttribute("Sequence");
                // Sequences are stored as written, including null when the attribute is absent.
                parseAction.gestureSequences.Add(sequence);
            }
            else if (TxtReader.Name.Equals("Effect") && parseAction != null)
            {
                // Currently non-parameterized results are assumed to be '1'
                ActionEffect retVal = new ActionEffect();
                string sChance = TxtReader.GetAttribute("Chance");
                string sValue = TxtReader.GetAttribute("Value");
                string sCommand = TxtReader.GetAttribute("Command");
                string sChiFactor = TxtReader.GetAttribute("ChiFactor");
                string sWhen = TxtReader.GetAttribute("When");
                string sParam = TxtReader.GetAttribute("StringParameter");
                retVal.StringParameter = sParam == null ? string.Empty : sParam;
                // Chance defaults to 1 and Value and ChiFactor to 0 when absent; present but
                // non-numeric values throw.
                retVal.Chance = sChance != null ? float.Parse(sChance) : 1f;
                retVal.Value = sValue != null ? float.Parse(sValue) : 0f;
                retVal.ChiFactor = sChiFactor != null ? float.Parse(sChiFactor) : 0f;
                string onlyIfIs = TxtReader.GetAttribute("OnlyIfIs");
                if (onlyIfIs != null)
                {
                    // OnlyIfIs="antagonist" leaves only the antagonist able to perform it,
                    // "protagonist" only the protagonist, and any other value leaves both able.
                    retVal.protagonistMayPerform = !onlyIfIs.ToLower().Equals("antagonist");
                    retVal.antagonistMayPerform = !onlyIfIs.ToLower().Equals("protagonist");
                }
                else 
                {
                    retVal.protagonistMayPerform = true;
                    retVal.antagonistMayPerform = true;
                }
                    

                bool fullyValid = true;
                try
                {
                    retVal.Type = effectStringDictionary[sCommand];
                }
                catch (KeyNotFoundException)
                {
                    // An unknown or missing Command leaves Type at its default and only marks the
                    // effect invalid.
                    fullyValid = false;
                }
                    
                fullyValid &= retVal.Chance > 0f; // Is default 100% when parsing, not set by these attribs anyway.
                // Hurt and Block effects need a positive Value and StartAction needs a
                // StringParameter: a Hurt with no Value parses Value as 0 and is rejected.
                fullyValid &= retVal.Value > 0f || retVal.Type != ActionEffectType.Hurt;
                fullyValid &= retVal.Value > 0f || retVal.Type != ActionEffectType.Block;
                fullyValid &= retVal.StringParameter.Length > 0 || retVal.Type != ActionEffectType.StartAction;
                 
                if (fullyValid)
                {   // Was missing at least one needed attribute if false.
                    // A fully valid effect must carry a When attribute, because Equals is called
                    // on it; an unrecognised When value drops the effect with the warning below.
                    if (sWhen.Equals("OnFulfill"))
                        parseAction.OnFulfill.Add(retVal);
                    else if (sWhen.Equals("OnSecondaryFulfill"))
                        parseAction.OnSecondaryFulfill.Add(retVal);
                    else if (sWhen.Equals("OnComplete"))
                        parseAction.OnComplete.Add(retVal);
                    else if (sWhen.Equals("OnIntercept"))
                        parseAction.OnIntercept.Add(retVal);
                    else if (sWhen.Equals("OnStart"))
                        parseAction.OnStart.Add(retVal);
                    else if (sWhen.Equals("OnBlocked"))
                        parseAction.OnBlocked.Add(retVal);
                    else
                        fullyValid = false;
                }
         
                if (!fullyValid)
                    Debug.LogWarning("Action effect not added in action " + parseAction.displayName);
                        
            }
            else if (TxtReader.Name.Equals("Figure"))
            {
                string key = TxtReader.GetAttribute("key");
                string val = TxtReader.GetAttribute("value");
                string type = TxtReader.GetAttribute("type");
                

                // The type attribute is required and an unknown type stores nothing; real and int
                // values that fail to parse throw.
                if (type.Equals("real"))
                {
                    float fval = float.Parse(val);
                    floatFigures[key] = fval;
                }
                else if (type.Equals("int"))
                {
                    int ival = int.Parse(val);
                    intFigures[key] = ival;
                }
                else if (type.Equals("string"))
                {
                    stringFigures[key] = val;
                }
            }
            else if (TxtReader.Name.Equals("ActionFigure"))
            {
                string sDisplayName = TxtReader.GetAttribute("DisplayName");
                string face = TxtReader.GetAttribute("Face");
                string prefab = TxtReader.GetAttribute("Prefab");

                string tag = TxtReader.GetAttribute("Tag");
                string inheritString = TxtReader.GetAttribute("InheritFromCommon");
                // Figures inherit from "common" unless InheritFromCommon is present and not
                // "true".
                bool inherit = inheritString == null? true : inheritString.ToLower().Equals("true");
                // Tag is required here, since Equals is called on it.
                bool isDefaultFigure = tag.Equals("common");
                // Clones whatever template exists now, so a figure before the "common" element
                // gets an empty start.
                parseFigure = inherit? defaultActionFigure.Clone() : new ActionFigure();
                
                parseFigure.PrefabTag = prefab;
                parseFigure.Tag = tag;
                // DisplayName falls back to the class default "Action Figure", because Clone does
                // not copy the name.
                parseFigure.DisplayName = sDisplayName == null? parseFigure.DisplayName : sDisplayName;
				parseFigure.Face = face;
                
                // The "common" figure becomes the template for later figures and is never placed
                // in ActionFigures; a second "common" replaces the first.
                if (isDefaultFigure)
                    defaultActionFigure = parseFigure;
                else
                    ActionFigures.Add(parseFigure);
            }
            else if (parseFigure != null && TxtReader.Name.Equals("AutoBlock"))
            {
                string domain = TxtReader.GetAttribute("Domain");
                string sFrequency = TxtReader.GetAttribute("Frequency");
                string sContingency = TxtReader.GetAttribute("Contingency");
                string actionTag = TxtReader.GetAttribute("Action");
                string counterTag = TxtReader.GetAttribute("CounterAction");
                string machineOnly = TxtReader.GetAttribute("MachineOnly");
                
                FightAction action = getActionByTag(actionTag);
                float freq = 0f;
                float cont = 0f;
                // A blocker needs a previously parsed action, a Domain and a numeric Frequency;
                // failing any of these drops it silently.
                bool validBlock = action != null && domain != null
                    && float.TryParse(sFrequency, out freq);
                if (!float.TryParse(sContingency, out cont))
                    cont = 1f - freq;
                
                if (validBlock)
                {
                    Blocker block = new Blocker();
                    block.MachineOnly = machineOnly != null? machineOnly.ToLower().Equals("true") : false;
                    block.Action = action;
                    // A missing or unknown CounterAction leaves the blocker without a counter
                    // (null) rather than rejecting it.
                    block.CounterAction = getActionByTag(counterTag);
                    block.ContingentFrequency = cont;
                    block.BaseFrequency = freq;
                    block.Domain = domain;
                    parseFigure.Blockers.Add(block);
                }
            }
            else if (parseFigure != null && TxtReader.Name.Equals("ActionSpeed"))
            {
                string sTag = TxtReader.GetAttribute("Tag");
                FightAction action = getActionByTag(sTag);
                
                string sSpeed = TxtReader.GetAttribute("Speed");
                float fSpeed;
                // An unreadable speed logs a warning and falls back to normal speed 1.0, but an
                // unknown action tag still drops the element.
                if (!float.TryParse(sSpeed, out fSpeed))
                {
                    Debug.LogWarning("Invalid actions speed specified on line " + TxtReader.LineNumber.ToString());
                    fSpeed = 1.0f;
                }
                bool valid = action != null;
                if (valid)
                {
                    parseFigure.ActionSpeed[action] = fSpeed;
                    // Listing a speed also makes the action usable by the figure, so a separate
                    // ValidAction element is not needed.
                    parseFigure.ValidActions.Add(action);
                    
                    // Default speed in dictionary is 1.0f
                    if (!parseFigure.ActionSpeed.ContainsKey(action))
                        parseFigure.ActionSpeed[action] = 1.0f;
                }
            }
            else if (parseFigure != null && TxtReader.Name.Equals("ValidAction"))
            {
                string sTag = TxtReader.GetAttribute("Tag");
                FightAction action = getActionByTag(sTag);
                bool valid = action != null;
                // Unknown tags are dropped without a warning.
                if (valid)
                    parseFigure.ValidActions.Add(action);
            }
            else if (parseFigure != null && TxtReader.Name.Equals("CurrencyDefault"))
            {
                string currency = TxtReader.GetAttribute("CurrencyTag");
                string value = TxtReader.GetAttribute("Figure");
                int amount = 0;
                // The currency tag is not checked against loaded currencies here;
                // DefaultCurrencyModel skips unknown tags later.
                bool validInitCurrency = currency != null && currency.Length > 0
					&& int.TryParse(value, out amount);
                
                if (validInitCurrency)
                    parseFigure.AddCurrencyDefault(currency, amount);                  
            }
            else if (parseFigure != null && TxtReader.Name.Equals("SkillDefault"))
            {
                string skill = TxtReader.GetAttribute("SkillDomain");
                string value = TxtReader.GetAttribute("Figure");
                int amount = 0;
                bool validSkillDefinition = true;
                validSkillDefinition &= skill != null;
                validSkillDefinition &= value != null;
                validSkillDefinition &= skill != null && skill.Length > 0;
                validSkillDefinition &= int.TryParse(value, out amount);
                
                // Sets both the default and the current level, so ResetSkillLevels returns to this
                // value.
                if (validSkillDefinition)
                    parseFigure.SetDefaultSkillLevel(skill, amount);                  
            }
            else if (TxtReader.Name.Equals("ActionChain"))
            {
                // Added before it is filled, so each later ChainedAction grows the list already in
                // actionChains.
                parseActionChain = new List<FightAction>();
                actionChains.Add(parseActionChain);
            }
            else if (parseActionChain != null && TxtReader.Name.Equals("ChainedAction"))
            {
                string sTag = TxtReader.GetAttribute("Tag");
                
                FightAction action = getActionByTag(sTag);
                // Unknown tags are left out, so the chain is shorter than written rather than
                // holding a null.
                if (action == null)
                    Debug.LogWarning("Missing action referred to on line " + TxtReader.LineNumber.ToString());
                else
                    parseActionChain.Add(action);
            }
        }
        TxtReader.Close();
        SReader.Close();
        
        // Frees assets no longer referenced, including the XML text asset just read.
        Resources.UnloadUnusedAssets(); // Unload old content model contents that are no longer used.
        // Enter final state, content model is loaded and will stay loaded for at least the entire game session.
    }
}

/// <summary>
/// Scene component that builds ContentModel.Singleton from its inspector lists on Start.
/// </summary>
public class ContentModelLoader : MonoBehaviour {

	public List<Animation> AllAnimations;
    public List<string> AllStages;
    public List<GameObject> projectilePrefabs = new List<GameObject>();
	
	// Use this for initialization
	public void Start ()
    {
		LoadContentModel();        
	}
    /// <summary>
    /// Only the first call builds the model; later loaders keep the existing singleton and their
    /// own lists are ignored.
    /// </summary>
    public void LoadContentModel()
    {
        if (ContentModel.Singleton == null)
        {
            ContentModel.Singleton = new ContentModel();
            // Lists are shared by reference, so editing the loader's lists also edits the model's.
            ContentModel.Singleton.projectilePrefabs = projectilePrefabs;
            ContentModel.Singleton.allStages = AllStages;
            ContentModel.Singleton.LoadContentModelFromXML("ContentModel");
            // Each Animation component enumerates its AnimationStates and every clip is appended;
            // a clip used by two components is added twice.
            foreach (Animation animScript in AllAnimations)
            {
                foreach (AnimationState anim in animScript)
                {
                    ContentModel.Singleton.allAnimations.Add(anim.clip);
                }
            }
        }        
    }
}

/// <summary>
/// Description of one currency item; the parser overwrites these defaults with attribute values,
/// including null when an attribute is absent.
/// </summary>
public class CurrencyMetadata
{
    public string displayName = "Item";
    public string currencyGroup = "items";
    public string tag;
    public string description = "Some item that does something";
    public string theatric;
    public bool equippable;
    public bool alwaysHave;
    public bool onlyOne;
    public bool unshoppable;
    public bool transient;
    public int cost = 10;
    public int freebies;

    public string ToString()
    {
        // Gives a label such as "Sword (10 points)".
        return displayName + " (" + cost + " points)";
    }
}

/// <summary>
/// One fight move as read from an Action element and its children, with its effect lists grouped by
/// when they fire.
/// </summary>
public class FightAction
{
    // Miscellaneous parameters.
    public string customHitReaction;
    public string customHitReactionBlock;
    public bool onlyOnce;
    public bool unrepeatable;
    public bool performAtStart;
    public bool blockInduce;
    public bool isSubsequent;
    public bool retainOnRelease;
    public bool mayBeCutShort;
    public bool alwaysInterceptable; // Mostly for continuous actions with no obvious defense.
    public float advancedStart;
    public float contactTime;
    public float completionTime;
    /// <summary>
    /// Null means the action has no secondary contact; OnSecondaryFulfill effects relate to that
    /// second moment.
    /// </summary>
    public float? secondaryContactTime;
    public bool dualAction;
    public string requiresItem;
    public string precludedByItem;
    public int startPriority = 0;
    public int continuousPriority = 0;
    private string _dodgeDomain;
    
    public string displayName = "Action";
    public string animation = "standing";
    public string domain = string.Empty;
    public string skillDomain = string.Empty;
    public bool verifyStatePostLaunch = true;

    public float speedScale = 1.0f; // physical speed, speed of decay; should never be negative
    /// <summary>
    /// Holds sequences from Gesture elements plus the generated codes of any tap specials bound to
    /// this action.
    /// </summary>
    public List<string> gestureSequences = new List<string>();

    public List<ActionEffect> OnStart = new List<ActionEffect>();
    public List<ActionEffect> OnFulfill = new List<ActionEffect>();
    public List<ActionEffect> OnSecondaryFulfill = new List<ActionEffect>();
    public List<ActionEffect> OnComplete = new List<ActionEffect>();
    public List<ActionEffect> OnIntercept = new List<ActionEffect>();
    public List<ActionEffect> OnBlocked = new List<ActionEffect>();

    public string dodgeDomain {
        // Dodge domain is usually identical to domain, but might differ.
        // If not set explicitly, dodge domain is set to be the domain.
        get { return _dodgeDomain == null ? domain : _dodgeDomain; }
        // Assigning null restores the fallback to domain.
        set { _dodgeDomain = value; }
    }
    /// <summary>
    /// Target tag to rule, from Relational elements.
    /// </summary>
    public Dictionary<string, RelationalRule> RelationalRules = new Dictionary<string, RelationalRule>();
    
    // This is what's read in from the ContentModel file. Other actions that are directly acting are the
    // ones that are used.
    public string tag = string.Empty;
    
    /// <summary>
    /// Counts as an attack when any OnFulfill effect is Hurt; Hurt effects in other lists such as
    /// OnStart do not count.
    /// </summary>
    public bool IsAttack()
    {
        bool isAttack = false;
        foreach (ActionEffect effect in this.OnFulfill)
            isAttack |= effect.Type == ActionEffectType.Hurt;
        
        return isAttack;
    }
    /// <summary>
    /// Same test as IsAttack but for Block effects in OnFulfill.
    /// </summary>
    public bool IsBlock()
    {
        bool isBlock = false;
        foreach (ActionEffect effect in this.OnFulfill)
            isBlock |= effect.Type == ActionEffectType.Block;
        
        return isBlock;
    }

    public override string ToString()
    {
        return displayName;
    }
    private static float CompareSequences(string actionSequence, string givenSequence)
    {   // Returns the degree to which the given sequence matches the action sequence,
        // from 0 to 1. Wildcards in the action sequence match anything with a 50% penalty.
        // All unmatched (uncovered) sequence elements are subtracted by 50%.
        if (actionSequence.Length < 1)
            return 0f;
        // Either sequence being empty scores 0, checked before the exact-match shortcut.
        if (givenSequence.Length < 1)
            return 0f;

        if (actionSequence.Equals(givenSequence))
            return 1f;

        // Each matched letter earns one share of the action's length and each miss loses half a
        // share. Matching "ABC" against "AXBC", a share is 1/3: A hits (1/3), X misses (1/6), B
        // hits (1/2), C hits (5/6).
        int maxLen = actionSequence.Length;
        float perfectScore = 1f / maxLen;
        float missPointsPerLetter = (perfectScore * -0.5f);
        float outcome = 0;

        int actionIndex = 0; // Index to start at.
        // A miss does not advance through the action sequence, so the next given letter is tried
        // against the same position.
        for (int i = 0; i < givenSequence.Length; i++)
        {
            char entry = givenSequence[i];
            
            bool matched = false;
            // Letters past the end of the action sequence are misses, so "ABCD" against "ABC"
            // scores 1 - 1/6, about 0.83.
            if (actionIndex < maxLen)
            {
                char match = actionSequence[actionIndex];
                matched = entry == match || match == '_';
            }
            
            if (matched)
            {
                outcome += perfectScore;
                actionIndex++;
            }
            else
            {
                outcome += missPointsPerLetter;
            }
        }
        
        // Misses are not floored, so the sum can drop below zero: "A" against "BB" gives -1.
        return outcome;
    }
}
