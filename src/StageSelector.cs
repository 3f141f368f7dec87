/*
 * Keeps a persistent singleton that remembers the last stage scene in PlayerPrefs. A stage is a
 * scene whose name starts with two digits. When first started in a non-stage scene, it loads the
 * remembered stage, or defaultLevel if none is saved. Every stage loaded afterwards is recorded.
 */
using UnityEngine;

public class StageSelector : MonoBehaviour {
    public static StageSelector singleton;
    public string defaultLevel;

    const string key = "currentLevel";

    void Start() {
        if ( singleton == null ) {
            singleton = this;
            DontDestroyOnLoad( gameObject );
            if ( !LevelIsStage ) {
                GoToCurrentStage();
            } else {
                RecordStage();
            }
        }
        else if ( singleton != this ) {
            Destroy( gameObject );
        }
    }
    
    public static bool LevelIsStage {
        get {
            // For example, a scene named "03Forest" counts as a stage, while "Menu" or "7Hills"
            // does not.
            bool result = Application.loadedLevelName.Length >= 2 && char.IsDigit( Application.loadedLevelName[0] ) && char.IsDigit( Application.loadedLevelName[1] );
            return result;
        }
    }

    private void RecordStage() {
        PlayerPrefs.SetString( key, Application.loadedLevelName );
    }

    /// <summary>
    /// The first stage is recorded in Start. Later loads are recorded here.
    /// </summary>
    public void OnLevelWasLoaded( int i ) {
        if ( LevelIsStage ) {
            RecordStage();
        }
    }

    public void GoToCurrentStage() {
        string stageLevel = PlayerPrefs.GetString( key, defaultLevel );
        if ( GameEvents.Singleton != null ) {
            // The game event queue is cleared, when it exists, before switching scenes.
            GameEvents.Singleton.Clear();
        }
        Application.LoadLevel( stageLevel );
    }
}
