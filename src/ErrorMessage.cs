/*
 * Queues error strings and shows them one at a time in a persistent UI panel. The first instance
 * survives scene loads and becomes Singleton, and later copies destroy themselves. Each frame a
 * queued message is shown if the panel is hidden or OK was tapped. An OK tap with nothing queued
 * hides the panel instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ErrorMessage : MonoBehaviour
{
	public static ErrorMessage Singleton;
	
	public GameObject uiRoot;
	public UILabel label;
	
	bool clearOnNext;
	Queue<string> messages = new Queue<string>();
	
	// Use this for initialization
	void Start ()
	{
		if(Singleton == null)
		{
			DontDestroyOnLoad(this.gameObject);
			Singleton = this;
			uiRoot.SetActiveRecursively(false);
		}
		else if(Singleton != this)
		{
			Destroy(this.gameObject);
		}
	}
	
	public void showMessage(string s)
	{
		messages.Enqueue(s);
	}
	
	public bool isShowingError
	{
		get
		{
			return uiRoot.active;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(Input.GetKeyDown(KeyCode.E))
		{
			showMessage(UnityEngine.Random.value.ToString());	
		}
		
		bool showNextMessage = clearOnNext || !isShowingError;
		if(showNextMessage && messages.Count > 0)
		{
			label.text = messages.Dequeue();
			uiRoot.SetActiveRecursively(true);
			clearOnNext = false;
		}
		else if(clearOnNext)
		{
			uiRoot.SetActiveRecursively(false);
		}
	}
	
	public void OnTapOK()
	{
		clearOnNext = true;
	}
}
