/*
 * When the event runs, it sends the stage selector back to its current stage.
 */
using UnityEngine;

public class ReturnToMenu : EventScript
{
    protected override void RunEvent()
    {
        StageSelector.singleton.GoToCurrentStage();
    }
}
