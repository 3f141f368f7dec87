using UnityEngine;
using System.Collections.Generic;

public class PuppetSwapper : MonoBehaviour
{
	public bool attachables = true;
	/// <summary>
	/// Static so scene scripts can reach the built figures; cleared on each level load so a new
	/// scene never sees figures destroyed with the old one.
	/// </summary>
	public static Transform protagonist, antagonist;
	
	static void prepAnimation(Transform t)
	{
		if(t.animation != null) DestroyImmediate(t.gameObject.GetComponent<Animation>());
		t.gameObject.AddComponent<Animation>();
	}
	
	void OnLevelWasLoaded(int level)
	{
		protagonist = null;
		antagonist = null;
	}
	
	void Start()
	{
		CurrencyModel currencies = GlobalModel.singleton.currencies;
		
		Object proto;
		ActionFigure figure;
		PrefabProvider.singleton.providePrefabs(PrefabProvider.singleton.heroTag, ref currencies, out figure);
		PrefabProvider.singleton.providePrefabs(figure, out proto);

		Transform foo = (Instantiate(proto) as GameObject).transform;
		prepAnimation(foo);
		if(attachables) View.HandleAttachables(foo, currencies);
		protagonist = foo;		
		
		// antagonist
		if(LocalFightConfiguration.singleton != null)
		{
			Object proto2;
			ActionFigure figure2;
			// The enemy gets a fresh CurrencyModel, so the hero's currencies never dress the
			// enemy.
			CurrencyModel newCurrencies = new CurrencyModel();
			PrefabProvider.singleton.providePrefabs(LocalFightConfiguration.singleton.enemyTag, ref newCurrencies, out figure2);
			PrefabProvider.singleton.providePrefabs(figure2, out proto2);
			Transform bar = (Instantiate(proto2) as GameObject).transform;
			prepAnimation(bar);
			if(attachables) View.HandleAttachables(bar, newCurrencies);
			antagonist = bar;
		}
		
		// A puppet whose figure was not built (no fight configuration, so no antagonist) is left
		// in place.
		Object[] puppets = FindObjectsOfType(typeof(Puppet));
		foreach(Object o in puppets)
		{
			Puppet p = (Puppet)o;
			Transform x = null;
			if(p.Who == Puppet.IWho.Protagonist) x = protagonist;
			else if(p.Who == Puppet.IWho.Antagonist) x = antagonist;
			if(x != null)
			{
				Transform[] swapees = {p.transform};
				PuppetSwapper.swapAllInScene(swapees, x);
			}
		}
	}
	
	public static void swapAllInScene(Transform[] swapees, Transform replacement)
	{
		foreach(Transform a in swapees)
		{
			swapPuppet(a, replacement);
			Object.Destroy(a.gameObject);
		}
	}
	
	public static void swapAllInScene(Transform[] swapees, ActionFigure figure, CurrencyModel currencies)
	{
		Object main; 
		PrefabProvider.singleton.providePrefabs(figure, out main);
		
		foreach(Transform a in swapees)
		{
			Transform b = swapPuppet(a, main, false);
			View.HandleAttachables(b, currencies);
			b.gameObject.SetActiveRecursively(a.gameObject.active);
			Object.Destroy(a.gameObject);
		}
	}
	
	public static Transform swapPuppet(Transform a, Object _b, bool deleteOriginal)
	{	
		Transform b = (Instantiate(_b) as GameObject).transform;
		if(b.animation != null) DestroyImmediate(b.gameObject.GetComponent<Animation>());
		b.gameObject.AddComponent<Animation>();
		
		swapPuppet(a, b);
		
		if(deleteOriginal) 
			Destroy(a.gameObject);
		
		return b;
	}
	
	
	// Returns transform with same position and rotation
	public static Transform swapPuppet(Transform a, Transform b)
	{	
		Dictionary<Transform, Transform> transformSwaps = new Dictionary<Transform, Transform>();
		Dictionary<Transform, string> pathMap = new Dictionary<Transform, string>();
		List<Transform> queue = new List<Transform>();
		
		queue.Add(a);
		pathMap[a] = string.Empty;
		while(queue.Count > 0)
		{
			Transform t = queue[0];
			// Direct children of a take no prefix because a's own path is empty; deeper nodes take
			// their parent's path with a trailing slash.
			string tparentpath = t.parent != null && pathMap.ContainsKey(t.parent) ? pathMap[t.parent] : string.Empty;
			
			foreach(Transform u in t)
			{
				pathMap[u] = pathMap[t]+u.name+"/";
				queue.Add(u);
			}
			
			if(t != a)
			{
				string childpath = tparentpath + t.name;
				transformSwaps[t] = b.FindChild(childpath);
			}
			else
			{
				transformSwaps[t] = b;
			}
			
			// Removes the first entry, which is t itself, so the loop ends once every node has
			// been visited.
			queue.Remove(t);
		}
		
		Object[] swapsObj = Object.FindSceneObjectsOfType(typeof(SwappableReferences));
		SwappableReferences[] swaps = new SwappableReferences[swapsObj.Length];
		for(int i=0; i<swaps.Length; i++) swaps[i] = (SwappableReferences)swapsObj[i];
		foreach(SwappableReferences sr in swaps)
		{
			foreach(KeyValuePair<Transform, Transform> kvp in transformSwaps)
			{
				sr.swapReferences(kvp.Key, kvp.Value);
			}
		}
		
		b.position = a.position;
		b.rotation = a.rotation;
				
		// Clips are only copied when both sides have an Animation; the new figure's own clip set
		// is kept otherwise.
		if(b.animation != null && a.animation != null)
		{
			b.animation.playAutomatically = a.animation.playAutomatically;
			foreach(AnimationState anim in a.animation)
			{
				b.animation.AddClip(anim.clip, anim.clip.name);
			}
			b.animation.clip = a.animation.clip;
		}
		
		return b;
	}
}
