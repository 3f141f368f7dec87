/*
 * Acts as a clickable marker that works only while a StandingEvent is the current game event and
 * every PersistentStateFilter on this object passes. While that holds, the visualization object is
 * shown. A click that hits this object's collider runs Act. Act queues one game event for each
 * configured entry in sequence and can add a StandingEvent after them. It then launches the next
 * queued event. StandingCamera is found once in Start and supplies the camera for the click ray.
 */
using UnityEngine;

public class GoTo : MonoBehaviour {
    public GameObject visualization;

    private StandingCamera standingCamera;

    [System.Serializable]
    public class EventDescriptor {
        public enum IType { Unconfigured, Fight, Cutscene, LoadLevel }
        public IType type = IType.Unconfigured;
        public string scene;
        public AudioClip soundtrack;
        public ViewNode firstCutsceneNode;
    }

    public EventDescriptor[] sequence;

    public bool followWithStanding;

    void Start() {
        standingCamera = (StandingCamera)FindObjectOfType( typeof( StandingCamera ) );
    }

    private void Act() {
        foreach ( EventDescriptor ed in sequence ) {
            GameEvent ge = null;
            // Entries left as Unconfigured, or of any type not handled here, leave ge null and are
            // skipped.
            if ( ed.type == EventDescriptor.IType.Fight ) {
                // A fight reuses the event held by the scene's LocalFightConfiguration instead of
                // building a new one.
                ge = LocalFightConfiguration.singleton.fightEvent;
            }
            else if ( ed.type == EventDescriptor.IType.Cutscene ) {
                CutsceneEvent ce = new CutsceneEvent();
                ge = ce;
                ce.firstNodeInChain = ed.firstCutsceneNode;
            }
            else if ( ed.type == EventDescriptor.IType.LoadLevel ) {
                ge = new StageLoadEvent() {
                    SceneName = ed.scene
                };
            }

            // A soundtrack is assigned only when one is set, so an event keeps its own soundtrack
            // otherwise.
            if ( ge != null ) {
                if ( ed.soundtrack != null ) {
                    ge.soundtrack = ed.soundtrack;
                }
                GameEvents.Singleton.Add( ge );
            }
        }
        if ( followWithStanding ) {
            StandingEvent se = new StandingEvent();
            GameEvents.Singleton.Add( se );
        }
        // Launching passes DidNotFight, since reaching this point involves no fight.
        GameEvents.Singleton.LaunchNextGameEvent( FightResults.DidNotFight );
    }

    void Update() {
        bool binding = GameEvents.Singleton != null && GameEvents.Singleton.currentEvent != null && GameEvents.Singleton.currentEvent is StandingEvent;
        if ( binding ) { // binding is short for "in-binding"
            // The And op with a default of true means an object with no filters stays clickable
            // during standing.
            binding &= PersistentStateFilter.pollFilters( gameObject, PersistentStateFilter.FilterOp.And, true );
        }
        // The visualization is updated before the pause check, so it stays correct while the menu
        // is paused.
        visualization.active = binding;

        if ( Menu.isPaused ) {
            return;
        }

        if ( binding && Input.GetMouseButtonDown( 0 ) ) {
            Camera camera = standingCamera.camera;
            RaycastHit hit;
            Ray ray = camera.ScreenPointToRay( Input.mousePosition );
            // Only this object's own collider is tested, up to 200 units along the ray.
            if ( collider.Raycast( ray, out hit, 200.0f ) ) {
                Act();
            }
        }
    }

}
