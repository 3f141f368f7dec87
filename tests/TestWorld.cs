using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

// The stand-in and the game keep global state, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh engine for one test: the stand-in reset, a new data folder, the printed lines
/// collected, and the game's static object references cleared.
/// </summary>
public static class TestWorld {
	public static readonly List<string> Lines = new List<string>();

	/// <summary>One folder for this test run's data folders, removed when the run ends.</summary>
	public static readonly string Scratch = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"))).FullName;

	static TestWorld () {
		AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(Scratch, true);
	}

	/// <summary>A new folder path inside Scratch.</summary>
	public static string NewDir () {
		return Path.Combine(Scratch, Guid.NewGuid().ToString("N"));
	}

	public static void Fresh () {
		Host.Reset();
		Host.dataPath = NewDir();
		Lines.Clear();
		Host.output = Lines.Add;
		foreach (Type t in typeof(GameEvents).Assembly.GetTypes()) {
			if (t.IsGenericTypeDefinition) continue;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
				if (!f.IsInitOnly && !f.IsLiteral && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) {
					f.SetValue(null, null);
				}
			}
		}
		ContentModel.Singleton = null;
	}

	/// <summary>Loads the shipped ContentModel.xml as the game's content model.</summary>
	public static ContentModel LoadContent () {
		ContentModel.Singleton = new ContentModel();
		ContentModel.Singleton.LoadContentModelFromXML("ContentModel");
		return ContentModel.Singleton;
	}
}

/// <summary>Runs the example program in its own process, as a player would, and returns its lines.</summary>
public static class ExampleRun {
	public static List<string> Run (string dataDir, params string[] steps) {
		var psi = new System.Diagnostics.ProcessStartInfo("dotnet") {
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false,
			WorkingDirectory = AppContext.BaseDirectory,
		};
		psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
		psi.ArgumentList.Add("--data");
		psi.ArgumentList.Add(dataDir ?? NewDataDir());
		foreach (string s in steps) psi.ArgumentList.Add(s);
		using (var p = System.Diagnostics.Process.Start(psi)) {
			var err = p.StandardError.ReadToEndAsync();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			var lines = new List<string>(output.Split('\n'));
			lines.RemoveAll(l => l.Length == 0);
			if (err.Result.Length > 0) lines.Add("stderr: " + err.Result);
			return lines;
		}
	}

	public static string NewDataDir () {
		return TestWorld.NewDir();
	}

	/// <summary>A line equal to the pattern; a '*' at its start or end lets the line go on there.</summary>
	public static bool Like (string line, string pattern) {
		bool head = pattern.StartsWith("*"), tail = pattern.EndsWith("*");
		string core = pattern.Trim('*');
		return head && tail ? line.Contains(core) : head ? line.EndsWith(core) : tail ? line.StartsWith(core) : line == core;
	}

	/// <summary>Asserts lines like the patterns, in this order; returns the index of the last.</summary>
	public static int InOrder (List<string> lines, params string[] patterns) {
		int at = -1;
		foreach (string p in patterns) {
			int found = lines.FindIndex(at + 1, l => Like(l, p));
			Xunit.Assert.True(found > at, "no line \"" + p + "\" after line " + at + ":\n" + string.Join("\n", lines));
			at = found;
		}
		return at;
	}
}
