using UnityEngine;
using Xunit;

/// <summary>
/// Job 14's rules, in process: damage through the stand-in's trigger overlaps, the bird's reaction
/// to it, and the fight's result passed to GameEvents.
/// </summary>
public class BirdFightTests {
	static readonly Vector3 Away = new Vector3(0, -100, 0);

	static BFHurtable Hurtable (int alliance, Vector3 at) {
		GameObject o = new GameObject();
		o.transform.position = at;
		o.AddComponent<BoxCollider>();
		BFHurtable h = o.AddComponent<BFHurtable>();
		h.alliance = alliance;
		return h;
	}

	static BFHurter Hurter (int alliance, int damage, Vector3 at) {
		GameObject o = new GameObject();
		o.transform.position = at;
		o.AddComponent<BoxCollider>().size = new Vector3(4, 4, 4);
		BFHurter h = o.AddComponent<BFHurter>();
		h.alliance = alliance;
		h.damage = damage;
		h.particlePrefab = Host.BuildAsset(() => { GameObject p = new GameObject(); p.name = "spark"; return p; });
		return h;
	}

	/// <summary>Brings the hurter onto the target for a frame, so their bounds begin to overlap, then away.</summary>
	static void Strike (BFHurter h, Component target) {
		h.transform.position = target.transform.position;
		Host.Frame();
		h.transform.position = Away;
		Host.Frame();
	}

	[Fact]
	public void OnlyAnEnabledHurterOfAnotherAllianceHurtsAndHealthStopsAtZero () {
		TestWorld.Fresh();
		BFHurtable man = Hurtable(0, Vector3.zero);
		BFHurter ally = Hurter(0, 60, Away), foe = Hurter(1, 60, Away);
		Host.Frame();
		Assert.Equal(100, man.health);

		Strike(ally, man);
		foe.enabled = false;
		Strike(foe, man);
		Assert.Equal(100, man.health);
		Assert.Null(GameObject.Find("spark(Clone)"));

		foe.enabled = true;
		Strike(foe, man);
		Assert.Equal(40, man.health);
		Assert.NotNull(GameObject.Find("spark(Clone)"));
		Strike(foe, man);
		Assert.Equal(0, man.health);
	}

	[Fact]
	public void TheBirdEgressesWhenHurtAndFailsAtZero () {
		TestWorld.Fresh();
		GameObject b = new GameObject();
		Animation anim = b.AddComponent<Animation>();
		Bird bird = b.AddComponent<Bird>();
		bird.autoAttack = false;
		bird.orbiting = new AnimationClip("fly", 1);
		bird.climbing = new AnimationClip("climb", 1);
		bird.diving = new AnimationClip("dive", 1);
		foreach (AnimationClip c in new[] { bird.orbiting, bird.climbing, bird.diving }) anim.AddClip(c, c.name);
		BFHurtable body = Hurtable(1, Vector3.zero);
		body.transform.parent = b.transform;
		Hurter(1, 10, Vector3.zero).transform.parent = b.transform;   // its own beak: same alliance
		BFHurter fist = Hurter(0, 50, Away);
		Host.Run(1);
		Assert.Equal(Bird.BirdMode.Orbit, bird.mode);
		Assert.Equal(100, body.health);

		Strike(fist, body);
		Assert.Equal(Bird.BirdMode.Egress, bird.mode);
		Assert.True(anim["climb"].enabled);
		Strike(fist, body);
		Assert.Equal(0, body.health);
		Assert.Equal(Bird.BirdMode.Fail, bird.mode);
	}

	/// <summary>
	/// Enters a bird fight through GameEvents from a recorded stage, with another bird fight queued
	/// after it; the man and the bird each are knocked out on the first frame when asked.
	/// </summary>
	static void BirdFight (bool manDown, bool birdDown) {
		TestWorld.Fresh();
		Host.RegisterScene("02 Forest", () => { });
		Host.RegisterScene("birdFight", () => {
			BFHurtable man = Hurtable(0, Vector3.zero), bird = Hurtable(1, new Vector3(20, 0, 0));
			if (manDown) Hurter(1, 100, man.transform.position);
			if (birdDown) Hurter(0, 100, bird.transform.position);
			GameObject announce = new GameObject();
			announce.name = "announce";
			announce.AddComponent<Animation>();
			BirdFightController c = new GameObject().AddComponent<BirdFightController>();
			c.manHeath = man;
			c.birdHealth = bird;
			c.announceRoot = announce;
			c.announceLabel = announce.AddComponent<UILabel>();
		});
		Host.LoadFirstScene();
		GameObject keeper = new GameObject();
		keeper.AddComponent<GameEvents>();
		keeper.AddComponent<StageSelector>();
		Host.Frame();
		GameEvents.Singleton.Add(new BirdFightEvent());
		GameEvents.Singleton.Add(new BirdFightEvent());
		GameEvents.Singleton.LaunchNextGameEvent();
		Host.Run(9);
	}

	[Fact]
	public void TheBirdFightFailsWhenTheManIsDownEvenIfTheBirdIsToo () {
		BirdFight(true, true);
		Assert.Contains("label announce: Failure", TestWorld.Lines);
		Assert.Equal("scene: 02 Forest", TestWorld.Lines.FindLast(l => l.StartsWith("scene: ")));
		Assert.Equal(0, GameEvents.Singleton.wins);
		Assert.Null(GameEvents.Singleton.Peek());

		BirdFight(false, true);
		Assert.Contains("label announce: Victory", TestWorld.Lines);
		Assert.Equal(new[] { "scene: 02 Forest", "scene: birdFight", "scene: birdFight" },
			TestWorld.Lines.FindAll(l => l.StartsWith("scene: ")));
		Assert.Equal(1, GameEvents.Singleton.wins);
	}
}
