/*
 * Runs the game's queue of events in order and survives scene loads as a single persistent
 * instance. Callers fill the queue with Add and call LaunchNextGameEvent, which stops the current
 * event, dequeues the front one and starts it through LaunchGameEvent. Events that need a loaded
 * scene are parked in eventExecutionPending, and Update finishes them once no level is loading.
 * The LoadingState component's isLoading flag is raised at launch and lowered either at the end of
 * LaunchGameEvent or when Update completes the pending event.
 */
using UnityEngine;
using System.Collections.Generic;

/*
 * This singleton keepts track of the currently executing event
 * (cutscene or fight) and sets things up for the next event.
 */
public class GameEvents : MonoBehaviour {
    public static GameEvents Singleton;
    private LoadingState loadingState;


    private GameEvent _currentEvent;
    
    /*
     * Holds onto the event whose execution is pending the arrival
     * of the right scene.
     */
    private GameEvent eventExecutionPending;

    /// <summary>
    /// Queue of upcoming events; index 0 is the next one to launch.
    /// </summary>
    private List<GameEvent> events = new List<GameEvent>();

    public GameEvent currentEvent {
        get {
            return _currentEvent;
        }
    }
    
    private int _wins;
    public int wins {
        get {
            return _wins;
        }
    }
    


    public void Add(GameEvent e) {
        events.Add(e);
    }
    
    /// <summary>
    /// Also resets the win count, so a new chain starts from zero wins.
    /// </summary>
    public void Clear() {
        events.Clear();
        _wins = 0;
    }

    /// <summary>
    /// Later copies destroy themselves, so the first instance and its LoadingState outlive scene
    /// changes.
    /// </summary>
    void Start() {
        if (Singleton == null) {
            
            // First instance

            Singleton = this;
            DontDestroyOnLoad(gameObject);
            loadingState = GetComponent<LoadingState>();
            // LoadingState is added when absent, so loadingState is set on the first instance
            // after Start.
            if (loadingState == null) {
                gameObject.AddComponent<LoadingState>();
                loadingState = GetComponent<LoadingState>();
            }
            
        } else if (Singleton != this) {
            
            // Already have one
            
            Destroy(gameObject);
        }
    }

    // Update is called once per frame
    void Update() {
        // Waits until the requested scene has finished loading, so FindObjectOfType searches the
        // new scene rather than the old one.
        if (eventExecutionPending != null && !Application.isLoadingLevel) {
            bool isFight = eventExecutionPending is FightEvent;
            bool isCutscene = eventExecutionPending is CutsceneEvent;

            if (isFight) {
                Object o = FindObjectOfType(typeof(BattleActivator));
                if (o != null) {
                    BattleActivator b = (BattleActivator) o;
                    b.battleActive = true;
                } else {
                    Debug.LogError("No battle activator in scene '" + Application.loadedLevelName + "'");
                }
            } else if (isCutscene) {
                CutsceneEvent e = (CutsceneEvent) eventExecutionPending;
                ViewNode n = getFirstInChain(e);

                if (n != null) {
                    n.Activate();
                }
            }

            // A pending plain GameEvent or StageLoadEvent needs nothing beyond the finished load
            // and is simply cleared here.
            eventExecutionPending = null;
            loadingState.isLoading = false;
        }
    }
    
    ViewNode getFirstInChain(CutsceneEvent ce) {
        ViewNode n = ce.firstNodeInChain;
        if (n == null) {
            Debug.LogError("Can't launch cutscene; No ViewNode in object '" + ce.firstNodeInChain + "' in scene '" + Application.loadedLevelName + "'");
            return null;
        } else {
            return n;
        }
    }
    
    /// <summary>
    /// Shuts down whatever the event started by looking up its controller in the current scene; a
    /// cutscene deactivates both its first node and the last node reached by following next.
    /// </summary>
    void StopEvent(GameEvent e) {
        if (e is FightEvent) {
            Object o = FindObjectOfType(typeof(BattleActivator));
            if (o != null) {
                BattleActivator b = (BattleActivator) o;
                b.battleActive = false;
            }
        } else if (e is StandingEvent) {
            Object o = FindObjectOfType(typeof(StandingController));
            if (o == null) {
                Debug.LogWarning("Failed to find standing controller for shutdown in scene " + Application.loadedLevelName);
            } else {
                StandingController sc = (StandingController) o;
                sc.Deactivate();
            }
        } else if (e is CutsceneEvent) {
            CutsceneEvent ce = (CutsceneEvent) e;
            ViewNode n = getFirstInChain(ce);

            if (n != null) {
                ViewNode iter = n;
                while (iter.next != null) {
                    iter = iter.next;
                }
                n.Deactivate();
                iter.Deactivate();
            }
        }
    }
    
    public void LaunchNegotiator() {
        ensureLevel("Negotiation Interface");
    }
    
    public void Add(IEnumerable<GameEvent> _events) {
        events.AddRange(_events);
    }

    public void LaunchNextGameEvent() {
        LaunchNextGameEvent(FightResults.DidNotFight);
    }
    
    public GameEvent Peek() {
        return events.Count > 0 ? events[0] : null;
    }

    /// <summary>
    /// Example: with the queue [Cutscene, Fight], a Won result raises wins to 1 and launches the
    /// cutscene; a Failed result leaves the queue untouched, clears the current event and returns
    /// to the current stage.
    /// </summary>
    public void LaunchNextGameEvent(FightResults Result) {
        if (currentEvent != null) {
            StopEvent(currentEvent);
        }
        // Runs before the next event, whatever the result.
        GlobalModel.singleton.clearFalsePoints();
        GlobalModel.singleton.flush();
        
        bool ShouldRestartChain = Result == FightResults.Failed;
        
        if (Result == FightResults.Won) {
            _wins++;
        }
        
        if (events.Count > 0 && !ShouldRestartChain) {
            _currentEvent = events[0];
            events.RemoveAt(0);
            LaunchGameEvent(currentEvent);
        } else {
            _currentEvent = null;
            StageSelector.singleton.GoToCurrentStage();
        }
    }
    private void ensureLevel(string s) {
        ensureLevel(s, false);
    }
    
    /// <summary>
    /// A null or empty scene name leaves the scene unchanged, even when force is set.
    /// </summary>
    private void ensureLevel(string s, bool force) {
        if (force || !Application.loadedLevelName.Equals(s)) {
            if (s != null && s.Length > 0) {
                Application.LoadLevel(s);
            }
        }
    }
    
    private FightEvent nextFightEvent {
        get {
            foreach (GameEvent e in events) {
                if (e is FightEvent) {
                    return (FightEvent) e;
                }
            }
            return null;
        }
    }
    
    /// <summary>
    /// Each branch either acts at once or sets eventExecutionPending for Update to finish; the
    /// types are tested in order, so a subclass matches its own branch before the final catch-all.
    /// </summary>
    void LaunchGameEvent(GameEvent e) {
        loadingState.isLoading = true;
        
        if (e is BirdFightEvent) {
            Application.LoadLevel("birdFight");
        } else if (e is StandingEvent) {
            Object o = FindObjectOfType(typeof(StandingController));
            if (o == null) {
                Debug.LogError("Failed to find standing controller in scene " + Application.loadedLevelName);
            } else {
                StandingController sc = (StandingController) o;
                sc.Activate();
            }
        } else if (e is CutsceneEvent) {
            eventExecutionPending = e;
        } else if (e is FightEvent) {
            eventExecutionPending = e;
        } else if (e is AboutEvent) {
            ensureLevel("About");
        } else if (e is PointStoreEvent) {
            GlobalModel.singleton.currencies.equipMasked = false;
            ensureLevel("Item Shop");
        } else if (e is StageLoadEvent) {
            StageLoadEvent sle = (StageLoadEvent) e;
            // If the scene is already loaded, no load starts and Update completes the event on its
            // next frame.
            ensureLevel(sle.SceneName);
            eventExecutionPending = e;
        } else if (e is GameEvent) {
            eventExecutionPending = e;
        }
        
        // Events handled at once, such as StandingEvent, BirdFightEvent, AboutEvent and
        // PointStoreEvent, clear the loading flag here, even when they started a level load.
        if (eventExecutionPending == null) {
            loadingState.isLoading = false;
        }
    }
}
