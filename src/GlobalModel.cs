using System;
using UnityEngine;
using System.IO;

/// <summary>
/// Persistent player state, meaning points and currencies, kept across scenes as a single instance.
/// </summary>
public class GlobalModel : MonoBehaviour {
	private static readonly string playerCurrencyFilename = "playerCurrencies";
	public static GlobalModel _singleton;
	public bool developmentMode = false;
	public static GlobalModel singleton{
		get{
			//Singleton accessor in case game save/load is called from a menu where the mere existence of GlobalModel isn't connected to the singleton.
			if(_singleton == null){//Only happens if the Singleton isn't already active in the scene
				//Singleton invoked before component added or added invoked before Start called
				GameObject host = new GameObject();
				host.AddComponent<GlobalModel>();
				// Start is called by hand so _singleton is set before this getter returns.
				host.GetComponent<GlobalModel>().Start();
			}
			return _singleton;
		}
	}
		
	private int? cachedCurrentChapter = null;
	public int currentChapter {
		get {
			if(cachedCurrentChapter == null){
				cachedCurrentChapter = PlayerPrefs.GetInt("CurrentChapter", 0);
			}
			// The cached value is read but never returned.
			return 12; //FOR CURRENT BUILD ONLY. THIS IS A TEMPORARY DEMO DEAD END TECHNIQUE. I AM NOT PROUD.
		}
		set {
			if(cachedCurrentChapter == null || value != cachedCurrentChapter.Value){
				cachedCurrentChapter = value;
			}
		}
	}

	// Use this for initialization
	void Start () {
		if(_singleton == null){
			_singleton = this;
			_currencies = new CurrencyModel();
			DontDestroyOnLoad(gameObject);
		}else if (singleton != this){
			Destroy (gameObject);
		}
	}

	public int startingPoints = 1000;

	private CurrencyModel _currencies;

	public CurrencyModel currencies{
		get{
			return _currencies;
		}
	}
	
	private string file(){
		return Application.persistentDataPath + Path.DirectorySeparatorChar + "points.dat";
	}

	private int _purchasedPoints = 0;

	public int purchasedPoints {
		get { return _purchasedPoints; }
		// Purchased points can only grow through this setter.
		set { _purchasedPoints = Mathf.Max(_purchasedPoints,value); }
	}

	//Unaccounted-for points awarded in the course of the player's previous action. This is different from pendingPoints when activity 
	//is occuring in a kiosk context. Kiosk activity outside of a fight is activity that has not been rewarded yet, but could go negative
	//depending on the activity that occurs there.
	private int _pendingPoints = 0;
	private int _points = 0;
	private int? _falsePoints = null;
	public int points{
		get{
			if(_falsePoints != null){
				return _falsePoints.Value;
			}
			return _points + _pendingPoints;
		}
		set{
			if(_falsePoints == null){
				//Game is in an in-fight state, all points updates should be on pending points, and satisfiable (in the long run) by internal balancing.
				int delta = value - points;
				_pendingPoints += delta;
			}else{
				//If falsePoints is not null, then front-end help scene. We need to track adjustments to pending points InDependent of falsePoints amounts.
				//Example: Score dropping from place to place is the result of pendingPoints decreasing.
				//falsePoints represents the state of a simulated score.
				_falsePoints = value;
			}
		}
	}

	public int pendingPoints{
		get{
			return _pendingPoints;
		}
		set{
			_pendingPoints = value;
		}
	}

	public void setFalsePoints(int points){
		_falsePoints = points;
	}

	public void clearFalsePoints(){
		_falsePoints = null;
	}

    /// <summary>
    /// Hard reset erases everything.
    /// A soft reset returns the player to the state they were in after winning their last match.
    /// </summary>
    /// <param name="hard"></param>
	public void reset(bool hard){
		// Clears all PlayerPrefs before the state resets. A soft reset keeps only purchased points
		// as the balance.
		PlayerPrefs.DeleteAll();
		NewGamePlus.refresh();
		PersistentStateFilter.clearStateCache();
		_points = hard ? 0 : _purchasedPoints;
		_pendingPoints = 0;
		if(hard){
			_purchasedPoints = 0;
		}
		_currencies = new CurrencyModel();
		flush();
	}

	private bool loaded = false;
	
	private void syncFromDisk(){
		_currencies.syncFromDisk(playerCurrencyFilename);
		try {
			FileStream fs = new FileStream(file(), FileMode.Open);
			using (StreamReader reader = new StreamReader(fs)) {
				// Peek > 0 treats an empty file or a first character of code 0 as no data.
				if(reader.Peek() > 0){
					string pLine = reader.ReadLine();
					int.TryParse(pLine, out _points);
					_pendingPoints = 0;
					// A negative saved balance is raised to 0.
					_points = Mathf.Max(_points, 0);
				}
				if(reader.Peek() > 0){
					string pLine = reader.ReadLine();
					int.TryParse(pLine, out _purchasedPoints);
				}
			}
			fs.Close();
		}catch (Exception e) {
			Debug.Log("Points file not found.");
 		}
	}
	
	public void flush(){
		if(currencies.changed){
			currencies.syncToDisk(playerCurrencyFilename);
		}
		// Pending points are folded into the balance before saving, so a flush commits them.
		_points += _pendingPoints;
		_pendingPoints = 0;
		FileStream myfs = new FileStream(file(), FileMode.Create);
		using(StreamWriter sw = new StreamWriter(myfs)){
			sw.WriteLine(_points.ToString());
			sw.WriteLine(_purchasedPoints.ToString());
		}
		myfs.Close ();
	}
	
	// Update is called once per frame
	void Update () {
		// Loading waits until the content model exists, since currency verification needs it.
		if(!loaded && ContentModel.Singleton != null){
			syncFromDisk();
			if(developmentMode && points < 20000){
				_points = 20000;
			}
			loaded = true;
		}
	}
}
