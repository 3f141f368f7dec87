/*
 * Holds ordered training steps as inspector data; the object destroys itself whenever
 * NewGamePlus.iteration is above zero.
 */
using UnityEngine;

[System.Serializable]
public class TrainingStep
{
    public string enemyAction = string.Empty;
    public float offset;
    public Object messagePrefab;
    public bool pauseForAction;
	public string endOnAction;
	public string[] validActions;
}

public class TrainingSpecification : MonoBehaviour 
{
    public TrainingStep[] steps;

    private void Awake()
    {
        if( NewGamePlus.iteration > 0 )
        {
            Destroy( this.gameObject );
        }
    }
}
