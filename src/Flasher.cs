using UnityEngine;

/// <summary>
/// Shows its widget for a brief moment on each flash, then hides it again.
/// </summary>
public class Flasher : MonoBehaviour {
	public float duration = 0.3f;
	private float hideAt = -1f;

	void Start () {
		if (hideAt < 0f) {
			setAlpha(0f);
		}
	}

	public void flash () {
		hideAt = Time.time + duration;
		setAlpha(1f);
	}

	void Update () {
		if (hideAt >= 0f && Time.time >= hideAt) {
			hideAt = -1f;
			setAlpha(0f);
		}
	}

	private void setAlpha (float a) {
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) {
			Color c = widget.color;
			c.a = a;
			widget.color = c;
		}
	}
}
