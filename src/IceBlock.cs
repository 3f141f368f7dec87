using UnityEngine;

public class IceBlock : ModelObservingComponent {
    public ParticleSystem dispersionParticles;
    public ParticleSystem persistentParticles;
    /// <summary>
    /// Having a value marks dispersal as started. The object is destroyed once Time.time passes
    /// this value, which is one dispersion duration after dispersal.
    /// </summary>
    float? destroyAt = null;

    public IceBlock(){
        
    }
	
	// Update is called once per frame
	void Update () {
        base.Update();
        if (isReady && !destroyAt.HasValue)
        {
            ActionInstance ai = fighterState.currentAction;
            if (ai == null || !ai.action.tag.Equals("frozen"))
            {
                Disperse();
            }
        }
        else if (destroyAt.HasValue && destroyAt.Value < Time.time)
        {
            Destroy(gameObject);
        }
        if (Input.GetKeyDown(KeyCode.I))
        {
            Disperse();
        }
	}
    private void Disperse()
    {
        renderer.enabled = false;
        destroyAt = Time.time + dispersionParticles.duration;
        dispersionParticles.Play();
        persistentParticles.enableEmission = false;
    }
}
