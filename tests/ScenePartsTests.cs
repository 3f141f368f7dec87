using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

/// <summary>
/// The scene parts that only the example's scenes start, each seen in its scene in one run of the example: the
/// training cards' NotadukenMain, the Item Shop's UIViewport, the Forest ambush's Whoosher and the bird's
/// AnimationSpeedCurve.
/// </summary>
public class ScenePartsTests {
	const string Win = " key LeftControl+W key RightArrow wait 1 key LeftControl+W key RightArrow wait 1 key LeftControl+W key RightArrow";

	[Fact]
	public void CardGlowViewportWhooshAndSpeedCurveWorkInTheirScenes () {
		// The Dojo's training and fight; the shop's equip panel; the Forest's ambush and fight; the NestPath to the
		// bird fight, where "a" makes the bird dive.
		List<string> lines = ExampleRun.Run(null, ("wait 1 click Menu OnStoryModeTap wait 16 key RightArrow wait 1.5 key RightArrow"
			+ " wait 2.5 key DownArrow wait 2.5 key LeftArrow wait 2.5 key UpArrow wait 2.5 key RightArrow wait 2" + Win + " wait 12"
			+ " click Menu OnItemStoreTap wait 1 click PanelSwitch switchToEquipPanel wait 0.5 click PanelSwitch doneButton wait 8"
			+ " down 525 240 up wait 6" + Win + " wait 12 down 525 240 up wait 1 key a wait 3").Split(' '));
		ExampleRun.InOrder(lines,
			// Each card's glow blinks out once the card is gone.
			"text: Welcome to the dojo. Tap or swipe to begin.", "Blink out", "text: Swipe right to strike.", "Blink out",
			"text: Training is over. Fight!", "Blink out",
			// The hero's camera is fitted to the equip panel's frame, as the shop's camera sees it.
			"scene: Item Shop", "hero view: x 0.00 y 0.00 w 1.00 h 1.00", "hero view: x 0.53 y 0.30 w 0.24 h 0.50",
			// The ambush's camera whooshes as it speeds up, and once more after the clip, being faster then than before.
			"view: prefight ForestAmbush", "sound: whoosh*", "sound: whoosh*", "view: ForestThreat", "scene: birdFight");
		Assert.Equal(6, lines.FindAll(l => l == "Blink out").Count);
		Assert.Equal(2, lines.FindAll(l => l.StartsWith("sound: whooshLow") || l.StartsWith("sound: whooshHigh")).Count);

		// The dive (1 s) starts at half speed and speeds up: it plays about 1.4 s.
		List<string> clips = lines.FindAll(l => l.StartsWith("bird clips "));
		int dive = clips.FindIndex(l => l.EndsWith(": birdDive"));
		Func<string, double> time = l => double.Parse(l.Split(' ')[2].TrimEnd(':'), CultureInfo.InvariantCulture);
		Assert.EndsWith(": -", clips[dive + 1]);
		Assert.InRange(time(clips[dive + 1]) - time(clips[dive]), 1.3, 1.45);
	}
}
