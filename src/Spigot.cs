/*
 * Tapers a particle source to nothing. Once run, each frame multiplies its emission by one minus
 * percentPerSecond percent times the frame time. When emission falls below 1% of its starting
 * value, the source's object is destroyed. Exactly one of the legacy emitter or the particle
 * system must be set.
 */
using UnityEngine;

public class Spigot : EventScript
{	
	public ParticleEmitter emitter;
	public ParticleSystem system;
	public float percentPerSecond;
	
	bool _active;
	float killAt;
	
	protected override void RunEvent()
	{
		_active = true;
		bool hasEmitterXorHasSystem = (emitter != null) ^ (system != null);
		
		if(!hasEmitterXorHasSystem) 
		{
			Debug.LogWarning("Spigot on object '" + this.gameObject.name + "' has invalid particle system references.");
			this.enabled = false;
		}
		
		if(emitter != null) killAt = emitter.maxEmission * 0.01f;
		else if(system != null) killAt = system.emissionRate * 0.01f;
	}
	
	public void Update()
	{
		if(_active)
		{
			if(emitter != null)
			{
				emitter.maxEmission *= 1.0f - percentPerSecond * 0.01f * Time.deltaTime;
				if(emitter.maxEmission < killAt)
				{
					_active = false;
					Destroy(emitter.gameObject);
				}
			}
			else if(system != null)
			{
				system.emissionRate *= 1.0f - percentPerSecond * 0.01f * Time.deltaTime;
				if(system.emissionRate < killAt)
				{
					_active = false;
					Destroy(system.gameObject);
				}
			}
		}
	}
}
