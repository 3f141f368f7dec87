using System;
using UnityEngine;

/// <summary>
/// The example host: it does the engine's part for the game in src/. It sets up the Unity
/// stand-in, registers the scenes and placeholder assets, boots scene 0, runs the steps given on
/// the command line and prints what a player would see and hear.
/// </summary>
public static class Program {
	public static int Main (string[] args) {
		Console.WriteLine("(example not written yet)");
		return 0;
	}
}
