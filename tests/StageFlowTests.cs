/*
 * Builds small scenes through Host, registering scene builders by name and driving frames and
 * time, then checks the stage-flow components by their effects. Boot registers a scene whose Core
 * object carries GameEvents, LoadingState, GlobalModel and StageSelector, and StageSelector then
 * loads the named level. The facts that need the event queue go through Boot and LoadFirstScene;
 * the others assemble components directly. Each fact starts with TestWorld.Fresh.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// Rules of the stage flow: GameEvents, IngressHandler, ViewNode chains, puppet swaps, the standing camera, a
/// SmoothTracker, state filters.
public class StageFlowTests {
	/// <summary>
	/// Parenting through transform.parent builds the named hierarchies that the puppet swap matches
	/// and that FindChild paths such as hips/ribs walk.
	/// </summary>
	static GameObject Obj (string name, GameObject parent = null) {
		GameObject g = new GameObject();
		g.name = name;
		if (parent != null) g.transform.parent = parent.transform;
		return g;
	}

	/// The boot scene's persistent objects that the flow reads; StageSelector then loads defaultLevel.
	static void Core (string defaultLevel) {
		// All four components share one object, which is how the first fact reaches LoadingState
		// with GetComponent on the GameEvents singleton.
		GameObject g = Obj("Core");
		g.AddComponent<GameEvents>();
		g.AddComponent<LoadingState>();
		g.AddComponent<GlobalModel>();
		g.AddComponent<StageSelector>().defaultLevel = defaultLevel;
	}

	static void Boot (string defaultLevel) {
		Directory.CreateDirectory(Host.dataPath); // GlobalModel.flush writes there on each launch
		// Only registers a builder; Core runs once LoadFirstScene is called, and the level seen
		// after that settles is defaultLevel.
		Host.RegisterScene("Boot", () => Core(defaultLevel));
	}

	static ViewNode Node (string name, float shift, float linger) {
		GameObject g = Obj(name);
		g.AddComponent<Camera>();
		ViewNode n = g.AddComponent<ViewNode>();
		// A straight-line easing; a node's turn in a chain lasts shift plus linger, e.g. 1 + 0.5 =
		// 1.5 s for ShotA below.
		n.easingCurve = new AnimationCurve((0f, 0f), (1f, 1f));
		n.shiftDuration = shift;
		n.linger = linger;
		return n;
	}

	[Fact]
	public void GameEventsCountWinsWaitForStageLoadsAndRestartTheStageOnFailure () {
		TestWorld.Fresh();
		Boot("01 Dojo");
		foreach (string s in new[] { "01 Dojo", "02 Forest", "Shop" }) Host.RegisterScene(s, () => {});
		Host.LoadFirstScene();
		Host.Frame();
		Assert.Equal("01 Dojo", Application.loadedLevelName);

		GameEvents ge = GameEvents.Singleton;
		LoadingState loading = ge.GetComponent<LoadingState>();
		ge.Add(new StageLoadEvent { SceneName = "02 Forest" });
		ge.Add(new StageLoadEvent { SceneName = "Shop" });
		ge.Add(new StandingEvent());
		// Points added before the launch: the launch flushes them, leaving pendingPoints at zero
		// while points keeps the 40.
		GlobalModel.singleton.points += 40;

		// Each Won launch adds a win and starts the queued StageLoadEvent; the scene changes only
		// in the following frame.
		ge.LaunchNextGameEvent(FightResults.Won);
		Assert.Equal(1, ge.wins);
		Assert.Equal(0, GlobalModel.singleton.pendingPoints); // flushed on launch
		Assert.Equal(40, GlobalModel.singleton.points);
		Host.Frame();
		Assert.Equal("02 Forest", Application.loadedLevelName);
		Assert.True(loading.isLoading); // still pending in the frame the scene loaded
		Host.Frame();
		Assert.False(loading.isLoading);

		ge.LaunchNextGameEvent(FightResults.Won);
		Assert.Equal(2, ge.wins);
		// Enough frames for the load to finish; the queued StandingEvent still waits, and Peek
		// shows it without launching it.
		Host.Run(0.1f);
		Assert.Equal("Shop", Application.loadedLevelName);
		Assert.IsType<StandingEvent>(ge.Peek());

		// A failed fight drops the queue and goes back to the last stage, not the current scene.
		ge.LaunchNextGameEvent(FightResults.Failed);
		Assert.Null(ge.currentEvent);
		Assert.Null(ge.Peek());
		Assert.Equal(0, ge.wins);
		Host.Frame();
		Assert.Equal("02 Forest", Application.loadedLevelName);
	}

	[Fact]
	public void IngressHandlerPrefersTheLastHandlerForThePreviousLevelElseTheLastDefault () {
		TestWorld.Fresh();
		Boot("Elsewhere");
		// An IngressHandler without handlers only records its scene as the previous level.
		Host.RegisterScene("Elsewhere", () => Obj("Ingress").AddComponent<IngressHandler>());
		ViewNode[] nodes = new ViewNode[4];
		Host.RegisterScene("01 Dojo", () => {
			Obj("Config").AddComponent<LocalFightConfiguration>().enemyTag = "Ninja";
			for (int i = 0; i < 4; i++) nodes[i] = Node("Shot" + i, 1, 1);
			IngressHandler ih = Obj("Ingress").AddComponent<IngressHandler>();
			// Handlers 0 and 2 both match Elsewhere, and 1 and 3 are both defaults; the expected
			// picks are 2 and 3, the later of each pair, so array order decides. Only handler 2
			// sets followWithFight.
			ih.handlers = new[] {
				new IngressHandler.Handler { whereFrom = "Elsewhere", firstCutsceneNode = nodes[0] },
				new IngressHandler.Handler { whereFrom = "Nowhere", firstCutsceneNode = nodes[1], mayActAsDefault = true },
				new IngressHandler.Handler { whereFrom = "Elsewhere", firstCutsceneNode = nodes[2], followWithFight = true },
				new IngressHandler.Handler { whereFrom = "Nowhere", firstCutsceneNode = nodes[3], mayActAsDefault = true },
			};
		});
		Host.LoadFirstScene();
		Host.Run(0.1f);
		Assert.Equal("Elsewhere", Application.loadedLevelName);

		Application.LoadLevel("01 Dojo");
		Host.Run(0.1f);
		GameEvents ge = GameEvents.Singleton;
		// Arriving from Elsewhere picks handler 2: its chain is the current cutscene, only its
		// camera is enabled, and the queued FightEvent takes the configuration's enemy tag.
		Assert.Same(nodes[2], ((CutsceneEvent)ge.currentEvent).firstNodeInChain);
		Assert.True(nodes[2].camera.enabled);
		Assert.False(nodes[0].camera.enabled);
		Assert.Equal("Ninja", Assert.IsType<FightEvent>(ge.Peek()).antagonistTag);

		// Coming from the stage itself no handler matches: the last default is used.
		Application.LoadLevel("01 Dojo");
		Host.Run(0.1f);
		Assert.Same(nodes[3], ((CutsceneEvent)ge.currentEvent).firstNodeInChain);
		// Handler 3 has no followWithFight, so a StandingEvent is queued instead of a fight.
		Assert.IsType<StandingEvent>(ge.Peek());
	}

	[Fact]
	public void ViewNodeChainFiresScriptsOnceHandsOverAndLaunchesTheNextEvent () {
		TestWorld.Fresh();
		Boot("Shots");
		ViewNode a = null, b = null;
		Camera main = null;
		GameObject early = null, late = null;
		Host.RegisterScene("Shots", () => {
			main = Obj("Main Camera").AddComponent<Camera>();
			main.tag = "MainCamera";
			GameObject dest = Obj("Mark");
			dest.transform.position = new Vector3(5, 0, 0);
			early = Obj("Early");
			late = Obj("Late");
			a = Node("ShotA", 1, 0.5f);
			b = Node("ShotB", 0.5f, 0);
			a.next = b;
			MoveObject timed = a.gameObject.AddComponent<MoveObject>();
			timed.executionTime = 0.3f;
			timed.objectToMove = early.transform;
			timed.destination = dest.transform;
			MoveObject atEnd = a.gameObject.AddComponent<MoveObject>();
			atEnd.executeOnEnd = true;
			atEnd.objectToMove = late.transform;
			atEnd.destination = dest.transform;
		});
		Host.RegisterScene("Next", () => {});
		Host.LoadFirstScene();
		Host.Run(0.1f);

		GameEvents ge = GameEvents.Singleton;
		ge.Add(new CutsceneEvent { firstNodeInChain = a });
		ge.Add(new StageLoadEvent { SceneName = "Next" });
		// The times below count from this launch: 0.5, then 1.3, 1.7 and 2.3 s.
		ge.LaunchNextGameEvent();
		Host.Run(0.5f);
		Assert.Equal(5, early.transform.position.x);
		Assert.Equal(0, late.transform.position.x);
		Assert.Same(a.camera, Camera.main);
		Assert.Equal("Untagged", main.tag);

		// Moved back by hand: if the timed script fired again before ShotA ends, early would
		// return to x 5.
		early.transform.position = Vector3.zero;
		Host.Run(0.8f); // 1.3 s of A's 1.5
		Assert.Equal(0, early.transform.position.x);
		Assert.Equal(0, late.transform.position.x);

		// At 1.7 s ShotA's 1.5 s are over: the end script has run, the timed one has not repeated,
		// and ShotB's camera has taken over while the scene is still Shots.
		Host.Run(0.4f);
		Assert.Equal(5, late.transform.position.x);
		Assert.DoesNotContain(TestWorld.Lines, l => l.Contains("StartEvent was called multiple times"));
		Assert.Equal(0, early.transform.position.x);
		Assert.False(a.camera.enabled);
		Assert.Same(b.camera, Camera.main);
		Assert.Equal("Shots", Application.loadedLevelName);

		// By 2.3 s ShotB's 0.5 s, begun at 1.5, have passed, so the end of the chain launches the
		// queued StageLoadEvent.
		Host.Run(0.6f);
		Assert.Equal("Next", Application.loadedLevelName);
	}

	[Fact]
	public void PuppetSwapMovesEverySwappableReferenceToTheNewFigure () {
		TestWorld.Fresh();
		GameObject hero = null, hips = null, ribs = null, other = null;
		ViewNode shot = null;
		MoveObject move = null;
		AnnexPuppet annex = null;
		StandingController standing = null;
		Host.RegisterScene("Stage", () => {
			hero = Obj("Hero", Obj("Stage"));
			hero.AddComponent<Puppet>().Who = Puppet.IWho.Protagonist;
			hero.AddComponent<Animation>().AddClip(new AnimationClip("idle", 1), "idle");
			hero.transform.position = new Vector3(3, 0, 1);
			hips = Obj("hips", hero);
			ribs = Obj("ribs", hips);
			other = Obj("Other");
			shot = Node("Shot", 1, 1);
			shot.position1 = hero.transform;
			shot.target1 = ribs.transform;
			shot.target2 = other.transform;
			move = shot.gameObject.AddComponent<MoveObject>();
			move.objectToMove = hips.transform;
			annex = Obj("Annex").AddComponent<AnnexPuppet>();
			annex.puppets = new[] { other.transform, hero.transform };
			standing = Obj("Standing").AddComponent<StandingController>();
			standing.puppetRoot = hero.transform;
		});
		// The replacement has children with the same names, so references into the old hero's hips
		// and ribs have counterparts in the clone.
		GameObject model = Host.BuildAsset(() => {
			GameObject m = Obj("Model");
			Obj("ribs", Obj("hips", m));
			return m;
		});
		Host.LoadFirstScene();

		// Each reference into the old hero moves to the transform at the same path in the clone,
		// while references to Other stay; the clone takes the old position and the idle clip.
		Transform figure = PuppetSwapper.swapPuppet(hero.transform, model, true);
		Assert.Equal("Model(Clone)", figure.name);
		Assert.Same(figure, shot.position1);
		Assert.Same(figure.FindChild("hips/ribs"), shot.target1);
		Assert.NotNull(shot.target1);
		Assert.Same(other.transform, shot.target2);
		Assert.Same(figure.FindChild("hips"), move.objectToMove);
		Assert.Same(other.transform, annex.puppets[0]);
		Assert.Same(figure, annex.puppets[1]);
		Assert.Same(figure, standing.puppetRoot);
		Assert.Equal(new Vector3(3, 0, 1), figure.position);
		Assert.NotNull(figure.animation.GetClip("idle"));
		// The old hero is gone by the next frame; Unity's overloaded equality makes a destroyed
		// object compare equal to null.
		Host.Frame();
		Assert.True(hero == null);

		// The new figure is a root object; it is swapped in turn.
		Transform nextFigure = PuppetSwapper.swapPuppet(figure, model, true);
		Assert.Same(nextFigure, shot.position1);
		Assert.Same(nextFigure.FindChild("hips/ribs"), shot.target1);
	}

	[Fact]
	public void AStandingCameraEnabledWithoutATargetWaitsForOneThenStandsBehindIt () {
		TestWorld.Fresh();
		GameObject cam = Obj("StandingCamera");
		cam.AddComponent<Camera>();
		StandingCamera standing = cam.AddComponent<StandingCamera>();
		Host.Run(0.2f);
		Assert.DoesNotContain(TestWorld.Lines, l => l.StartsWith("exception"));

		GameObject hero = Obj("Hero");
		hero.transform.position = new Vector3(5, 0, 0);
		standing.target = hero.transform;
		Host.Run(1.5f); // eased in: 10 behind, 6 up, 3 to the right
		// The hero at (5, 0, 0) plus the offset (3, 6, -10) gives (8, 6, -10).
		Assert.True((new Vector3(8, 6, -10) - cam.transform.position).magnitude < 0.001f);
	}

	[Fact]
	public void ASmoothTrackerKeepsItsRelativeOffsetTurnedWithItsTarget () {
		TestWorld.Fresh();
		GameObject hand = Obj("Hand");
		hand.transform.position = new Vector3(1, 0, 0);
		hand.transform.rotation = Quaternion.Euler(0, 90, 0); // facing +x
		SmoothTracker sword = Obj("Sword").AddComponent<SmoothTracker>();
		sword.target = hand.transform;
		sword.relativeOffset = new Vector3(0, 0, 4); // 4 ahead of the hand
		Host.Frame(); // over 3 away: snaps
		// The hand's 90 degree turn about y maps the local (0, 0, 4) to (4, 0, 0); added to the
		// hand at (1, 0, 0) it gives (5, 0, 0), 5 from the sword's start at the origin.
		Assert.True((new Vector3(5, 0, 0) - sword.transform.position).magnitude < 0.001f);
	}

	[Fact]
	public void StateFiltersReadOnceWriteUnlessReadOnlyAndCombine () {
		TestWorld.Fresh();
		// The cache is static and shared between filters, so it is emptied first, before any
		// values are read.
		PersistentStateFilter.clearStateCache();
		PlayerPrefs.SetInt("door", 1);
		PlayerPrefs.SetInt("Ninja", 1);
		PersistentStateFilter door = null, writer = null;
		GameObject both = null, negated = null, none = null;
		Host.RegisterScene("Stage", () => {
			Obj("Config").AddComponent<LocalFightConfiguration>().enemyTag = "Ninja";
			both = Obj("Both");
			door = both.AddComponent<PersistentStateFilter>();
			door.stateTag = "door";
			both.AddComponent<PersistentStateFilter>().stateTag = "key";
			negated = Obj("Negated");
			PersistentStateFilter notKey = negated.AddComponent<PersistentStateFilter>();
			notKey.stateTag = "key";
			notKey.negative = true;
			negated.AddComponent<PersistentStateFilter>().pollFightConfiguration = true;
			writer = Obj("Writer").AddComponent<PersistentStateFilter>();
			writer.stateTag = "door";
			writer.readOnly = false;
			none = Obj("None");
		});
		Host.LoadFirstScene();
		writer.state = true; // before its Start: the tag is prepared for the write
		Assert.Equal(1, PlayerPrefs.GetInt("door"));
		// Runs each filter's Start, which reads its tag once.
		Host.Frame();

		Assert.True(door.state);
		door.state = false; // read-only: ignored
		Assert.True(door.state);
		Assert.Equal(1, PlayerPrefs.GetInt("door"));
		writer.state = false;
		Assert.Equal(0, PlayerPrefs.GetInt("door"));
		Assert.False(door.state); // the shared cache follows the write
		PlayerPrefs.SetInt("door", 1);
		Assert.False(door.state); // read once: later changes in the prefs are not seen
		writer.state = true;

		// With door true and key unset, And gives false and Or gives true; for Negated, not-key
		// and the fight-configuration check are both true. The last argument is the result for an
		// object with no filters, as None shows.
		Assert.False(PersistentStateFilter.pollFilters(both, PersistentStateFilter.FilterOp.And, true));
		Assert.True(PersistentStateFilter.pollFilters(both, PersistentStateFilter.FilterOp.Or, false));
		Assert.True(PersistentStateFilter.pollFilters(negated, PersistentStateFilter.FilterOp.And, false));
		Assert.True(PersistentStateFilter.pollFilters(none, PersistentStateFilter.FilterOp.Or, true));
		Assert.False(PersistentStateFilter.pollFilters(none, PersistentStateFilter.FilterOp.And, false));
	}
}
