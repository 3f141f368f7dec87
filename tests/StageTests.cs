using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>
/// Boot, the opening, the stage flow, cutscenes and standing seen in runs of the example.
/// Most read one journey, run once: the opening, the Dojo, the Forest, New Game+ and the Dojo again.
/// </summary>
public class StageTests {
	static List<string> Run (string data, string steps) {
		return ExampleRun.Run(data, steps.Split(' ', StringSplitOptions.RemoveEmptyEntries));
	}

	const string Win3 = " key LeftControl+W key RightArrow wait 1 key LeftControl+W key RightArrow wait 1 key LeftControl+W key RightArrow";

	/// <summary>
	/// Begin; Escape in the Dojo's entry cutscene (ignored), then in the training fight (back to the stage). Standing:
	/// gold, the scroll (closed), the tonic, the exit to the Forest (closed); About and the item shop and back; the gold
	/// again; the sparring mat's fight, won; the scroll; the exit. The Forest: the tonic in its fight, lost; the camp's
	/// fight, won, and its victory cutscene; the gate's finale, New Game+; Begin+, the Dojo; Escape, the gold; Escape.
	/// </summary>
	static readonly Lazy<List<string>> journey = new Lazy<List<string>>(() => Run(null,
		"wait 1 click Menu OnStoryModeTap wait 9 key Escape wait 6 key Escape wait 8 down 400 344 up wait 1 down 275 344 up"
		+ " wait 1 down 525 344 up wait 1 down 525 240 up wait 1 click Menu OnAbout wait 1 click AboutPage ReturnToGame wait 8"
		+ " click Menu OnItemStoreTap wait 1 click PanelSwitch doneButton wait 8 down 400 344 up wait 1 down 275 240 up wait 3"
		+ Win3 + " wait 10 down 275 344 up wait 1 down 525 240 up wait 6 click BattleKit OnTapBoost wait 30 down 275 240 up wait 3"
		+ Win3 + " wait 12 down 400 157 up wait 6 click Menu OnStoryModeTap wait 16 key Escape wait 8 down 400 344 up wait 1"
		+ " key Escape click Menu OnAbout wait 1"));

	static int Count (List<string> lines, string pattern) {
		return lines.FindAll(l => ExampleRun.Like(l, pattern)).Count;
	}

	[Fact]
	public void BootComesUpOnceGoesToOpeningThenToTheRecordedStage () {
		TestWorld.Fresh();
		string data = ExampleRun.NewDataDir();
		List<string> lines = Run(data, "wait 1 click Menu OnStoryModeTap wait 8");
		// GlobalModel looks for saved points once the content is loaded; no recorded stage: the opening.
		ExampleRun.InOrder(lines, "scene: Boot", "Points file not found.", "view: LoadingCamera", "scene: Opening",
			"label StoryModeLabel: Begin", "scene: 01 Dojo", "label StoryModeLabel: Continue");
		Assert.Equal(1, Count(lines, "scene: Boot"));
		string prefsFile = Path.Combine(data, "PlayerPrefs.txt");
		string prefs = File.ReadAllText(prefsFile);
		Assert.Contains("Music\tint\t1", prefs);
		Assert.Contains("Sound\tint\t1", prefs);
		Assert.Contains("Difficulty\tint\t1", prefs);

		// A changed setting is kept (defaults are written once); saved points are read back.
		File.WriteAllText(prefsFile, prefs.Replace("Difficulty\tint\t1", "Difficulty\tint\t3"));
		File.WriteAllText(Path.Combine(data, "points.dat"), "120\n0\n");
		lines = Run(data, "wait 1");
		ExampleRun.InOrder(lines, "scene: Boot", "scene: 01 Dojo", "end: scene 01 Dojo, points 120");
		Assert.DoesNotContain("scene: Opening", lines);
		Assert.DoesNotContain("Points file not found.", lines);
		Assert.Contains("Difficulty\tint\t3", File.ReadAllText(prefsFile));
	}

	[Fact]
	public void OpeningWaitsForBeginThenPlaysTheIntroAndLoadsTheFirstStage () {
		TestWorld.Fresh();
		List<string> lines = Run(null, "wait 6");
		ExampleRun.InOrder(lines, "scene: Opening", "label StoryModeLabel: Begin", "view: IntroCamera", "end: scene Opening, points 0");
		Assert.DoesNotContain("view: IntroShot1", lines);

		ExampleRun.InOrder(journey.Value, "scene: Opening", "label StoryModeLabel: Begin", "view: IntroCamera",
			"view: IntroShot1", "sound: bambooWind", "view: IntroShot2", "text: The Bamboo Forest", "view: IntroShot3", "sound: gong",
			"scene: 01 Dojo",
			// After New Game+ the story button reads Begin+.
			"scene: Opening", "label StoryModeLabel: Begin+", "view: IntroShot1", "view: IntroShot3", "scene: 01 Dojo", "text: Round 2");
	}

	[Fact]
	public void StagesChooseTheirEntryLaunchEachEventAndLoadBehindTheLoadingScreen () {
		TestWorld.Fresh();
		List<string> lines = journey.Value;
		int forest = ExampleRun.InOrder(lines,
			// From the opening: the entry cutscene, then the fight; Escape takes it back to the stage, whose default
			// handler gives the return cutscene and standing.
			"scene: 01 Dojo", "label ContinueLabel: Fight", "view: DojoWide", "view: Main Camera",
			"view: LoadingCamera", "scene: 01 Dojo", "label ContinueLabel: Done", "view: DojoReturn", "view: StandingCamera",
			"view: LoadingCamera", "scene: About", "scene: 01 Dojo", "view: StandingCamera",
			"view: LoadingCamera", "scene: Item Shop", "scene: 01 Dojo", "view: StandingCamera",
			"view: Main Camera", "*| Win |*", "view: StandingCamera", "view: LoadingCamera", "scene: 02 Forest");
		// Escape in the entry cutscene did nothing.
		Assert.Equal(4, Count(lines.GetRange(0, forest), "scene: 01 Dojo"));
		// Entered from the Dojo: the ambush, then the fight; lost, back to the stage's return and standing.
		ExampleRun.InOrder(lines, "scene: 02 Forest", "label ContinueLabel: Fight", "view: prefight ForestAmbush", "view: Main Camera",
			"*| Lose |*", "scene: 02 Forest", "label ContinueLabel: Done", "view: ForestReturn", "view: StandingCamera");
		// Escape while standing quits: the last click opened no About page.
		Assert.Equal(1, Count(lines, "scene: About"));
		Assert.StartsWith("end: scene 01 Dojo", lines[lines.Count - 1]);

		lines = Run(null, "wait 1 key Escape click Menu OnAbout wait 1");
		Assert.DoesNotContain("scene: About", lines);
		Assert.Equal("end: scene Opening, points 0", lines[lines.Count - 1]);
	}

	[Fact]
	public void CutsceneShotsFireTheirScriptsAndHandOverToTheNextEvent () {
		TestWorld.Fresh();
		List<string> lines = journey.Value;
		ExampleRun.InOrder(lines, "view: DojoWide", "sound: gong", "sound: windChimes", "view: DojoChallenge",
			"text: Trainer: Show me what you have learned.", "view: DojoBow", "sound: bow", "view: Main Camera",
			"text: Welcome to the dojo. Tap or swipe to begin.",
			"view: DojoReturn", "sound: bow", "view: DojoGatePan", "text: East lies the forest path.", "view: StandingCamera",
			"view: prefight ForestAmbush", "sound: birdCall", "view: ForestThreat", "text: Brigand: Your gold or your life!",
			"view: Main Camera",
			// The victory's last script goes back to the stage; the finale's starts New Game+.
			"view: ForestVictory", "sound: fanfare", "text: Victory!", "scene: 02 Forest", "view: ForestReturn",
			"view: FinaleRoad", "sound: gong", "view: FinaleFarewell", "text: The forest is at peace. Your journey begins anew.",
			"scene: Opening", "label StoryModeLabel: Begin+");
		// The return cutscene deleted the training: the sparring fight had no cards.
		Assert.Equal(1, Count(lines, "text: Welcome to the dojo*"));
	}

	[Fact]
	public void StandingExitsAndPickupsFollowTheirFilters () {
		TestWorld.Fresh();
		List<string> lines = journey.Value;
		int won = ExampleRun.InOrder(lines, "view: StandingCamera", "sound: coin", "text: You found 50 gold.", "sound: clink",
			"scene: About", "view: StandingCamera", "view: Main Camera", "*| Win |*");
		// Once the trainer is beaten: the scroll, and the exit that was closed before.
		ExampleRun.InOrder(lines, "*| Win |*", "view: StandingCamera", "text: You found the trainer's scroll.", "scene: 02 Forest",
			"*hero speedUp*", // the tonic picked up
			"text: Round 2", "view: StandingCamera", "sound: coin", "text: You found 10050 gold."); // New Game+ scales gold
		Assert.True(lines.FindIndex(l => l == "scene: 02 Forest") > won);
		Assert.Equal(1, Count(lines, "text: You found the trainer's scroll."));
		// The coin stays gone on the later visit, though clicked again.
		Assert.Equal(1, Count(lines, "text: You found 50 gold."));
		Assert.Equal(2, Count(lines, "sound: coin"));
	}
}
