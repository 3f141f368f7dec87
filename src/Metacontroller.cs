/*
 * Sets up and runs one fight scene. Start builds the Model with two Fighters and gives them
 * prefabs and the current FightEvent's currency models. It then creates the point awarder, sound
 * view, view and controller, reads action durations from animations, and wires gesture input to
 * the controller. Update drives these each frame. After a win or loss, it passes the result to
 * GameEvents once the announcement is gone and either 1.5 seconds pass or the player clicks. Live
 * pauses or resumes controller and view together and shows or hides the pause menu.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class Metacontroller : MonoBehaviour {
    /// <summary>
    /// Filled on the first read of fightEvent; the cast fails if the current event is not a
    /// FightEvent.
    /// </summary>
    private FightEvent _fightEvent;

    LoadingState loadingState;
    public AudioSource audioSource;

    /// <summary>
    /// Set by each Start; nothing here clears it.
    /// </summary>
    public static Metacontroller instance = null;

    Model _model;
    private Controller controller;
    private PointAwarder awarder;
    private View view;
    private SoundView soundView;


    private FightEvent fightEvent {
        get {
            if (_fightEvent == null) {
                _fightEvent = (FightEvent)GameEvents.Singleton.currentEvent;
            }
            return _fightEvent;
        }
    }

    bool preloadBegan = false;
    bool preloadComplete = false;

    /// <summary>
    /// Usable only after Start has created the model and the view.
    /// </summary>
    public Transform ProtagonistPuppet { get { return view.puppets[model.protagonist]; } }

    public Transform AntagonistPuppet { get { return view.puppets[model.antagonist]; } }

    public CurrencyModel ProtagonistCurrencies {
        get { return fightEvent.protagonistCurrencyModel; }
    }
    public CurrencyModel AntagonistCurrencies {
        get { return fightEvent.antagonistCurrencyModel; }
    }

    /// <summary>
    /// Static, so the XML mappings in PreloadNonTransients load once and are reused by later fight
    /// scenes.
    /// </summary>
    private static bool nonTransientsLoaded = false;
    public static void ResetConfiguration() {
    }

    /// <summary>
    /// Found by name and cached. When it is missing, an error is logged, null is returned, and the
    /// next read searches again.
    /// </summary>
    public Transform Positioner {
        get {
            if (_Positioner == null) {
                GameObject positionerObject = GameObject.Find("FightPositioner");
                if (positionerObject != null) {
                    _Positioner = positionerObject.transform;
                } else {
                    Debug.LogError("Can't find positioner in scene '" + Application.loadedLevelName + "'! Must be named 'FightPositioner'");
                }
            }
            return _Positioner;
        }
    }
    void PreloadNonTransients() {
        SoundView.LoadMappingsFromXML("SoundMappings", ContentModel.Singleton);
        View.LoadComplexAnimationsFromXML("ComplexAnimations");
    }

    /// <summary>
    /// Can be called before Start to load early; Start skips it once it has begun.
    /// </summary>
    public void Preload() {
        preloadBegan = true;
        if (!nonTransientsLoaded) {
            PreloadNonTransients();
            nonTransientsLoaded = true;
        }

        preloadComplete = true;
    }

    /// <summary>
    /// Order matters here. Fighters must exist before PrefabProvider fills their action figures.
    /// The event's currency models are copied to the fighters only after providePrefabs, which can
    /// replace them through ref. The view must exist before action durations are read from it.
    /// </summary>
    public void Start() {
        instance = this;
        loadingState = GetComponent<LoadingState>();
        if (loadingState == null) {
            gameObject.AddComponent<LoadingState>();
            loadingState = GetComponent<LoadingState>();
        }

        //Level is loading until model is fully constructed
        loadingState.isLoading = true;

        if (!preloadBegan && !preloadComplete) {
            Preload();
        }
        _model = new Model();
        model.protagonist = new Fighter();
        model.antagonist = new Fighter();

        FightEvent stEvent = (FightEvent)GameEvents.Singleton.currentEvent;

        PrefabProvider.singleton.providePrefabs(PrefabProvider.singleton.heroTag, ref stEvent.protagonistCurrencyModel, out model.protagonist.actionFigure);
        PrefabProvider.singleton.providePrefabs(stEvent.antagonistTag, ref stEvent.antagonistCurrencyModel, out model.antagonist.actionFigure);

        model.protagonist.currencies = stEvent.protagonistCurrencyModel;
        model.antagonist.currencies = stEvent.antagonistCurrencyModel;
        


        awarder = new PointAwarder(model);
        soundView = new SoundView(audioSource);
        soundView.model = model;
        view = new View(model, ContentModel.Singleton, Positioner);
        view.AntagonistLifeBar = AntagonistLifeBar;
        view.ProtagonistLifeBar = ProtagonistLifeBar;
        view.pointRoot = pointRoot;
        view.pointLabel = pointLabel;
        view.announceRoot = announceRoot;
        view.announceLabel = announceLabel;
        view.tapTriggerPrefab = tapTriggerPrefab;
        // Actions that already have a positive completionTime keep it; the rest take their
        // animation length from the view. A missing animation logs an error and rethrows, which
        // ends the rest of Start.
        foreach (FightAction a in ContentModel.Singleton.actions) {
            if (a.completionTime > 0) { continue; }; //Didn't need to load the animation, it's an &animation=0 action
            string key = a.animation;
            try {
                a.completionTime = view.GetAnimationDuration(key);
            } catch (KeyNotFoundException e) {
                Debug.LogError("Failed to find completion time for sequence " + key);
                throw e;
            }
        }

        Gesture gesture = GetComponent<Gesture>();
        ItemButtonMapper ibm =  GetComponent<ItemButtonMapper>();
 
        TrainingSpecification trainingSpec = null; //Without training context, the controller NEVER actually waits for input.

        // Any TrainingSpecification in the scene is used; without one, null is passed.
        UnityEngine.Object trainingSpecObject = UnityEngine.Object.FindObjectOfType(typeof(TrainingSpecification));
        if (trainingSpecObject != null) {
            trainingSpec = (TrainingSpecification)trainingSpecObject;
        }

        controller = new Controller(model, ContentModel.Singleton, trainingSpec);
        // The countdown lasts as long as the announcement animation clip.
        controller.countdownTime =  announceRoot.animation.clip.length;
        // Touch gestures and item buttons both feed the same controller handler.
        gesture.GestureHandlers += controller.HandleGesture;
        ibm.GestureHandlers += controller.HandleGesture;
        controller.StartRound();
        // The pause menu starts hidden, matching _play starting true.
        PauseMenu.SetActiveRecursively(false);
    }

    //Turns out it might be a bad idea to leave the view around after it's finished... sometimes it lags, and sometimes it pops back up??!?!!?!!!
    //This method will let us manually signal the view stop playing,just to avoid it's evilness!
    public void OnDestroy() {
        // Checked because Start may not have run, or may have stopped with an exception, before
        // the view was created.
        if (view != null) {
            view.OnDestroy();
        }
    }

    public void HandleGesture(string s, bool b) {
        controller.HandleGesture(s, b);
    }
    public static bool isMultiplayer {
        get {
            return false;
        }
    }

    /// <summary>
    /// The pause menu is shown exactly when the fight is not live.
    /// </summary>
    public bool Live {
        get {
            return _play;
        }
        set {
            _play = value;
            controller.Live = value;
            view.Live = value;
            PauseMenu.SetActiveRecursively(!value);
        }
    }



    public UIFilledSprite ProtagonistLifeBar;
    public UIFilledSprite AntagonistLifeBar;
    public GameObject pointRoot;
    public UILabel pointLabel;
    public GameObject announceRoot;
    public UILabel announceLabel;
    public GameObject pauseButton;
    public UnityEngine.Object tapTriggerPrefab;
    public GameObject PauseMenu;
    public UILabel counterBlocks;

    private Transform _Positioner;
    bool _play = true;

    /// <summary>
    /// True once Start has created the model.
    /// </summary>
    public bool isReady {
        get {
            return model != null;
        }
    }


    public void ExitPressed() {
        StageSelector.singleton.GoToCurrentStage();
    }

    /// <summary>
    /// Pausing is ignored while the controller is in training.
    /// </summary>
    public void PausePressed() {
        if (!controller.isInTraining) {
            Live = !Live;
        }
    }

    public bool mayPerformAction(Fighter fighter, Fighter other, FightAction action, bool ignoreCurrentAction) {
        return controller.mayPerformAction(fighter, other, action, ignoreCurrentAction);
    }

    public Model model {
        get {
            return _model;
        }
    }

    public int ProtagonistWins {
        get {
            return model.wins[model.protagonist];
        }
    }

    public int AntagonistWins {
        get {
            return model.wins[model.antagonist];
        }
    }

    /// <summary>
    /// The pause button changes only when the training state flips, not every frame.
    /// </summary>
    private bool lastObservedTrainingState = false;
    /// <summary>
    /// Null until the fight is over and the announcement has left the screen; then it holds the
    /// time at which the scene moves on by itself.
    /// </summary>
    private float? automaticallyProceedAt = null;

    // Update is called once per frame
    public void Update() {
        // Nothing runs while a level is loading.
        if (Application.isLoadingLevel) {
            return;
        }
        // Ctrl+W drops the antagonist's health to 0.01.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.W)) {
            model.antagonist.health = .01f;
        }
        if(counterBlocks != null){
            counterBlocks.text = model.protagonist.currencies.getCurrency("block").ToString();
        }
        // The loading flag is cleared once the model is past its first turn.
        if (!model.firstTurn && loadingState.isLoading) {
            loadingState.isLoading = false;
        }
        if (controller != null) {
            controller.Update();
        }
        awarder.Update();
        view.Update();
        soundView.Update();
        if (lastObservedTrainingState != controller.isInTraining) {
            pauseButton.SetActiveRecursively(!controller.isInTraining);
            lastObservedTrainingState = controller.isInTraining;
        }


        // Example: if the announcement clears at t = 10, the deadline is set once to 11.5, and any
        // frame after that or any click moves on.
        bool isDone = model.gameState == GameStates.Win || model.gameState == GameStates.Lose;
        if (isDone && !view.IsAnnouncementOnScreen()) {
            if (automaticallyProceedAt == null) {
                automaticallyProceedAt = Time.time + 1.5f;
            }
            bool triggerStateOut = false;

            triggerStateOut |= automaticallyProceedAt.Value < Time.time;
            triggerStateOut |= Input.GetMouseButtonDown(0);

            if (triggerStateOut) {

                view.Cleanup();
                PersistentStateFilter stateFilter = GetComponent<PersistentStateFilter>();
                // The persistent state is set only on a win.
                if (stateFilter != null && model.gameState == GameStates.Win) {
                    stateFilter.state = true;
                }
                FightResults result = model.gameState == GameStates.Win ?
                     FightResults.Won
                    : FightResults.Failed;

                GameEvents.Singleton.LaunchNextGameEvent(result);
                // Disabling stops Update, so the next event is launched only once.
                enabled = false;
            }
        }
    }

    ~Metacontroller() {
    }
}
