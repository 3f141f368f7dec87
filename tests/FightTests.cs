using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The fight seen in runs of the example (seed 1): its course, its presentation, its controls and
/// the Dojo's training. Gestures come from the arrow keys, since in editor mode every mouse down is also a tap.
/// </summary>
public class FightTests {
	/// <summary>From a new game to the Dojo's six cards, each answered: any, strike, block, dodge, parry, any.</summary>
	const string Training = "wait 1 click Menu OnStoryModeTap wait 16 key RightArrow wait 1.5 key RightArrow wait 2.5"
		+ " key DownArrow wait 2.5 key LeftArrow wait 2.5 key UpArrow wait 2.5 key RightArrow wait 2";
	/// <summary>A tap opens the tap special; Fire2 removes its two marks.</summary>
	const string TapSpecial = "down 400 240 up wait 0.3 key Fire2 wait 0.3 key Fire2 wait 3";
	/// <summary>The opponent left a sliver (Ctrl+W) and struck at until beaten.</summary>
	static readonly string Finish = Repeat("key LeftControl+W key RightArrow wait 0.6", 10);
	/// <summary>The Dojo: training, a strike and its combo, the tap special, the win; then the Forest, lost.</summary>
	static readonly string DojoThenForest = Training + " key RightArrow wait 0.4 key RightArrow wait 2 " + TapSpecial + Finish
		+ " wait 8 down 525 240 up wait 14" + Repeat("key RightArrow wait 1.2", 20) + " wait 20";

	static string Repeat (string steps, int n) {
		return string.Concat(Enumerable.Repeat(" " + steps, n));
	}

	/// <summary>
	/// Runs the example on the data folder (when null, a new one removed after), with the steps given as words;
	/// without the points display's counting and the menu's and music's lines, which run between the others.
	/// </summary>
	static List<string> Run (string dir, string steps) {
		string data = dir ?? ExampleRun.NewDataDir();
		List<string> lines = ExampleRun.Run(data, steps.Split(' ', StringSplitOptions.RemoveEmptyEntries));
		if (dir == null) {
			Directory.Delete(data, true);
		}
		lines.RemoveAll(l => l.StartsWith("label PendingPoints:") || l.StartsWith("music:") || l.StartsWith("menu:"));
		return lines;
	}

	/// <summary>The index of the first line at or after from that contains part.</summary>
	static int At (List<string> lines, string part, int from = 0) {
		int i = lines.FindIndex(from, l => l.Contains(part));
		Assert.True(i >= 0, "not printed after line " + from + ": " + part);
		return i;
	}

	static bool Any (List<string> lines, int from, int to, string part) {
		return lines.Skip(from).Take(to - from).Any(l => l.Contains(part));
	}

	/// <summary>The last fight line before index i.</summary>
	static string FightBefore (List<string> lines, int i) {
		return lines.Take(i).Last(l => l.StartsWith("fight "));
	}

	static int Points (string fightLine) {
		return int.Parse(fightLine.Substring(fightLine.LastIndexOf(' ') + 1));
	}

	static float Time (string fightLine) {
		return float.Parse(fightLine.Substring(6, fightLine.IndexOf(':') - 6), CultureInfo.InvariantCulture);
	}

	[Fact]
	public void TheFightRunsFromSwipesToAWinAndALoss () {
		TestWorld.Fresh();
		List<string> l = Run(null, DojoThenForest);

		// A strike, then its combo once it lands: 0.12 scaled by the hero's strike skill, paid once at 100 a point.
		int over = At(l, "text: Training is over");
		int combo = At(l, "hero strikeCombo", over);
		Assert.Contains("hero strike 1.00 | trainer - 1.00", FightBefore(l, combo));
		Assert.Contains("trainer hitReaction 0.84", l[combo]);
		Assert.Equal(16, Points(l[combo]) - Points(FightBefore(l, combo)));
		At(l, "hero flurry", At(l, "hero focus", combo));
		At(l, "trainer enemyHeal", combo);

		// The win reloads the stage, whose exit to the Forest the win opened.
		int win = At(l, "| Win |", over);
		At(l, "scene: 02 Forest", At(l, "scene: 01 Dojo", win));

		// The brigand freezes, poisons, taunts after its swing, and guards and counters a strike.
		int forest = At(l, "brigand - 1.00 | RoundPending", win);
		At(l, "hero frozen", forest);
		At(l, "brigand enemyPoison", forest);
		int taunt = At(l, "brigand enemyTaunt", forest);
		Assert.Contains("brigand enemyStrike", FightBefore(l, taunt));
		int thud = At(l, "sound: blockThud", At(l, "brigand enemyBlock", forest));
		Assert.Equal("label PointLabel: +2", l[thud - 1]);
		Assert.Contains("brigand enemyStrike", l[At(l, "sound: whoosh", thud) + 1]);

		// The loss keeps a quarter of the points won in the fight, and goes back to the stage.
		int lose = At(l, "| Lose |", thud);
		int pending = Points(FightBefore(l, lose)) - Points(l[forest]);
		Assert.True(pending > 0);
		Assert.Equal("label AnnounceLabel: +" + pending / 4 + " gold", l[lose - 2]);
		Assert.Equal(Points(l[forest]) + pending / 4, Points(l[lose]));
		At(l, "scene: 02 Forest", lose);
	}

	[Fact]
	public void TheFightIsAnnouncedAndHeard () {
		TestWorld.Fresh();
		List<string> l = Run(null, DojoThenForest);

		// "Fight!" and the fight camera; the round starts when the announcement's clip ends.
		int cam = At(l, "view: Main Camera", At(l, "label AnnounceLabel: Fight!"));
		Assert.Contains("RoundPending", l[cam + 1]);
		Assert.Contains("Ongoing", l[cam + 2]);
		Assert.Equal(Time(l[cam + 1]) + 2f, Time(l[cam + 2]), 2);

		// A strike's start and hit sounds; the combo's swing sounds 0.2 s after it starts, then its points and hit.
		int over = At(l, "text: Training is over");
		int strike = At(l, "hero strike", over);
		Assert.Equal("sound: whoosh", l[strike - 1]);
		int combo = At(l, "hero strikeCombo", strike);
		Assert.Equal("sound: hit", l[combo - 1]);
		Assert.Equal(new[] { "sound: whoosh", "label PointLabel: +23", "sound: heavyHit" }, l.GetRange(combo + 1, 3));

		// The flurry's hits: a random pick and, a frame later, the clip that always plays.
		int hit = At(l, "sound: hit", At(l, "hero flurry", combo));
		Assert.Equal("sound: heavyHit", l[hit + 2]);

		// A fall and "+N gold!" on the win, N being the fight's points; a plain "+N gold" on the loss.
		int win = At(l, "| Win |", over);
		Assert.Equal(new[] { "label AnnounceLabel: +" + Points(l[win]) + " gold!", "sound: fall" }, l.GetRange(win - 2, 2));
		Assert.Equal("label PointLabel: +2", l[At(l, "sound: blockThud", win) - 1]);
		int lose = At(l, "| Lose |", win);
		Assert.Matches(@"^label AnnounceLabel: \+\d+ gold$", l[lose - 2]);
	}

	[Fact]
	public void PauseExitAndTheItemButtonsWork () {
		TestWorld.Fresh();
		string dir = ExampleRun.NewDataDir();
		// Pause is ignored in training; after the flurry, the potion button's swipe; pause and resume; the win.
		List<string> l = Run(dir, Training.Replace("wait 1.5", "wait 1.5 click BattleKit PausePressed") + " " + TapSpecial
			+ " swipe 650 354 750 454 wait 2 click BattleKit PausePressed wait 1 click BattleKit PausePressed wait 0.5" + Finish + " wait 8");
		int shown = At(l, "shown: PauseMenu");
		Assert.True(shown > At(l, "text: Training is over"));
		Assert.Equal("hidden: PauseMenu", l[shown + 1]);
		Assert.True(shown > At(l, "hero drinkPotion", At(l, "hero flurry")));

		// The Forest with a tonic from the Dojo's shelf: the buttons heal, boost, guard; then the exit.
		l = Run(dir, "wait 8 down 525 344 up wait 1 down 525 240 up wait 6.5 click BattleKit OnTapHeal wait 1.5"
			+ " click BattleKit OnTapBoost wait 1.5 click GuardButton fireNow wait 1.5 click BattleKit ExitPressed wait 3");
		Directory.Delete(dir, true);
		int list = l.IndexOf("0.8"); // the item list: potions and the tonic
		Assert.True(list > l.IndexOf("scene: 02 Forest"));
		At(l, "label BlockCounter: 3");
		int boost = At(l, "hero speedUp", At(l, "hero drinkPotion", list));
		At(l, "hero block", boost);
		Assert.True(l.FindIndex(boost, x => x == "0.4") > 0); // rebuilt once the tonic is gone
		int exit = l.LastIndexOf("scene: 02 Forest");
		Assert.True(exit > At(l, "hero block"));
		Assert.False(Any(l, 0, exit, "| Win |") || Any(l, 0, exit, "| Lose |"));
	}

	[Fact]
	public void TheDojoTrainsUntilNewGamePlus () {
		TestWorld.Fresh();
		string dir = ExampleRun.NewDataDir();
		// Wrong gestures on the strike and block cards (a dodge, a strike) are dropped, and the block card waits.
		List<string> l = Run(dir, Training.Replace("key RightArrow wait 2.5", "key LeftArrow wait 1 key RightArrow wait 2.5 key RightArrow wait 1")
			+ Finish + " wait 8");
		string[] cards = { "Welcome to the dojo", "Swipe right to strike", "He jabs!", "Swipe left to dodge", "Swipe up to parry", "Training is over" };
		int card = 0;
		foreach (string c in cards) {
			card = At(l, "text: " + c, card);
		}
		int strikeCard = At(l, "text: Swipe right to strike");
		Assert.False(Any(l, strikeCard, At(l, "hero strike", strikeCard), "hero dodge"));
		int blockCard = At(l, "text: He jabs!");
		Assert.Contains("trainer enemyJab", FightBefore(l, blockCard));
		int block = At(l, "hero block", blockCard);
		Assert.False(Any(l, blockCard, block, "fight "));
		// Both stay at full health through the cards; then the plain fight, won.
		int over = At(l, "text: Training is over");
		Assert.All(l.Take(over).Where(x => x.StartsWith("fight ")), x => Assert.Matches(@"hero \S+ 1\.00 \| trainer \S+ 1\.00", x));
		At(l, "| Win |", over);

		// The Forest won, the finale leads to New Game+: the Dojo's fight comes without its cards.
		Run(dir, "wait 8 down 525 240 up wait 14" + Finish + " wait 14");
		l = Run(dir, "wait 8 down 400 157 up wait 6 click Menu OnStoryModeTap wait 22");
		Directory.Delete(dir, true);
		At(l, "text: Round 2", At(l, "label StoryModeLabel: Begin+"));
		At(l, "trainer enemyJab", At(l, "scene: 01 Dojo"));
		Assert.DoesNotContain(l, x => x.StartsWith("text: Welcome"));
	}
}
