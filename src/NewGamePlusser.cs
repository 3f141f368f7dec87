/*
 * Advances the new-game-plus cycle, then has the stage selector go to the current stage.
 */
using UnityEngine;
public class NewGamePlusser : EventScript
{
	protected override void RunEvent()
	{
		NewGamePlus.iterate();
		StageSelector.singleton.GoToCurrentStage();
	}
}
