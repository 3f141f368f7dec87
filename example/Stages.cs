using System.Reflection;
using UnityEngine;

// The stage scenes "01 Dojo" (a training fight: TrainingSpecification) and "02 Forest" (a plain fight), built by one
// shared builder (Common) where they are alike. The hero's Puppet stands at (-3, 0, 0) facing +x, the opponent's further
// along x (Dojo 3, Forest 7) facing -x, both under "Cast"; the FightPositioner is at the origin; the "BattleKit" (hidden
// until a fight) holds the Metacontroller, its HUD, "Main Camera", "HUDCamera" and "ItemCamera".
//
// Flow. Coming from the Opening, the Dojo plays its entry cutscene, then the training fight: six cards (TrainingSpec),
// each pausing the fight until a gesture (the first and last: any; then strike E, block S, dodge W, parry N, the trainer
// jabbing before the last three), then the plain fight. The end of any fight reloads the stage (nothing more is queued),
// whose return cutscene (it also deletes the training) leads to standing; so does a reboot into the stage. Entered from
// the Dojo, the Forest plays its ambush cutscene ("prefight": fight music), then the fight.
// Each training card carries a NotadukenMain: its glow (NotadukenVisual) follows the card and, once the card is gone,
// stops emitting and removes itself (the game prints `Blink out`). The ambush's camera carries a Whoosher: as the
// camera speeds up it plays a whoosh (`sound: whooshLow` or `whooshHigh`), not again while that plays.
//
// While standing, the StandingCamera looks along +x from (-9, 2.5, -1) (after it has eased in, a second after standing
// starts). Clicks (`down X Y` then `up`) at these pixels hit (2-unit boxes, about +-30 pixels):
//   01 Dojo    (525, 240) ExitToForest  -> loads "02 Forest"; open only once the trainer is beaten
//              (275, 240) SparringMat   -> the fight again, then standing; open only while the trainer is unbeaten
//              (400, 344) GoldCoin      -> +50 gold, "You found 50 gold." (once per save)
//              (525, 344) TonicFlask    -> one swift tonic (every visit)
//              (275, 344) TrainingScroll-> shown and takeable once the trainer is beaten; sets the flag "dojoScroll"
//                                          (the Forest's Shrine shows once it is set)
//   02 Forest  (525, 240) NestPath      -> loads "birdFight"; open only once the brigand is beaten
//              (275, 240) BrigandCamp   -> the fight, then the victory cutscene (ReturnToMenu); only while unbeaten
//              (400, 157) ForestGate    -> the finale cutscene, then New Game+ (NewGamePlusser) and the Opening; open
//                                          once the brigand is beaten
//              (400, 344) GoldCoin      -> +80 gold
// In a fight the NGUI buttons send to the BattleKit: `click BattleKit PausePressed` (pause/resume; ignored while
// training), `click BattleKit ExitPressed` (back to the stage), `click BattleKit OnTapHeal` / `OnTapBoost` (potion,
// tonic), `click GuardButton fireNow` (a block). The in-fight item list (ItemCamera) puts its first button (the potion)
// at (688, 384) and the next 96 pixels lower; a swipe starting on one and going right sends its item, e.g.
// `swipe 650 354 750 454` (diagonal, so no E is read on the way). Keys: arrows give N/S/E/W, LeftControl+W leaves the
// opponent a sliver, Fire2 (LeftAlt) removes one mark of the tap special. In editor mode every mouse down is also a tap
// (T: focus), which outside training opens the tap special: until its flurry has been done, a swipe's direction is
// dropped while the marks are up; arrow keys send directions without the tap.
// What the host shows (Readout): 3D texts (cutscene messages, training cards, pickup messages) as `text: <words>`, each
// camera that comes on (cutscene shots, "Main Camera" in a fight, "StandingCamera") as `view: <object>`, and the pause
// menu as `shown: PauseMenu` / `hidden: PauseMenu`.
public static class Stages {
	/// <summary>What a stage's builders share: the puppets, the standing camera and the cutscene targets.</summary>
	class Stage {
		public Transform hero, enemy;
		public StandingCamera standingCamera;
		public Transform standingCameraTransform;
	}

	// ---- 01 Dojo ----

	public static void BuildDojo () {
		Stage s = Common("Trainer", "trainer", 0.2f, 3f);
		GameObject training = TrainingSpec();

		Transform scenery = Build.Obj("Scenery").transform;
		scenery.gameObject.AddComponent<DisperseOnLoad>();
		GameObject incense = Build.Obj("Incense", scenery, new Vector3(-1f, 0.5f, 3f));
		incense.AddComponent<ParticleSystem>().duration = 30f;
		Build.Add<AudioSource>(incense, a => a.clip = Assets.Sound("windChimes", 2f));
		incense.active = false;
		GameObject dummy = Build.Obj("Dummy", scenery, new Vector3(0, 0, 2.5f));
		dummy.AddComponent<Renderer>();
		dummy.AddComponent<InvisibleInFight>();

		// Entry: a wide shot (gong, incense lit, the hero walks in), the trainer's challenge, then the bow.
		ViewNode bow = Build.Shot("DojoBow", new Vector3(0, 2f, -5f), new Vector3(0, 1.8f, -4f), s.hero, s.enemy, 40f, 35f);
		Script<AddChild>(bow, 0.3f, a => {
			a.target = View.FindChild(s.hero, "hips");
			a.prefab = Build.Asset(() => Dust());
		});
		Script<PlaySound>(bow, 1f, p => p.clip = Assets.Sound("bow", 0.8f));
		ViewNode challenge = Build.Shot("DojoChallenge", new Vector3(1.5f, 1.8f, -2.5f), null, View.FindChild(s.enemy, "neck_000"), null, 35f, 0f);
		challenge.next = bow;
		Script<AnimationStart>(challenge, 0.2f, a => {
			a.Widget = s.enemy.animation;
			a.Sequence = "taunt";
		});
		Script<ShowTextMessage>(challenge, 0.5f, t => {
			t.prefab = Message("TrainerWords", "Trainer: Show me what you have learned.");
			t.duration = 1.5f;
		});
		ViewNode wide = Build.Shot("DojoWide", new Vector3(-9f, 5f, -9f), new Vector3(-6f, 4f, -7f), View.FindChild(s.hero, "hips"), View.FindChild(s.enemy, "hips"), 50f, 40f);
		wide.next = challenge;
		Build.Add<AnnexPuppet>(wide.gameObject, a => a.puppets = new Transform[] { s.hero, s.enemy });
		Script<PlaySound>(wide, 0.1f, p => p.clip = Assets.Sound("gong", 2.5f));
		Script<StartStuff>(wide, 0.4f, st => st.Startables.Add(incense));
		Script<HandleStupidWalkinProblem>(wide, 0.8f, h => {
			h.puppet = s.hero;
			h.step = 1f;
		});

		// Return (after any fight here): the training is over for good (Deleter), then a look at the forest path.
		Transform exit = Exit("ExitToForest", new Vector3(5f, 2.5f, -5.2f), false, Load("02 Forest")).transform;
		ViewNode gate = Build.Shot("DojoGatePan", new Vector3(-4f, 3f, 2f), new Vector3(-2f, 3f, 0f), null, null, 45f, 0f);
		Build.Add<TargetedCamera>(gate.gameObject, t => t.target = exit.gameObject);
		Script<ShowTextMessage>(gate, 0.3f, t => {
			t.prefab = Message("PathWords", "East lies the forest path.");
			t.duration = 1.5f;
		});
		ViewNode back = Build.Shot("DojoReturn", new Vector3(-6f, 2.5f, -4f), null, View.FindChild(s.hero, "neck_000"), null, 40f, 0f);
		back.next = gate;
		Script<Deleter>(back, 0.1f, d => d.deletionQueue.Add(training));
		Script<PlaySound>(back, 0.2f, p => p.clip = Assets.Sound("bow", 0.8f));
		Script<AnimationStart>(back, 0.5f, a => {
			a.Widget = s.hero.animation;
			a.Sequence = "idle";
			a.fade = true;
			a.fadeTime = 0.3f;
		});

		Ingress(s, Handler("Opening", wide, true, false), Handler("01 Dojo", back, false, true));

		Exit("SparringMat", new Vector3(5f, 2.5f, 3.2f), true, Fight()).followWithStanding = true;
		Gold(50, new Vector3(5f, 6f, -1f));
		Tonic(new Vector3(5f, 6f, -5.2f));
		ScrollPickup(new Vector3(5f, 6f, 3.2f));

		GameObject sign = Build.Obj("RoundSign", null, new Vector3(6f, 4f, 0));
		sign.AddComponent<TextMesh>();
		sign.AddComponent<NewGamePlusIndicator>();
		sign.AddComponent<Readout>();
		GameObject board = Build.Obj("TrainingBoard", null, new Vector3(6f, 1.5f, 2f));
		board.AddComponent<UICheckbox>();
		Build.Add<CheckStateMonitor>(board, c => c.prefKey = "trainer");
		Build.Obj("EnemyForceReset").AddComponent<EnemyForceReset>();
		Build.Obj("MouseOff").AddComponent<MouseOff>();
		Build.Obj("Enemy Positioner", null, new Vector3(3f, 0, 0)).AddComponent<SelfDeleteImmediately>();
	}

	/// <summary>
	/// The Dojo's training: a welcome card, then strike, block, dodge and parry cards that pause until the asked action,
	/// the trainer jabbing for the last three; then the "fight!" card, after which the plain fight runs.
	/// </summary>
	static GameObject TrainingSpec () {
		return Build.Add<TrainingSpecification>(Build.Obj("Training"), t => t.steps = new TrainingStep[] {
			Step("", "", "Welcome to the dojo. Tap or swipe to begin."),
			Step("", "strike", "Swipe right to strike."),
			Step("enemyJab", "block", "He jabs! Swipe down to block."),
			Step("enemyJab", "dodge", "Swipe left to dodge."),
			Step("enemyJab", "intercept", "Swipe up to parry."),
			Step("", "", "Training is over. Fight!"),
		}).gameObject;
	}

	/// <summary>A card that pauses until endOnAction (or, when empty, any gesture); only that action is let through.</summary>
	static TrainingStep Step (string enemyAction, string endOnAction, string words) {
		return new TrainingStep {
			enemyAction = enemyAction,
			offset = enemyAction.Length > 0 ? 0.2f : 0.5f,
			messagePrefab = Build.Asset(() => Card(words)),
			pauseForAction = true,
			endOnAction = endOnAction,
			validActions = endOnAction.Length > 0 ? new string[] { endOnAction } : new string[0],
		};
	}

	/// <summary>The Dojo's scroll: visible and takeable once the trainer is beaten and until taken (flag "dojoScroll").</summary>
	static void ScrollPickup (Vector3 at) {
		GameObject scroll = Build.Obj("TrainingScroll", null, at);
		Build.Box(scroll, new Vector3(2f, 2f, 2f));
		Build.Obj("Mesh", scroll.transform).AddComponent<Renderer>();
		PersistentStateFilter taken = Build.Add<PersistentStateFilter>(scroll, f => {
			f.stateTag = "dojoScroll";
			f.negative = true;
			f.readOnly = false;
		});
		PersistentStateFilter beaten = Build.Add<PersistentStateFilter>(scroll, f => f.pollFightConfiguration = true);
		Build.Add<StateFilterPickup>(scroll, p => {
			p.assignmentFilter = taken;
			p.permissionFilter = beaten;
			p.textMessage = Message("ScrollWords", "You found the trainer's scroll.");
		});
		Build.Add<StateFilterVisibility>(scroll, v => v.testContinually = true);
	}

	// ---- 02 Forest ----

	public static void BuildForest () {
		Stage s = Common("Brigand", "brigand", 0.5f, 7f);

		Transform scenery = Build.Obj("Scenery").transform;
		scenery.gameObject.AddComponent<DisperseOnLoad>();
		GameObject branch = Build.Obj("Branch", scenery, new Vector3(1f, 4f, 2f));
		Build.Obj("Lantern", branch.transform, new Vector3(0, -0.5f, 0)).AddComponent<Renderer>();
		GameObject mist = Build.Obj("Mist", scenery, new Vector3(0, 0.5f, 0));
		Build.Add<MeshFilter>(mist, f => f.mesh = new Mesh { vertexCount = 4 });
		MeshTranslucencyController mistColor = Build.Add<MeshTranslucencyController>(mist, m => m.initialColor = Color.white);
		Transform nest = Build.Obj("NestPivot", scenery, new Vector3(4f, 12f, 0)).transform;
		GameObject bird = Build.Obj("CirclingBird", nest);
		Build.Add<Orbiter>(bird, o => {
			o.radius = 6f;
			o.temporalScaleFactor = 0.5f;
		});
		Build.Add<MatchPosition>(Build.Obj("BirdShadow", scenery), m => m.Matchee = bird);
		Transform ambushMark = Build.Obj("AmbushMark", scenery, new Vector3(3f, 0, 0)).transform;
		ambushMark.rotation = Quaternion.Euler(0, -90f, 0);
		GameObject shrine = Build.Obj("Shrine", null, new Vector3(7f, 1f, -3f));
		Build.Obj("Mesh", shrine.transform).AddComponent<Renderer>();
		Build.Add<PersistentStateFilter>(shrine, f => f.stateTag = "dojoScroll");
		shrine.AddComponent<StateFilterVisibility>();

		// Entry from the Dojo ("prefight": fight music): leaves fall, the mist lifts, a lantern drops, the brigand steps out.
		ViewNode threat = Build.Shot("ForestThreat", new Vector3(1.5f, 1.8f, -2.5f), null, View.FindChild(s.enemy, "neck_000"), null, 35f, 0f);
		Script<AnimationStart>(threat, 0.2f, a => {
			a.Widget = s.enemy.animation;
			a.Sequence = "taunt";
			a.fade = true;
			a.fadeTime = 0.2f;
		});
		Script<ShowTextMessage>(threat, 0.4f, t => {
			t.prefab = Message("BrigandWords", "Brigand: Your gold or your life!");
			t.duration = 1.5f;
		});
		ViewNode ambush = Build.Shot("prefight ForestAmbush", new Vector3(-8f, 4f, -8f), new Vector3(-6f, 3f, -6f), View.FindChild(s.hero, "hips"), View.FindChild(s.enemy, "hips"), 50f, 40f);
		ambush.next = threat;
		// The camera's swoop whooshes as it speeds up.
		ambush.gameObject.AddComponent<AudioSource>();
		Build.Add<Whoosher>(ambush.gameObject, w => {
			w.observedEntity = ambush.transform;
			w.observeInWorldSpace = true;
			w.clips = new AudioClip[] { Assets.Sound("whooshLow", 0.5f), Assets.Sound("whooshHigh", 0.5f) };
		});
		ParticleSystem leaves = Build.Obj("FallingLeaves", ambush.transform, new Vector3(0, 3f, 6f)).AddComponent<ParticleSystem>();
		leaves.emissionRate = 200f;
		leaves.gameObject.AddComponent<AbandonParent>();
		Script<PlaySound>(ambush, 0.1f, p => p.clip = Assets.Sound("birdCall", 1f));
		Script<Spigot>(ambush, 0.2f, sp => {
			sp.system = leaves;
			sp.percentPerSecond = 90f;
		});
		Script<MeshFader>(ambush, 0.3f, m => {
			m.meshTranslucencyController = mistColor;
			m.duration = 1.2f;
			m.alphaCurve = new AnimationCurve((0f, 1f), (1f, 0f));
		});
		Script<Dropper>(ambush, 0.8f, d => {
			d.itemToDrop = branch;
			d.dropFirstChild = true;
		});
		Script<MoveObject>(ambush, 1.2f, m => {
			m.objectToMove = s.enemy;
			m.destination = ambushMark;
			m.applyRotation = true;
		});

		// Return (any other way in): wind in the trees, then standing.
		ViewNode back = Build.Shot("ForestReturn", new Vector3(-6f, 2.5f, -4f), new Vector3(-5f, 2.5f, -3f), View.FindChild(s.hero, "neck_000"), null, 40f, 0f);
		Script<PlaySound>(back, 0.2f, p => p.clip = Assets.Sound("forestWind", 1.5f));

		Ingress(s, Handler("01 Dojo", ambush, true, false), Handler("02 Forest", back, false, true));

		// The rematch's victory: the fighters stay where the fight left them (DisableAnnexPostFight), then back to the stage.
		ViewNode victory = Build.Shot("ForestVictory", new Vector3(-2f, 2f, -4f), new Vector3(-1f, 2.5f, -3f), View.FindChild(s.hero, "neck_000"), null, 40f, 30f);
		Build.Add<AnnexPuppet>(victory.gameObject, a => a.puppets = new Transform[] { s.hero, s.enemy });
		victory.gameObject.AddComponent<DisableAnnexPostFight>();
		Script<PlaySound>(victory, 0.1f, p => p.clip = Assets.Sound("fanfare", 1.5f));
		Script<AnimationStart>(victory, 0.2f, a => {
			a.Widget = s.hero.animation;
			a.Sequence = "powerUp";
		});
		Script<ShowTextMessage>(victory, 0.3f, t => {
			t.prefab = Message("VictoryWords", "Victory!", true);
			t.duration = 1.5f;
		});
		Script<ReturnToMenu>(victory, 0f, r => r.executeOnEnd = true);

		// The finale: the journey is over; a new round begins (New Game+, back to the opening).
		ViewNode farewell = Build.Shot("FinaleFarewell", new Vector3(0, 6f, -6f), new Vector3(0, 9f, -8f), s.hero, null, 50f, 60f);
		Script<ShowTextMessage>(farewell, 0.2f, t => {
			t.prefab = Message("FinaleWords", "The forest is at peace. Your journey begins anew.");
			t.duration = 1.5f;
		});
		Script<NewGamePlusser>(farewell, 0f, n => n.executeOnEnd = true);
		ViewNode road = Build.Shot("FinaleRoad", new Vector3(-6f, 2f, -2f), new Vector3(-4f, 2f, -1f), View.FindChild(s.hero, "hips"), null, 45f, 0f);
		road.next = farewell;
		Script<PlaySound>(road, 0.3f, p => p.clip = Assets.Sound("gong", 2.5f));

		Exit("NestPath", new Vector3(5f, 2.5f, -5.2f), false, Load("birdFight"));
		Exit("BrigandCamp", new Vector3(5f, 2.5f, 3.2f), true, Fight(), Cutscene(victory));
		Exit("ForestGate", new Vector3(5f, -0.3f, -1f), false, Cutscene(road));
		Gold(80, new Vector3(5f, 6f, -1f));

		Build.Add<PositionMatcher>(Build.Obj("Sky"), p => p.other = s.standingCameraTransform);
	}

	// ---- the shared builder ----

	/// <summary>
	/// What both stages hold: the puppets and their swapper, the fight configuration, the BattleKit with
	/// its activator and positioner, standing, the sword, the foreground camera and the music (the stage's own track).
	/// </summary>
	static Stage Common (string enemyPrefab, string enemyTag, float difficulty, float enemyX) {
		Stage s = new Stage();
		Transform cast = Build.Obj("Cast").transform;
		s.hero = Fighter("Hero", "Protagonist", Puppet.IWho.Protagonist, cast, -3f, 90f);
		s.enemy = Fighter(enemyPrefab, "Antagonist", Puppet.IWho.Antagonist, cast, enemyX, -90f);
		Build.Obj("PuppetSwapper").AddComponent<PuppetSwapper>();

		LocalFightConfiguration config = Build.Add<LocalFightConfiguration>(Build.Obj("FightConfiguration"), c => {
			c.enemyTag = enemyTag;
			c.pointValue = 100;
		});
		typeof(LocalFightConfiguration).GetField("difficulty", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(config, difficulty);

		Build.Obj("FightPositioner");
		Metacontroller meta = BattleKit();
		GameObject kit = meta.gameObject;
		Build.Add<BattleActivator>(Build.Obj("BattleActivator"), b => {
			b.activationShunt = kit;
			b.metacontroller = meta;
			b.loadingState = kit.GetComponent<LoadingState>();
		});

		// The hero's sword follows his hand (SmoothTracker), and is turned for fighting (SwordFixer).
		GameObject sword = Build.Obj("Sword");
		Build.Add<SmoothTracker>(sword, t => {
			t.target = View.FindChild(s.hero, "swordContact");
			t.dampening = 0.05f;
		});
		GameObject blade = Build.Obj("Blade", sword.transform);
		blade.AddComponent<Renderer>();
		blade.AddComponent<SwordFixer>();
		Standing(s);

		Camera foreground = Build.Cam("ForegroundCamera", null, Vector3.zero, null, 60f);
		foreground.gameObject.AddComponent<MatchingCamera>();

		Build.Add<MusicConfiguration>(Build.Obj("MusicConfiguration"), m => {
			m.stage = Assets.Sound(Application.loadedLevelName.Substring(3).ToLower() + "Music", 60f); // dojoMusic, forestMusic
			m.fight = Assets.Sound("fightMusic");
		});
		return s;
	}

	/// <summary>A scene puppet (the swapper replaces it by the fighter's figure), under the cast, facing along x.</summary>
	static Transform Fighter (string prefab, string name, Puppet.IWho who, Transform cast, float x, float yaw) {
		GameObject p = Assets.Puppet(prefab, name, cast, new Vector3(x, 0, 0));
		p.transform.rotation = Quaternion.Euler(0, yaw, 0);
		Build.Add<Puppet>(p, q => q.Who = who);
		return p.transform;
	}

	/// <summary>The stage's IngressHandler, then the cutscene HUD's DoneOrFight label (after it, so it sees the queue).</summary>
	static void Ingress (Stage s, params IngressHandler.Handler[] handlers) {
		Build.Add<IngressHandler>(Build.Obj("IngressHandler"), i => i.handlers = handlers);
		Build.Label("ContinueLabel", Build.Obj("CutsceneHUD").transform).gameObject.AddComponent<DoneOrFight>();
	}

	static IngressHandler.Handler Handler (string whereFrom, ViewNode first, bool fight, bool isDefault) {
		return new IngressHandler.Handler {
			whereFrom = whereFrom,
			firstCutsceneNode = first,
			followWithFight = fight,
			mayActAsDefault = isDefault,
		};
	}

	/// <summary>StandingController (with an AnnexPuppet for both puppets) and the StandingCamera, off until standing.</summary>
	static void Standing (Stage s) {
		GameObject camObject = Build.Obj("StandingCamera", null, new Vector3(-9f, 2.5f, -1f));
		camObject.transform.rotation = Quaternion.Euler(0, 90f, 0);
		Camera cam = camObject.AddComponent<Camera>();
		cam.enabled = false;
		camObject.AddComponent<Readout>();
		s.standingCamera = Build.Add<StandingCamera>(camObject, c => {
			c.distance = 6f;
			c.verticalOffset = 2.5f;
			c.lateralOffset = 1f;
			c.enabled = false;
		});
		s.standingCameraTransform = camObject.transform;
		GameObject standing = Build.Obj("StandingController");
		Build.Add<AnnexPuppet>(standing, a => a.puppets = new Transform[] { s.hero, s.enemy });
		Build.Add<StandingController>(standing, c => {
			c.standingSequence = Assets.Clip("standing", 3f);
			c.standingCamera = s.standingCamera;
			c.puppetRoot = s.hero;
		});
	}

	/// <summary>
	/// The BattleKit, hidden by its BattleActivator until a fight: Metacontroller (first, so it starts before the HUD
	/// scripts that read its model), NewGesture, ItemButtonMapper, LoadingState, PersistentStateFilter, the cameras, the
	/// HUD and the in-fight item list.
	/// </summary>
	static Metacontroller BattleKit () {
		GameObject kit = Build.Obj("BattleKit");
		Transform k = kit.transform;
		Metacontroller meta = kit.AddComponent<Metacontroller>();
		NewGesture gesture = kit.AddComponent<NewGesture>();
		kit.AddComponent<ItemButtonMapper>();
		kit.AddComponent<LoadingState>();
		Build.Add<PersistentStateFilter>(kit, f => {
			f.readOnly = false;
			f.pollFightConfiguration = true;
		});
		kit.AddComponent<InFightMenu>();
		AudioSource audio = kit.AddComponent<AudioSource>();

		Camera main = Build.Cam("Main Camera", k, new Vector3(-4f, 2.5f, 4f), Vector3.zero, 50f, "MainCamera");
		Build.Add<CameraController>(main.gameObject, c => c.fightCamera = main);
		main.gameObject.AddComponent<WatcherController>();
		main.gameObject.AddComponent<FarWatcherController>();
		main.gameObject.AddComponent<Readout>();
		Camera hud = Build.UICam("HUDCamera", k, new Vector3(0, 30f, 0));
		Camera items = Build.UICam("ItemCamera", k, new Vector3(0, 40f, 0));

		Transform h = Build.Obj("HUD", k, new Vector3(0, 30f, 5f)).transform;
		GameObject bars = Build.Obj("LifeBars", h, new Vector3(0, 0.85f, 0));
		Build.Add<AspectInverse>(bars, a => a.camera = hud);
		UIFilledSprite heroBar = Build.Obj("HeroLifeBar", bars.transform, new Vector3(-0.8f, 0, 0)).AddComponent<UIFilledSprite>();
		UIFilledSprite enemyBar = Build.Obj("EnemyLifeBar", bars.transform, new Vector3(0.8f, 0, 0)).AddComponent<UIFilledSprite>();
		GameObject announce = Build.Obj("AnnounceRoot", h, new Vector3(0, 0.3f, 0));
		Build.Anim(announce, Assets.Clip("Announce", 2f));
		UILabel announceLabel = Build.Label("AnnounceLabel", announce.transform);
		GameObject point = Build.Obj("PointRoot", h, new Vector3(0.5f, 0.5f, 0));
		Build.Anim(point, Assets.Clip("SwipeOut", 0.8f));
		UILabel pointLabel = Build.Label("PointLabel", point.transform);
		Transform min = Build.Obj("PointMin", h, new Vector3(-1.4f, 0.5f, 0)).transform;
		Transform max = Build.Obj("PointMax", h, new Vector3(1.4f, 0.5f, 0)).transform;
		Build.Add<KeepBetweenUI>(point, b => {
			b.minPosition = min;
			b.maxPosition = max;
		});
		Build.Label("PendingPoints", h, new Vector3(0, 0.7f, 0)).gameObject.AddComponent<PointsDisplay>();
		UILabel blocks = Build.Label("BlockCounter", h, new Vector3(-1.3f, -0.8f, 0));

		GameObject pause = Button("FightPauseButton", h, new Vector3(1.4f, 0.85f, 0));
		GameObject menu = Build.Obj("PauseMenu", h);
		menu.AddComponent<Readout>();
		Button("ResumeButton", menu.transform, new Vector3(0, 0.2f, 0));
		Button("ExitButton", menu.transform, new Vector3(0, -0.2f, 0));
		GameObject potion = Button("PotionButton", h, new Vector3(1.3f, -0.5f, 0));
		Build.Add<SelfHidingButton>(potion, b => {
			b.metacontroller = meta;
			b.actionTag = "drinkPotion";
			b.hidesPermanently = false;
		});
		GameObject boost = Button("BoostButton", h, new Vector3(1.3f, -0.8f, 0));
		GameObject speedIcon = Build.Obj("SpeedIcon", boost.transform);
		GameObject strengthIcon = Build.Obj("StrengthIcon", boost.transform);
		Build.Add<ItemButtonRevealer>(h.gameObject, r => {
			r.boostButton = boost;
			r.speedIcon = speedIcon;
			r.strengthIcon = strengthIcon;
			r.potionButton = potion;
		});
		Build.Add<GestureButton>(Button("GuardButton", h, new Vector3(-1.3f, -0.5f, 0)), g => {
			g.metacontroller = meta;
			g.gestureSequence = "S";
		});

		GameObject list = Build.Obj("ItemList", k, new Vector3(1.2f, 40f, 5f));
		Transform buttons = Build.Obj("ItemButtons", list.transform).transform;
		Transform previews = Build.Obj("ItemPreviews", list.transform, new Vector3(0, 0, 1f)).transform;
		Build.Add<InFightItemListPopulator>(list, p => {
			p.visualizationParent = previews;
			p.itemParent = buttons;
			p.itemVisualizationCamera = items;
			p.potionButton = potion;
			p.itemButtonPrefab = Build.Asset(ItemButton);
			p.cursorStart = new Vector3(0, 0.6f, 0);
			p.cursorStep = new Vector3(0, -0.4f, 0);
			p.itemScale = new Vector3(0.3f, 0.3f, 0.3f);
			p.upperBound = 0f;
			p.lowerBound = -1f;
		});

		gesture.uiCamera = hud;
		gesture.uiButtons = new Collider[] { pause.collider, potion.collider, boost.collider };
		meta.audioSource = audio;
		meta.ProtagonistLifeBar = heroBar;
		meta.AntagonistLifeBar = enemyBar;
		meta.pointRoot = point;
		meta.pointLabel = pointLabel;
		meta.announceRoot = announce;
		meta.announceLabel = announceLabel;
		meta.pauseButton = pause;
		meta.PauseMenu = menu;
		meta.counterBlocks = blocks;
		meta.tapTriggerPrefab = Build.Asset(TapMark);
		return meta;
	}

	static GameObject Button (string name, Transform parent, Vector3 position) {
		GameObject b = Build.Obj(name, parent, position);
		Build.Box(b, new Vector3(0.3f, 0.2f, 0.1f));
		return b;
	}

	// ---- exits and pickups ----

	/// <summary>
	/// A GoTo exit: a 2-unit box collider and a "Marker" (its visualization, kept upright); with whileUnbeaten (false: open
	/// once the stage's fight is won; true: only while it is not) a PersistentStateFilter on the stage's enemy flag.
	/// </summary>
	static GoTo Exit (string name, Vector3 at, bool? whileUnbeaten, params GoTo.EventDescriptor[] sequence) {
		GameObject exit = Build.Obj(name, null, at);
		exit.transform.rotation = Quaternion.Euler(0, -90f, 0);
		Build.Box(exit, new Vector3(2f, 2f, 2f));
		GameObject marker = Build.Obj("Marker", exit.transform, new Vector3(0, 1.5f, 0));
		marker.AddComponent<Renderer>();
		marker.AddComponent<VerticalizePostCreation>();
		if (whileUnbeaten.HasValue) {
			Build.Add<PersistentStateFilter>(exit, f => {
				f.pollFightConfiguration = true;
				f.negative = whileUnbeaten.Value;
			});
		}
		return Build.Add<GoTo>(exit, g => {
			g.visualization = marker;
			g.sequence = sequence;
		});
	}

	static GoTo.EventDescriptor Load (string scene) {
		return new GoTo.EventDescriptor { type = GoTo.EventDescriptor.IType.LoadLevel, scene = scene };
	}

	static GoTo.EventDescriptor Fight () {
		return new GoTo.EventDescriptor { type = GoTo.EventDescriptor.IType.Fight };
	}

	static GoTo.EventDescriptor Cutscene (ViewNode first) {
		return new GoTo.EventDescriptor { type = GoTo.EventDescriptor.IType.Cutscene, firstCutsceneNode = first };
	}

	/// <summary>A spinning gold coin: clicked while standing, it adds gold and shows "You found N gold." once per save.</summary>
	static void Gold (int amount, Vector3 at) {
		GameObject coin = Build.Obj("GoldCoin", null, at);
		Build.Box(coin, new Vector3(2f, 2f, 2f));
		GameObject mesh = Build.Obj("Mesh", coin.transform);
		mesh.AddComponent<Renderer>();
		Build.Add<Spinning>(mesh, sp => sp.spinRate = new Vector3(0, 180f, 0));
		Build.Add<Pickupable>(coin, p => {
			p.currency = "points";
			p.quantity = amount;
			p.collectSound = Assets.Sound("coin", 0.5f);
			p.textMessage = Message("GoldWords", "");
		});
	}

	/// <summary>A swift tonic on the shelf: clicked while standing, it grants one (every visit; only gold is marked found).</summary>
	static void Tonic (Vector3 at) {
		GameObject flask = Build.Obj("TonicFlask", null, at);
		Build.Box(flask, new Vector3(2f, 2f, 2f));
		Build.Obj("Mesh", flask.transform).AddComponent<Renderer>();
		Build.Add<Pickupable>(flask, p => {
			p.currency = "speedBoost";
			p.collectSound = Assets.Sound("clink", 0.4f);
		});
	}

	// ---- cutscenes ----

	/// <summary>An event script on the shot, run at executionTime seconds into it.</summary>
	static T Script<T> (ViewNode shot, float executionTime, System.Action<T> set) where T : EventScript {
		return Build.Add<T>(shot.gameObject, e => {
			e.executionTime = executionTime;
			set(e);
		});
	}

	// ---- prefabs ----

	/// <summary>
	/// A TextMessage prefab: its first child holds the TextMesh with the words (printed as `text:` when shown); a rising
	/// one (PointAnnouncement) floats up towards the camera.
	/// </summary>
	static TextMessage Message (string name, string words, bool rising = false) {
		return Build.Asset(() => {
			GameObject root = Build.Obj(name);
			GameObject text = Build.Obj("Text", root.transform, new Vector3(0, 0.5f, 0));
			text.AddComponent<TextMesh>().text = words;
			text.AddComponent<Readout>();
			if (rising) {
				root.AddComponent<PointAnnouncement>();
			}
			return Build.Add<TextMessage>(root, t => t.duration = 3f);
		});
	}

	/// <summary>A training card: the words, over a backdrop as wide as the overlay camera's view.</summary>
	static GameObject Card (string words) {
		GameObject root = Build.Obj("TrainingCard");
		GameObject text = Build.Obj("Text", root.transform);
		text.AddComponent<TextMesh>().text = words;
		text.AddComponent<Readout>();
		Build.Obj("Backdrop", root.transform).AddComponent<AspectWidener>();
		Build.Add<NotadukenMain>(root, n => n.EffectPrefab = Build.Asset(CardGlow));
		return root;
	}

	/// <summary>A card's glow (NotadukenVisual): it follows the card, and once the card is gone it stops emitting and leaves.</summary>
	static GameObject CardGlow () {
		GameObject glow = Build.Obj("CardGlow");
		Build.Add<ParticleEmitter>(glow, e => e.emit = true);
		glow.AddComponent<NotadukenVisual>();
		return glow;
	}

	/// <summary>A puff of dust, gone after a second.</summary>
	static GameObject Dust () {
		GameObject dust = Build.Obj("Dust");
		Build.Add<ParticleSystem>(dust, p => p.duration = 1f);
		Build.Add<DeleteCountdown>(dust, d => d.duration = 1f);
		return dust;
	}

	/// <summary>An in-fight item button: a collider the gesture reader tests, dragged with the list.</summary>
	static GameObject ItemButton () {
		GameObject b = Build.Obj("InFightItemButton");
		Build.Box(b, new Vector3(0.5f, 0.3f, 0.5f));
		b.AddComponent<UIDragObject>();
		return b;
	}

	/// <summary>A tap mark of the tap special: it rides a bone and shows its "Mark" at that spot on the overlay.</summary>
	static GameObject TapMark () {
		GameObject root = Build.Obj("TapMark");
		GameObject mark = Build.Obj("Mark", root.transform);
		mark.AddComponent<Renderer>();
		Build.Add<SpaceMapper>(root, m => {
			m.source = root.transform;
			m.target = mark.transform;
			m.lookAt = true;
		});
		return root;
	}
}

/// <summary>
/// The host's display of what its object shows, printed only (the game never sees it): a 3D text (TextMesh) prints
/// `text: <words>` once, when it shows; a camera prints `view: <object>` each time it comes on (a cutscene's shot, the
/// fight camera, the standing camera); anything else prints `shown: <object>` once it is up and running (from its
/// first frame) and then `hidden: <object>` / `shown: <object>` as it is deactivated and activated (the pause menu).
/// </summary>
public class Readout : MonoBehaviour {
	bool started, wasOn;

	bool plain {
		get { return GetComponent<TextMesh>() == null && GetComponent<Camera>() == null; }
	}

	void Start () {
		TextMesh t = GetComponent<TextMesh>();
		if (t != null) {
			Host.output("text: " + t.text);
		} else if (plain) {
			Host.output("shown: " + name);
		}
		started = true;
	}

	void LateUpdate () {
		Camera c = GetComponent<Camera>();
		bool on = c != null && c.enabled;
		if (on && !wasOn) {
			Host.output("view: " + name);
		}
		wasOn = on;
	}

	void OnEnable () {
		if (started && plain) {
			Host.output("shown: " + name);
		}
	}

	void OnDisable () {
		if (started && plain) {
			Host.output("hidden: " + name);
		}
	}
}
