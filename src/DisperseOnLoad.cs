/*
 * Detaches every child to the scene root, then destroys the emptied object.
 */
using UnityEngine;

public class DisperseOnLoad : MonoBehaviour {

	void Awake()
	{
		while (transform.GetChildCount() > 0)
		{
			transform.GetChild(0).parent = null;
		}
		
		Destroy (gameObject);
	}
}
