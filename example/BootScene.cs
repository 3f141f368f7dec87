using System;
using System.Collections.Generic;
using UnityEngine;

// Scene 0 "Boot": a BootKit whose boot prefab holds the persistent objects, and DefaultSettings and
// SetFramerate on their own objects. The prefab's clone ("BootComponents(Clone)") is kept across
// loads; its children keep their names, so `click` reaches them:
//   click Menu OnStoryModeTap | OnPauseButtonTap | OnItemStoreTap | OnAbout | OnMusicToggle
//              | OnSoundToggle | OnResetTap | OnResetCancel
//   click GlobalModel reset true|false     (the reset panel's hard and soft reset buttons)
//   click ErrorMessage OnTapOK
// "BootLines" (kept across loads) prints on change what the menu, the message panel and the music show:
//   menu: hidden | menu: <parts shown: pause items root reset resetPanel cancel>
//   message panel: shown|hidden
//   music: <clips playing, each "rising"/"falling" while its volume moves> | music: off
// StageSelector's Start leaves Boot at the end of the first frame, before BootKit's second
// LateUpdate would bring back its waitForBoot objects, so BootKit holds none here.
public static class BootScene {
	public static void BuildBoot () {
		GameObject prefab = Build.Asset(BootComponents);
		Build.Add<BootKit>(Build.Obj("BootKit"), k => {
			k.bootComponentsPrefab = prefab;
			k.waitForBoot = new GameObject[0];
		});
		Build.Obj("DefaultSettings").AddComponent<DefaultSettings>();
		Build.Add<SetFramerate>(Build.Obj("SetFramerate"), s => s.targetFramerate = 30);
		GameObject lines = Build.Obj("BootLines");
		lines.AddComponent<LinePrinter>().sources = new Func<string>[] { MenuLine, MessageLine, MusicLine };
		UnityEngine.Object.DontDestroyOnLoad(lines);
	}

	/// <summary>The boot prefab. ContentModelLoader comes first so that it starts before GlobalModel.</summary>
	static GameObject BootComponents () {
		GameObject root = Build.Obj("BootComponents");
		Transform r = root.transform;

		GameObject loader = Build.Obj("ContentModelLoader", r);
		Animation heroClips = Build.Anim(Build.Obj("HeroClips", loader.transform), Assets.HeroClipNames);
		Animation enemyClips = Build.Anim(Build.Obj("EnemyClips", loader.transform), Assets.EnemyClipNames);
		Build.Add<ContentModelLoader>(loader, c => {
			c.AllAnimations = new List<Animation> { heroClips, enemyClips };
			c.AllStages = new List<string> { "01 Dojo", "02 Forest" };
		});

		GameObject events = Build.Obj("GameEvents", r);
		events.AddComponent<GameEvents>();
		events.AddComponent<LoadingState>();
		Build.Obj("GlobalModel", r).AddComponent<GlobalModel>();
		Build.Add<PrefabProvider>(Build.Obj("PrefabProvider", r), p => {
			p.heroTag = "hero";
			p.heroTags = new List<string> { "hero", "veteran" };
		});
		Build.Add<StageSelector>(Build.Obj("StageSelector", r), s => s.defaultLevel = "Opening");
		Build.Obj("SessionPreparer", r).AddComponent<SessionPreparer>();
		Build.Add<MusicWidget>(Build.Obj("MusicWidget", r), m => {
			m.standardStage = Assets.Sound("stageMusic");
			m.standardFight = Assets.Sound("fightMusic");
			m.standardOther = Assets.Sound("otherMusic");
		});

		GameObject loading = Build.Obj("LoadingScreen", r);
		loading.AddComponent<LoadingScreen>();
		// The loading screen's camera: on while a level or a launched event loads (`view: LoadingCamera`).
		Build.UICam("LoadingCamera", loading.transform, default(Vector3), 1f, false).gameObject.AddComponent<Readout>();

		Build.Obj("EscapeHandler", r).AddComponent<EscapeHandler>();

		GameObject error = Build.Obj("ErrorMessage", r);
		GameObject errorPanel = Build.Obj("ErrorPanel", error.transform);
		UILabel errorLabel = Build.Label("ErrorLabel", errorPanel.transform);
		Build.Box(Build.Obj("ErrorOKButton", errorPanel.transform, new Vector3(0, -0.3f, 0)), new Vector3(0.4f, 0.15f, 0.1f));
		Build.Add<ErrorMessage>(error, e => {
			e.uiRoot = errorPanel;
			e.label = errorLabel;
		});

		// CommonOverlayCamera.Singleton.camera is the camera on its own object (SpaceMapper, AspectWidener).
		Build.UICam("CommonOverlayCamera", r).gameObject.AddComponent<CommonOverlayCamera>();

		GameObject listener = Build.Obj("SoleListener", r);
		listener.AddComponent<AudioListener>();
		listener.AddComponent<SoleListener>();

		Build.Obj("OrientationStateSingleton", r).AddComponent<OrientationStateSingleton>();

		BuildMenu(r);
		return root;
	}

	/// <summary>
	/// The pause menu. Buttons are blank objects with colliders; their NGUI messages go to the Menu
	/// object (click Menu METHOD), the reset panel's two to GlobalModel (click GlobalModel reset true|false).
	/// </summary>
	static void BuildMenu (Transform parent) {
		GameObject menuObject = Build.Obj("Menu", parent);
		Transform m = menuObject.transform;
		Camera menuCamera = Build.UICam("MenuCamera", m);
		Transform pivot = Build.Obj("HidePivot", m).transform;

		GameObject pauseButton = Build.Button("PauseButton", pivot, new Vector3(0.9f, 0.85f, 0));
		GameObject itemButton = Build.Button("ItemButton", pivot, new Vector3(0.7f, 0.85f, 0));
		GameObject menuRoot = Build.Obj("MenuRoot", pivot);
		UILabel storyLabel = Build.Label("StoryModeLabel", Build.Button("StoryButton", menuRoot.transform, new Vector3(0, 0.4f, 0)).transform);
		UILabel musicLabel = Build.Label("MusicToggleLabel", Build.Button("MusicButton", menuRoot.transform, new Vector3(0, 0.15f, 0)).transform);
		UILabel soundLabel = Build.Label("SoundToggleLabel", Build.Button("SoundButton", menuRoot.transform, new Vector3(0, -0.1f, 0)).transform);
		Build.Button("AboutButton", menuRoot.transform, new Vector3(0, -0.35f, 0));
		GameObject resetButton = Build.Button("ResetButton", pivot, new Vector3(0, -0.6f, 0));
		GameObject resetPanel = Build.Obj("ResetPanel", pivot);
		Build.Button("ResetHardButton", resetPanel.transform, new Vector3(-0.3f, 0, 0));
		Build.Button("ResetSoftButton", resetPanel.transform, new Vector3(0.3f, 0, 0));
		GameObject resetCancel = Build.Button("ResetCancelButton", pivot, new Vector3(0, -0.3f, 0));

		Build.Add<Menu>(menuObject, menu => {
			menu.camera = menuCamera;
			menu.hidePivot = pivot;
			menu.menuRoot = menuRoot;
			menu.pauseButton = pauseButton;
			menu.itemButton = itemButton;
			menu.resetButton = resetButton;
			menu.resetCancel = resetCancel;
			menu.resetPanel = resetPanel;
			menu.musicToggleLabel = musicLabel;
			menu.soundToggleLabel = soundLabel;
			menu.storyModeLabel = storyLabel;
		});
	}

	// ---- the printed lines ----

	static string MenuLine () {
		Menu m = Menu.singleton;
		if (m == null) {
			return "menu: -";
		}
		if (m.hidePivot.localPosition.sqrMagnitude > 0) {
			return "menu: hidden";
		}
		GameObject[] parts = { m.pauseButton, m.itemButton, m.menuRoot, m.resetButton, m.resetPanel, m.resetCancel };
		string[] words = { "pause", "items", "root", "reset", "resetPanel", "cancel" };
		List<string> shown = new List<string>();
		for (int i = 0; i < parts.Length; i++) {
			if (parts[i].active) {
				shown.Add(words[i]);
			}
		}
		return "menu: " + string.Join(" ", shown);
	}

	static string MessageLine () {
		return "message panel: " + (ErrorMessage.Singleton != null && ErrorMessage.Singleton.uiRoot.active ? "shown" : "hidden");
	}

	static readonly Dictionary<AudioSource, float> volumes = new Dictionary<AudioSource, float>();

	/// <summary>The music sources playing, each marked rising or falling while its volume moves since the last frame.</summary>
	static string MusicLine () {
		if (MusicWidget.singleton == null) {
			return "music: -";
		}
		List<string> playing = new List<string>();
		foreach (AudioSource s in MusicWidget.singleton.GetComponentsInChildren<AudioSource>()) {
			float before;
			bool moved = volumes.TryGetValue(s, out before) && before != s.volume;
			volumes[s] = s.volume;
			if (s.isPlaying) {
				playing.Add((s.clip != null ? s.clip.name : "-") + (moved ? (s.volume > before ? " rising" : " falling") : ""));
			}
		}
		return "music: " + (playing.Count > 0 ? string.Join(", ", playing) : "off");
	}
}
