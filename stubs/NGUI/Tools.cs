// Small working replacement for the NGUI interface library: BetterList, NGUIMath and NGUITools.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A growing list, as NGUI fills geometry with.</summary>
public class BetterList<T> {
	private readonly List<T> items = new List<T>();

	public int size {
		get { return items.Count; }
	}

	public T this[int i] {
		get { return items[i]; }
	}

	public void Add (T item) {
		items.Add(item);
	}
}

public static class NGUIMath {
	/// <summary>
	/// Turns a rect in texture coordinates (0..1, origin at the bottom) into pixels of a
	/// width x height texture (origin at the top).
	/// </summary>
	public static Rect ConvertToPixels (Rect rect, int width, int height, bool round) {
		float xMin = rect.xMin * width;
		float xMax = rect.xMax * width;
		float yMin = (1f - rect.yMax) * height;
		float yMax = (1f - rect.yMin) * height;
		if (round) {
			xMin = Mathf.RoundToInt(xMin);
			xMax = Mathf.RoundToInt(xMax);
			yMin = Mathf.RoundToInt(yMin);
			yMax = Mathf.RoundToInt(yMax);
		}
		return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
	}
}

public static class NGUITools {
	/// <summary>The object's path from its root, names joined by "/".</summary>
	public static string GetHierarchy (GameObject obj) {
		string path = obj.name;
		for (Transform t = obj.transform.parent; t != null; t = t.parent) {
			path = t.name + "/" + path;
		}
		return path;
	}
}
