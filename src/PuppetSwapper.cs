/*
 * Replaces placeholder puppets with spawned figures and rewires scene references to them. Start
 * spawns the hero and, when a fight configuration exists, the enemy, stores them in the statics,
 * and swaps each Puppet tagged for either role. The core swapPuppet pairs each transform under the
 * original with the same path in the replacement and offers every pair to every
 * SwappableReferences. It then copies pose and clips. The statics are cleared on each level load.
 */
using UnityEngine;
using System.Collections.Generic;

public class PuppetSwapper : MonoBehaviour
{
	public bool attachables = true;
	public static Transform protagonist, antagonist;
	
	/// <summary>
	/// Replaces any Animation on the transform with a fresh, clip-free one; the old one is
	/// destroyed immediately rather than at frame end.
	/// </summary>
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
		
		Object heroPrefab;
		ActionFigure figure;
		PrefabProvider.singleton.providePrefabs(PrefabProvider.singleton.heroTag, ref currencies, out figure);
		PrefabProvider.singleton.providePrefabs(figure, out heroPrefab);

		Transform hero = (Instantiate(heroPrefab) as GameObject).transform;
		prepAnimation(hero);
		if(attachables) View.HandleAttachables(hero, currencies);
		protagonist = hero;		
		
		// antagonist
		if(LocalFightConfiguration.singleton != null)
		{
			Object enemyPrefab;
			ActionFigure enemyFigure;
			// The enemy is dressed from its own new currency model, not the player's.
			CurrencyModel newCurrencies = new CurrencyModel();
			PrefabProvider.singleton.providePrefabs(LocalFightConfiguration.singleton.enemyTag, ref newCurrencies, out enemyFigure);
			PrefabProvider.singleton.providePrefabs(enemyFigure, out enemyPrefab);
			Transform enemy = (Instantiate(enemyPrefab) as GameObject).transform;
			prepAnimation(enemy);
			if(attachables) View.HandleAttachables(enemy, newCurrencies);
			antagonist = enemy;
		}
		
		// Each placeholder is swapped to the figure for its role; one whose role figure is null is
		// left in place.
		Object[] puppets = FindObjectsOfType(typeof(Puppet));
		foreach(Object o in puppets)
		{
			Puppet p = (Puppet)o;
			Transform replacement = null;
			if(p.Who == Puppet.IWho.Protagonist) replacement = protagonist;
			else if(p.Who == Puppet.IWho.Antagonist) replacement = antagonist;
			if(replacement != null)
			{
				Transform[] swapees = {p.transform};
				PuppetSwapper.swapAllInScene(swapees, replacement);
			}
		}
	}
	
	/// <summary>
	/// All swapees share one replacement, and each swapPuppet call re-poses it, so with several
	/// swapees it ends at the last one's pose.
	/// </summary>
	public static void swapAllInScene(Transform[] swapees, Transform replacement)
	{
		foreach(Transform a in swapees)
		{
			swapPuppet(a, replacement);
			Object.Destroy(a.gameObject);
		}
	}
	
	/// <summary>
	/// Unlike the overload above, this spawns a separate prefab instance per swapee and copies the
	/// swapee's active state onto it.
	/// </summary>
	public static void swapAllInScene(Transform[] swapees, ActionFigure figure, CurrencyModel currencies)
	{
		Object prefab; 
		PrefabProvider.singleton.providePrefabs(figure, out prefab);
		
		foreach(Transform swapee in swapees)
		{
			Transform replacement = swapPuppet(swapee, prefab, false);
			View.HandleAttachables(replacement, currencies);
			replacement.gameObject.SetActiveRecursively(swapee.gameObject.active);
			Object.Destroy(swapee.gameObject);
		}
	}
	
	public static Transform swapPuppet(Transform original, Object prefab, bool deleteOriginal)
	{	
		Transform replacement = (Instantiate(prefab) as GameObject).transform;
		if(replacement.animation != null) DestroyImmediate(replacement.gameObject.GetComponent<Animation>());
		replacement.gameObject.AddComponent<Animation>();
		
		swapPuppet(original, replacement);
		
		if(deleteOriginal) 
			Destroy(original.gameObject);
		
		return replacement;
	}
	
	
	// Returns transform with same position and rotation
	public static Transform swapPuppet(Transform original, Transform replacement)
	{	
		// Breadth-first walk pairing each node under the original with the replacement node at the
		// same relative path, for example original/Arm/Hand with
		// replacement.FindChild("Arm/Hand"). The original pairs with the replacement itself, and a
		// node with no counterpart pairs with null.
		Dictionary<Transform, Transform> transformSwaps = new Dictionary<Transform, Transform>();
		Dictionary<Transform, string> pathMap = new Dictionary<Transform, string>();
		List<Transform> queue = new List<Transform>();
		
		queue.Add(original);
		pathMap[original] = string.Empty;
		while(queue.Count > 0)
		{
			Transform t = queue[0];
			// Direct children of original take no prefix because its own path is empty; deeper nodes take
			// their parent's path with a trailing slash.
			string parentPath = t.parent != null && pathMap.ContainsKey(t.parent) ? pathMap[t.parent] : string.Empty;
			
			foreach(Transform child in t)
			{
				pathMap[child] = pathMap[t]+child.name+"/";
				queue.Add(child);
			}
			
			if(t != original)
			{
				string childpath = parentPath + t.name;
				transformSwaps[t] = replacement.FindChild(childpath);
			}
			else
			{
				transformSwaps[t] = replacement;
			}
			
			queue.Remove(t);
		}
		
		// Offering every pair lets references to any child of the original, not only its root,
		// move to the matching part of the replacement.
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
		
		replacement.position = original.position;
		replacement.rotation = original.rotation;
				
		if(replacement.animation != null && original.animation != null)
		{
			replacement.animation.playAutomatically = original.animation.playAutomatically;
			foreach(AnimationState anim in original.animation)
			{
				replacement.animation.AddClip(anim.clip, anim.clip.name);
			}
			replacement.animation.clip = original.animation.clip;
		}
		
		return replacement;
	}
}
