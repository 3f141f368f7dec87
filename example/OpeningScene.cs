using UnityEngine;

// Scene 1 "Opening": the hero in the bamboo forest, the intro camera and a chain of three shots.
// BambooForestIntro pauses the menu ("Begin"); once it is unpaused (click Menu OnStoryModeTap) it
// queues the shot chain as a cutscene and then the first stage, "01 Dojo". As in the stages, each camera
// prints `view: <object>` when it comes on and the title `text: <words>` when it shows.
//   IntroShot1  a wide shot drifting in on the hero; bamboo wind, the hero takes his stance
//   IntroShot2  close on the hero; the place's name shows (a TextMessage), he powers up
//   IntroShot3  high and still; a gong
public static class OpeningScene {
	public static void BuildOpening () {
		Transform hero = Assets.Puppet("Hero", "Hero").transform;
		Transform neck = View.FindChild(hero, "neck_000");
		Transform ribs = View.FindChild(hero, "ribs");
		Transform hips = View.FindChild(hero, "hips");
		Animation heroAnimation = hero.GetComponent<Animation>();
		TextMessage title = Build.Asset(() => TitleMessage("The Bamboo Forest"));

		ViewNode shot3 = Build.Shot("IntroShot3", new Vector3(0, 4f, 7f), null, hips, null, 50f, 0f);
		Build.Add<PlaySound>(shot3.gameObject, s => {
			s.clip = Assets.Sound("gong", 2.5f);
			s.executionTime = 1.2f;
		});

		ViewNode shot2 = Build.Shot("IntroShot2", new Vector3(2.5f, 1.6f, 3f), new Vector3(1.5f, 1.5f, 2f), neck, ribs, 40f, 30f);
		shot2.next = shot3;
		Build.Add<ShowTextMessage>(shot2.gameObject, s => {
			s.prefab = title;
			s.duration = 1.5f;
			s.executionTime = 0.2f;
		});
		Build.Add<AnimationStart>(shot2.gameObject, a => {
			a.Widget = heroAnimation;
			a.Sequence = "powerUp";
			a.executionTime = 1f;
		});

		ViewNode shot1 = Build.Shot("IntroShot1", new Vector3(-4f, 2.5f, 9f), new Vector3(-2f, 1.8f, 5f), hips, neck, 30f, 45f);
		shot1.next = shot2;
		Build.Add<PlaySound>(shot1.gameObject, s => {
			s.clip = Assets.Sound("bambooWind", 3f);
			s.executionTime = 0.1f;
		});
		Build.Add<AnimationStart>(shot1.gameObject, a => {
			a.Widget = heroAnimation;
			a.Sequence = "idle";
			a.fade = true;
			a.fadeTime = 0.3f;
			a.executionTime = 0.5f;
		});

		Camera introCamera = Build.Cam("IntroCamera", null, new Vector3(0, 1.6f, 6f), new Vector3(0, 1.3f, 0), 45f, "MainCamera", false);
		introCamera.gameObject.AddComponent<Readout>();
		BambooForestIntro intro = Build.Add<BambooForestIntro>(Build.Obj("BambooForestIntro"), b => {
			b.firstNode = shot1;
			b.hero = hero;
			b.heroStartSequence = Assets.Clip("heroIntro", 3f);
			b.firstLevel = "01 Dojo";
			b.camera = introCamera;
		});
		intro.GetComponent<AnnexPuppet>().puppets = new Transform[] { hero };
		// No handlers: it only records "Opening" as the previous level, so the first stage can tell a new game from a reboot.
		Build.Obj("IngressHandler").AddComponent<IngressHandler>();
	}

	/// <summary>The TextMessage prefab: the message's child holds the TextMesh with its words.</summary>
	static TextMessage TitleMessage (string words) {
		GameObject root = Build.Obj("TitleMessage");
		GameObject text = Build.Obj("Text", root.transform, new Vector3(0, 0.5f, 0));
		text.AddComponent<TextMesh>().text = words;
		text.AddComponent<Readout>();
		return Build.Add<TextMessage>(root, t => t.duration = 3f);
	}
}
