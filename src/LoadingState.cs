/*
 * Keeps a static registry of every started instance, so isAnythingLoading can report whether any
 * live one has isLoading set; pressing U logs each flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadingState : MonoBehaviour {
	private static List<LoadingState> allLoadingStates = new List<LoadingState>();

	public bool isLoading;
	
	void Start () {
		allLoadingStates.Add(this);
	}
	
	void OnDestroy() {
		allLoadingStates.Remove(this);
	}

	void Update () {
        if (Input.GetKeyDown(KeyCode.U)) {
            Debug.Log("Polling loading states.");
            foreach (LoadingState ls in allLoadingStates) {
                Debug.Log(ls.gameObject.name + ": " + ls.isLoading);
            }
        }
	}
	
	public static bool isAnythingLoading {
		get {
			if (allLoadingStates == null) {
				return false;
			}
			foreach (LoadingState ls in allLoadingStates) {
				// Entries whose GameObject compares as null are skipped.
				if (ls.gameObject != null && ls.isLoading) {
					return true;
				}
			}
			return false;
		}
	}
}
