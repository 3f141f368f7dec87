/*
 * The first instance persists across loads and keeps its child camera. Each LateUpdate then shows
 * that camera only while a level loads or LoadingState reports loading. Later copies never set
 * ourCamera, so their LateUpdate does nothing.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour {

    static LoadingScreen _Singleton = null;
    static LoadingScreen Singleton { get { return _Singleton; } }

    void Start()
    {
        if (Singleton == null)
        {
            _Singleton = this;
            DontDestroyOnLoad(gameObject);
            ourCamera = GetComponentInChildren<Camera>();
        }
        else if (Singleton != gameObject)
        {
            Destroy(this);
            return;
        }
    }

    void LateUpdate()
    {
		if (ourCamera != null)
		{
        	bool shouldBeEnabled = Application.isLoadingLevel || LoadingState.isAnythingLoading;
        	ourCamera.enabled = shouldBeEnabled;
		}
    }

	private Camera ourCamera;

	private void SetVisible(bool b) { }
}
