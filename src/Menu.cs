/*
 * Runs the persistent pause menu overlay. Update shows it only while no event or a StandingEvent
 * is current. It redraws the buttons only when visibility, pause state or the reset panel changes,
 * comparing against cached nullable values so the first frame always applies. Taps toggle pause,
 * music and sound, open the reset panel, or replace the event queue with the About screen.
 */
using UnityEngine;

public class Menu : MonoBehaviour {
    public static Menu singleton;
    public bool _isPaused = false;
    public Camera camera;
    public Transform hidePivot;
    public GameObject menuRoot;
    public GameObject pauseButton;
    public GameObject itemButton;
    public GameObject resetButton;
    public GameObject resetCancel;
    public GameObject resetPanel;
    
    public UILabel musicToggleLabel;
    public UILabel soundToggleLabel;
    public UILabel storyModeLabel;
    
    
    /// <summary>
    /// Reads false when no menu exists yet.
    /// </summary>
    public static bool isPaused {
        get {
            if (singleton != null) {
                return singleton._isPaused;
            }
            return false;
        } set {
            singleton._isPaused = value;
        }
    }

    
    private bool shouldBeVisible {
        get {
            if (GameEvents.Singleton != null) {
                GameEvent e = GameEvents.Singleton.currentEvent;
                return e == null || e is StandingEvent;
            }
            return false;
        }
    }
    
    public void Start () {
        // The first instance persists across scenes; later copies destroy themselves.
        if (singleton == null) {
            singleton = this;
            DontDestroyOnLoad(gameObject);
            
            resetPanel.SetActiveRecursively(false);

            transform.localPosition = Vector3.one * 1000;

        } else if (singleton != this) {
            Destroy(gameObject);
        }
        isPaused = false;
    }
    
    // sometimes the MonoBehaviour will get destroyed and then instantiated again, but not on every scene reboot.
    
    void OnLevelWasLoaded(int level) {
        // Each new scene starts with the reset panel hidden and labels that match the current
        // settings.
        resetPanel.SetActiveRecursively(false);
        UpdateLabels();
    }
    
    private bool isInOpening {
        get {
            // Scene index 1 is treated as the opening; there the reset button is hidden and the
            // story label changes.
            return Application.loadedLevel == 1;
        }
    }
    
    public void Update () {
        
        
        if (wasVisible == null || shouldBeVisible != wasVisible) {
            // hidePivot sits at the origin when shown and is offset by one unit on each axis when
            // hidden.
            hidePivot.localPosition = shouldBeVisible ? Vector3.zero : Vector3.one;
            
            wasVisible = shouldBeVisible;
        }
        
        if (wasVisible.Value) {
            // When paused, the menu shows and the pause and item buttons hide; with the reset
            // panel open, the menu root hides and only the cancel control shows.
            if (wasPaused == null || isPaused != wasPaused || resetPanel.active != wasResetShown) {
                pauseButton.SetActiveRecursively(!isPaused);
                itemButton.SetActiveRecursively(!isPaused);
                menuRoot.SetActiveRecursively(isPaused && !resetPanel.active);
                resetButton.SetActiveRecursively(isPaused && !resetPanel.active && !isInOpening);
                resetCancel.SetActiveRecursively(resetPanel.active);
                wasPaused = isPaused;
                wasResetShown = resetPanel.active;
            }

            if (isPaused) {
                // Refreshed every frame while paused, so the toggles show their new state at once.
                UpdateLabels();
            }
        }
    }
    
    private bool? wasVisible = null;
    private bool? wasPaused = null;
    private bool? wasResetShown = null;
    
    private void UpdateLabels() {
        if (isInOpening) {
            // Shows "Begin+" once NewGamePlus.iteration is nonzero.
            storyModeLabel.text = NewGamePlus.iteration == 0 ? "Begin" : "Begin+";
        } else {
            storyModeLabel.text = "Continue";
        }
        
        if (MusicWidget.singleton != null) {
            musicToggleLabel.text = MusicWidget.singleton.musicOn ? "Music: On" : "Music: Off";
        }
        soundToggleLabel.text = SoundView.soundOn ? "Sound: On" : "Sound: Off";
    }
    
    public void OnPauseButtonTap() {
        TogglePause();
    }
    
    private void TogglePause() {
        isPaused = !isPaused;
    }
    
    public void OnStoryModeTap() {
        if (isPaused) {
            TogglePause();
        }
    }
    
    public void OnResetCancel() {
        resetPanel.SetActiveRecursively(false);
    }
    
    public void OnResetTap() {
        resetPanel.SetActiveRecursively(true);
    }


    
    /// <summary>
    /// Unpauses and replaces the whole queue with a single AboutEvent, which loads the About scene.
    /// </summary>
    public void OnAbout() {
        isPaused = false;
        GameEvents.Singleton.Clear();
        GameEvents.Singleton.Add(new AboutEvent());
        GameEvents.Singleton.LaunchNextGameEvent();
    }
    
    public void OnMusicToggle() {
        if (MusicWidget.singleton != null) {
            MusicWidget.singleton.musicOn = !MusicWidget.singleton.musicOn;
        }
    }
    
    public void OnSoundToggle() {
        SoundView.soundOn = !SoundView.soundOn;
    }
    
    public void OnItemStoreTap() {
        SessionPreparer.singleton.goToItemShop();
    }
}
