using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The example host: it does the engine's part for the game in src/. It sets up the Unity
/// stand-in, registers the scenes and placeholder assets, boots scene 0, runs the steps given on
/// the command line and prints what a player would see and hear, plus a line whenever a running
/// fight changes.
///   dotnet run --project example -- [--data DIR] [--seed N] STEP...
/// Steps: wait S | down X Y | move X Y | up | swipe X1 Y1 X2 Y2 | key NAME[+NAME] | click OBJECT METHOD [ARG]
/// </summary>
public static class Program {
	const string Usage = "usage: Example [--data DIR] [--seed N] STEP...\n"
		+ "steps: wait S | down X Y | move X Y | up | swipe X1 Y1 X2 Y2 | key NAME[+NAME] | click OBJECT METHOD [ARG]";
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
	static readonly HashSet<string> StepNames = new HashSet<string> { "wait", "down", "move", "up", "swipe", "key", "click" };
	/// <summary>Frames a swipe spends moving between its down and its up.</summary>
	const int SwipeMoves = 4;

	static string lastFight;

	public static int Main (string[] args) {
		CultureInfo.DefaultThreadCurrentCulture = Inv;
		CultureInfo.DefaultThreadCurrentUICulture = Inv;
		CultureInfo.CurrentCulture = Inv;
		CultureInfo.CurrentUICulture = Inv;

		string data = null;
		int seed = 1;
		List<Action> steps;
		try {
			int i = 0;
			while (i < args.Length && args[i].StartsWith("--", StringComparison.Ordinal)) {
				if (args[i] == "--data" && i + 1 < args.Length) {
					data = args[i + 1];
				} else if (args[i] == "--seed" && i + 1 < args.Length) {
					seed = int.Parse(args[i + 1], Inv);
				} else {
					throw new FormatException("unknown option " + args[i]);
				}
				i += 2;
			}
			steps = ParseSteps(args, i);
		} catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException) {
			Console.Error.WriteLine(e.Message);
			Console.Error.WriteLine(Usage);
			return 2;
		}

		bool temporary = data == null;
		Setup(data ?? Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid().ToString("N")), seed);
		Host.LoadFirstScene();
		foreach (Action step in steps) {
			if (Host.quitRequested) {
				break;
			}
			step();
		}
		Host.output("end: scene " + Application.loadedLevelName + ", points " + Points().ToString(Inv));
		if (temporary) {
			Directory.Delete(Host.dataPath, true);
		}
		return 0;
	}

	/// <summary>
	/// Sets the stand-in's host side (screen 800x480, the data folder, the seed, the editor flag,
	/// Fire2 on LeftAlt) and registers the scenes in build order and the placeholder assets.
	/// </summary>
	public static void Setup (string dataPath, int seed) {
		Host.screenWidth = 800;
		Host.screenHeight = 480;
		Host.dataPath = dataPath;
		Directory.CreateDirectory(dataPath);
		Host.Seed(seed);
		Host.isEditor = true;
		Host.fire2Key = "LeftAlt";

		Host.RegisterScene("Boot", BootScene.BuildBoot);
		Host.RegisterScene("Opening", OpeningScene.BuildOpening);
		Host.RegisterScene("01 Dojo", Stages.BuildDojo);
		Host.RegisterScene("02 Forest", Stages.BuildForest);
		Host.RegisterScene("Item Shop", Extras.BuildItemShop);
		Host.RegisterScene("About", Extras.BuildAbout);
		Host.RegisterScene("Gold Shop", Extras.BuildGoldShop);
		Host.RegisterScene("birdFight", Extras.BuildBirdFight);
		Assets.Register();
	}

	/// <summary>Turns the words from index i on into steps; a bad step throws FormatException.</summary>
	static List<Action> ParseSteps (string[] args, int i) {
		List<Action> steps = new List<Action>();
		while (i < args.Length) {
			string name = args[i++];
			switch (name) {
			case "wait":
				float seconds = Number(args[i++]);
				steps.Add(() => Wait(seconds));
				break;
			case "down":
			case "move":
				Vector3 at = new Vector3(Number(args[i]), Number(args[i + 1]), 0);
				i += 2;
				bool down = name == "down";
				steps.Add(() => Mouse(at, down || Host.mouseHeld));
				break;
			case "up":
				steps.Add(() => Mouse(Host.mousePosition, false));
				break;
			case "swipe":
				Vector3 from = new Vector3(Number(args[i]), Number(args[i + 1]), 0);
				Vector3 to = new Vector3(Number(args[i + 2]), Number(args[i + 3]), 0);
				i += 4;
				steps.Add(() => Swipe(from, to));
				break;
			case "key":
				string[] keys = args[i++].Split('+');
				steps.Add(() => Key(keys));
				break;
			case "click":
				string target = args[i], method = args[i + 1];
				i += 2;
				bool hasArg = i < args.Length && !StepNames.Contains(args[i]);
				object arg = hasArg ? Arg(args[i++]) : null;
				steps.Add(() => Click(target, method, hasArg, arg));
				break;
			default:
				throw new FormatException("unknown step " + name);
			}
		}
		return steps;
	}

	static float Number (string s) {
		return float.Parse(s, NumberStyles.Float, Inv);
	}

	/// <summary>A click's argument: a bool ("true"/"false"), an int, a float, or else the string.</summary>
	static object Arg (string s) {
		int n;
		float f;
		if (s == "true" || s == "false") {
			return s == "true";
		}
		if (int.TryParse(s, NumberStyles.Integer, Inv, out n)) {
			return n;
		}
		if (float.TryParse(s, NumberStyles.Float, Inv, out f)) {
			return f;
		}
		return s;
	}

	// ---- the steps ----

	static void Wait (float seconds) {
		int frames = (int)Math.Round(seconds * 30);
		for (int k = 0; k < frames && !Host.quitRequested; k++) {
			Frame();
		}
	}

	static void Mouse (Vector3 at, bool held) {
		Host.mousePosition = at;
		Host.mouseHeld = held;
		Frame();
	}

	static void Swipe (Vector3 from, Vector3 to) {
		Mouse(from, true);
		for (int k = 1; k <= SwipeMoves && !Host.quitRequested; k++) {
			Mouse(Vector3.Lerp(from, to, (float)k / SwipeMoves), true);
		}
		if (!Host.quitRequested) {
			Mouse(to, false);
		}
	}

	/// <summary>Keys (KeyCode names, or Fire2 for its key) down and held for one frame.</summary>
	static void Key (string[] keys) {
		foreach (string k in keys) {
			Host.PressKeys(k == "Fire2" ? Host.fire2Key : k);
		}
		Frame();
	}

	/// <summary>An NGUI button's message to its target object; it runs no frame.</summary>
	static void Click (string target, string method, bool hasArg, object arg) {
		GameObject go = GameObject.Find(target);
		if (go == null) {
			Host.output("error: click: no active object named " + target);
		} else if (hasArg) {
			go.SendMessage(method, arg);
		} else {
			go.SendMessage(method);
		}
	}

	// ---- frames and the fight lines ----

	/// <summary>One frame, then the fight line if the fight changed.</summary>
	public static void Frame () {
		Host.Frame();
		WatchFight();
	}

	/// <summary>Prints a fight line when a fighter's action or health, the fight state or the points changed.</summary>
	static void WatchFight () {
		Metacontroller m = Metacontroller.instance;
		if (m == null || !m.enabled || m.model == null) {
			lastFight = null;
			return;
		}
		Model model = m.model;
		string now = Describe(model.protagonist) + " | " + Describe(model.antagonist) + " | " + model.gameState + " | points " + Points().ToString(Inv);
		if (now != lastFight) {
			lastFight = now;
			Host.output("fight " + Time.time.ToString("0.00", Inv) + ": " + now);
		}
	}

	static string Describe (Fighter f) {
		if (f == null) {
			return "- - -";
		}
		string figure = f.actionFigure != null ? f.actionFigure.Tag : "-";
		string action = f.currentAction != null && f.currentAction.action != null ? f.currentAction.action.tag : "-";
		return figure + " " + action + " " + f.health.ToString("0.00", Inv);
	}

	/// <summary>The player's points, without making a GlobalModel when there is none.</summary>
	static int Points () {
		return GlobalModel._singleton != null ? GlobalModel._singleton.points : 0;
	}
}
