/*
 * Plays the opening hero animation with the game paused on its first frame, then waits for the
 * menu to unpause. Once play resumes and no level is loading, it queues a cutscene starting at
 * firstNode and a load of firstLevel, launches the next game event and switches itself and its
 * camera off.
 */
using UnityEngine;

[RequireComponent(typeof(AnnexPuppet))]
public class BambooForestIntro : SwappableReferences
{
    public ViewNode firstNode;
    public Transform hero;
    public AnimationClip heroStartSequence;
    public string firstLevel;
    public Camera camera;
    private bool firstRun;
    
    private void Start()
    {
        // Update reads this flag, so the setup branch runs on the first Update after Start.
        this.firstRun = true;
    }
    public override void swapReferences(Transform a, Transform b)
    {
        // Keeps the hero reference pointing at the right object when transform a is replaced by b.
        if (this.hero == a)
        {
            this.hero = b;
        }
    }
    private void Update()
    {
        if (!this.firstRun)
        {
            if (!Menu.isPaused && !Application.isLoadingLevel)
            {
                CutsceneEvent cutsceneEvent = new CutsceneEvent();
                cutsceneEvent.firstNodeInChain = this.firstNode;
                GameEvents.Singleton.Add(cutsceneEvent);
                StageLoadEvent stageLoadEvent = new StageLoadEvent();
                stageLoadEvent.SceneName = this.firstLevel;
                GameEvents.Singleton.Add(stageLoadEvent);
                GameEvents.Singleton.LaunchNextGameEvent();
                base.enabled = false;
                this.camera.enabled = false;
            }
        }
        else
        {
            // Pausing here holds the launch branch back until something else clears Menu.isPaused.
            Menu.isPaused = true;
            this.hero.animation.AddClip(this.heroStartSequence, this.heroStartSequence.name);
            this.hero.animation.clip = this.heroStartSequence;
            this.hero.animation.PlayQueued(this.heroStartSequence.name, QueueMode.PlayNow);
            // AnnexPuppet is guaranteed by the RequireComponent attribute on this class.
            base.GetComponent<AnnexPuppet>().AnnexNow();
            this.camera.enabled = true;
            this.firstRun = false;
        }
    }
}
