using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

// The shared placeholder assets, all blank: puppets with the bones the code finds, item previews,
// attachables, particles, sounds and animation clips with lengths. Register() makes them and
// registers each with the stand-in under its Resources path:
//   Fighters/Puppets/<Prefab>  every ActionFigure Prefab in ContentModel.xml (Hero, Veteran, Trainer, Brigand)
//   Items/<tag>                every shoppable Currency in ContentModel.xml (TrackPanel + Spinner)
//   Attachables/Shield         BreakableShield + Droppable, with three pieces
//   Particles/<name>           impact, blockSpark, bigImpact, poisonCloud, healGlow (ParticleMonitor + a child
//                              ParticleSystem), iceBlock (IceBlock), magicSpark (the puppets' MagicHand)
//   Sounds/<name>              whoosh, hit, heavyHit, blockThud, iceCast, gulp, fall; stageMusic, fightMusic, otherMusic
// Scene writers: Assets.Get(path), Assets.Clip(name), Assets.Sound(name), Assets.Puppet(prefab, name, ...);
// scene-only clips and sounds are made on first use with Assets.Clip(name, length) / Assets.Sound(name, length).
public static class Assets {
	/// <summary>Every animation clip the data names (seconds), carried by ContentModelLoader's Animations.</summary>
	public static readonly string[] HeroClipNames = { "idle", "strike", "combo", "block", "dodge", "parry", "powerUp", "spin", "hit", "death", "drink" };
	public static readonly string[] EnemyClipNames = { "jab", "swing", "cast", "heavy", "taunt" };
	static readonly Dictionary<string, float> dataClipLengths = new Dictionary<string, float> {
		{ "idle", 2.0f }, { "strike", 0.8f }, { "combo", 0.9f }, { "block", 1.0f }, { "dodge", 0.7f }, { "parry", 0.8f },
		{ "powerUp", 1.0f }, { "spin", 1.2f }, { "hit", 0.5f }, { "death", 2.0f }, { "drink", 1.0f },
		{ "jab", 0.7f }, { "swing", 0.9f }, { "cast", 1.0f }, { "heavy", 1.2f }, { "taunt", 1.2f },
	};
	static readonly Dictionary<string, float> soundLengths = new Dictionary<string, float> {
		{ "whoosh", 0.4f }, { "hit", 0.3f }, { "heavyHit", 0.5f }, { "blockThud", 0.3f }, { "iceCast", 1.0f }, { "gulp", 0.6f }, { "fall", 1.2f },
		{ "stageMusic", 60f }, { "fightMusic", 60f }, { "otherMusic", 60f },
	};
	/// <summary>Particle bursts: name and how long each lasts (ParticleMonitor removes it after).</summary>
	static readonly Dictionary<string, float> particleLengths = new Dictionary<string, float> {
		{ "impact", 0.5f }, { "blockSpark", 0.4f }, { "bigImpact", 0.8f }, { "poisonCloud", 2.0f }, { "healGlow", 1.5f }, { "magicSpark", 0.5f },
	};

	static Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
	static Dictionary<string, AudioClip> sounds = new Dictionary<string, AudioClip>();
	static Dictionary<string, Object> registered = new Dictionary<string, Object>();

	/// <summary>Makes every shared asset and registers it with the stand-in (after Host is set up).</summary>
	public static void Register () {
		clips = new Dictionary<string, AnimationClip>();
		sounds = new Dictionary<string, AudioClip>();
		registered = new Dictionary<string, Object>();
		foreach (KeyValuePair<string, float> kv in dataClipLengths) {
			Clip(kv.Key, kv.Value);
		}
		foreach (KeyValuePair<string, float> kv in soundLengths) {
			Put("Sounds/" + kv.Key, Sound(kv.Key, kv.Value));
		}
		foreach (KeyValuePair<string, float> kv in particleLengths) {
			Put("Particles/" + kv.Key, Build.Asset(() => Burst(kv.Key, kv.Value)));
		}
		Put("Particles/iceBlock", Build.Asset(IceBlock));
		Put("Attachables/Shield", Build.Asset(Shield));
		XmlReader xml = XmlReader.Create(new StringReader(((TextAsset)Resources.Load("ContentModel")).text));
		while (xml.Read()) {
			if (xml.NodeType != XmlNodeType.Element) {
				continue;
			}
			string prefab = xml.GetAttribute("Prefab");
			if (xml.Name == "ActionFigure" && prefab != null) {
				Put("Fighters/Puppets/" + prefab, Build.Asset(() => MakePuppet(prefab)));
			}
			string tag = xml.GetAttribute("tag");
			if (xml.Name == "Currency" && xml.GetAttribute("unshoppable") != "true") {
				Put("Items/" + tag, Build.Asset(() => Item(tag)));
			}
		}
	}

	static void Put (string path, Object asset) {
		registered[path] = asset;
		Host.RegisterAsset(path, asset);
	}

	/// <summary>A registered asset by its Resources path, e.g. "Particles/impact"; null when none.</summary>
	public static Object Get (string path) {
		Object o;
		return registered.TryGetValue(path, out o) ? o : null;
	}

	/// <summary>A clip the data names, or one made before with Clip(name, length); else an error.</summary>
	public static AnimationClip Clip (string name) {
		AnimationClip c;
		if (!clips.TryGetValue(name, out c)) {
			throw new KeyNotFoundException("no clip " + name + "; make scene clips with Assets.Clip(name, length)");
		}
		return c;
	}

	/// <summary>The named clip, made with this length the first time (scene clips such as "SwipeOut").</summary>
	public static AnimationClip Clip (string name, float length) {
		AnimationClip c;
		if (!clips.TryGetValue(name, out c)) {
			clips[name] = c = new AnimationClip(name, length);
		}
		return c;
	}

	/// <summary>A registered sound ("Sounds/" + name), or one made before with Sound(name, length); else an error.</summary>
	public static AudioClip Sound (string name) {
		AudioClip c;
		if (!sounds.TryGetValue(name, out c)) {
			throw new KeyNotFoundException("no sound " + name + "; make scene sounds with Assets.Sound(name, length)");
		}
		return c;
	}

	/// <summary>The named sound, made with this length the first time (scene sounds).</summary>
	public static AudioClip Sound (string name, float length) {
		AudioClip c;
		if (!sounds.TryGetValue(name, out c)) {
			sounds[name] = c = new AudioClip(name, length);
		}
		return c;
	}

	/// <summary>A scene copy of the puppet "Fighters/Puppets/" + prefab, named and placed (for stage and cutscene puppets).</summary>
	public static GameObject Puppet (string prefab, string name, Transform parent = null, Vector3 position = default(Vector3)) {
		GameObject go = (GameObject)Object.Instantiate(Get("Fighters/Puppets/" + prefab));
		go.name = name;
		if (parent != null) {
			go.transform.parent = parent;
		}
		go.transform.localPosition = position;
		return go;
	}

	// ---- the prefabs ----

	/// <summary>
	/// A fighter: the root (an Animation with every data clip, playing idle; FreezeMonitor), a Body with the skinned mesh and
	/// the bones hips / ribs / neck_000 and hips / ribs / arm_R / swordContact (with a MagicHand).
	/// </summary>
	static GameObject MakePuppet (string prefab) {
		GameObject root = Build.Obj(prefab);
		List<string> all = new List<string>(HeroClipNames);
		all.AddRange(EnemyClipNames);
		Build.Anim(root, all.ToArray()).playAutomatically = true;
		root.AddComponent<FreezeMonitor>();
		Build.Obj("Body", root.transform).AddComponent<SkinnedMeshRenderer>();
		Transform hips = Build.Obj("hips", root.transform, new Vector3(0, 1f, 0)).transform;
		Transform ribs = Build.Obj("ribs", hips, new Vector3(0, 0.3f, 0)).transform;
		Build.Obj("neck_000", ribs, new Vector3(0, 0.35f, 0));
		Transform arm = Build.Obj("arm_R", ribs, new Vector3(0.2f, 0.25f, 0)).transform;
		GameObject hand = Build.Obj("swordContact", arm, new Vector3(0.25f, -0.45f, 0.2f));
		hand.AddComponent<TrailRenderer>();
		Build.Add<MagicHand>(hand, m => {
			m.particlePrefab = Get("Particles/magicSpark");
			m.actionTags = new string[] { "enemyIcemagic", "enemyPoison" };
		});
		return root;
	}

	/// <summary>An item preview: follows its panel (TrackPanel) and turns (Spinner).</summary>
	static GameObject Item (string tag) {
		GameObject root = Build.Obj(tag);
		Build.Add<TrackPanel>(root, t => t.follower = root.transform);
		Build.Add<Spinner>(root, s => s.delta = new Vector3(0, 90f, 0));
		Build.Obj("Mesh", root.transform).AddComponent<Renderer>();
		return root;
	}

	/// <summary>The shield: breaks into its pieces when the guard runs out, drops when its fighter falls.</summary>
	static GameObject Shield () {
		GameObject root = Build.Obj("Shield");
		root.AddComponent<BreakableShield>();
		Build.Add<Droppable>(root, d => d.currencyCode = "shield");
		foreach (string piece in new string[] { "Plank1", "Plank2", "Rim" }) {
			Build.Obj(piece, root.transform).AddComponent<Renderer>();
		}
		return root;
	}

	/// <summary>A burst: a child particle system of the given duration; ParticleMonitor removes it after.</summary>
	static GameObject Burst (string name, float duration) {
		GameObject root = Build.Obj(name);
		ParticleSystem ps = Build.Obj("Particles", root.transform).AddComponent<ParticleSystem>();
		ps.duration = duration;
		Build.Add<ParticleMonitor>(root, m => m.child = ps);
		return root;
	}

	/// <summary>The ice block around a frozen fighter: a renderer and two particle systems.</summary>
	static GameObject IceBlock () {
		GameObject root = Build.Obj("iceBlock");
		root.AddComponent<Renderer>();
		ParticleSystem dispersion = Build.Obj("Dispersion", root.transform).AddComponent<ParticleSystem>();
		dispersion.duration = 1f;
		ParticleSystem persistent = Build.Obj("Persistent", root.transform).AddComponent<ParticleSystem>();
		persistent.duration = 5f;
		Build.Add<IceBlock>(root, i => {
			i.dispersionParticles = dispersion;
			i.persistentParticles = persistent;
		});
		return root;
	}
}
