using UnityEngine;

public class CheckStateMonitor : MonoBehaviour {
    public string prefKey;
    public int boundFigure = 1;

	// Use this for initialization
	void Start () {
        UICheckbox c = GetComponent<UICheckbox>();
        // Checked only when the stored int equals boundFigure; a missing key reads as 0.
        c.isChecked = PlayerPrefs.GetInt(prefKey) == boundFigure;
	}
	
	// Update is called once per frame
	void Update () {
	}
}
