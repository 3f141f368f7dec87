/*
 * Keeps one persistent player with three looping child sources and fades between them. Update
 * reassesses only when the current event object changes or musicOn is set. It then gives one
 * source a target volume of 1 and the others 0, and later frames move each volume toward its
 * target until all arrive. Each scene load swaps in that scene's stage and fight clips.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicWidget : MonoBehaviour
{
    const float transitionSpeed = 0.5f;
    /// <summary>
    /// A volume within 0.01 of its target snaps to it and counts as finished.
    /// </summary>
    const float snapThreshold = 0.01f;

    public static MusicWidget singleton = null;

    public string prefightKeyword = "prefight";

    /// <summary>
    /// Makes the next Update rebuild idealState even if the current event is unchanged.
    /// </summary>
    private bool forcedReassessPending = false;
    private bool _musicOn = false;

    public bool musicOn {
        get {
            return _musicOn;
        }
        // Saved under the "music" key as 1 or 0; Start reads it back with default 1, so music
        // starts on.
        set {
            _musicOn = value;
            forcedReassessPending = true;
            PlayerPrefs.SetInt("music", value ? 1 : 0);
        }
    }

	private AudioSource stageSource, fightSource, otherSource;
	
	public AudioClip 
        standardStage, 
        standardFight,
        standardOther;
	
	/// <summary>
	/// Target volume per source while a fade runs; null means there is nothing to fade.
	/// </summary>
	private Dictionary<AudioSource, float> idealState;
	/// <summary>
	/// SmoothDamp velocity per source, carried between frames. Update indexes it by every source,
	/// so Start adds all three keys.
	/// </summary>
	private Dictionary<AudioSource, float> stateDeltas;
	private GameEvent lastObservedEvent;
	
	void Start()
	{
		if(singleton == null)
		{
			GameObject stage = new GameObject(),
			fight = new GameObject(),
			other = new GameObject();
						
			stage.transform.parent = transform;
			fight.transform.parent = transform;
			other.transform.parent = transform;
			
			stage.AddComponent<AudioSource>();
			fight.AddComponent<AudioSource>();
			other.AddComponent<AudioSource>();
						
			stageSource = stage.GetComponent<AudioSource>();
			fightSource = fight.GetComponent<AudioSource>();
			otherSource = other.GetComponent<AudioSource>();

			stageSource.clip = standardStage;
			otherSource.clip = standardOther;
			fightSource.clip = standardFight;
			
			stageSource.loop = true;
			otherSource.loop = true;
			fightSource.loop = true;

			// New style: use PlayerPrefs for musicOn rather than loading each time
            _musicOn = PlayerPrefs.GetInt("music", 1) == 1;
			
			if(otherSource.clip != null)
				otherSource.Play();
			
			stateDeltas = new Dictionary<AudioSource, float>();
			stateDeltas[stageSource] = 0;
			stateDeltas[fightSource] = 0;
			stateDeltas[otherSource] = 0;

            forcedReassessPending = true;
			
			PollConfiguration();
			singleton = this;
			DontDestroyOnLoad(gameObject);
		}
		
		else if(singleton != this)
		{
			// Off at once, so the duplicate's Update (without sources) never runs before Destroy.
			enabled = false;
			Destroy(gameObject);
			return;
        }
    }

	private void PollConfiguration()
	{
		Object[] configs = FindObjectsOfType(typeof(MusicConfiguration));
		MusicConfiguration[] castConfigs = new MusicConfiguration[configs.Length];
		for (int i = 0; i < configs.Length; i++) { castConfigs[i] = (MusicConfiguration)configs[i]; }
		if (castConfigs.Length > 1) 
		{ 
			Debug.LogWarning("Stage " + Application.loadedLevelName + "  has multiple music configurations! Behavior is undefined."); 
		}
		// Only the first configuration is used. A clip is stopped and swapped only when it
		// differs, so a reused clip keeps playing without a restart.
		if (castConfigs.Length > 0)
		{ 
			if(stageSource.clip != castConfigs[0].stage)
			{
				stageSource.Stop();
				stageSource.clip = castConfigs[0].stage;
			}
			if(fightSource.clip != castConfigs[0].fight)
			{
				fightSource.Stop();
				fightSource.clip = castConfigs[0].fight;
			}
		}
	}
	
	void OnLevelWasLoaded(int level)
	{		
		// A duplicate in the loaded scene has no sources; its Start removes it.
		if(singleton == this)
			PollConfiguration();
	}
	
	void Update ()
	{
		// When set, every source counts as close enough below. Volumes then jump straight to their
		// targets, and silent sources stop at once.
		bool turnItAllOff = false;

        if (GameEvents.Singleton != null)
        {
            // Attention: "the current event has materially changed, or we've been asked to forcibly update".
            // It is possible for lastObservedEvent to be the same as the current event, but the current event be
            // the "first" standing event of a page. We do not want to keep updating on standing event page changes!
            if (GameEvents.Singleton.currentEvent != lastObservedEvent || forcedReassessPending)
            {
                // clear the forced flag
                forcedReassessPending = false;

                GameEvent ge = GameEvents.Singleton.currentEvent;

                // Set idealState
                bool inFight = false;
                bool isStanding = false;
                bool isCutscene = false;

                // Kept by reference, so reassessment is skipped until a different event object
                // becomes current.
                lastObservedEvent = ge;

                if (ge is CutsceneEvent)
                {
                    CutsceneEvent ce = (CutsceneEvent)ge;
                    isCutscene = true;

                    // A cutscene whose first node name contains prefightKeyword ("prefight" by
                    // default) counts as a fight for music.
                    inFight = ce.firstNodeInChain.name.Contains(prefightKeyword);
                }
                else if (ge is FightEvent)
                {
                    inFight = true;
                }
                else if (ge is StandingEvent)
                {
                    isStanding = true;
                }

                idealState = new Dictionary<AudioSource, float>();
                idealState[fightSource] = 0;
                idealState[stageSource] = 0;
                idealState[otherSource] = 0;

                // Order: music off silences everything, and a fight or prefight cutscene cuts
                // straight to the fight track. Standing events and other cutscenes use the stage
                // track, while anything else, including a null event, uses the other track.
                if (!_musicOn)
                {
                    turnItAllOff = true;
                }
                else if (inFight)
                {
                    turnItAllOff = true;
                    idealState[fightSource] = 1f;
                }
                else if (isStanding || isCutscene)
                {
                    idealState[stageSource] = 1f;
                }
                else
                {
                    idealState[otherSource] = 1f;
                }
            }
        }

        if(idealState != null) {
            bool finishedAllSources = true;
    		
    		foreach(KeyValuePair<AudioSource,float> kvp in idealState)
    		{
    			AudioSource asource = kvp.Key;
    			float idealVolume = kvp.Value;
    			
    			// Targets are only 0 or 1, so this asks whether the target is 1.
    			bool shouldBeAudible = idealVolume > 0.5f;
    			bool closeEnough = Mathf.Abs(asource.volume - idealVolume) < snapThreshold;
    			
    			closeEnough = closeEnough || turnItAllOff;
    			
    			// A source starts as soon as its target is 1, but stops only once it has faded
    			// near 0 or is cut.
    			if (!asource.isPlaying && shouldBeAudible)
    			{
                    asource.Play();
    			}
    			else if (asource.isPlaying && !shouldBeAudible && closeEnough)
    			{
    				asource.Stop();
    			}
    			
    			if(!closeEnough)
    			{
    				float volVelocity = stateDeltas[asource];
    				// Example: a source at volume 1 with target 0 eases down over frames, since
    				// the smooth time is 0.5. Once it is within 0.01, the else branch sets it to
    				// exactly 0 and clears its velocity.
    				asource.volume = Mathf.SmoothDamp(
    					asource.volume,
    					idealVolume,
    					ref volVelocity,
    					transitionSpeed);
    				stateDeltas[asource] = volVelocity;
    				
    				finishedAllSources =  false;
    			}
   				else // no need to smooth it, kill all effects
   				{
   					asource.volume = idealVolume;
   					stateDeltas[asource] = 0;
   				}
    		}
    		
    		// This frame had every source at its target, so fading ends until the next
    		// reassessment.
    		if (finishedAllSources)
    		{
    			idealState = null;
    		}
        }
    }
}
