/*
 * Keeps one persistent instance that holds the chosen mode and character across scenes.
 * goToItemShop replaces the game event queue with a single store event built on the global
 * currencies and launches it.
 */
using UnityEngine;

public class SessionPreparer : MonoBehaviour {

    public static SessionPreparer singleton;
    public Modes mode;
    public ActionFigure selectedCharacter;

    void Start() {
        if ( singleton == null ) {
            singleton = this;
            DontDestroyOnLoad( gameObject );
        }
        else if ( singleton != this ) {
            Destroy( gameObject );
        }
    }

    public void goToItemShop() {
        // Clearing first keeps the store event from waiting behind previously queued events.
        GameEvents.Singleton.Clear();
        PointStoreEvent storeEvent = new PointStoreEvent( GlobalModel.singleton.currencies );
        GameEvents.Singleton.Add( storeEvent );
        GameEvents.Singleton.LaunchNextGameEvent( FightResults.DidNotFight );
    }
}
