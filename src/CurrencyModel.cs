/*
 * Keeps a fighter's item counts by tag and the item equipped in each currency group, and saves
 * both as "key=value" text files in the persistent data folder. syncFromDisk loads counts and
 * equip choices; if the counts file can't be read it grants each currency's freebies instead. When
 * both reads succeed, or the model is transient, verifyState then applies the content rules: it
 * drops transient items, keeps alwaysHave items at 1 or more, and re-equips mandatory groups with
 * an owned item. Reads pass through an optional mask taken from the equipped tags, and every grant
 * or spend goes through alterCurrency, which sets the changed flag that the sync methods clear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class CurrencyModel{
	/// <summary>
	/// Item tag to count. Counts are not clamped here: setCurrency can store any value, and
	/// syncToDisk skips entries at zero or below.
	/// </summary>
	public readonly Dictionary<string, int> model = new Dictionary<string, int> ();
	/// <summary>
	/// Currency group name to the tag equipped in that group. It is always saved to the same
	/// equip.dat, whatever file name the sync methods are given.
	/// </summary>
	public readonly Dictionary<string, string> equipList = new Dictionary<string, string>();
	/// <summary>
	/// Starts true so a new model counts as changed. alterCurrency and setCurrency set it, and both
	/// sync methods clear it when not transient.
	/// </summary>
	private bool _changed = true;
	public bool changed { 
		get {
			return _changed;
		}
	}
	public static readonly string StandardFile = "itemCurrencies";
	/// <summary>
	/// When true, both sync methods skip all file access; syncFromDisk still runs verifyState.
	/// </summary>
	public bool transient = false;
	public readonly bool maskIsPredefined;
	/// <summary>
	/// Null means no masking. Otherwise it holds the equipList values copied when equipMasked was
	/// last set true, and later equip changes don't update it.
	/// </summary>
	private List<string> mask = null;
	/// <summary>
	/// Write-only switch: true snapshots the currently equipped tags into the mask, false turns
	/// masking off.
	/// </summary>
	public bool equipMasked {
		set{
			if(value){
				mask = new List<string>();
				mask.AddRange(equipList.Values);
			}else{
				mask = null;
			}
		}
	}

	public CurrencyModel() {
		maskIsPredefined = false;
		verifyState();
	}

	public CurrencyModel(bool _maskIsPredefined) {
		maskIsPredefined = _maskIsPredefined;
		verifyState();
	}
	
	/// <summary>
	/// The constructor runs verifyState on the empty copy first, so entries it adds stay unless the
	/// source has the same key. The mask is rebuilt from the copied equipList, not copied.
	/// </summary>
	public CurrencyModel clone(){
		CurrencyModel model = new CurrencyModel(maskIsPredefined);
		model.transient = transient;
		foreach(KeyValuePair<string, int> kvp in this.model){
			model.model[kvp.Key] = kvp.Value;
		}
		foreach(KeyValuePair<string, string> kvp in equipList){
			model.equipList[kvp.Key] = kvp.Value;
		}
		model.equipMasked = this.mask != null;
		return model;
	}

	private string fileEquipList(){
		return Application.persistentDataPath + Path.DirectorySeparatorChar + "equip.dat";
	}
	
	private string file(string name){
		return Application.persistentDataPath + Path.DirectorySeparatorChar + name + ".dat";
	}
	
	/// <summary>
	/// Lines without exactly one '=' or with a non-integer count are skipped, and a repeated tag
	/// keeps its last value.
	/// </summary>
	public void syncFromDisk(string _sourceFile){
		if(!transient){
			_changed = false;
			// Only counts are cleared; equip entries already in memory stay unless equip.dat has
			// the same group.
			model.Clear();
			string sourceFile = file(_sourceFile);
			try {
				FileStream fs = new FileStream(sourceFile, FileMode.Open);
				using (StreamReader reader = new StreamReader(fs)) {
					while( reader.Peek() >= 0 )
					{
						string line = reader.ReadLine();
						string[] kv = line.Split("=".ToCharArray());
						int count;
						if(kv.Length == 2 && int.TryParse(kv[1], out count)){
							model[kv[0]] = count;
						}
					}
				}
				fs.Close();
			}
			catch (Exception e) {
				foreach(CurrencyMetadata cm in ContentModel.Singleton.currencies){
					grantCurrency(cm.tag, cm.freebies);
				}
				return;
			}
			try{
				FileStream fs = new FileStream(fileEquipList(), FileMode.Open);
				using (StreamReader reader = new StreamReader(fs)) {
					while( reader.Peek() >= 0 )
					{
						string line = reader.ReadLine();
						string[] kv = line.Split("=".ToCharArray());
						if(kv.Length == 2){
							equipList[kv[0]] = kv[1];
						}
					}
				}
				fs.Close();
			} catch (Exception e) {
				return;
			}
		}
		verifyState ();
	}

	/// <summary>
	/// Replaces both files. Only positive counts are written, so a tag at 0 reads back as absent.
	/// Errors opening either file reach the caller.
	/// </summary>
	public void syncToDisk(string _destFile){
		if(!transient){
			_changed = false;
			string destFile = file(_destFile);
			FileStream myfs = new FileStream(destFile, FileMode.Create);
			using(StreamWriter sw = new StreamWriter(myfs)){
				foreach(KeyValuePair<string, int> kvp in model){
					if(kvp.Value > 0)
					sw.WriteLine(kvp.Key + "=" + kvp.Value.ToString());
				}
			}
			myfs.Close ();
			myfs = new FileStream(fileEquipList(), FileMode.Create);
			StreamWriter equipWriter = new StreamWriter(myfs);
			try{
				foreach(KeyValuePair<string, string> kvp in equipList){
					equipWriter.WriteLine(kvp.Key + "=" + kvp.Value.ToString());
				}
			}finally{
				if(equipWriter != null) equipWriter.Dispose();
			}
			myfs.Close ();
		}
	}

	/// <summary>
	/// Raises each stored count up to the default's count: a default of 3 over a stored 1 grants 2,
	/// and over a stored 5 changes nothing. Unknown tags are not granted and log a warning when
	/// positive. For equippable items, the default becomes the group's equip when the group has
	/// none, or when compareTags ranks it above the current one.
	/// </summary>
	public void mergeWithDefault(CurrencyModel other){
		foreach(KeyValuePair<string, int> kvp in other.model){
			// The stored count, also for an item the mask hides, so a default never raises it twice.
			int current = model.ContainsKey(kvp.Key) ? model[kvp.Key] : 0;
			CurrencyMetadata cm = ContentModel.Singleton.getCurrencyByTag(kvp.Key);
			if(kvp.Value > current && cm != null){
				grantCurrency(kvp.Key, kvp.Value - current);
			}

			if(kvp.Value > 0){
				if(cm == null){
					Debug.LogWarning("Default currency given referred to unknown currency '" + kvp.Key + "'");
				}else if(cm.equippable){
					bool equip = true;
					if(equipList.ContainsKey(cm.currencyGroup)){
						equip = compareTags(kvp.Key, equipList[cm.currencyGroup]);
					}
					if(equip){
						equipList[cm.currencyGroup] = kvp.Key;
					}
				}
			}
		}
	}

	/// <summary>
	/// Splits on every non-digit and joins the pieces, keeping the digits in order: "sword12b3"
	/// gives "123".
	/// </summary>
	private static string ExtractNumbers(string expr)
	{
		return string.Join(null,System.Text.RegularExpressions.Regex.Split(expr,"[^\\d]"));
	}
	
	/// <summary>
	/// Compares the numbers formed by each tag's digits. A tag with no digits, or with too many to
	/// fit an int, counts as 0 because TryParse fails. For "armor2" against "armor10", 2 &gt; 10 is
	/// false, so armor10 stays equipped.
	/// </summary>
	private bool compareTags(string a, string b){
		int ia = 0; int ib = 0;
		a = ExtractNumbers(a);
		b = ExtractNumbers(b);
		int.TryParse(a, out ia);
		int.TryParse(b, out ib);
		return ia > ib;
	}

	/// <summary>
	/// Does nothing but warn when the content model isn't loaded yet, so content rules may be
	/// missing from models built that early.
	/// </summary>
	public void verifyState(){
		ContentModel cm = ContentModel.Singleton;
		if(cm == null){
			Debug.LogWarning("Currency model created before the content model was loaded. If misbehavior occurs, check for race condition.");
			return;
		}
		//Set the counters for empty currencies to be 1.
		foreach(CurrencyMetadata cur in cm.currencies){
			if(cur.transient){
				if(model.ContainsKey(cur.tag)){
					model.Remove(cur.tag);
				}
			}
			// A missing count, or one below 1, becomes 1.
			if(cur.alwaysHave){
				if(!model.ContainsKey(cur.tag) || model[cur.tag] < 1){
					model[cur.tag] = 1;
				}
			}
		}
		//Are there currencies from mandatory groups not equipped in that group?
		foreach(string groupName in cm.currencyGroupNames.Keys){
			bool equip = false;
			if(ContentModel.Singleton.currencyGroupIsMandatory[groupName]){
				int pieces = 0;
				if(equipList.ContainsKey(groupName)){
					string currency = equipList[groupName];
					pieces = model.ContainsKey(currency) ? model[currency] : 0;
				}
				equip = pieces < 1;
			}
			if(equip){
				string currToEquip = null;
				// The loop doesn't stop at the first match, so the last owned currency of the
				// group in content order is chosen. If none is owned, the equip entry stays as it
				// was.
				foreach(CurrencyMetadata cur in cm.currencies){
					bool isOfSameGroup = groupName == cur.currencyGroup;
					bool owns = model.ContainsKey(cur.tag) && model[cur.tag] > 0;
					if(isOfSameGroup && owns){
						currToEquip = cur.tag;
					}
				}
				if(currToEquip != null){
					equipList[groupName] = currToEquip;
				}
			}
		}
	}

	/// <summary>
	/// Lists every stored count, hidden or not; "(Unmasked)" marks tags that were equipped when the
	/// mask was taken.
	/// </summary>
	public void dumpVerbose(){
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("Dumping content model");
		foreach(KeyValuePair<string, int> kvp in model){
			sb.AppendLine(kvp.Key + " = " + kvp.Value.ToString() + (mask != null && mask.Contains(kvp.Key) ? " (Unmasked)" : string.Empty));
		}
		Debug.Log(sb.ToString());
	}
	
	/// <summary>
	/// A tag is visible when no mask is active, when the content model doesn't require it to be
	/// equipped, or when it was in the mask.
	/// </summary>
	private bool isCurrencyUnmasked(string s){
		return mask == null || !ContentModel.Singleton.mustEquipCurrency(s) || mask.Contains(s);
	}

	/// <summary>
	/// Absent or hidden tags read as 0.
	/// </summary>
	public int getCurrency(string s){
		return model.ContainsKey(s) && isCurrencyUnmasked(s) ? model[s] : 0;
	}

	/// <summary>
	/// With a visible count of 3, asking for 3 gives true and asking for 4 gives false.
	/// </summary>
	public bool checkCurrency(string s, int i){
		return getCurrency(s) - i >= 0;
	}

	/// <summary>
	/// Reductions of hidden tags are refused. Otherwise the result must stay at 1 or more for
	/// alwaysHave currencies and at 0 or more for the rest: spending 1 of an alwaysHave item held
	/// once gives 0 &lt; 1, so it is refused.
	/// </summary>
	public bool mayAlterCurrency(string s, int i){
		if(i < 0 && !isCurrencyUnmasked(s)){
			return false;
		}
		int curr = getCurrency(s);
		int alwaysHave = ContentModel.Singleton.getCurrencyByTag(s).alwaysHave ? 1 : 0;
		bool hasSufficient = (curr + i) >= alwaysHave;
		return hasSufficient;
	}

	private bool alterCurrency(string s, int i){
		bool success = mayAlterCurrency(s, i);
		if(success){
			_changed = true;
			// The stored count, also for an item the mask hides, so a grant adds to it.
			int curr = model.ContainsKey(s) ? model[s] : 0;
			model[s] = curr + i;
		}
		return success;
	}
	
	/// <summary>
	/// Skips every check, including the mask and the alwaysHave floor.
	/// </summary>
	public void setCurrency(string s, int i){
		_changed = true;
		model[s] = i;
	}

	/// <summary>
	/// Spends at most the visible balance and returns the balance before spending, not the amount
	/// spent. A balance of 2 against a request of 5 spends 2 and returns 2. For an alwaysHave item
	/// with a balance of 1, spending 1 is refused, so nothing changes and 1 is returned.
	/// </summary>
	public int spendCurrencyPermitPartial(string s, int i){
		int balance = getCurrency(s);
		if(balance < i){
			i = balance;
		}
		spendCurrency(s, i);
		return balance;
	}
	
	/// <summary>
	/// Returns false and leaves the count unchanged when mayAlterCurrency refuses.
	/// </summary>
	public bool spendCurrency(string s, int i){
		return alterCurrency(s, -i);
	}
	
	public void grantCurrency(string s, int i){
		alterCurrency(s, i);
	}
}
