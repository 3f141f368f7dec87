/*
 * The first BootKit in the game deactivates the waitForBoot objects, spawns the boot prefab, then
 * reactivates them and removes itself. Any later BootKit destroys itself in Awake.
 */
using UnityEngine;

public class BootKit : MonoBehaviour {
	public GameObject[] waitForBoot;
	public Object bootComponentsPrefab;

	private int countdown = 1;
	private static bool booted = false;

	void Awake()
	{	
		if (!booted) 
		{
			foreach (GameObject go in waitForBoot)
			{
				go.SetActiveRecursively(false);
			}
			
			Instantiate(bootComponentsPrefab);
			booted = true;
		}
		else
		{
			Destroy (gameObject);
		}
	}
	
	void LateUpdate()
	{
		// countdown starts at 1, so the first LateUpdate only decrements it and the second one
		// reactivates the objects.
		if (countdown-- == 0)
		{
			foreach (GameObject go in waitForBoot)
			{
				go.SetActiveRecursively(true);
			}
			
			Destroy (gameObject);
		}
	}
}
