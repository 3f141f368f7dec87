/*
 * Tests how ContentModel.Singleton is built: first from the shipped content through a
 * ContentModelLoader, then from a small Rules.xml written to a temporary resources folder. The
 * first test adds loaders as components and reads the model only after a Host.Frame. It checks
 * figures, actions, tap specials, chains, currencies and action figures against the shipped data,
 * and checks that a second loader leaves the loaded model in place. The second test calls
 * LoadContentModelFromXML directly. It checks what the reader drops with or without a warning,
 * which defaults it keeps, and how figures inherit from the "common" template.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// ContentModelLoader reads ContentModel.xml; and the loader's rules.
public class ContentModelTests {
	/// <summary>
	/// Gives each loader two stage names; the first test asserts the model holds this same list
	/// object, not a copy.
	/// </summary>
	static ContentModelLoader NewLoader (params Animation[] animations) {
		ContentModelLoader loader = new GameObject().AddComponent<ContentModelLoader>();
		loader.AllAnimations = new List<Animation>(animations);
		loader.AllStages = new List<string> { "01 Dojo", "02 Forest" };
		return loader;
	}

	/// <summary>
	/// Every clip has length 1 and is added under its own name. The model's allAnimations lists the
	/// clips of all the loader's animations in order, so Clips("idle", "strike") and Clips("death")
	/// give idle, strike, death.
	/// </summary>
	static Animation Clips (params string[] names) {
		Animation animation = new GameObject().AddComponent<Animation>();
		foreach (string name in names) animation.AddClip(new AnimationClip(name, 1f), name);
		return animation;
	}

	/// <summary>
	/// Reduces actions to their tags so that lists compare by value in Assert.Equal.
	/// </summary>
	static List<string> Tags (IEnumerable<FightAction> actions) {
		return actions.Select(a => a.tag).ToList();
	}

	[Fact]
	public void LoaderReadsTheShippedContent () {
		// Both tests read and set the static ContentModel.Singleton and read TestWorld.Lines, so
		// each one starts with TestWorld.Fresh.
		TestWorld.Fresh();
		ContentModelLoader loader = NewLoader(Clips("idle", "strike"), Clips("death"));
		Host.Frame();

		ContentModel cm = ContentModel.Singleton;
		Assert.NotNull(cm);
		// The compatibility string is "CM" plus the file's version attribute; the second test's
		// version="7" gives "CM7".
		Assert.Equal("CM1", cm.compatibilityString);
		Assert.Equal(new[] { "idle", "strike", "death" }, cm.allAnimations.Select(c => c.name));
		Assert.Same(loader.AllStages, cm.allStages);

		// Figures.
		Assert.Equal(1.2f, cm.floatFigures["StepSize"]);
		Assert.Equal(10f, cm.floatFigures["BoostDuration"]);
		Assert.Equal(2, cm.intFigures["SellPriceDenominator"]);
		Assert.Equal("hitReaction", cm.stringFigures["DefaultHitReactionAction"]);

		// Actions.
		Assert.Equal(22, cm.actions.Count);
		// stance starts by itself and never completes, since its completionTime is infinite.
		FightAction stance = cm.getActionByTag("stance");
		Assert.True(stance.performAtStart);
		Assert.Equal(float.PositiveInfinity, stance.completionTime);
		Assert.Equal(5, stance.continuousPriority);
		FightAction strike = cm.getActionByTag("strike");
		Assert.Equal("Strike", strike.displayName);
		Assert.Equal("strike", strike.animation);
		Assert.Equal(0.5f, strike.contactTime);
		Assert.Equal(new[] { "E" }, strike.gestureSequences);
		Assert.True(strike.mayBeCutShort && strike.IsAttack());
		Assert.Equal(new[] { ActionEffectType.Hurt, ActionEffectType.InduceReaction }, strike.OnFulfill.Select(e => e.Type));
		Assert.Equal(0.12f, strike.OnFulfill[0].Value);
		Assert.True(cm.getActionByTag("strikeCombo").retainOnRelease); // IsSubsequent implies it
		FightAction block = cm.getActionByTag("block");
		Assert.True(block.blockInduce);
		Assert.Equal(ActionEffectType.Block, block.OnStart[0].Type);
		Assert.Equal(0.8f, block.OnStart[0].Value);
		Assert.Equal("block", block.requiresItem);
		FightAction dodge = cm.getActionByTag("dodge");
		Assert.Equal("evade", dodge.domain);
		Assert.Equal("melee", dodge.dodgeDomain);
		Assert.Equal("melee", strike.dodgeDomain);
		FightAction speedUp = cm.getActionByTag("speedUp");
		Assert.Equal(new[] { "Bboost", "Bspeed" }, speedUp.gestureSequences);
		Assert.Equal("speedBoost", speedUp.OnFulfill[0].StringParameter);
		Assert.Equal(9f, speedUp.OnFulfill[1].Value);
		FightAction crusher = cm.getActionByTag("enemyCrusher");
		// enemyCrusher precludes intercept. Its only OnBlocked effect spends 2 of the other side's
		// currency, and either side may perform it.
		Assert.Equal(RelationalRule.Preclude, crusher.RelationalRules["intercept"]);
		ActionEffect breaker = Assert.Single(crusher.OnBlocked);
		Assert.Equal(ActionEffectType.SpendCurrencyOther, breaker.Type);
		Assert.Equal(2f, breaker.Value);
		Assert.True(breaker.protagonistMayPerform && breaker.antagonistMayPerform);
		Assert.Equal("enemyTaunt", cm.getActionByTag("enemyStrike").OnComplete[0].StringParameter);

		// Tap special and chain.
		FightAction flurry = cm.getActionByTag("flurry");
		TapSpecial taps = Assert.Single(cm.tapSpecials);
		Assert.Equal("flurryTaps", taps.tag);
		Assert.Same(flurry, taps.action);
		Assert.Equal(1.0f, taps.longDuration);
		Assert.Equal(0.6f, taps.shortDuration);
		Assert.Equal(new[] { "neck_000", "ribs" }, taps.targets);
		// flurry's only gesture sequence is the tap special's own gesture code.
		Assert.Equal(new[] { taps.gestureCode }, flurry.gestureSequences);
		Assert.Equal(0.9f, flurry.secondaryContactTime);
		Assert.Equal(0.12f, Assert.Single(flurry.OnSecondaryFulfill).Value);
		Assert.Equal(ActionEffectType.TapSpecial, cm.getActionByTag("focus").OnStart[0].Type);
		List<FightAction> chain = Assert.Single(cm.actionChains);
		Assert.Equal(new[] { strike, cm.getActionByTag("strikeCombo") }, chain);

		// Currencies and groups.
		Assert.Equal(new[] { "hero", "veteran", "shield", "lifepotion", "speedBoost", "strengthBoost", "block", "fury" },
			cm.currencies.Select(c => c.tag));
		// Currencies keep the order of the file.
		CurrencyMetadata hero = cm.getCurrencyByTag("hero");
		Assert.True(hero.alwaysHave && hero.equippable);
		Assert.Equal("heroes", hero.currencyGroup);
		Assert.Equal("Apprentice", hero.displayName);
		Assert.Equal(1, hero.freebies);
		CurrencyMetadata veteran = cm.getCurrencyByTag("veteran");
		Assert.Equal(800, veteran.cost);
		Assert.True(veteran.onlyOne);
		Assert.Equal("block", cm.getCurrencyByTag("shield").theatric);
		CurrencyMetadata potion = cm.getCurrencyByTag("lifepotion");
		Assert.Equal(40, potion.cost);
		Assert.Equal(2, potion.freebies);
		Assert.False(potion.equippable);
		CurrencyMetadata fury = cm.getCurrencyByTag("fury");
		Assert.True(fury.unshoppable && fury.transient);
		Assert.Equal("Fighter", cm.currencyGroupNames["heroes"]);
		Assert.Equal("Gear", cm.currencyGroupNames["gear"]);
		// Of these, only veteran must be equipped; shield and lifepotion need not be.
		Assert.True(cm.mustEquipCurrency("veteran"));
		Assert.False(cm.mustEquipCurrency("shield"));
		Assert.False(cm.mustEquipCurrency("lifepotion"));

		// Action figures; "common" is only the template.
		Assert.Equal(new[] { "hero", "veteran", "trainer", "brigand" }, cm.ActionFigures.Select(f => f.Tag));
		// The "common" template is not itself one of the ActionFigures.
		ActionFigure apprentice = cm.getActionFigureByTag("hero");
		Assert.Equal("Apprentice", apprentice.DisplayName);
		Assert.Equal("Hero", apprentice.PrefabTag);
		Assert.Equal(new List<string> { "strike", "strikeCombo", "block", "dodge", "intercept", "flurry" }, Tags(apprentice.ValidActions));
		Assert.Equal(new[] { "defense", "chi", "strike" }, apprentice.GetAllSkillDomains());
		Assert.Equal(1, apprentice.GetSkillLevel("strike"));
		Assert.Equal(4, cm.getActionFigureByTag("veteran").GetSkillLevel("strike"));
		Blocker guard = Assert.Single(apprentice.Blockers);
		Assert.Same(block, guard.Action);
		Assert.Same(strike, guard.CounterAction);
		Assert.True(guard.MachineOnly);
		Assert.Equal(0.3f, guard.BaseFrequency);
		// ContingentFrequency is a float, so it is compared to 0.7 only to 5 decimal places.
		Assert.Equal(0.7f, guard.ContingentFrequency, 5);
		// The default loadout holds 3 block and 1 hero, and it equips hero in the "heroes" group.
		CurrencyModel loadout = apprentice.DefaultCurrencyModel();
		Assert.Equal(3, loadout.getCurrency("block"));
		Assert.Equal(1, loadout.getCurrency("hero"));
		Assert.Equal("hero", loadout.equipList["heroes"]);
		ActionFigure brigand = cm.getActionFigureByTag("brigand");
		Assert.Equal("Forest Brigand", brigand.DisplayName);
		Assert.Equal(new List<string> { "enemyStrike", "enemyPoison", "enemyIcemagic", "enemyCrusher", "enemyHeal" }, Tags(brigand.ValidActions));
		Assert.Equal(1.2f, brigand.ActionSpeed[cm.getActionByTag("enemyPoison")]);
		Assert.Equal(0.5f, Assert.Single(brigand.Blockers).ContingentFrequency);
		Assert.Equal(2, brigand.GetSkillLevel("defense"));
		Assert.Equal(1, brigand.DefaultCurrencyModel().getCurrency("lifepotion"));
		// Loading the shipped content logs no warning and no error line.
		Assert.DoesNotContain(TestWorld.Lines, l => l.StartsWith("warning") || l.StartsWith("error"));

		// The content loads once: a later loader keeps the loaded model.
		NewLoader(Clips("taunt"));
		// The second loader adds one more clip, "taunt", but the model is unchanged: 22 actions
		// and 3 animations, not 4.
		Host.Frame();
		Assert.Same(cm, ContentModel.Singleton);
		Assert.Equal(22, cm.actions.Count);
		Assert.Equal(3, cm.allAnimations.Count);
	}

	[Fact]
	public void LoaderDropsWhatIsIncompleteAndFiguresInheritCommon () {
		TestWorld.Fresh();
		// Points resource lookups at a new empty folder, so "Rules" below reads only the Rules.xml
		// written here.
		Host.resourcesFolder = TestWorld.NewDir();
		Directory.CreateDirectory(Host.resourcesFolder);
		// Each element below is one case. An unknown command and a Hurt with no value should be
		// dropped, and "free" should be dropped for having neither a cost nor the unshoppable
		// flag. kickTaps has no durations, "lots" is no number, and twin and loner test
		// inheritance from common.
		File.WriteAllText(Path.Combine(Host.resourcesFolder, "Rules.xml"), @"<ContentModel version=""7"">
  <Currency tag=""coin"" displayName=""Coin"" cost=""5""/>
  <Currency tag=""free"" displayName=""Free""/>
  <Currency tag=""guard"" displayName=""Guard"" unshoppable=""true""/>
  <Action Tag=""jab"" DisplayName=""Jab"" Animation=""jab"">
    <Effect Command=""Smite"" When=""OnFulfill"" Value=""1""/>
    <Effect Command=""Hurt"" When=""OnFulfill""/>
    <Effect Command=""Hurt"" When=""OnFulfill"" Value=""0.1""/>
  </Action>
  <Action Tag=""kick"" DisplayName=""Kick"" Animation=""kick""/>
  <TapSpecial Tag=""kickTaps"" ActionTag=""kick""/>
  <ActionFigure Tag=""common"">
    <ValidAction Tag=""jab""/>
    <SkillDefault SkillDomain=""chi"" Figure=""2""/>
    <SkillDefault SkillDomain=""kick"" Figure=""2""/>
  </ActionFigure>
  <ActionFigure Tag=""heir"">
    <ValidAction Tag=""kick""/>
    <SkillDefault SkillDomain=""kick"" Figure=""5""/>
    <CurrencyDefault CurrencyTag=""coin"" Figure=""5""/>
    <CurrencyDefault CurrencyTag=""coin"" Figure=""lots""/>
  </ActionFigure>
  <ActionFigure Tag=""twin""/>
  <ActionFigure Tag=""loner"" InheritFromCommon=""false""/>
</ContentModel>");
		// Sets Singleton and loads it directly, without a loader or a frame.
		ContentModel cm = ContentModel.Singleton = new ContentModel();
		cm.LoadContentModelFromXML("Rules");
		Assert.Equal("CM7", cm.compatibilityString);

		// An effect with an unknown command, or a Hurt with no value, is dropped with a warning.
		ActionEffect hurt = Assert.Single(cm.getActionByTag("jab").OnFulfill);
		Assert.Equal(ActionEffectType.Hurt, hurt.Type);
		Assert.Equal(0.1f, hurt.Value);
		// One warning each for the Smite effect and for the Hurt with no value; only the third
		// effect, a Hurt of 0.1, remains.
		Assert.Equal(2, TestWorld.Lines.Count(l => l == "warning: Action effect not added in action Jab"));

		// A tap special with no durations keeps the default windows.
		TapSpecial taps = cm.getTapSpecialByTag("kickTaps");
		// The defaults 0.33 and 0.2 apply here, where the shipped flurryTaps gives 1.0 and 0.6.
		Assert.Equal(0.33f, taps.longDuration);
		Assert.Equal(0.2f, taps.shortDuration);

		// A currency needs a cost or the unshoppable flag.
		Assert.Equal(new[] { "coin", "guard" }, cm.currencies.Select(c => c.tag));

		// A currency default whose figure is no number is dropped, not read as 0.
		ActionFigure heir = cm.getActionFigureByTag("heir");
		// The second coin default, "lots", is dropped, so the first one's 5 stands rather than
		// being replaced by 0.
		Assert.Equal(5, heir.DefaultCurrencyModel().getCurrency("coin"));

		// Figures inherit common's lists, each its own copy, unless told not to.
		Assert.Equal(new[] { "heir", "twin", "loner" }, cm.ActionFigures.Select(f => f.Tag));
		// Inherited actions come first: common's jab, then heir's own kick.
		Assert.Equal(new List<string> { "jab", "kick" }, Tags(heir.ValidActions));
		Assert.Equal(new List<string> { "jab" }, Tags(cm.getActionFigureByTag("twin").ValidActions));
		// loner sets InheritFromCommon to false, so it gets none of common's lists.
		Assert.Empty(cm.getActionFigureByTag("loner").ValidActions);
		// Skill levels too: an inherited one has its level, an own default replaces it.
		Assert.Equal(2, cm.getActionFigureByTag("twin").GetSkillLevel("chi"));
		Assert.Equal(2, heir.GetSkillLevel("chi"));
		// heir keeps chi at 2 from common, and its own kick default of 5 replaces common's 2.
		Assert.Equal(5, heir.GetSkillLevel("kick"));
	}
}
