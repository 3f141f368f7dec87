using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The fight's NewGesture and the shop's OldGesture, fed left-mouse drags through the
/// stand-in's input (screen 800x480, so the 0.05 deadzone is 24 pixels).
/// </summary>
public class GestureTests {
	readonly List<string> got = new List<string>();

	T Reader<T> () where T : Gesture {
		T g = new GameObject().AddComponent<T>();
		g.GestureHandlers = (s, startedOnRight) => got.Add(s);
		return g;
	}

	/// <summary>What the reader sent since the last call.</summary>
	string[] Sent () {
		string[] r = got.ToArray();
		got.Clear();
		return r;
	}

	/// <summary>Presses at the first point, moves through the others a frame each, releases.</summary>
	static void Drag (params float[] xy) {
		Host.mouseHeld = true;
		for (int i = 0; i < xy.Length; i += 2) {
			Host.mousePosition = new Vector3(xy[i], xy[i + 1], 0);
			Host.Frame();
		}
		Host.mouseHeld = false;
		Host.Frame();
	}

	/// <summary>An orthographic camera at the origin looking along +z (size 5: x ±8.33, y ±5).</summary>
	static Camera OrthoCamera () {
		Camera c = new GameObject().AddComponent<Camera>();
		c.orthographic = true;
		return c;
	}

	/// <summary>A 4x4 box 10 in front of OrthoCamera; at (-5, 0) it covers screen x 64..256, y 144..336.</summary>
	static BoxCollider Box (float x, float y, string name = "box") {
		BoxCollider b = new GameObject().AddComponent<BoxCollider>();
		b.name = name;
		b.transform.position = new Vector3(x, y, 10);
		b.size = new Vector3(4, 4, 1);
		return b;
	}

	[Fact]
	public void NewGestureReadsSwipesTapsButtonsAndEditorKeys () {
		TestWorld.Fresh();
		NewGesture g = Reader<NewGesture>();
		Camera cam = OrthoCamera();
		g.uiCamera = cam;
		g.uiButtons = new Collider[] { Box(5, 0) };        // screen x 544..736
		g.addButton(cam, Box(-5, 0), "Bhealingpotion");    // screen x 64..256

		// One drag up, right, down, left: each direction once past the deadzone, then the release.
		Drag(400, 240, 400, 250, 400, 260, 400, 270, 410, 270, 420, 270, 430, 270, 440, 270,
			440, 260, 440, 250, 440, 240, 440, 230, 430, 230, 420, 230, 410, 230, 400, 230);
		Assert.Equal(new[] { "N", "E", "S", "W", "." }, Sent());

		// A direction seen in the frame the finger lifts is still followed by the release.
		Drag(400, 240);
		Assert.Equal(new[] { "T", "." }, Sent());
		Host.mouseHeld = true;
		Host.Frame();
		Host.mouseHeld = false;
		Host.mousePosition = new Vector3(400, 300, 0);
		Host.Frame();
		Assert.Equal(new[] { "N", "." }, Sent());

		Drag(400, 100);
		Assert.Equal(new[] { "T", "." }, Sent());
		Drag(640, 240);                                    // a tap on a UI collider is no "T"
		Assert.Equal(new[] { "." }, Sent());

		// A sideways swipe over the item button: past 24 pixels it is also an "E" at this screen size.
		Drag(100, 240, 120, 240, 140, 240, 160, 240, 180, 240, 200, 240, 220, 240);
		Assert.Equal(new[] { "E", "Bhealingpotion", "." }, Sent());

		// In the editor a held arrow key sends its direction once, "." follows after the temporal
		// deadzone, and Fire1 is a tap at once.
		Host.isEditor = true;
		Host.PressKeys("LeftArrow");
		Host.Frame();
		Host.PressKeys("LeftArrow");
		Host.Frame();
		Assert.Equal(new[] { "W" }, Sent());
		Host.Run(0.5f);
		Assert.Equal(new[] { "." }, Sent());
		Host.mouseHeld = true;
		Host.Frame();
		Assert.Equal(new[] { "T" }, Sent());
	}

	[Fact]
	public void NewGestureSendsNoDirectionBetweenSectorsOrInsideTheDeadzone () {
		TestWorld.Fresh();
		Reader<NewGesture>();

		// 40 degrees east of north lies between N (under 30) and E (45 to 135): the drag yields only
		// an empty code, which maps to no action, and counts as no tap.
		float sx = 15 * Mathf.Sin(40 * Mathf.PI / 180), sy = 15 * Mathf.Cos(40 * Mathf.PI / 180);
		Drag(400, 240, 400 + sx, 240 + sy, 400 + 2 * sx, 240 + 2 * sy, 400 + 3 * sx, 240 + 3 * sy);
		Assert.Equal(new[] { "", "." }, Sent());

		// 20 pixels is inside 0.05 of 480: no direction, so the release reads it as a tap.
		Drag(400, 240, 410, 240, 420, 240);
		Assert.Equal(new[] { "T", "." }, Sent());
		// The deadzone follows the screen height: on a 320-pixel screen it is 16.
		Host.screenHeight = 320;
		Drag(400, 160, 410, 160, 420, 160);
		Assert.Equal(new[] { "E", "." }, Sent());
	}

	[Fact]
	public void OldGestureReadsStrokesButtonSwipesAndBlockerTaps () {
		TestWorld.Fresh();
		OldGesture g = Reader<OldGesture>();
		g.tapBlocks = true;
		Camera cam = OrthoCamera();
		cam.tag = "MainCamera";
		g.addButton(cam, Box(-5, 0), "Bhealingpotion");
		Box(0, 2.5f, "HighBlocker").tag = "Blocker";      // screen x 304..496, y 264..456
		Box(0, -2.5f, "LowBlocker").tag = "Blocker";      // screen x 304..496, y 24..216

		// A stroke is sent whole on release: "H" or "L" for the half it starts in, then its
		// direction; a diagonal reads as both axes.
		Drag(520, 300, 560, 300, 600, 300, 640, 300);
		Assert.Equal(new[] { "HE" }, Sent());
		Drag(520, 100, 550, 130, 580, 160);
		Assert.Equal(new[] { "LNE" }, Sent());

		Drag(100, 240, 120, 240, 140, 240);                // over the button, more than 30 sideways
		Assert.Equal(new[] { "Bhealingpotion" }, Sent());

		Drag(400, 360);
		Drag(400, 120);
		Assert.Equal(new[] { "HBT", "LBT" }, Sent());
	}

	[Fact]
	public void OldGestureSplitsAtCornersAndDropsStationaryAndEdgeStrokes () {
		TestWorld.Fresh();
		Reader<OldGesture>();

		Drag(300, 400, 350, 400, 400, 400, 450, 400, 450, 350, 450, 300, 450, 250);
		Assert.Equal(new[] { "HEXS" }, Sent());

		Drag(400, 300, 410, 300, 415, 310);                // never leaves 24 pixels of its start
		Drag(40, 300, 120, 300, 200, 300);                 // starts in the left tenth of the screen
		Assert.Empty(Sent());
	}
}
