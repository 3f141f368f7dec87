/*
 * Spawns a copy of the TextMessage prefab with the configured duration, or logs an error when no
 * prefab is set.
 */
using UnityEngine;

public class ShowTextMessage : EventScript
{
	public TextMessage prefab;
	public float duration = 3.0f;
	
	protected override void RunEvent()
	{
		if(prefab != null)
		{
			TextMessage message = (TextMessage)Object.Instantiate(prefab);
			message.duration = duration;
		}
		else
		{
			LogIdentityString.error(this, "has no prefab!");
		}
	}
}
