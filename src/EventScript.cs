using UnityEngine;

/// <summary>
///   Abstract class that should be used instead of MonoBehaviour for scripts that are meant to be executed by the GameEvents system.
///   These are NOT monobehaviours.  They are only Behaviours.  The class provides several MonoBehaviour-like features and contextual
///   abilities that allow it to interact with the GameEvents supervisor.
/// 
///   For anything too complex to reasonably be executed in one frame, put up to the following metaprogramming:
///   StartCoroutine(RunEvent());
/// 
///   The subclass's method RunEvent() can be a coroutine.
/// </summary>
public abstract class EventScript : SwappableReferences
{

	public float executionTime;
	public bool executeOnEnd;

	private bool _hasExecuted = false;
	public bool hasExecuted {
		get {
			return _hasExecuted;
		}
	}

    public override void swapReferences(Transform a, Transform b)
    {

    }

	protected abstract void RunEvent ();

	public void Reset()
	{
		_hasExecuted = false;
	}

	public void StartEvent ()
	{
		if (!_hasExecuted) {
			_hasExecuted = true;
			RunEvent ();
		} else {
			Debug.LogWarning ("Warning: StartEvent was called multiple times.");
		}
	}
	
	void Start()
	{
	}

	void Update ()
	{
	}
}
