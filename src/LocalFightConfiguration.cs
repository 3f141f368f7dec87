/*
 * Holds the scene's fight setup and turns it into a FightEvent on demand; the most recent Awake
 * sets singleton.
 */
using UnityEngine;

public class LocalFightConfiguration : MonoBehaviour {
    public static LocalFightConfiguration singleton;
    public string enemyTag;
    [SerializeField]
    private float difficulty;

    public int pointValue = 100;

    public float adjustedDifficulty {
        get {
            return NewGamePlus.transformDifficulty(this.difficulty);
        }
    }
    


	void Awake () {
        singleton = this;
	}
	
	// Use this for initialization
	void Start () {
        enabled = false;
	}
    
    /// <summary>
    /// Builds a new event on each read, with the difficulty passed through NewGamePlus and an empty
    /// antagonist model.
    /// </summary>
    public FightEvent fightEvent {
        get {
            return new FightEvent() {
                difficulty = adjustedDifficulty,
                antagonistTag = enemyTag,
                antagonistCurrencyModel = new CurrencyModel(),
                protagonistCurrencyModel = GlobalModel.singleton.currencies
            };
        }
    }
}
