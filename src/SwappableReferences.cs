/*
 * Abstract MonoBehaviour base that declares swapReferences for subclasses to implement.
 */
using UnityEngine;

public abstract class SwappableReferences : MonoBehaviour
{
	public abstract void swapReferences(Transform a, Transform b);
}
