/*
 * Picks a cutscene handler by the scene played before this one, then queues that cutscene followed
 * by a fight or a standing event and launches it. previousLevel is static, so it carries across
 * scene loads.
 */
using UnityEngine;
using System;

public class IngressHandler : MonoBehaviour {
    public Handler[] handlers;
    private static string previousLevel = string.Empty;
    
    [Serializable]
    public class Handler {
        public string whereFrom;
        public ViewNode firstCutsceneNode;
        public AudioClip soundtrack;
        public bool followWithFight;
        public bool mayActAsDefault;
    }
    void Start () {
        Handler h = null;
        
        // There is no break, so the last handler whose whereFrom matches wins; the same holds for
        // the default search below.
        foreach (Handler candidate in handlers) {
            if (previousLevel.Equals(candidate.whereFrom)) {
                h = candidate;
            }
        }
        if (h == null) {
            foreach (Handler candidate in handlers) {
                if (candidate.mayActAsDefault) {
                    h = candidate;
                }
            }
        }
        if (h != null) {
            GameEvents.Singleton.Clear();
            CutsceneEvent c = new CutsceneEvent();
            c.soundtrack = h.soundtrack;
            c.firstNodeInChain = h.firstCutsceneNode;
            GameEvents.Singleton.Add(c);
            if (h.followWithFight) {
                GameEvents.Singleton.Add(LocalFightConfiguration.singleton.fightEvent);
            } else {
                StandingEvent e = new StandingEvent();
                GameEvents.Singleton.Add(e);
            }
            GameEvents.Singleton.LaunchNextGameEvent(FightResults.DidNotFight);
        }
        
        // Recorded even when no handler applied.
        previousLevel = Application.loadedLevelName;
	}
	
	// Update is called once per frame
	void Update () {
	}
}
