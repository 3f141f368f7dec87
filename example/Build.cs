// Small helpers for building scene objects and prefabs: what the Unity editor would hold.
//
// In a scene builder (registered with Host.RegisterScene) the stand-in holds back Awake and OnEnable
// until the builder returns, so fields can be set after AddComponent. Everything made inside
// Build.Asset (Host.BuildAsset) is a prefab kept outside the scene.
//
//   GameObject go = Build.Obj("Name", parent, localPosition);      // a new object (no parent: a root)
//   Foo foo = Build.Add<Foo>(go, f => { f.field = 1; });           // add a component and set its fields
//   Camera cam = Build.Cam("Main Camera", parent, position, lookAt, fov: 50, tag: "MainCamera");
//   Camera ui = Build.UICam("HUDCamera", parent);                  // an orthographic camera
//   Build.Box(go, size, center);                                    // a BoxCollider
//   GameObject b = Build.Button("Name", parent, localPosition);   // a menu or shop button
//   Build.Anim(go, "idle", "hit");                                  // an Animation with clips from Assets.Clip
//   UILabel label = Build.Label("PointLabel", parent);              // an NGUI label on a new object
//   AnimationCurve ease = Build.Ease();                             // a 0..1 curve, e.g. ViewNode.easingCurve
//   GameObject prefab = Build.Asset(() => Build.Obj("Thing"));      // a prefab, not in the scene
//   ViewNode shot = Build.Shot("Name", from, to, target1, target2, fov1, fov2); // a cutscene shot
//
// Assets.cs holds the shared placeholder assets: Assets.Clip, Assets.Sound, Assets.Get, Assets.Puppet.
using System;
using UnityEngine;

public static class Build {
	/// <summary>A new object under parent (none: a root) at a local position.</summary>
	public static GameObject Obj (string name, Transform parent = null, Vector3 position = default(Vector3)) {
		GameObject go = new GameObject();
		go.name = name;
		if (parent != null) {
			go.transform.parent = parent;
		}
		go.transform.localPosition = position;
		return go;
	}

	/// <summary>Adds a component and lets the caller set its fields.</summary>
	public static T Add<T> (GameObject go, Action<T> set = null) where T : Component {
		T c = go.AddComponent<T>();
		if (set != null) {
			set(c);
		}
		return c;
	}

	/// <summary>A new object with a perspective camera, turned to lookAt when given.</summary>
	public static Camera Cam (string name, Transform parent = null, Vector3 position = default(Vector3), Vector3? lookAt = null,
			float fov = 60f, string tag = null, bool enabled = true) {
		GameObject go = Obj(name, parent, position);
		if (lookAt.HasValue) {
			go.transform.LookAt(lookAt.Value);
		}
		if (tag != null) {
			go.tag = tag;
		}
		Camera cam = go.AddComponent<Camera>();
		cam.fieldOfView = fov;
		cam.enabled = enabled;
		return cam;
	}

	/// <summary>An orthographic camera, as NGUI's interface cameras are.</summary>
	public static Camera UICam (string name, Transform parent = null, Vector3 position = default(Vector3), float size = 1f, bool enabled = true) {
		Camera cam = Cam(name, parent, position, null, 60f, null, enabled);
		cam.orthographic = true;
		cam.orthographicSize = size;
		return cam;
	}

	/// <summary>A box collider (local size and centre).</summary>
	public static BoxCollider Box (GameObject go, Vector3 size, Vector3 center = default(Vector3)) {
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.center = center;
		return box;
	}

	/// <summary>A menu or shop button: an object with a 0.4 x 0.15 box collider that a tap can hit.</summary>
	public static GameObject Button (string name, Transform parent, Vector3 position) {
		GameObject b = Obj(name, parent, position);
		Box(b, new Vector3(0.4f, 0.15f, 0.1f));
		return b;
	}

	/// <summary>An Animation holding the named clips (Assets.Clip); the first is its default clip; nothing plays by itself.</summary>
	public static Animation Anim (GameObject go, params string[] clips) {
		AnimationClip[] c = new AnimationClip[clips.Length];
		for (int i = 0; i < clips.Length; i++) {
			c[i] = Assets.Clip(clips[i]);
		}
		return Anim(go, c);
	}

	/// <summary>An Animation holding the clips; the first is its default clip; nothing plays by itself.</summary>
	public static Animation Anim (GameObject go, params AnimationClip[] clips) {
		Animation a = go.AddComponent<Animation>();
		a.playAutomatically = false;
		foreach (AnimationClip clip in clips) {
			a.AddClip(clip, clip.name);
		}
		if (clips.Length > 0) {
			a.clip = clips[0];
		}
		return a;
	}

	/// <summary>An NGUI label on a new object; its text starts empty (setting it prints a line).</summary>
	public static UILabel Label (string name, Transform parent = null, Vector3 position = default(Vector3)) {
		return Obj(name, parent, position).AddComponent<UILabel>();
	}

	/// <summary>A curve from (0,0) to (1,1), eased in and out by a middle key.</summary>
	public static AnimationCurve Ease () {
		return new AnimationCurve((0f, 0f), (0.25f, 0.1f), (0.75f, 0.9f), (1f, 1f));
	}

	/// <summary>A prefab: everything build makes is kept outside the scene.</summary>
	public static T Asset<T> (Func<T> build) where T : UnityEngine.Object {
		return Host.BuildAsset(build);
	}

	/// <summary>
	/// One shot: a camera (off until activated) moving from its start to the "to" mark when given, looking from target1
	/// towards target2 (none: wherever it is turned), fov1 to fov2 (0: kept); 1.5 s of movement, 0.5 s held.
	/// </summary>
	public static ViewNode Shot (string name, Vector3 from, Vector3? to, Transform target1, Transform target2, float fov1, float fov2) {
		Camera cam = Cam(name, null, from, target1 != null ? target1.position : (Vector3?)null, fov1, null, false);
		cam.gameObject.AddComponent<Readout>();
		Transform start = Obj(name + " From", null, from).transform;
		Transform end = to.HasValue ? Obj(name + " To", null, to.Value).transform : null;
		return Add<ViewNode>(cam.gameObject, v => {
			v.position1 = start;
			v.position2 = end;
			v.target1 = target1;
			v.target2 = target2;
			v.fov1 = fov1;
			v.fov2 = fov2;
			v.easingCurve = Ease();
			v.shiftDuration = 1.5f;
			v.linger = 0.5f;
		});
	}
}
