using UnityEngine;

public class NotadukenMain : MonoBehaviour {
	
	
	public GameObject EffectPrefab;
	
	GameObject Effect;
	
	// Use this for initialization
	void Start () {
		
		// The effect is its own root object, so it outlives this widget and fades out by itself.
		Effect = (GameObject) Instantiate(EffectPrefab,transform.position, Quaternion.identity);
		
		// EffectPrefab must carry NotadukenVisual, or v is null here.
		NotadukenVisual v = Effect.GetComponent<NotadukenVisual>();
		
		v.mainWidget = gameObject;
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
