/*
 * Builds or adopts the puppet transforms for the model's two fighters and, on each Update while
 * Live, turns the model's state into visuals: clip playback, timed multi-step animations, camera
 * mode, hit particles and camera shake, tap-target objects, time scale, life bars and round
 * announcements. The static tables for complex animations, per-clip sequence options and hit
 * bursts are shared by every View and are filled only by LoadComplexAnimationsFromXML, so they
 * must be loaded before Update to take effect. Actions and hits are recorded in acknowledgement
 * lists so that each one is handled once, even though the model keeps reporting it across frames.
 * Cleanup stops any complex animation, restores normal time and unparents the puppets.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;

public class View {
	
	/// <summary>
	/// One timed entry of a complex animation; When is seconds after the animation starts, and What
	/// holds a clip name, a bone name or speed text depending on Type.
	/// </summary>
	private struct AnimationStep
	{
		public StepType Type;
		public string What;
		public float When;
		public View.Who Who;
	}
	
	/// <summary>
	/// Both is only meaningful for Watch steps; for hit bursts, Actor selects the attacker and any
	/// other value selects the victim.
	/// </summary>
	enum Who { Actor, Opponent, Both };
	
	/// <summary>
	/// A particle effect spawned for each successful hit whose action equals When; a Jolt above
	/// zero also shakes the cameras, and Parented keeps the effect attached to its bone.
	/// </summary>
	private class HitBurst
	{
		public FightAction When;
		public float Jolt;
		public View.Who Who;
		public string WhatBone;
		public UnityEngine.Object Prefab;
		public UnityEngine.Object BlockedPrefab;
		public bool Parented;
	}
	
	/// <summary>
	/// Filled from the XML Type attribute, where the text "StopWatching" maps to StopWatch.
	/// </summary>
	enum StepType { StartSequence, Watch, StopWatch, SetSpeed };
	
	/// <summary>
	/// Playback options for a single clip; when NoQueue is true, the default animation is not
	/// queued after the clip.
	/// </summary>
	private struct SequenceProperties
	{
		public bool FadeIn;
		public bool FadeOut;
		public bool NoQueue;
		public float FadeTime;
	};
	
	/// <summary>
	/// A running instance of a complex animation; steps is a private copy, so removing fired steps
	/// leaves the shared template in complexAnimations untouched.
	/// </summary>
	private class AnimationState
	{
		public List<AnimationStep> steps;
		public float startTime;
		public Dictionary<Who,Transform> actors;
		public float duration;
		
		public AnimationState(List<AnimationStep> _steps) {
			steps = new List<AnimationStep>(_steps);
			// Step times are measured against Time.time, so they run in scaled game time and
			// stretch when the time scale drops.
			startTime = Time.time;
			actors = new Dictionary<Who, Transform>();
		}
	}
	
	private enum WatchMode 
	{
		Normal,
		FocusWatcher,
		FarWatcher
	}
	
	private Model model;
	/// <summary>
	/// Null until a SetSpeed step fires in the current complex animation; while it is null, Update
	/// picks the speed itself.
	/// </summary>
	private float? currentComplexAnimationSpeed;
	
	private AnimationState currentComplexAnimation;
	/// <summary>
	/// Each load appends to hitBursts, while the dictionaries below overwrite their entries by tag
	/// or name.
	/// </summary>
	private static List<HitBurst> hitBursts = new List<HitBurst>();
	private static Dictionary<string, List<AnimationStep>> complexAnimations = 
		new Dictionary<string, List<AnimationStep>>();
		
	private static Dictionary<string, float> complexAnimationDurations = 
		new Dictionary<string, float>();
	
	/// <summary>
	/// SUIDs of actions whose animation has already started, because a fighter keeps the same
	/// currentAction over many frames.
	/// </summary>
	private List<int> acknowledgedActions;
	private List<HitRecord> acknowledgedHits;
	
	private static SequenceProperties defaultSequenceProperties;
	private static Dictionary<string,SequenceProperties> sequenceProperties = new Dictionary<string, SequenceProperties>();
	
	/// <summary>
	/// Replaced in the constructor by the engine's current fixed step; setTimeScale scales from
	/// this base value.
	/// </summary>
	private float standardFixedDeltaTime = 0.034f;
	
	private Transform positioner;
	
	public View(Model _model, ContentModel _contentModel, Transform _positioner) {
		// Captured before any setTimeScale call, so the base is the unscaled physics step.
		standardFixedDeltaTime = Time.fixedDeltaTime;
		positioner = _positioner;
		model = _model;
		puppets = new Dictionary<Fighter, Transform>();
		puppetSize = new Dictionary<Fighter, Vector3>();
		// Needs model and both puppet dictionaries to be assigned first.
		InstantiateFighters();
		acknowledgedActions = new List<int>();
		acknowledgedHits = new List<HitRecord>();
		mainCamera = GameObject.Find("Main Camera");
		hudCamera = GameObject.Find("HUDCamera");
		itemCamera = GameObject.Find("ItemCamera");
	}
	
	/// <summary>
	/// Defaults used for clips with no Sequence entry and for any attribute a Sequence entry leaves
	/// out: fade in and out over 0.2 seconds, with the default animation queued afterwards.
	/// </summary>
	static View() {
		defaultSequenceProperties = new SequenceProperties();
		defaultSequenceProperties.FadeIn = true;
		defaultSequenceProperties.FadeOut = true;
		defaultSequenceProperties.NoQueue = false;
		defaultSequenceProperties.FadeTime = 0.2f;
	}
	
	public Dictionary<Fighter, Transform> puppets;
	public Dictionary<Fighter, Vector3> puppetSize;
	
	private bool _isPlaying = true;
	/// <summary>
	/// Setting this pauses or resumes by forcing every clip state on both puppets to speed 0 or 1;
	/// Update does nothing while it is false, apart from the training check that can turn it back
	/// on.
	/// </summary>
	public bool Live {
		get {
			return _isPlaying;
		}
		set {
			setCurrentAnimationSpeeds(value ? 1 : 0);	
			_isPlaying = value;
		}
	}

	/// <summary>
	/// Untagging the main camera while hidden stops Camera.main from returning it; each puppet
	/// hides only the first skinned mesh renderer found in its children.
	/// </summary>
	public bool Visible {
		set {
			mainCamera.camera.enabled = value;
			mainCamera.tag = value ? "MainCamera" : "Untagged";
			hudCamera.camera.enabled = value;
			itemCamera.camera.enabled = value;
			foreach(Transform puppet in puppets.Values) {
				SkinnedMeshRenderer smr = puppet.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
				smr.enabled = value;
			}
		}
	}
	
	private void setCurrentAnimationSpeeds(float f) {
		foreach(Transform puppet in puppets.Values) {
			foreach(UnityEngine.AnimationState state in puppet.animation) {
				state.speed = f;	
			}
		}
	}
	
	/// <summary>
	/// Stays true while the announcement animation that Update starts on game-state changes is
	/// still playing.
	/// </summary>
	public bool IsAnnouncementOnScreen() {
		return announceRoot.animation.isPlaying;
	}
	
	private void InstantiateFighters() {
		
		// Only these two fighters get puppets, and every lookup in puppets is keyed by one of
		// them.
		Fighter[] fighters = new Fighter[] {model.protagonist, model.antagonist};
		foreach(Fighter f in fighters) {
			puppets[f] = InstantiateFighter(f);
		}
	}
	
	private Transform InstantiateFighter(Fighter fighter) {
				
		// Prefers the puppet PuppetSwapper already holds for this role; only when there is none is
		// a new one spawned and given its currency attachables, which adopted puppets do not
		// receive.
		Transform t = fighter == model.protagonist ? PuppetSwapper.protagonist : PuppetSwapper.antagonist;
		
		GameObject actionFigure;
		if(t == null) {
			Debug.Log("Battlekit View failed to annex preexisting puppet.");
			Object prefab;
			PrefabProvider.singleton.providePrefabs(fighter.actionFigure, out prefab);
			actionFigure = (GameObject) GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);		
			
			HandleAttachables(actionFigure.transform, fighter.currencies);
		} else {
			actionFigure = t.gameObject;
		}
		
		// Parenting under the positioner makes the localPosition and localRotation set later
		// relative to it.
		actionFigure.transform.parent = positioner;
				
		HandleAnimations(actionFigure);
		// Each observing component on the puppet is pointed back at the puppet's root.
		ModelObservingComponent[] mocs = actionFigure.GetComponentsInChildren<ModelObservingComponent>();
		foreach(ModelObservingComponent m in mocs) {
			m.puppetRoot = actionFigure.transform;
		}
		
		return actionFigure.transform;
	}
	
	/// <summary>
	/// Swaps in a new Animation component holding every clip from the content model, each under its
	/// own name; AlwaysAnimate keeps clips advancing even when the puppet is off screen.
	/// </summary>
	public static void HandleAnimations(GameObject go) {
		if (go.animation != null)
			GameObject.DestroyImmediate(go.animation);
		go.AddComponent<Animation>();
		go.animation.cullingType = AnimationCullingType.AlwaysAnimate;
		foreach (AnimationClip ac in ContentModel.Singleton.allAnimations) {
			go.animation.AddClip(ac, ac.name);
		}
	}
	
	/// <summary>
	/// Each key names the bone an attachable hangs from; zeroing the local position and rotation
	/// places it at that bone's origin, and when no bone matches, the parent becomes null and it
	/// sits at the world origin.
	/// </summary>
	public static void HandleAttachables(Transform puppetRoot, CurrencyModel currencies) {
		
		Dictionary<string, UnityEngine.Object> currentAttachables;
		PrefabProvider.singleton.providePrefabs(currencies, out currentAttachables);
		foreach(KeyValuePair<string,UnityEngine.Object> kvp in currentAttachables) {
			UnityEngine.Object prefab = kvp.Value;
			
			Transform target = FindChild(puppetRoot, kvp.Key);
			GameObject attachable = (GameObject) GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
						
			ModelObservingComponent[] mocs = attachable.GetComponentsInChildren<ModelObservingComponent>();
			foreach(ModelObservingComponent m in mocs) {
				m.puppetRoot = puppetRoot;
			}
			
			attachable.transform.parent = target;			
			attachable.transform.localPosition = Vector3.zero;
			attachable.transform.localRotation = Quaternion.identity;
		}
	}
	
	/// <summary>
	/// The name "null" means no animation and gives 0; otherwise the clip is read from the
	/// protagonist's puppet, since both puppets get the same clip set, and a name that is not a
	/// clip falls back to the complex-animation durations.
	/// </summary>
	public float GetAnimationDuration(string s) {
		if(s == "null")
			return 0;
		GameObject go = puppets[model.protagonist].gameObject; 
		AnimationClip clip = go.animation.GetClip(s);
		if(clip == null) {
			return complexAnimationDurations[s];
		}
		return clip.length;
	}
	
	private void UpdateFighter(Fighter fighter, Fighter other) {
		if(puppets.ContainsKey(fighter)) {
			Transform t = puppets[fighter];
			// Places the fighters symmetrically on x, for example with StepSize 1.5 the
			// protagonist sits at -1.5 and the antagonist at 1.5.
			float directionFloat = (fighter == model.protagonist) ? -1 : 1;
			
			Vector3 pos = new Vector3(ContentModel.Singleton.floatFigures["StepSize"] * directionFloat, 0, 0);
			t.localPosition = pos;
			
			bool complex = !(currentComplexAnimation == null);
									
			if(fighter.currentAction != null) {	
				// An action whose animation is "null" plays nothing and is not acknowledged.
				if(fighter.currentAction.action.animation == "null")
					return;
				if(!acknowledgedActions.Contains(fighter.currentAction.SUID)) {					
					acknowledgedActions.Add(fighter.currentAction.SUID);
					
					string state = fighter.currentAction.action.animation;						
										
					// A complex animation takes precedence over a plain clip with the same name.
					if(complexAnimations.ContainsKey(state)) {
						
						// return to normal state! Important!
						
						if(complex) {
							// Any running complex animation is dropped before the new one starts,
							// which also resets the camera mode and the speed override.
							StopComplexAnimation();
						}
						currentComplexAnimation = new AnimationState(complexAnimations[state]);
						// The fighter whose action started the sequence is the Actor, and the
						// other fighter is the Opponent.
						currentComplexAnimation.actors[Who.Actor] = t;
						currentComplexAnimation.actors[Who.Opponent] = puppets[other];
						currentComplexAnimation.duration = complexAnimationDurations[state];
					} else {
						
						SequenceProperties extra = sequenceProperties.ContainsKey(state) ? sequenceProperties[state] : defaultSequenceProperties;
												
						UnityEngine.AnimationState clipState;
						if(extra.FadeIn) {
							// CompleteOthers waits until the clips already playing finish before
							// this clip starts.
							clipState = t.animation.CrossFadeQueued(state,extra.FadeTime, QueueMode.CompleteOthers);
						} else {
							clipState = t.animation.PlayQueued(state, QueueMode.CompleteOthers);
						}
						
						// Starts the queued clip part-way in, at advancedStart seconds.
						clipState.time = fighter.currentAction.action.advancedStart;
						// The default animation is queued after the clip unless the sequence sets
						// NoQueue or the action has an infinite completion time, in which case the
						// clip keeps playing.
						if(!extra.NoQueue && fighter.currentAction.action.completionTime != float.PositiveInfinity) {
							if(extra.FadeOut)
								t.animation.CrossFadeQueued(ContentModel.Singleton.stringFigures["DefaultAnimation"],extra.FadeTime, QueueMode.CompleteOthers);
							else
								t.animation.PlayQueued(ContentModel.Singleton.stringFigures["DefaultAnimation"], QueueMode.CompleteOthers);
						}
					}
				}	
			} else {
				// With no current action, the default animation starts at once, but only once the
				// puppet has stopped playing.
				if(!t.animation.isPlaying) {					
					t.animation.PlayQueued(ContentModel.Singleton.stringFigures["DefaultAnimation"], QueueMode.PlayNow);
				}
			}
		}
	}
	
	/// <summary>
	/// Searches depth-first, starting with t itself, and returns the first transform whose name
	/// matches exactly, or null if none does.
	/// </summary>
	public static Transform FindChild(Transform t, string s) {
		if(t.name.Equals(s)) {
			return t;
		}
		
		for(int i = 0; i < t.GetChildCount(); i ++) {
			Transform child = t.GetChild(i);
			Transform f = FindChild(child,s);
			if(f != null) {
				return f;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Fires every step whose When has passed, then removes those steps so each fires only once;
	/// for steps at 0, 0.5 and 1.2, a call at time 0.6 fires the first two and a call at 1.3 fires
	/// the third. Removal waits until after the loop because changing the list during the foreach
	/// would break the enumerator.
	/// </summary>
	private void HandleComplexAnimation() {
		if(currentComplexAnimation != null) {
			
			List<AnimationStep> alreadyUsed = new List<AnimationStep>();
			// perform oh-so-dynamic action:
			
			float time = Time.time - currentComplexAnimation.startTime;
			
			foreach(AnimationStep step in currentComplexAnimation.steps) {
				if(step.When <= time) {					
					
					switch(step.Type) {
					case StepType.StartSequence:
						SequenceProperties extra = sequenceProperties.ContainsKey(step.What) ? sequenceProperties[step.What] : defaultSequenceProperties;
						
						currentComplexAnimation.actors[step.Who].animation.CrossFadeQueued(step.What, extra.FadeTime, QueueMode.CompleteOthers);
						break;
					case StepType.Watch:
						// Both frames the two fighters' hips with the far watcher; any other Who
						// focuses on the named bone of that actor, or on its hips when What is
						// absent.
						if(step.Who == Who.Both) {
							setCameraScript(WatchMode.FarWatcher);
							FarWatcherController f = (FarWatcherController) mainCamera.GetComponent("FarWatcherController");
							f.TargetOne = FindChild(puppets[model.protagonist], "hips");
							f.TargetTwo = FindChild(puppets[model.antagonist], "hips");
							f.Reset();
						} else {
							WatcherController w = (WatcherController) mainCamera.GetComponent("WatcherController");						
							string what = step.What == null ? "hips" : step.What;					
							w.TargetObject = FindChild(currentComplexAnimation.actors[step.Who], what);
							// The watcher is reset only when switching into focus mode, so
							// consecutive Watch steps retarget it without a reset.
							if(currentWatchMode != WatchMode.FocusWatcher) {
								w.Reset();
							}
							setCameraScript(WatchMode.FocusWatcher);
						}						
						break;
					case StepType.StopWatch:
						setCameraScript(WatchMode.Normal);
						break;
					case StepType.SetSpeed:
						try {
							// Update applies this as the time scale while the complex animation
							// runs; text that does not parse is logged and the previous speed is
							// kept.
							currentComplexAnimationSpeed = float.Parse(step.What);
						}
						catch(System.Exception) {
							Debug.Log("Given invalid speed figure in complex animation: " + step.What);
						}
						break;
					}
					alreadyUsed.Add(step);
				}
			}
			foreach(AnimationStep step in alreadyUsed) {
				currentComplexAnimation.steps.Remove(step);	
			}
			
			// Ending at the duration drops any step timed later than it.
			if(time > currentComplexAnimation.duration) {
				StopComplexAnimation();
			}
		}
	}
	
	private WatchMode currentWatchMode = WatchMode.Normal;
	
	/// <summary>
	/// Enables exactly one of the three camera controllers; without a main camera, nothing changes,
	/// including the stored mode.
	/// </summary>
	private void setCameraScript(WatchMode mode) {
		
		if(mainCamera != null) {	
			currentWatchMode = mode;
			CameraController cc = (CameraController) mainCamera.GetComponent("CameraController");
			WatcherController wc = (WatcherController) mainCamera.GetComponent("WatcherController");
			FarWatcherController fwc = (FarWatcherController) mainCamera.GetComponent("FarWatcherController");
						
			cc.enabled = (mode == WatchMode.Normal);
			wc.enabled = (mode == WatchMode.FocusWatcher);
			fwc.enabled = (mode == WatchMode.FarWatcher);
		}
	}
	
	private void StopComplexAnimation() {
		currentComplexAnimation = null;
		setCameraScript(WatchMode.Normal);
		currentComplexAnimationSpeed = null;
	}
	
	/// <summary>
	/// Scaling the fixed step with the time scale keeps physics running at the same real-time rate;
	/// with a base of 0.02 and f = 0.2, fixedDeltaTime becomes 0.004 game seconds, which is still
	/// 0.02 real seconds.
	/// </summary>
	private void setTimeScale(float f) {		
		Time.timeScale = f;
		Time.fixedDeltaTime = standardFixedDeltaTime * f;
	}
	
	/// <summary>
	/// Returns the first object whose name matches exactly, or null.
	/// </summary>
	private GameObject getByNameFromList(List<GameObject> l, string s) {
		foreach(GameObject g in l) {
			if(g.name.Equals(s)) {
				return g;
			}
		}
		return null;
	}
	
	
	
	/// <summary>
	/// An empty array means no triggers exist; destroyed entries compare equal to null.
	/// </summary>
	private GameObject[] currentTapTriggers = new GameObject[0];
	public Object tapTriggerPrefab;
	
	/// <summary>
	/// Spawns one trigger per target when a tap special begins, destroys them when it ends, and
	/// while it lasts watches for all of them to be destroyed.
	/// </summary>
	public void HandleTapTriggers() {
		bool shouldHaveTrigger = model.currentTapSpecial != null;
		
		if(shouldHaveTrigger && currentTapTriggers.Length == 0) {
			 //instantiate trigger(s)
			List<GameObject> trigs = new List<GameObject>();
			foreach(string target in model.currentTapSpecial.targets) {
				
				string bone;
				Fighter who;
				// A target such as "protagonist/hand_L" picks the protagonist's hand_L bone, where
				// any first part other than "protagonist" picks the antagonist; a plain "head"
				// means the antagonist's head.
				if(target.Contains("/")) {
					string[] bits = target.Split('/');
					bone = bits[bits.Length - 1];
					who = bits[0].Equals("protagonist") ? model.protagonist : model.antagonist;
				} else {
					who = model.antagonist;
					bone = target;
				}
				
				Transform puppetTransform = puppets[who]; 
			
				GameObject trigger = (GameObject) GameObject.Instantiate(tapTriggerPrefab);
				trigs.Add(trigger);				
				Transform xform = trigger.transform;
			
				
				xform.parent = FindChild(puppetTransform,bone);
				xform.localPosition = Vector3.zero;
			
				// The trigger's SpaceMapper is given the main camera directly instead of searching
				// for one.
				SpaceMapper mapper = trigger.GetComponent<SpaceMapper>();
				mapper.findStandingCamera = false;
				mapper.sourceCamera = mainCamera.camera;
			}	
			
			currentTapTriggers = trigs.ToArray();
			
		} else if(!shouldHaveTrigger && currentTapTriggers.Length > 0) {
			foreach(GameObject g in currentTapTriggers) {
				Object.Destroy(g);
			}
			currentTapTriggers = new GameObject[0];
		} else if(shouldHaveTrigger && currentTapTriggers.Length > 0) {
			
			
			// In the editor, the Fire2 button destroys the first surviving trigger, standing in
			// for a tap.
			if(UnityEngine.Application.isEditor && UnityEngine.Input.GetButtonDown("Fire2")) {
				foreach(GameObject g in currentTapTriggers) {
					if(g != null) {
						GameObject.Destroy(g);
						break;
					}
				}
			}
			
			// This stays true only when every trigger is destroyed, that is, when all were hit.
			bool allDestroyed = true;
			foreach(GameObject g in currentTapTriggers) {
				allDestroyed &= (g == null);
			}
			
			// After the gesture is reported, the array is emptied; if the model still has a tap
			// special on the next call, a fresh set of triggers is spawned.
			if(allDestroyed) {
				Metacontroller m = (Metacontroller) GameObject.FindObjectOfType(typeof(Metacontroller));
				m.HandleGesture(model.currentTapSpecial.gestureCode, false);
				
				currentTapTriggers = new GameObject[0];
			}
		}
	}
	
	private GameObject mainCamera;
	private GameObject hudCamera;
	private GameObject itemCamera;
	
	/// <summary>
	/// Handles each new hit record once, and every burst whose action matches the hit fires, so
	/// several effects can follow from one hit.
	/// </summary>
	public void HandleHits() {
		foreach(HitRecord hr in model.successfulHits) {
			if(!acknowledgedHits.Contains(hr)) {
				acknowledgedHits.Add(hr);
				//look up each of my hit bursts
				foreach(HitBurst hb in hitBursts) {
					if(hb.When == hr.how) {
						Fighter attacker = hr.who; 
						Fighter victim = (model.protagonist == attacker ) ? model.antagonist : model.protagonist;
						
						Transform dude = puppets[hb.Who == Who.Actor ? attacker : victim];
						// The bone name "root" uses the puppet itself; when a named bone is
						// missing, no particle or announcement appears, though the jolt below
						// still applies.
						Transform target = hb.WhatBone.Equals("root") ? dude : FindChild(dude, hb.WhatBone);
						
						if(target!=null) {
							// A blocked hit uses BlockedPrefab, which the loader sets to the
							// normal prefab when no blocked one loads.
							GameObject go = (GameObject) GameObject.Instantiate(hr.wasBlocked ? hb.BlockedPrefab : hb.Prefab, target.position, target.rotation);
							ModelObservingComponent[] mocs = go.GetComponentsInChildren<ModelObservingComponent>();
							foreach(ModelObservingComponent m in mocs) {
								m.puppetRoot = dude;
							}
							
							if(hr.announcement != null) {
								if(!pointRoot.gameObject.active) {
									pointRoot.gameObject.SetActiveRecursively(true);
								}
								pointRoot.animation.Play("SwipeOut");
								pointLabel.text = hr.announcement;
							}
							
							if(hb.Parented) {
								go.transform.parent = target;
								go.transform.localPosition = Vector3.zero;
							}
						}						
						// The shake points along x away from the attacker's side, and the watcher
						// cameras get 2.5 times the strength; for example, Jolt 0.4 from the
						// protagonist gives (3,0) at 0.4 to the main controller and 1.0 to the
						// other two.
						if(hb.Jolt > 0) {
							CameraController cc = mainCamera.GetComponent<CameraController>();
							WatcherController wc = mainCamera.GetComponent<WatcherController>();
							FarWatcherController fwc = mainCamera.GetComponent<FarWatcherController>();
							
							Vector2 jolt = new Vector2();
							jolt.x = (attacker == model.protagonist) ? 3 : -3;
							cc.Jolt(hb.Jolt,jolt);
							wc.Jolt(hb.Jolt*2.5f,jolt);
							fwc.Jolt(hb.Jolt*2.5f,jolt);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Puts shared engine state back to normal; unparenting keeps the puppets alive when the
	/// positioner is destroyed.
	/// </summary>
	public void Cleanup() {
		if(currentComplexAnimation != null) {
			StopComplexAnimation();
		}
		setTimeScale(1);
		foreach(Transform t in puppets.Values) {
			if(t != null)
				t.parent = null;
		}
	}
	
	public void OnDestroy() {
		Cleanup();
	}
	
	// Health and AP Bar
	public UIFilledSprite ProtagonistLifeBar;
	public UIFilledSprite AntagonistLifeBar;
	
	private TrainingStep lastObservedTrainingStep;
	private GameObject trainingCard;
	private bool trainingWaitingForAction;
	
	/// <summary>
	/// Displayed life values, eased toward health and clamped to the 0..1 range of a fill amount;
	/// MotionStates holds the SmoothDamp velocities.
	/// </summary>
	private float[] States = new float[4];
	public float AnnounceSpeed = 0.3f;
	
	private float[] MotionStates = new float[4];
	
	/// <summary>
	/// The order matters: the training check runs first, then animation, triggers and hits, and
	/// only then the time scale, camera, bars and announcements.
	/// </summary>
	public void Update() {
				
		// This sits outside the Live branch because a paused view otherwise does nothing; moving
		// to another training step resumes it.
		if(trainingWaitingForAction && model.currentTrainingStep != lastObservedTrainingStep) {
			trainingWaitingForAction = false;
			Live = true;
		}
				
		if(Live) {
		
			// A new training step replaces the previous card, and a step that waits for an action
			// pauses the view.
			if(model.currentTrainingStep != lastObservedTrainingStep) {
				lastObservedTrainingStep = model.currentTrainingStep;
				if(trainingCard != null) {
					Object.Destroy(trainingCard);	
				}
				if(model.currentTrainingStep != null) {
					trainingCard = (GameObject) GameObject.Instantiate(model.currentTrainingStep.messagePrefab);
					if(model.currentTrainingStep.pauseForAction) {
						trainingWaitingForAction = true;
						Live = false;
					}
				}
			}
		
			UpdateFighter(model.protagonist, model.antagonist);
			UpdateFighter(model.antagonist, model.protagonist);	
			HandleComplexAnimation();		
			
			HandleTapTriggers();
			HandleHits();
	
			      
	
			// A SetSpeed override inside a complex animation outranks the 0.2 slow motion of a tap
			// special; otherwise time runs at 1.
			float speed = 1; 
			
			if(currentComplexAnimation != null && currentComplexAnimationSpeed != null) {
				speed = currentComplexAnimationSpeed.Value;
			} else if(model.currentTapSpecial != null)  {
				speed = 0.2f;
			}
			
			
			// The time scale is rewritten only when it differs, so it is not reset every frame.
			if(!Mathf.Approximately(Time.timeScale, speed)) {
				
				setTimeScale(speed);
			}
			
			CameraController camScript = (CameraController) mainCamera.GetComponent("CameraController");
			
			// Supplies weighted targets whenever the camera reports it has none: the antagonist's
			// neck at 0.8, the protagonist's neck at 0.6 and the protagonist's swordContact at
			// 0.2.
			if(camScript.NeedsTargets()) {			
				camScript.heroPuppetRoot = puppets[model.protagonist];
				camScript.addTarget(FindChild(puppets[model.antagonist], "neck_000"), 0.8f);
				camScript.addTarget(FindChild(puppets[model.protagonist], "neck_000"), 0.6f);
				camScript.addTarget(FindChild(puppets[model.protagonist], "swordContact"), 0.2f);
			}
						
			// Orient fighters so that they face each-other.
			bool swap = true;
			// The protagonist is turned +90 degrees about y and the antagonist -90.
			Vector3 rot = new Vector3(0,0,0);
			rot.y = swap ? 90 : -90;
			puppets[model.protagonist].localRotation = Quaternion.Euler(rot);
			rot.y = swap ? -90 : 90;
			puppets[model.antagonist].localRotation = Quaternion.Euler(rot);
			
			// Smooth the displayed health values towards the fighters' current health
			
			States[0] = Mathf.SmoothDamp( States[0],  model.protagonist.health,  ref MotionStates[0], 0.2f );
			States[1] = Mathf.SmoothDamp( States[1],  model.antagonist.health,  ref MotionStates[1], 0.2f );
			            
			// Clamp the state values to between 0 and 1.
	            for ( var i = 0; i < States.Length; i +=1 )
	                    {
	            if ( States[i] < 0 ) { States[i] = 0.0f; }
	            if ( States[i] > 1 ) { States[i] = 1.0f; }
	                    }

			ProtagonistLifeBar.fillAmount = States[0];
			AntagonistLifeBar.fillAmount = States[1];
			
			
			// Announcements fire only on a change of game state: 0 total wins gives "Fight!", 1
			// gives "Round Two!" and 2 or more gives "Tie-breaker!", while Lose and Win show the
			// pending gold, with Win adding "!".
			if(model.gameState != observedGameState) {
				observedGameState = model.gameState;
				string announcement = null;
				
				if(observedGameState == GameStates.RoundPending) {
					
					// new round!
					
					int wins = model.GetTotalWins();
					
					if(wins == 0) {
						announcement = "Fight!";
					} else if(wins == 1) {
						announcement = "Round Two!";
					} else {
						announcement = "Tie-breaker!";
					}
				} else if(observedGameState == GameStates.Lose) {
					announcement = "+" + GlobalModel.singleton.pendingPoints.ToString() + " gold";
				} else if (observedGameState == GameStates.Win) {
					announcement = "+" + GlobalModel.singleton.pendingPoints.ToString() + " gold!";
				}
				
				if(announcement != null) {					
					
					announceLabel.text = announcement;
					announceRoot.animation.Play();
				}
			}
			
		}
	}
	
	GameStates observedGameState;
	
	Vector3 HidingPlace = new Vector3(-0.0f, 0.5f, 0.0f);
    Vector3 RevealPlace = new Vector3(-0.0f, 0.18f, 0.0f);
	Vector3 HiddenSize = new Vector3(0, 0, 0);
	Vector3 AnnouncerScale = new Vector3(4, 4, 4);
	
	public GameObject announceRoot;
	public UILabel announceLabel;
	
	public GameObject pointRoot;
	public UILabel pointLabel;
	
	/// <summary>
	/// Reads elements in document order; each Step is added to the list of the most recent valid
	/// ComplexAnimation, so steps before the first one, or after one missing its Duration or Tag,
	/// are ignored. Sequence and HitBurst elements stand on their own, and setting XmlResolver to
	/// null stops external resources from being resolved.
	/// </summary>
	public static void LoadComplexAnimationsFromXML(string file) {
		
		Dictionary<string, StepType> typeLookup = new Dictionary<string, StepType>();
				
		typeLookup["StartSequence"] = StepType.StartSequence;
		typeLookup["SetSpeed"] = StepType.SetSpeed;
		typeLookup["Watch"] = StepType.Watch;
		typeLookup["StopWatching"] = StepType.StopWatch;
		
		Dictionary<string, Who> whoLookup = new Dictionary<string, Who>();
		
		whoLookup["Actor"] = View.Who.Actor;
		whoLookup["Opponent"] = View.Who.Opponent;
		whoLookup["Both"] = View.Who.Both;
		
		TextAsset asset = (TextAsset) Resources.Load(file);
				
		if(asset == null) {
			Debug.Log("Not readable or found");
			return;
		}		
		
		StringReader reader = new StringReader(asset.text);
		XmlTextReader xml = new XmlTextReader(reader);
		xml.XmlResolver = null;
		
		
		List<AnimationStep> steps = null;
		
		while(xml.Read()) {
			if(xml.NodeType == XmlNodeType.Element) {
				if(xml.Name.Equals("Sequence")) {
					string name = xml.GetAttribute("Name");
					string fadeIn = xml.GetAttribute("FadeIn");
					string fadeOut = xml.GetAttribute("FadeOut");
					string fadeTime = xml.GetAttribute("FadeTime");
					string stateChangeOnEnd = xml.GetAttribute("StateChangeOnEnd");
					
					if(name == null) {
						continue;
					}
					
					SequenceProperties sp = new SequenceProperties();
					// FadeIn and FadeOut accept "true" in any case and treat any other text as
					// false, while StateChangeOnEnd must be exactly "true".
					sp.FadeIn =   (fadeIn == null)    ?     defaultSequenceProperties.FadeIn : fadeIn.ToLower().Equals("true");
					sp.FadeOut =  (fadeOut == null)     ? defaultSequenceProperties.FadeOut : fadeOut.ToLower().Equals("true");
					sp.FadeTime = (fadeTime == null)    ? defaultSequenceProperties.FadeTime : float.Parse(fadeTime);
					sp.NoQueue =  (stateChangeOnEnd == null)   ? defaultSequenceProperties.NoQueue :  stateChangeOnEnd.Equals("true"); 
					
					sequenceProperties[name] = sp;
					
				} else if(xml.Name.Equals("Step") && steps != null) {
					
					AnimationStep step = new AnimationStep();
					
					try {					
						// A missing or non-numeric When makes the parse throw, so the step is
						// logged and skipped.
						step.When = float.Parse(xml.GetAttribute("When"));
					}
					catch(System.Exception) {
						Debug.Log("Defective step found on line " + xml.LineNumber);
						continue;
					}
					
					string type = xml.GetAttribute("Type");
					
					try {					
						step.Type = typeLookup[type];
					}
					catch(System.Exception) {
						Debug.Log("Defective step found on line " + xml.LineNumber);
						continue;
					}
					
					// SetSpeed and StopWatch steps need no Who and keep the default value.
					bool needsWho = !(step.Type == StepType.SetSpeed || 
									  step.Type == StepType.StopWatch);
					if(needsWho) {
						string who = xml.GetAttribute("Who");	
						
						try {
							step.Who = whoLookup[who];
						}
						catch(System.Exception) {
							Debug.Log("Defective step found on line " + xml.LineNumber);
							continue;
						}
					}
					
					step.What = xml.GetAttribute("What");
					
					// Only StartSequence requires What; a Watch without it later targets the hips.
					bool needsWhat = step.Type == StepType.StartSequence;
					
					if(needsWhat && step.What == null) {
						Debug.Log("Defective step found on line " + xml.LineNumber + " (Missing 'What'?)");
						continue;
					}
					
					steps.Add(step);
				} else if(xml.Name.Equals("HitBurst")) {
					// A burst is kept only if its ActionTag matches a known action, its Who is
					// known, it names a bone and its Which prefab loads; a missing or unparsable
					// Jolt becomes 0.
					string actionTag = xml.GetAttribute("ActionTag");
					string who = xml.GetAttribute("Who");
					string what = xml.GetAttribute("What");
					string which = xml.GetAttribute("Which");
					string whichBlocked = xml.GetAttribute("WhichWhenBlocked");
					string jolt = xml.GetAttribute("Jolt");
					string parented = xml.GetAttribute("Parented");
					
					bool good = true;
					HitBurst hb = new HitBurst();
					bool foundAction = false;
					foreach(FightAction fa in ContentModel.Singleton.actions) {
						if(fa.tag.Equals(actionTag)) {
							foundAction = true;
							hb.When = fa;
							break;
						}
					}
					hb.Prefab = Resources.Load("Particles/" + which);
					hb.BlockedPrefab = Resources.Load("Particles/" + whichBlocked);
					if(hb.BlockedPrefab == null) {
						hb.BlockedPrefab = hb.Prefab;
					}
					bool knownWho = who != null && whoLookup.ContainsKey(who);
					good &= foundAction;
					good &= knownWho;
					good &= what != null;
					good &= hb.Prefab != null;
					hb.WhatBone = what;
					if(knownWho) {
						hb.Who = whoLookup[who];
					}
					hb.Parented = (parented == null) ? false : parented.ToLower().Equals("true");
					if(!float.TryParse(jolt, out hb.Jolt)) {
						hb.Jolt = 0;
					}
					
					if(good) {
						hitBursts.Add(hb);
					} else {
						Debug.LogWarning("Invalid particle effect descriptor on line " + xml.LineNumber);
					}
				} else if(xml.Name.Equals("ComplexAnimation")) {
					// The list is created before validation and cleared again if the element is
					// rejected.
					steps = new List<AnimationStep>();
					
					string durationText = xml.GetAttribute("Duration");
					
					if(durationText == null) {
						Debug.Log("Complex animations description is missing duration! Line " + xml.LineNumber);
						steps = null;
						continue;
					}
					float duration = float.Parse(durationText);					
					string tag = xml.GetAttribute("Tag");
					
					if(tag == null) {
						Debug.Log("Complex animations descriptor contains untagged sequences!");						
						steps = null;						
					} else {					
						// The list is stored by reference, so the Step elements that follow fill
						// the stored entry.
						complexAnimations[tag] = steps;
						complexAnimationDurations[tag] = duration;
					}
				} 
			}
		}
		xml.Close();
		reader.Close();
		
		// Frees assets nothing references any longer, including the text asset just parsed.
		Resources.UnloadUnusedAssets();
	}
}
