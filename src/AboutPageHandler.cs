/*
 * Opens the rating or Facebook link in the system browser, or hands control back to the game by
 * launching the next queued game event.
 */
using UnityEngine;

public class AboutPageHandler : MonoBehaviour
{
    public string androidRateURL = string.Empty;
    public string iOSRateURL = string.Empty;
    public string facebookURL = string.Empty;
    private void OpendRate()
    {
        // Only the Android rating link is opened here; the iOS field is not read anywhere in this
        // class.
        Application.OpenURL(this.androidRateURL);
    }
    private void OpenFaceBook()
    {
        Application.OpenURL(this.facebookURL);
    }
    private void ReturnToGame()
    {
        GameEvents.Singleton.LaunchNextGameEvent();
    }
}
