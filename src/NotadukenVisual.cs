/*
 * Keeps this effect on mainWidget and records each frame's movement. Once the widget is destroyed,
 * the effect stops emitting, keeps drifting by the last movement, and destroys itself when its
 * particles run out.
 */
using UnityEngine;

public class NotadukenVisual : MonoBehaviour {
	
	public GameObject mainWidget;
	
	private Vector3 priorDelta = Vector3.zero;
	
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
		if(mainWidget == null) {
			
			Debug.Log("Blink out");	
			
			particleEmitter.emit = false;
			
			if(particleEmitter.particleCount == 0){
				
				Destroy(gameObject);
				
			}else{
				
				transform.position = transform.position + priorDelta;	
			}
			
		}else{
			
			Vector3 priorPosition = transform.position;
			transform.position = mainWidget.transform.position;
			priorDelta = transform.position - priorPosition;
			
		}
	
	}
}
