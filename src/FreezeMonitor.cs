/*
 * Each frame, after the other updates, stops every animation on this object when an action tagged
 * "frozen" has just started for the observed fighter.
 */
using UnityEngine ;

public class FreezeMonitor : ModelObservingComponent
{
    public FreezeMonitor(){
        
    }
    void LateUpdate()
    {
        if (isReady)
        {
            ActionInstance ai = fighterState.currentAction;
            if (ai != null && ai.justStarted())
            {
                if (ai.action.tag.Equals("frozen"))
                {
                    animation.Stop();
                }
            }
        }
    }
}
