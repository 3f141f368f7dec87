/*
 * Prefixes log messages with the object's type, name and current scene, as in "Type on object name
 * in scene X".
 */
using System;
using UnityEngine;

public class LogIdentityString {
	public static string getIdentity(UnityEngine.Object c) {
		return "" + c.GetType() + " on object " + c.name + " in scene " + Application.loadedLevelName;
	}

	public static void warning(UnityEngine.Object c, string s) {
		Debug.LogWarning(getIdentity(c) + " " + s);
	}

	public static void error(UnityEngine.Object c, string s) {
		Debug.LogError(getIdentity(c) + " " + s);
	}
}
