using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>
/// Seen in runs of the example: the item shop; the menu, settings and About page; the
/// music; saved progress across runs. A run that ends in a stage's cutscene (ToDojo) records the stage; the
/// next boots into it and stands after its return cutscene (8 s; Stages.cs lists the clicks there).
/// </summary>
public class ShopMenuProgressTests {
	const string ToDojo = "wait 1 click Menu OnStoryModeTap wait 8";
	/// <summary>Leaves the opponent a sliver and strikes (an arrow key: no tap).</summary>
	const string Win = " key LeftControl+W key RightArrow wait 1";

	/// <summary>A run of the example; steps are given as one string of words.</summary>
	static List<string> Run (string data, string steps) {
		return ExampleRun.Run(data, steps.Split(' ', StringSplitOptions.RemoveEmptyEntries));
	}

	/// <summary>A new data folder whose points.dat holds the points and purchased points (test setup).</summary>
	static string DataWithPoints (int points, int purchased) {
		string d = ExampleRun.NewDataDir();
		Directory.CreateDirectory(d);
		File.WriteAllText(Path.Combine(d, "points.dat"), points + "\n" + purchased + "\n");
		return d;
	}

	[Fact]
	public void ItemShopBuysSellsEquipsPractisesAndLeaves () {
		TestWorld.Fresh();
		string data = DataWithPoints(1050, 0);
		Run(data, ToDojo);
		// In from standing (the item button shows), out to the recorded stage.
		List<string> lines = Run(data, "wait 8 click Menu OnItemStoreTap wait 0.3"
			+ " click veteranPanel OnTapBuy wait 0.3 click shieldPanel OnTapBuy wait 0.3"
			+ " click lifepotionPanel OnTapBuy wait 0.3 click lifepotionPanel OnTapSell wait 0.3"
			+ " click lifepotionPanel OnTapPractice wait 0.3 swipe 200 240 600 240 wait 0.5 click StrokePanel Close wait 0.3"
			+ " click lifepotionPanel OnTapPractice wait 0.3 swipe 400 300 400 100 wait 0.5 click StrokePanel Close wait 0.3"
			+ " click PanelSwitch switchToEquipPanel wait 0.3 click heroPanel OnTapBuy wait 0.3"
			+ " click heroPanel OnTapSell wait 0.3 click heroPanel OnTapSell wait 0.3"
			+ " click veteranPanel OnTapEquip wait 0.3 click shieldPanel OnTapAnywhere wait 0.3"
			+ " click GoldShopButton GoToGoldShop wait 0.3 key Escape wait 8"
			+ " click Menu OnItemStoreTap wait 0.3 click PanelSwitch doneButton wait 8");
		ExampleRun.InOrder(lines, "view: StandingCamera", "menu: pause items", "scene: Item Shop",
			"shop: item panel, points 1050: veteranPanel(buy) shieldPanel(buy) lifepotionPanel(buy sell practice) speedBoostPanel(buy) strengthBoostPanel(buy)",
			"hero: Hero(Clone) hidden*",
			// The veteran must be equipped: the hero is rebuilt as him; the shield hangs on the rebuilt hero.
			"hero: Veteran(Clone) hidden*",
			"shop: item panel, points 250: shieldPanel(buy) lifepotionPanel(buy sell practice) speedBoostPanel(buy) strengthBoostPanel(buy)",
			"*with Shield(Clone) on swordContact",
			// No buying at 0 points; a potion sells for 40 * 1 / 2.
			"shop: item panel, points 0: lifepotionPanel(sell practice) speedBoostPanel() strengthBoostPanel()",
			"shop: item panel, points 20: lifepotionPanel(sell practice) speedBoostPanel() strengthBoostPanel()",
			"practice: hint strokeDown shown, previews hidden", "practice: hint hidden, previews shown",
			"practice: hint strokeDown shown, previews hidden, FLASH", "practice: hint hidden, previews shown",
			// A second (free) hero is equipped; of the always-have hero one stays unsold. The shield's theatric.
			"hero: Veteran(Clone) shown*",
			"shop: equip panel, points 20: heroPanel(buy equip) veteranPanel(sell equipped) shieldPanel(sell equip practice)",
			"shop: equip panel, points 20: heroPanel(buy sell equipped) veteranPanel(sell equip) shieldPanel(sell equip practice)",
			"hero: Hero(Clone) shown*",
			"shop: equip panel, points 20: heroPanel(buy equipped) veteranPanel(sell equip) shieldPanel(sell equip practice)",
			"shop: equip panel, points 20: heroPanel(buy equip) veteranPanel(sell equipped) shieldPanel(sell equip practice)",
			"hero: Veteran(Clone) shown*", "*playing idle+block*",
			"scene: Gold Shop", "scene: 01 Dojo", "menu: pause items", "scene: Item Shop", "scene: 01 Dojo", "menu: pause items",
			"end: scene 01 Dojo, points 20");
		Assert.Single(lines.FindAll(l => l.EndsWith("FLASH"))); // the wrong stroke didn't flash
	}

	[Fact]
	public void MenuTogglesAndStoresSettingsShowsResetPanelMessagesAndAbout () {
		TestWorld.Fresh();
		string data = ExampleRun.NewDataDir();
		List<string> lines = Run(data, "wait 1 click Menu OnMusicToggle click Menu OnSoundToggle wait 0.3"
			+ " click Menu OnResetTap wait 0.3 click Menu OnResetCancel wait 0.3"
			+ " key E wait 0.2 key E wait 0.2 click ErrorMessage OnTapOK wait 0.2 click ErrorMessage OnTapOK wait 0.2"
			+ " click Menu OnAbout wait 0.3 click AboutPage OpendRate click AboutPage OpenFaceBook click AboutPage ReturnToGame wait 0.3"
			+ " click Menu OnStoryModeTap wait 8");
		ExampleRun.InOrder(lines, "scene: Opening", "label StoryModeLabel: Begin",
			"menu: root", // paused by the intro; no reset button in scene 1
			"label MusicToggleLabel: Music: Off", "label SoundToggleLabel: Sound: Off",
			"menu: resetPanel cancel", "menu: root", // the reset panel in the menu's place, and back
			"label ErrorLabel: *", "message panel: shown", "label ErrorLabel: *", "message panel: hidden",
			"scene: About", "menu: hidden", "open: https://example.com/rate", "open: https://example.com/page",
			"scene: Opening", "label StoryModeLabel: Begin", "menu: root", "menu: hidden", "scene: 01 Dojo");

		// Hidden in the stage's cutscene, shown while standing; paused there it offers reset, whose panel takes the menu's
		// place until cancelled; hidden in a fight.
		lines = Run(data, "wait 8 click Menu OnPauseButtonTap wait 0.3 click Menu OnResetTap wait 0.3 click Menu OnResetCancel wait 0.3"
			+ " click Menu OnStoryModeTap wait 0.3 down 275 240 up wait 3");
		ExampleRun.InOrder(lines, "label SoundToggleLabel: Sound: Off", "label MusicToggleLabel: Music: Off", "music: off",
			"view: DojoReturn", "menu: hidden", "view: StandingCamera", "menu: pause items", "menu: root reset",
			"menu: resetPanel cancel", "menu: root reset", "menu: pause items", "label AnnounceLabel: Fight!", "menu: hidden");
	}

	[Fact]
	public void MusicCrossFadesByEventAndFollowsItsToggle () {
		TestWorld.Fresh();
		string data = ExampleRun.NewDataDir();
		List<string> lines = Run(data, "wait 1 click Menu OnStoryModeTap wait 2.5 click Menu OnMusicToggle wait 0.5 click Menu OnMusicToggle wait 10");
		// The other source between events, the stage source in the intro cutscene; off, then on again. A stage's
		// own track once it has loaded; a fight, and a "prefight" cutscene (the Forest's ambush), cut to the fight's.
		ExampleRun.InOrder(lines, "sound: otherMusic", "scene: Opening", "music: otherMusic",
			"sound: stageMusic", "music: stageMusic rising, otherMusic falling", "music: stageMusic",
			"music: off", "sound: stageMusic", "music: stageMusic rising", "music: stageMusic",
			"scene: 01 Dojo", "sound: dojoMusic", "music: dojoMusic", "label AnnounceLabel: Fight!", "music: fightMusic");
		Assert.DoesNotContain(lines, l => l.Contains("fightMusic rising"));

		lines = Run(data, "wait 8 down 275 240 up wait 8" + Win + " wait 5 down 525 240 up wait 2");
		ExampleRun.InOrder(lines, "music: dojoMusic", "music: fightMusic", "view: StandingCamera", "music: dojoMusic",
			"scene: 02 Forest", "view: prefight ForestAmbush", "music: fightMusic"); // the run ends in the cutscene
		Assert.DoesNotContain(lines, l => l.Contains("fightMusic rising"));

		lines = Run(data, "wait 8 click Menu OnPauseButtonTap click Menu OnMusicToggle click Menu OnStoryModeTap down 275 240 up wait 3");
		ExampleRun.InOrder(lines, "scene: 02 Forest", "music: forestMusic*", "music: off", "label AnnounceLabel: Fight!");
		Assert.DoesNotContain("sound: fightMusic", lines);
	}

	[Fact]
	public void ProgressIsSavedReadBackAndReset () {
		TestWorld.Fresh();
		string data = DataWithPoints(1000, 300);
		// A fresh start: two free potions. The About event's launch saves what the shop spent.
		List<string> lines = Run(data, "wait 1 click Menu OnItemStoreTap wait 0.3 click veteranPanel OnTapBuy wait 0.3"
			+ " click lifepotionPanel OnTapSell wait 0.3 click Menu OnAbout wait 0.3");
		ExampleRun.InOrder(lines, "label PurchasedLabel: 2", "shop: item panel, points 1000: *", "shop: item panel, points 220: *",
			"scene: About", "end: scene About, points 220");

		lines = Run(data, "wait 1 click Menu OnItemStoreTap wait 0.3 click PanelSwitch switchToEquipPanel wait 0.3"
			+ " click GlobalModel reset false wait 0.3 click GlobalModel reset true wait 0.3");
		ExampleRun.InOrder(lines, "shop: item panel, points 220: shieldPanel() lifepotionPanel(buy sell practice) speedBoostPanel(buy) strengthBoostPanel(buy)",
			"hero: Veteran(Clone) hidden*",
			"shop: equip panel, points 220: heroPanel(buy equip) veteranPanel(sell equipped)",
			"shop: equip panel, points 300: *", // soft: the purchased points
			"end: scene Item Shop, points 0");
		Assert.DoesNotContain("label PurchasedLabel: 2", lines); // one potion left, no second freebies

		lines = Run(data, "wait 1 click Menu OnItemStoreTap wait 0.3");
		ExampleRun.InOrder(lines, "shop: item panel, points 0: veteranPanel() shieldPanel() lifepotionPanel() speedBoostPanel() strengthBoostPanel()",
			"hero: Hero(Clone) hidden*");

		// Round 1: the sparring win (six seconds in) opens the Dojo's exit; the scroll and the gold are taken.
		data = ExampleRun.NewDataDir();
		Run(data, ToDojo);
		lines = Run(data, "wait 8 down 275 240 up wait 8" + Win + " wait 5 down 275 344 up wait 1 down 400 344 up wait 1");
		ExampleRun.InOrder(lines, "*: hero - 0.86 | trainer - 0.01 | Ongoing | points 0", "label PointLabel: +16",
			"text: You found the trainer's scroll.", "text: You found 50 gold.", "end: scene 01 Dojo, points 66");
		// Next run the points are read back and both flags last (the scroll stays taken); the Forest's gate, once its
		// fight is won, plays the finale: New Game+, the opening.
		lines = Run(data, "wait 8 down 275 344 up wait 1 down 525 240 up wait 8" + Win + Win + Win + " wait 12 down 400 157 up wait 6");
		ExampleRun.InOrder(lines, "scene: 02 Forest", "*RoundPending | points 66", "view: FinaleFarewell", "scene: Opening", "label StoryModeLabel: Begin+");
		Assert.DoesNotContain("text: You found the trainer's scroll.", lines);
		// Round 2 (the iteration outlived DeleteAll, the gold's mark did not): a hit pays strength x (100 + 10000),
		// gold 50 + 10000. Six seconds in, four jabs of 0.11 (strike skill +25; difficulty +1 paces them) have left
		// the hero 0.55, where three of 0.05 left 0.86.
		lines = Run(data, "wait 1 click Menu OnStoryModeTap wait 20" + Win + Win + Win + " wait 12 down 400 344 up wait 1");
		ExampleRun.InOrder(lines, "text: Round 2", "*: hero - 0.55 | trainer enemyJab 0.01*", "label PointLabel: +653", "text: You found 10050 gold.");
	}
}
