/*
 * Builds a fight model from loaded content, writes it with writeToStream and reads the bytes into
 * a freshly built model with loadFromStream, then compares the two fighter by fighter. Read always
 * starts from a new hero-against-brigand model, so the stream restores state onto fighters that
 * already exist. The one fact also covers both time-correction modes, a hit being written only
 * once, locked actions the content lacks, and the refusal of a stream whose first byte was
 * changed.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// The fight state written to a stream and read back into fresh fighters.
public class ModelStreamTests {
	/// <summary>
	/// Both fighters get an action figure and that figure's default currencies. Read uses the same
	/// content, which is what lets actions read back be compared with Assert.Same.
	/// </summary>
	static Model NewModel (ContentModel cm, string heroTag, string foeTag) {
		Model model = new Model();
		model.protagonist = new Fighter();
		model.antagonist = new Fighter();
		model.protagonist.actionFigure = cm.getActionFigureByTag(heroTag);
		model.antagonist.actionFigure = cm.getActionFigureByTag(foeTag);
		model.protagonist.currencies = model.protagonist.actionFigure.DefaultCurrencyModel();
		model.antagonist.currencies = model.antagonist.actionFigure.DefaultCurrencyModel();
		return model;
	}

	/// <summary>
	/// The mode only changes stored times: SaveRestore keeps them, while Multiplayer moves them on
	/// by the time since the write.
	/// </summary>
	static Model Read (ContentModel cm, byte[] bytes, Model.TimeCorrectionMode mode) {
		Model model = NewModel(cm, "hero", "brigand");
		model.loadFromStream(new MemoryStream(bytes), mode);
		return model;
	}

	/// <summary>
	/// ToArray copies the bytes, so one write can be read several times and altered afterwards.
	/// </summary>
	static byte[] Write (Model model) {
		MemoryStream stream = new MemoryStream();
		model.writeToStream(stream);
		return stream.ToArray();
	}

	/// <summary>
	/// The action is compared by reference: reading must resolve it back to the same content
	/// object, not build an equal copy.
	/// </summary>
	static void SameAction (ActionInstance sent, ActionInstance got) {
		Assert.Same(sent.action, got.action);
		Assert.Equal(sent.startTime, got.startTime);
		Assert.Equal(sent.fulfilled, got.fulfilled);
		Assert.Equal(sent.secondaryFulfilled, got.secondaryFulfilled);
		Assert.Equal(sent.SUID, got.SUID);
		Assert.Equal(sent.state, got.state);
	}

	[Fact]
	public void FightStateComesBackFromTheStream () {
		TestWorld.Fresh();
		ContentModel cm = TestWorld.LoadContent();
		for (int i = 0; i < 30; i++) Host.Frame();

		// A fight under way, as the controller leaves it.
		Model sent = NewModel(cm, "hero", "brigand");
		Fighter hero = sent.protagonist, foe = sent.antagonist;
		// Wins are keyed by fighter object; after reading they are found under the new model's
		// fighters.
		sent.wins[hero] = 1;
		sent.wins[foe] = 2;
		sent.gameState = GameStates.Ongoing;
		hero.health = 0.75f;
		hero.poison = 0.25f;
		hero.isDodging = true;
		hero.block = 0.8f;
		hero.currentAction = new ActionInstance(cm.getActionByTag("strike"));
		hero.currentAction.fulfilled = true;
		hero.currentAction.state = ActionInstanceFlags.Instepping;
		// Spending one block makes the currency model differ from the default one NewModel gave,
		// so the comparison below can catch a loss.
		hero.currencies.spendCurrency("block", 1);
		hero.transientSkillDeltas.Add(new TransientSkillDelta("strike", 9, cm.floatFigures["BoostDuration"]));
		hero.lockAction(cm.getActionByTag("flurry"));
		Host.Frame();
		foe.health = 0.5f;
		foe.currentAction = new ActionInstance(cm.getActionByTag("enemyStrike"));
		foe.currentAction.secondaryFulfilled = true;
		foe.currentAction.state = ActionInstanceFlags.Backstepping;
		foe.transientSkillDeltas.Add(new TransientSkillDelta("defense", -2, 5f));
		sent.currentTapSpecial = cm.getTapSpecialByTag("flurryTaps");
		HitRecord hit = new HitRecord();
		hit.when = Time.time;
		hit.who = hero;
		hit.how = cm.getActionByTag("strike");
		hit.wasBlocked = true;
		sent.successfulHits.Add(hit);

		byte[] bytes = Write(sent);
		// Fifteen frames are the half second the Multiplayer read adds below, so each frame
		// advances time by a thirtieth of a second.
		for (int i = 0; i < 15; i++) Host.Frame();

		// Saved and restored: every value comes back, times unchanged.
		Model got = Read(cm, bytes, Model.TimeCorrectionMode.SaveRestore);
		Assert.Equal(1, got.wins[got.protagonist]);
		Assert.Equal(2, got.wins[got.antagonist]);
		Assert.Equal(GameStates.Ongoing, got.gameState);
		Assert.Same(sent.currentTapSpecial, got.currentTapSpecial);
		Fighter[] sentFighters = { hero, foe }, gotFighters = { got.protagonist, got.antagonist };
		for (int f = 0; f < 2; f++) {
			Fighter s = sentFighters[f], g = gotFighters[f];
			Assert.Equal(s.health, g.health);
			Assert.Equal(s.poison, g.poison);
			Assert.Equal(s.isDodging, g.isDodging);
			Assert.Equal(s.block, g.block);
			SameAction(s.currentAction, g.currentAction);
			Assert.Equal(s.currencies.model, g.currencies.model);
			Assert.Equal(s.transientSkillDeltas.Count, g.transientSkillDeltas.Count);
			for (int i = 0; i < s.transientSkillDeltas.Count; i++) {
				Assert.Equal(s.transientSkillDeltas[i].skill, g.transientSkillDeltas[i].skill);
				Assert.Equal(s.transientSkillDeltas[i].delta, g.transientSkillDeltas[i].delta);
				Assert.Equal(s.transientSkillDeltas[i].endOfLife, g.transientSkillDeltas[i].endOfLife);
			}
			Assert.Equal(s.lockedActions, g.lockedActions);
		}
		HitRecord gotHit = (HitRecord)Assert.Single(got.successfulHits);
		Assert.Equal(hit.SUID, gotHit.SUID);
		Assert.Equal(hit.when, gotHit.when);
		Assert.True(gotHit.wasBlocked);
		// The hit's fighter is resolved to the reading model's protagonist, not to the written
		// hero object.
		Assert.Same(got.protagonist, gotHit.who);
		Assert.Same(hit.how, gotHit.how);

		// A peer moves the start times on by the half second since the write.
		Model peer = Read(cm, bytes, Model.TimeCorrectionMode.Multiplayer);
		// Compared to three decimal places, since the correction comes from elapsed frame time.
		Assert.Equal(hero.currentAction.startTime + 0.5f, peer.protagonist.currentAction.startTime, 3);
		Assert.Equal(foe.currentAction.startTime + 0.5f, peer.antagonist.currentAction.startTime, 3);

		// The hit was sent once; the next write carries none, and no current action either.
		hero.currentAction = null;
		// Multiplayer mode again, so the foe's action is checked only by its content object,
		// because its start time shifts.
		Model next = Read(cm, Write(sent), Model.TimeCorrectionMode.Multiplayer);
		Assert.Empty(next.successfulHits);
		Assert.Null(next.protagonist.currentAction);
		Assert.Same(foe.currentAction.action, next.antagonist.currentAction.action);

		// A locked action the content does not know is left out on reading, so the fighter writes out again.
		hero.lockAction(new FightAction { tag = "forgotten" });
		Model old = Read(cm, Write(sent), Model.TimeCorrectionMode.SaveRestore);
		Assert.Equal(new[] { cm.getActionByTag("flurry") }, old.protagonist.lockedActions);
		Write(old);

		// A stream of another model version is refused.
		bytes[0]++;
		// Only byte 0 of the first write was changed, and that alone makes loading throw
		// ModelVersionException.
		Assert.Throws<ModelVersionException>(() => Read(cm, bytes, Model.TimeCorrectionMode.SaveRestore));
	}
}
