using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Fight rules, driven through the game's Controller, Model, autoplayers and PointAwarder joined
/// as Metacontroller joins them, on the shipped content; and two parts that show them, the view's
/// clips and the ice block.
/// </summary>
public class FightRuleTests {
	// Clip lengths of the shipped animations; Metacontroller reads them from the view.
	static readonly Dictionary<string, float> clips = new Dictionary<string, float> {
		{"idle",2f},{"strike",.8f},{"combo",.9f},{"block",1f},{"dodge",.7f},{"parry",.8f},{"powerUp",1f},{"hit",.5f},
		{"death",2f},{"drink",1f},{"jab",.7f},{"swing",.9f},{"cast",1f},{"heavy",1.2f},{"taunt",1.2f},{"flurryCombo",1.4f}};

	sealed class Fight {
		public Model model; public Controller controller; public PointAwarder awarder; public Fighter hero, foe;

		/// <summary>A fight against the enemy figure; the long countdown keeps the autoplayer out.</summary>
		public Fight (string enemy, TrainingStep[] steps = null, float countdown = 1000f) {
			NewGamePlus.refresh();
			ContentModel cm = TestWorld.LoadContent();
			var boot = new GameObject();
			boot.AddComponent<GameEvents>();
			boot.AddComponent<GlobalModel>();
			boot.AddComponent<PrefabProvider>().heroTags = new List<string> { "hero", "veteran" };
			var stage = new GameObject().AddComponent<LocalFightConfiguration>();
			stage.enemyTag = enemy;
			if (steps != null) new GameObject().AddComponent<TrainingSpecification>().steps = steps;
			Host.Frame();
			GameEvents.Singleton.Add(stage.fightEvent);
			GameEvents.Singleton.LaunchNextGameEvent();
			var ev = (FightEvent)GameEvents.Singleton.currentEvent;
			model = new Model();
			model.protagonist = hero = new Fighter();
			model.antagonist = foe = new Fighter();
			PrefabProvider.singleton.providePrefabs(PrefabProvider.singleton.heroTag, ref ev.protagonistCurrencyModel, out hero.actionFigure);
			PrefabProvider.singleton.providePrefabs(ev.antagonistTag, ref ev.antagonistCurrencyModel, out foe.actionFigure);
			hero.currencies = ev.protagonistCurrencyModel;
			foe.currencies = ev.antagonistCurrencyModel;
			awarder = new PointAwarder(model);
			foreach (FightAction a in cm.actions)
				if (a.completionTime <= 0) a.completionTime = clips[a.animation];
			controller = new Controller(model, cm, (TrainingSpecification)UnityEngine.Object.FindObjectOfType(typeof(TrainingSpecification)));
			controller.countdownTime = countdown;
			controller.StartRound();
			Run(0.1f);
		}

		public void Frame () { Host.Frame(); controller.Update(); awarder.Update(); }
		public void Run (float seconds) { for (int i = Mathf.RoundToInt(seconds * 30); i > 0; i--) Frame(); }
		public void RunUntil (Func<bool> done) { for (int i = 0; !done(); i++) { Assert.True(i < 300, "timed out"); Frame(); } }
		public void Swipe (string s) { controller.HandleGesture(s, false); }
		public void Start (Fighter f, string tag) { controller.startAction(f, f == hero ? foe : hero, A(tag)); }
		public bool May (Fighter f, string tag) { return controller.mayPerformAction(f, f == hero ? foe : hero, A(tag), true); }
		public string Hero { get { return hero.currentAction == null ? null : hero.currentAction.action.tag; } }
		public string Foe { get { return foe.currentAction == null ? null : foe.currentAction.action.tag; } }
		public static FightAction A (string tag) { return ContentModel.Singleton.getActionByTag(tag); }
	}

	[Fact]
	public void BlockTakesItsFractionDisruptsTheAttackerAndRunsOnBlocked () {
		TestWorld.Fresh();
		var f = new Fight("brigand");
		f.Swipe("E"); f.Swipe(".");
		f.RunUntil(() => f.foe.health < 1);
		float unblocked = 1 - f.foe.health;
		f.RunUntil(() => f.Hero == null && f.Foe == null);

		// The foe guards; the hero strikes and queues the combo's second link.
		f.Start(f.foe, "enemyBlock");
		f.Swipe("E"); f.Swipe(".");
		f.Frame();
		f.Swipe("E"); f.Swipe(".");
		float before = f.foe.health;
		f.RunUntil(() => f.foe.health < before);
		Assert.Equal(unblocked * (1 - 0.8f), before - f.foe.health, 4);
		Assert.True(((HitRecord)f.model.successfulHits[f.model.successfulHits.Count - 1]).wasBlocked);
		Assert.Equal("strike", f.Hero); // the blocked attacker lost its queued link
		Assert.Equal("enemyBlock", f.Foe); // a guard that induces no reaction

		// A crushing blow into the hero's guard costs two guard points (its OnBlocked).
		f.RunUntil(() => f.Hero == null && f.Foe == null);
		f.Swipe("S"); f.Swipe(".");
		f.Frame();
		Assert.Equal(0.8f, f.hero.block);
		f.Start(f.foe, "enemyCrusher");
		f.RunUntil(() => f.foe.currentAction.fulfilled);
		Assert.Equal(1, f.hero.currencies.getCurrency("block"));

		// An effect that starts an action the content does not know only warns.
		var missing = new ActionEffect { Type = ActionEffectType.StartAction, StringParameter = "nosuch", protagonistMayPerform = true, Chance = 1f };
		f.controller.executeActionEffect(f.hero, f.foe, new List<ActionEffect> { missing }, Fight.A("strike"), false);
		Assert.Contains("warning: Couldn't start action: nosuch (Not found)", TestWorld.Lines);
	}

	[Fact]
	public void DodgeAndInterceptSpareTheDefender () {
		TestWorld.Fresh();
		var f = new Fight("brigand");
		// A dodge in the attack's dodge domain takes nothing until the dodge ends.
		f.Swipe("W"); f.Swipe(".");
		f.Frame();
		f.Start(f.foe, "enemyJab");
		f.RunUntil(() => f.foe.currentAction.fulfilled);
		Assert.Equal(1f, f.hero.health);
		Assert.Equal("dodge", f.Hero);
		Assert.Empty(f.model.successfulHits);
		f.RunUntil(() => !f.hero.isDodging);
		Assert.Equal("dodge", f.Hero); // the dodge ends at its contact, before the move does
		f.Start(f.foe, "enemyJab");
		f.RunUntil(() => f.foe.currentAction.fulfilled);
		Assert.True(f.hero.health < 1);

		// An intercept runs the parry's OnIntercept on the attacker instead of the attack.
		f.RunUntil(() => f.Hero == null && f.Foe == null);
		float heroHealth = f.hero.health;
		f.Swipe("N"); f.Swipe(".");
		f.Frame();
		f.Start(f.foe, "enemyJab");
		f.RunUntil(() => f.foe.health < 1);
		Assert.Equal(heroHealth, f.hero.health);
		Assert.Equal("hitReaction", f.Foe);
		var hit = (HitRecord)f.model.successfulHits[f.model.successfulHits.Count - 1];
		Assert.Same(f.hero, hit.who);
		Assert.Equal("intercept", hit.how.tag);
	}

	[Fact]
	public void ASubsequentActionOnlyFollowsItsChainAndTheLastLinkLocksUntilRelease () {
		TestWorld.Fresh();
		var f = new Fight("brigand");
		f.Swipe("E");
		f.Frame();
		Assert.Equal("strike", f.Hero); // not the combo: nothing came before it
		f.Swipe(".");
		f.Swipe("E");
		f.RunUntil(() => f.Hero != "strike");
		Assert.Equal("strikeCombo", f.Hero); // the second link, once the strike landed
		f.Swipe("W");
		f.Frame();
		Assert.Equal("strikeCombo", f.Hero); // locked: the dodge was dropped
		f.Swipe(".");
		f.Swipe("W");
		f.Frame();
		Assert.Equal("dodge", f.Hero);
	}

	[Fact]
	public void MayPerformActionRefusesOnEachRule () {
		TestWorld.Fresh();
		var f = new Fight("brigand");
		Fighter h = f.hero;
		// Preclude: the crushing blow precludes a parry.
		Assert.True(f.May(h, "intercept"));
		f.Start(f.foe, "enemyCrusher");
		Assert.False(f.May(h, "intercept"));
		// OnlyOnce: the flurry locks once it lands, also after it ends.
		Assert.True(f.May(h, "flurry"));
		f.Start(h, "flurry");
		f.RunUntil(() => f.Hero == null);
		Assert.False(f.May(h, "flurry"));
		// requiresItem: a block needs guard.
		Assert.True(f.May(h, "block"));
		h.currencies.setCurrency("block", 0);
		Assert.False(f.May(h, "block"));
		// A SpendCurrency the fighter cannot pay.
		Assert.True(f.May(h, "drinkPotion"));
		h.currencies.setCurrency("lifepotion", 0);
		Assert.False(f.May(h, "drinkPotion"));
		// precludedByItem, from a small content file through the real loader.
		string dir = Path.Combine(Host.dataPath, "res");
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "Rules.xml"),
			"<ContentModel version=\"1\"><Action Tag=\"bareHands\" Animation=\"strike\" PrecludedByItem=\"shield\"/></ContentModel>");
		Host.resourcesFolder = dir;
		var rules = new ContentModel();
		rules.LoadContentModelFromXML("Rules");
		FightAction bare = rules.getActionByTag("bareHands");
		Assert.True(f.controller.mayPerformAction(h, f.foe, bare, true));
		h.currencies.grantCurrency("shield", 1);
		Assert.False(f.controller.mayPerformAction(h, f.foe, bare, true));
	}

	[Fact]
	public void PoisonDrainsOnItsTicksAndASkillBoostExpires () {
		TestWorld.Fresh();
		var f = new Fight("brigand");
		f.Start(f.foe, "enemyPoison");
		f.RunUntil(() => f.hero.poison > 0);
		Assert.Equal(0.02f, f.hero.poison);
		f.Frame();
		float h0 = f.hero.health;
		f.RunUntil(() => f.hero.health < h0);
		float h1 = f.hero.health;
		int frames = 0;
		f.RunUntil(() => { frames++; return f.hero.health < h1; });
		Assert.Equal(0.01f, h1 - f.hero.health, 4); // poison x 0.5 at poison resist 0
		Assert.InRange(frames, 15, 17); // a tick every half second

		Assert.Equal(1, Controller.computeSkillLevel(f.hero, f.model, "strike"));
		f.hero.currencies.grantCurrency("strengthBoost", 1);
		f.Swipe("Bstrength"); f.Swipe(".");
		f.RunUntil(() => f.hero.transientSkillDeltas.Count > 0);
		Assert.Equal(0, f.hero.currencies.getCurrency("strengthBoost"));
		Assert.Equal(10, Controller.computeSkillLevel(f.hero, f.model, "strike"));
		f.Run(9.9f);
		Assert.Equal(10, Controller.computeSkillLevel(f.hero, f.model, "strike"));
		f.Run(0.2f); // BoostDuration is 10 s
		Assert.Equal(1, Controller.computeSkillLevel(f.hero, f.model, "strike"));
	}

	[Fact]
	public void TrainingQueuesOnlyTheCardsValidActions () {
		TestWorld.Fresh();
		var step = new TrainingStep { enemyAction = "enemyJab", offset = 0.2f, pauseForAction = true, endOnAction = "block", validActions = new[] { "block" } };
		var f = new Fight("trainer", new[] { step }, 0.1f);
		f.Swipe("E"); f.Swipe("."); // between cards every gesture is dropped
		f.Frame();
		Assert.Equal("stance", f.Hero);
		f.RunUntil(() => f.model.currentTrainingStep != null);
		Assert.Equal("enemyJab", f.Foe);
		Assert.False(f.controller.Live); // paused for the asked action
		f.Swipe("E"); f.Swipe(".");
		f.Frame();
		Assert.NotEqual("strike", f.Hero);
		f.Swipe("S"); f.Swipe(".");
		f.Frame();
		Assert.Equal("block", f.Hero);
		f.Frame();
		Assert.Null(f.model.currentTrainingStep);
		Assert.False(f.controller.isInTraining);
	}

	[Fact]
	public void AutoplayerFavoursWeakerAttacksAndCountersABlockedHit () {
		TestWorld.Fresh();
		var f = new Fight("brigand");
		var ai = new AggressiveAutoplayer(f.foe, f.hero, f.controller);
		// A frozen hero lets every call act; the weakest attack is weighted most.
		f.Start(f.hero, "frozen");
		var picks = new Dictionary<string, int> { { "enemyPoison", 0 }, { "enemyStrike", 0 } };
		for (int i = 0; i < 200; i++) {
			f.foe.currentAction = null;
			ai.TakeAction();
			f.controller.Update();
			if (f.Foe != null) picks[f.Foe]++; // ice magic is never cast on a frozen hero
		}
		Assert.True(picks["enemyPoison"] > picks["enemyStrike"] && picks["enemyStrike"] > 0);

		// The hero's strike lands on the foe's guard; the foe counters with the guard's counter.
		f.Start(f.hero, "strike");
		f.Start(f.foe, "enemyBlock");
		f.RunUntil(() => f.hero.currentAction.fulfilled);
		ActionInstance guard = f.foe.currentAction;
		f.foe.currentAction = null; // a guard already over: no counter, and no fault
		ai.TakeAction();
		f.foe.currentAction = guard;
		ai.TakeAction();
		Assert.Equal("enemyStrike", f.Foe);
	}

	[Fact]
	public void AnActionsClipPlaysOutBeforeTheDefaultClip () {
		TestWorld.Fresh();
		ContentModel cm = TestWorld.LoadContent();
		cm.allAnimations.Add(new AnimationClip("idle", 2f));
		cm.allAnimations.Add(new AnimationClip("strike", .8f));
		PuppetSwapper.protagonist = new GameObject().transform;
		PuppetSwapper.antagonist = new GameObject().transform;
		var model = new Model();
		model.protagonist = new Fighter();
		model.antagonist = new Fighter();
		var view = new View(model, cm, new GameObject().transform);
		Animation anim = PuppetSwapper.protagonist.animation;
		Func<string> playing = () => string.Join("+", anim.Cast<AnimationState>().Where(s => s.enabled).Select(s => s.name));

		model.protagonist.currentAction = new ActionInstance(Fight.A("strike"));
		typeof(View).GetMethod("UpdateFighter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { model.protagonist, model.antagonist });
		Assert.Equal("strike", playing());
		Host.Run(1f);
		Assert.Equal("idle", playing());
	}

	[Fact]
	public void TheIceBlockIsGoneOnceItsDispersalHasPlayed () {
		TestWorld.Fresh();
		GameObject ice = new GameObject();
		Renderer look = ice.AddComponent<Renderer>();
		IceBlock block = ice.AddComponent<IceBlock>();
		block.dispersionParticles = new GameObject().AddComponent<ParticleSystem>();
		block.dispersionParticles.duration = 1f;
		block.persistentParticles = new GameObject().AddComponent<ParticleSystem>();
		Host.Frame();
		Host.PressKeys("I"); // disperses at once
		Host.Run(0.5f);
		Assert.False(look.enabled);
		Assert.False(ice == null);
		Host.Run(0.6f);
		Assert.True(ice == null);
	}

	[Fact]
	public void AHitIsPaidOnceAtTheNewGamePlusRate () {
		TestWorld.Fresh();
		PlayerPrefs.SetInt("GameIteration", 1);
		var f = new Fight("brigand");
		f.Swipe("E"); f.Swipe(".");
		f.RunUntil(() => f.model.successfulHits.Count > 0);
		var hit = (HitRecord)f.model.successfulHits[0];
		f.Run(1f);
		int paid = Mathf.RoundToInt(hit.effectiveStrength * (100 + 10000));
		Assert.True(paid > 0);
		Assert.Equal(paid, GlobalModel.singleton.pendingPoints);
		Assert.Equal("+" + paid, hit.announcement);
		PlayerPrefs.DeleteAll();
		NewGamePlus.refresh();
	}
}
