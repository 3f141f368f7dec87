using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The scenes off the stage path: "Item Shop", "About", "Gold Shop" and "birdFight".
//
// Item Shop (reached through the menu's item button: click Menu OnItemStoreTap; the current event is then a
// PointStoreEvent). ListPopulator fills "ItemList" with clones of the ItemPanel prefab, all named
// "ItemPanel(Clone)"; the shop's line printer renames each "<tag>Panel" (veteranPanel, shieldPanel,
// lifepotionPanel, speedBoostPanel, strengthBoostPanel; on the equip panel heroPanel too) so `click` reaches it:
//   click <tag>Panel OnTapBuy | OnTapSell | OnTapEquip | OnTapPractice | OnTapAnywhere
//   click PanelSwitch switchToItemPanel | switchToEquipPanel | doneButton
//   click GoldShopButton GoToGoldShop
//   click StrokePanel Close                 (the practice hint; a stroke drawn with swipe/down/move/up)
// Besides the labels it prints, on change: `shop: <panel>, points <n>: <tag>Panel(<buttons shown>) ...`,
// `hero: <puppet> shown|hidden, playing <clips>, with <attachables>`, `practice: <hint shown>, <flash>` and
// `hero view: x <x> y <y> w <w> h <h>`: the hero camera's viewport, which its UIViewport fits between the equip
// panel's HeroFrame corners as the shop's camera sees them.
//
// About: click AboutPage OpendRate | OpenFaceBook (print `open:` lines) | ReturnToGame.
// Gold Shop: empty (the store is billing, not rebuilt); the Escape key (EscapeHandler) leaves it.
//
// birdFight: the man (BirdFighter) at the middle, the bird circling above and diving at him; a sideways swipe
// punches, a downward one ducks; key "a" makes the bird dive now. It prints on change
// `bird fight: bird <mode> <health> bar <fill> | man <clips> <health> bar <fill>`, and the bird's clips as
// `bird clips <time>: <clips>`: an AnimationSpeedCurve slows the start of its dive. 8 s after "Victory" or
// "Failure" BirdFightController launches the next event (none queued: back to the recorded stage).
public static class Extras {
	public static void BuildItemShop () {
		Transform ui = Build.Obj("ShopUI").transform;
		Camera shopCamera = Build.UICam("ShopUICamera", ui);
		Camera previews = Build.Cam("PreviewCamera", null, new Vector3(0.3f, 0, -5f), new Vector3(0.3f, 0, 0), 30f, "MainCamera");

		// The hero on the equip panel, on HeroStand (updateHero puts each rebuilt puppet there). The toggles are his
		// camera and backdrop: an object's active flag doesn't reach its children, and the puppet is replaced.
		GameObject visualizer = Build.Obj("HeroVisualizer", null, new Vector3(20f, 0, 0));
		Transform stand = Build.Obj("HeroStand", visualizer.transform).transform;
		Transform hero = Assets.Puppet("Hero", "HeroPuppet", stand).transform;
		GameObject heroCamera = Build.Cam("HeroCamera", visualizer.transform, new Vector3(0, 1.5f, 4f), new Vector3(20f, 1.3f, 0), 40f).gameObject;
		TargetedCamera aim = Build.Add<TargetedCamera>(heroCamera, t => t.target = View.FindChild(hero, "ribs").gameObject);
		// The equip panel's frame for the hero: UIViewport fits his camera between its corners, as the shop's camera sees them.
		Transform frame = Build.Obj("HeroFrame", ui).transform;
		Build.Add<UIViewport>(heroCamera, v => {
			v.sourceCamera = shopCamera;
			v.topLeft = Build.Obj("HeroFrameTopLeft", frame, new Vector3(0.1f, 0.6f, 0)).transform;
			v.bottomRight = Build.Obj("HeroFrameBottomRight", frame, new Vector3(0.9f, -0.4f, 0)).transform;
		});
		GameObject backdrop = Build.Obj("HeroBackdrop", visualizer.transform, new Vector3(0, 1f, -1f));
		backdrop.AddComponent<Renderer>();
		HeroVisualizer heroVisualizer = Build.Add<HeroVisualizer>(visualizer, h => {
			h.heroPuppet = hero;
			h.targetedCamera = aim;
			h.toggles = new GameObject[] { heroCamera, backdrop };
			h.standardSequence = "idle";
		});

		// The practice panel: a stroke-reading gesture, the hint sprite and the flash shown on a match. A scene
		// object, so its Start (reading the hints, then hiding the panel) runs before the item panels'.
		GameObject strokeObject = Build.Obj("StrokePanel", ui, new Vector3(0, 0, -2f));
		Build.Box(strokeObject, new Vector3(2f, 2f, 0.1f));
		strokeObject.AddComponent<OldGesture>();
		UISprite strokeIcon = Build.Obj("StrokeIcon", strokeObject.transform).AddComponent<UISprite>();
		GameObject flash = Build.Obj("FlashSprite", strokeObject.transform);
		flash.AddComponent<UISprite>().spriteName = "flash";
		Flasher flasher = flash.AddComponent<Flasher>();
		Build.Button("CloseButton", strokeObject.transform, new Vector3(0.8f, 0.8f, 0));
		StrokePanel strokePanel = Build.Add<StrokePanel>(strokeObject, s => {
			s.strokeIcon = strokeIcon;
			s.flasher = flasher;
			s.visualizationCamera = previews;
			s.heroVizualizer = heroVisualizer;
		});

		// The scrolling item row: ItemList holds only the panels (populate clears its children).
		Transform scroller = Build.Obj("Scroller", ui, new Vector3(-0.6f, 0.1f, 0)).transform;
		Transform scrollLimit = Build.Obj("ScrollLimit", scroller).transform;
		UILabel description = Build.Label("DescriptionLabel", ui, new Vector3(0, -0.6f, 0));
		GameObject panelPrefab = Build.Asset(ItemPanel);
		ListPopulator list = Build.Add<ListPopulator>(Build.Obj("ItemList", scroller), l => {
			l.ItemPanelPrefab = panelPrefab;
			l.DescriptionLabel = description;
			l.strokePanel = strokePanel;
			l.minimumPosition = scrollLimit;
		});

		// Its buttons (ItemsTab, EquipTab, DoneButton) send to the PanelSwitch object.
		GameObject switchObject = Build.Obj("PanelSwitch", ui);
		Build.Button("ItemsTab", switchObject.transform, new Vector3(-0.6f, 0.8f, 0));
		Build.Button("EquipTab", switchObject.transform, new Vector3(-0.2f, 0.8f, 0));
		Build.Button("DoneButton", switchObject.transform, new Vector3(0.8f, 0.8f, 0));
		PanelSwitch panelSwitch = Build.Add<PanelSwitch>(switchObject, s => {
			s.listPopulator = list;
			s.scroller = scroller;
			s.heroVisualizer = heroVisualizer;
		});
		strokePanel.panelSwitcher = panelSwitch;
		Build.Add<GoToGoldStore>(Build.Button("GoldShopButton", ui, new Vector3(0.4f, 0.8f, 0)));

		Camera heroView = heroCamera.camera;
		Lines(() => ShopLine(panelSwitch), () => HeroLine(heroVisualizer), () => PracticeLine(strokePanel, flash.GetComponent<UISprite>()),
			() => string.Format(CultureInfo.InvariantCulture, "hero view: x {0:0.00} y {1:0.00} w {2:0.00} h {3:0.00}",
				heroView.rect.xMin, heroView.rect.yMin, heroView.rect.width, heroView.rect.height));
	}

	/// <summary>The item panel prefab: labels, buttons (shown or hidden by ItemPurchaser) and the preview's DisplayTarget.</summary>
	static GameObject ItemPanel () {
		GameObject panel = Build.Obj("ItemPanel");
		Build.Box(panel, new Vector3(1f, 1f, 0.1f));
		Transform p = panel.transform;
		Build.Obj("DisplayTarget", p, new Vector3(0, 0.25f, 0));
		UILabel nameLabel = Build.Label("NameLabel", p, new Vector3(0, 0.45f, 0));
		UILabel costLabel = Build.Label("CostLabel", p, new Vector3(-0.3f, -0.1f, 0));
		UILabel purchasedLabel = Build.Label("PurchasedLabel", p, new Vector3(0.3f, -0.1f, 0));
		Build.Add<ItemPurchaser>(panel, i => {
			i.nameLabel = nameLabel;
			i.costLabel = costLabel;
			i.purchasedLabel = purchasedLabel;
			i.buyButton = Build.Button("BuyButton", p, new Vector3(-0.25f, -0.3f, 0));
			i.sell = Build.Button("SellButton", p, new Vector3(0.25f, -0.3f, 0));
			i.equipButton = Build.Button("EquipButton", p, new Vector3(-0.25f, -0.45f, 0));
			i.equipped = Build.Obj("EquippedMark", p, new Vector3(-0.25f, -0.45f, 0));
			i.practiceButton = Build.Button("PracticeButton", p, new Vector3(0.25f, -0.45f, 0));
		});
		panel.AddComponent<UIDragObject>();
		return panel;
	}

	public static void BuildAbout () {
		GameObject page = Build.Obj("AboutPage");
		Build.UICam("AboutCamera", page.transform);
		// The buttons send to AboutPage.
		Build.Button("RateButton", page.transform, new Vector3(-0.4f, -0.2f, 0));
		Build.Button("FacebookButton", page.transform, new Vector3(0.4f, -0.2f, 0));
		Build.Button("ReturnButton", page.transform, new Vector3(0, -0.6f, 0));
		Build.Add<AboutPageHandler>(page, a => {
			a.androidRateURL = "https://example.com/rate";
			a.iOSRateURL = "https://example.com/rate-ios";
			a.facebookURL = "https://example.com/page";
		});
	}

	public static void BuildGoldShop () {
	}

	public static void BuildBirdFight () {
		Vector3 chest = new Vector3(0, 1.5f, 0);
		UnityEngine.Object impact = Assets.Get("Particles/impact");

		// The man: his body (hurtable) and fist (hurter, live only at the punch's contact), both near the
		// bird's attack target, since bones don't move; the fist reaches out towards the bird.
		GameObject man = Build.Obj("Man");
		Animation manAnimation = Build.Anim(man, Assets.Clip("standing", 1f), Assets.Clip("punch", 0.6f), Assets.Clip("CSduck", 0.8f),
			Assets.Clip("stunmajor", 0.8f), Assets.Clip("knockedflat", 1.5f));
		manAnimation.playAutomatically = true;
		GameObject manBody = Build.Obj("ManBody", man.transform, new Vector3(0, 1f, 0));
		Build.Box(manBody, new Vector3(1.2f, 2f, 1.2f));
		BFHurtable manHealth = Build.Add<BFHurtable>(manBody, h => h.alliance = 0);
		GameObject fist = Build.Obj("Fist", man.transform, new Vector3(0, 1.5f, 1.6f));
		Build.Box(fist, new Vector3(2f, 2f, 2f));
		Build.Add<BFHurter>(fist, h => {
			h.alliance = 0;
			h.damage = 25;
			h.particlePrefab = impact;
		});
		Build.Add<OnlyOnStrikeHack>(fist, o => {
			o.animator = manAnimation;
			o.strikeAnimationTag = "punch";
			o.contactTime = 0.3f;
			o.range = 0.2f;
		});
		man.AddComponent<BirdFighter>();

		// The bird: circles at altitude 10 and dives at the man's chest; its beak hurts only while it dives.
		GameObject birdObject = Build.Obj("Bird", null, new Vector3(20f, 10f, 0));
		Animation birdAnimation = Build.Anim(birdObject, Assets.Clip("birdOrbit", 1f), Assets.Clip("birdClimb", 1f), Assets.Clip("birdDive", 1f));
		birdAnimation.playAutomatically = true;
		GameObject birdBody = Build.Obj("BirdBody", birdObject.transform);
		Build.Box(birdBody, new Vector3(1.5f, 1f, 1.5f));
		BFHurtable birdHealth = Build.Add<BFHurtable>(birdBody, h => h.alliance = 1);
		GameObject beak = Build.Obj("Beak", birdObject.transform, new Vector3(0, 0, 0.8f));
		Build.Box(beak, new Vector3(0.6f, 0.6f, 0.8f));
		Build.Add<BFHurter>(beak, h => {
			h.alliance = 1;
			h.damage = 20;
			h.particlePrefab = impact;
			h.enabled = false;
		});
		Bird bird = Build.Add<Bird>(birdObject, b => {
			b.orbiting = Assets.Clip("birdOrbit");
			b.climbing = Assets.Clip("birdClimb");
			b.diving = Assets.Clip("birdDive");
			b.attackTarget = chest;
		});
		// Its dive starts slowly and speeds up: the clip (1 s) takes about 1.4 s.
		Build.Add<AnimationSpeedCurve>(birdObject, c => {
			c.trackedAnimation = Assets.Clip("birdDive");
			c.speedCurve = new AnimationCurve((0f, 0.5f), (1f, 1f));
		});
		Build.Add<TurningFighter>(man, t => {
			t.target = birdObject.transform;
			t.speed = 0.5f;
		});

		// The camera across the middle from the bird; watch points for the man's or the bird's fall.
		Transform manWatch = Build.Obj("ManDeathWatch", null, new Vector3(3f, 2.5f, 4f)).transform;
		Transform birdWatch = Build.Obj("BirdDeathWatch", null, new Vector3(0, 3f, -8f)).transform;
		Build.Add<BirdCameraFollower>(Build.Cam("BirdCamera", null, new Vector3(0, 3f, -10f), chest, 50f, "MainCamera").gameObject, c => {
			c.bird = birdObject.transform;
			c.birdHealth = birdHealth;
			c.manHealth = manHealth;
			c.orbitalDistance = 10f;
			c.zeroPoint = chest;
			c.manDeathWatchPosition = manWatch;
			c.manDeathWatchTarget = manBody.transform;
			c.birdDeathWatchPosition = birdWatch;
			c.birdDeathWatchTarget = birdObject.transform;
		});

		// The HUD: two health bars and the announcement.
		GameObject hud = Build.Obj("BirdHUD");
		Build.UICam("BirdHUDCamera", hud.transform);
		UIFilledSprite birdBar = Build.Obj("BirdBar", hud.transform, new Vector3(-0.5f, 0.9f, 0)).AddComponent<UIFilledSprite>();
		UIFilledSprite manBar = Build.Obj("ManBar", hud.transform, new Vector3(0.5f, 0.9f, 0)).AddComponent<UIFilledSprite>();
		Build.Add<BFHealthBars>(hud, b => {
			b.birdHealth = birdHealth;
			b.manHealth = manHealth;
			b.birdBar = birdBar;
			b.manBar = manBar;
		});
		GameObject announce = Build.Obj("Announce", hud.transform);
		Build.Anim(announce, Assets.Clip("announceIn", 1.5f));
		UILabel announceLabel = Build.Label("AnnounceLabel", announce.transform);
		Build.Add<BirdFightController>(Build.Obj("BirdFightController"), c => {
			c.birdHealth = birdHealth;
			c.manHeath = manHealth;
			c.announceRoot = announce;
			c.announceLabel = announceLabel;
		});

		Lines(() => "bird " + bird.mode + " " + birdHealth.health + " bar " + birdBar.fillAmount.ToString("0.0")
			+ " | man " + Playing(manAnimation) + " " + manHealth.health + " bar " + manBar.fillAmount.ToString("0.0")).timedAs = "bird fight";
		Lines(() => Playing(birdAnimation)).timedAs = "bird clips";
	}

	// ---- helpers ----

	/// <summary>Adds a "Lines" object printing each source's text whenever it changes.</summary>
	static LinePrinter Lines (params Func<string>[] sources) {
		LinePrinter p = Build.Obj("Lines").AddComponent<LinePrinter>();
		p.sources = sources;
		return p;
	}

	/// <summary>The enabled animation states' names, "-" when none plays.</summary>
	static string Playing (Animation a) {
		List<string> names = new List<string>();
		foreach (AnimationState s in a) {
			if (s.enabled && !names.Contains(s.name)) {
				names.Add(s.name);
			}
		}
		return names.Count > 0 ? string.Join("+", names) : "-";
	}

	static readonly string[] ButtonWords = { "buy", "sell", "equip", "equipped", "practice" };

	/// <summary>The panel shown, the points and each item panel's visible buttons; names each panel "&lt;tag&gt;Panel".</summary>
	static string ShopLine (PanelSwitch panelSwitch) {
		List<string> order = new List<string>();
		Dictionary<string, string> shown = new Dictionary<string, string>();
		foreach (ItemPurchaser p in UnityEngine.Object.FindObjectsOfType(typeof(ItemPurchaser))) {
			p.name = p.currencyGroupTag + "Panel";
			GameObject[] buttons = { p.buyButton, p.sell, p.equipButton, p.equipped, p.practiceButton };
			List<string> visible = new List<string>();
			for (int i = 0; i < buttons.Length; i++) {
				if (buttons[i].active) {
					visible.Add(ButtonWords[i]);
				}
			}
			if (!shown.ContainsKey(p.name)) {
				order.Add(p.name);
			}
			shown[p.name] = p.name + "(" + string.Join(" ", visible) + ")";
		}
		string line = "shop: " + (panelSwitch.shouldShowEquipPanel ? "equip panel" : "item panel")
			+ ", points " + (GlobalModel._singleton != null ? GlobalModel._singleton.points : 0) + ":";
		foreach (string name in order) {
			line += " " + shown[name];
		}
		return line;
	}

	static string HeroLine (HeroVisualizer h) {
		List<string> attached = new List<string>();
		foreach (Transform t in h.heroPuppet.GetComponentsInChildren<Transform>()) {
			if (t != h.heroPuppet && t.name.EndsWith("(Clone)")) {
				attached.Add(t.name + " on " + t.parent.name);
			}
		}
		return "hero: " + h.heroPuppet.name + (h.toggles[0].active ? " shown" : " hidden") + ", playing " + Playing(h.heroPuppet.animation)
			+ (attached.Count > 0 ? ", with " + string.Join(", ", attached) : "");
	}

	static string PracticeLine (StrokePanel s, UISprite flash) {
		return "practice: " + (s.gameObject.active ? "hint " + s.strokeIcon.spriteName + " shown" : "hint hidden")
			+ (s.visualizationCamera.enabled ? ", previews shown" : ", previews hidden") + (flash.color.a > 0 ? ", FLASH" : "");
	}
}

/// <summary>
/// Example side, no game logic: prints each source's text when it changes (in LateUpdate, after the
/// scripts' Updates), for what a player sees that no label prints.
/// </summary>
public class LinePrinter : MonoBehaviour {
	internal Func<string>[] sources;
	/// <summary>When set, lines read "&lt;timedAs&gt; &lt;time&gt;: &lt;text&gt;", the time the text first showed.</summary>
	internal string timedAs;
	string[] seen, last;
	float[] since;

	/// <summary>A text is printed once it held for two frames, so objects destroyed at a frame's end don't show.</summary>
	void LateUpdate () {
		if (last == null) {
			seen = new string[sources.Length];
			last = new string[sources.Length];
			since = new float[sources.Length];
		}
		for (int i = 0; i < sources.Length; i++) {
			string now = sources[i]();
			if (now != seen[i]) {
				seen[i] = now;
				since[i] = Time.time;
			} else if (now != last[i]) {
				last[i] = now;
				Host.output(timedAs == null ? now : timedAs + " " + since[i].ToString("0.00", CultureInfo.InvariantCulture) + ": " + now);
			}
		}
	}
}
