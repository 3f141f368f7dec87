/*
 * Binds a scene component to a fighter in the shared model: Update polls Metacontroller until it
 * is ready, then picks the protagonist or antagonist depending on which puppet matches puppetRoot.
 * It drops the binding if the Metacontroller instance disappears. Subclasses check isReady before
 * reading fighterState.
 */
using UnityEngine;

public class ModelObservingComponent : MonoBehaviour {
    public Transform puppetRoot;
	
	protected bool isReady {
		get {
			// With no puppetRoot, a loaded model alone counts as ready, and fighterState may then
			// still be null.
			return _fighterState != null || (model != null && puppetRoot == null);
		}
	}

    protected Model model;

    private Fighter _fighterState;
	protected Fighter fighterState {
		get { return _fighterState; }
	}

    public void Start()
    {
    }

    public void Update()
    {
        if (_fighterState == null)
        {
            if (Metacontroller.instance != null && Metacontroller.instance.isReady)
            {
                model = Metacontroller.instance.model;

                if (puppetRoot == Metacontroller.instance.ProtagonistPuppet)
                {
                    _fighterState = model.protagonist;
                }
                else if (puppetRoot == Metacontroller.instance.AntagonistPuppet)
                {
                    _fighterState = model.antagonist;
                }
            }
        }
        else
        {
            // Only the loss of the instance clears the binding; a new model on a live instance is
            // not picked up.
            if (Metacontroller.instance == null)
            {
                _fighterState = null;
            }
        }
    }

}
