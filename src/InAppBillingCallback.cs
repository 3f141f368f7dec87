using UnityEngine;

/// <summary>
/// Both Unity callbacks are empty, so this component adds no behaviour of its own.
/// </summary>
public class InAppBillingCallback : MonoBehaviour
{

	void Start (){
		
	}

	// Update is called once per frame
	void Update (){
		
	}
}
