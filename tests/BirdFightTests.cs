using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The bird fight's rules, in process: damage through the stand-in's trigger overlaps, the bird's reaction
/// to it, the camera's place, and the fight's result passed to GameEvents.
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
		BFHurter beak = Hurter(1, 10, Vector3.zero);
		beak.transform.parent = b.transform;   // its own beak: same alliance
		BFHurter fist = Hurter(0, 50, Away);
		Host.Run(1);
		Assert.Equal(Bird.BirdMode.Orbit, bird.mode);
		Assert.Equal(100, body.health);

		Strike(fist, body);
		Assert.Equal(Bird.BirdMode.Egress, bird.mode);
		Assert.True(anim["climb"].enabled);
		Assert.False(beak.enabled);            // it hurts only while diving
		Strike(fist, body);
		Assert.Equal(0, body.health);
		Assert.Equal(Bird.BirdMode.Fail, bird.mode);
	}

	[Fact]
	public void TheBirdCameraSitsAcrossTheZeroPointFromTheBirdAlsoUnderAMovedParent () {
		TestWorld.Fresh();
		GameObject rig = new GameObject();
		rig.transform.position = new Vector3(0, 0, 5);
		GameObject cam = new GameObject();
		cam.transform.parent = rig.transform;
		BirdCameraFollower follower = cam.AddComponent<BirdCameraFollower>();
		follower.bird = new GameObject().transform;
		follower.bird.position = new Vector3(0, 0, 15);
		follower.birdHealth = Hurtable(1, Away);
		follower.manHealth = Hurtable(0, Away);
		Host.Frame();
		// The zero point is the parent's origin, (0, 0, 5): 10 back from it, 2 to the right.
		Assert.True((new Vector3(2, 0, -5) - cam.transform.position).magnitude < 0.001f);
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

	/// <summary>
	/// From the menu through the Dojo's training and fight, its pickups and exit, to the Forest's fight (one run);
	/// then, next run, the brigand beaten and the Forest's gold taken, standing before the NestPath exit.
	/// </summary>
	static readonly string[] ToForest = ("wait 1 click Menu OnStoryModeTap wait 16 swipe 300 240 500 240 wait 1.5 swipe 300 240 500 240 "
		+ "wait 2.5 swipe 400 300 400 100 wait 2.5 swipe 500 240 300 240 wait 2.5 swipe 400 100 400 300 wait 2.5 swipe 300 240 500 240 "
		+ "wait 2 swipe 300 240 500 240 wait 0.3 key Fire2 wait 0.3 key Fire2 wait 5 swipe 650 354 750 454 wait 3 click BattleKit PausePressed "
		+ "wait 1 click BattleKit PausePressed wait 0.5 key LeftControl+W key RightArrow wait 1 key LeftControl+W key RightArrow wait 1 "
		+ "key LeftControl+W key RightArrow wait 8 down 400 344 up wait 1 down 275 344 up wait 1 down 275 240 up wait 1 down 525 344 up "
		+ "wait 1 down 525 240 up wait 12 click BattleKit OnTapBoost wait 2").Split(' ');
	const string BeatBrigand = "wait 8 down 275 240 up wait 3 key RightArrow wait 1.5 click GuardButton fireNow wait 2 "
		+ "click BattleKit OnTapHeal wait 2 key LeftControl+W key RightArrow wait 1 key LeftControl+W key RightArrow wait 1 "
		+ "key LeftControl+W key RightArrow wait 12 down 400 344 up wait 1";

	[Fact]
	public void TheNestPathLeadsToBirdFightsWonByTimedPunchesAndLostByWaitingBothBackToTheForest () {
		string data = ExampleRun.NewDataDir();
		ExampleRun.Run(data, ToForest);
		// NestPath; a duck; a punch ~0.3 s before each of the four dives reaches the man; then NestPath again and no defence.
		List<string> lines = ExampleRun.Run(data, (BeatBrigand + " down 525 240 up wait 1 swipe 400 300 400 100 "
			+ "wait 5 swipe 300 240 500 240 wait 9.7 swipe 300 240 500 240 wait 10.4 swipe 300 240 500 240 wait 10.2 swipe 300 240 500 240 "
			+ "wait 15 down 525 240 up wait 60").Split(' '));
		System.IO.Directory.Delete(data, true);
		// Scenes, the bird fights' announcements and each change of either health: "bird <mode> <health> | man <clips> <health>".
		List<string> seen = new List<string>();
		string healths = null;
		foreach (string l in lines) {
			Match m = Regex.Match(l, @"^bird fight [\d.]+: (bird \w+ (\d+)) bar [\d.]+ \| (man \S+ (\d+)) bar");
			if (l.StartsWith("scene: ") || l.StartsWith("label AnnounceLabel: ") && seen.Contains("scene: birdFight")) {
				seen.Add(l);
			} else if (m.Success && m.Groups[2].Value + " " + m.Groups[4].Value != healths) {
				healths = m.Groups[2].Value + " " + m.Groups[4].Value;
				seen.Add(m.Groups[1].Value + " | " + m.Groups[3].Value);
			}
		}
		Assert.Equal(new[] {
			"scene: Boot", "scene: 02 Forest", "scene: 02 Forest", "scene: birdFight", "bird Orbit 100 | man standing 100",
			"bird Egress 75 | man punch 100", "bird Egress 50 | man punch 100", "bird Egress 25 | man punch 100",
			"label AnnounceLabel: Victory", "bird Fail 0 | man punch 100", "scene: 02 Forest",
			"scene: birdFight", "bird Orbit 100 | man standing 100", "bird Attack 100 | man stunmajor 80", "bird Attack 100 | man stunmajor 60",
			"bird Attack 100 | man stunmajor 40", "bird Attack 100 | man stunmajor 20",
			"label AnnounceLabel: Failure", "bird Attack 100 | man stunmajor+knockedflat 0", "scene: 02 Forest",
		}, seen);
		// The duck; the bars eased down to the fallen one's health.
		Assert.Contains(lines, l => l.EndsWith("bird Orbit 100 bar 1.0 | man standing+CSduck 100 bar 1.0"));
		Assert.Contains(lines, l => l.EndsWith("bird Fail 0 bar 0.0 | man standing 100 bar 1.0"));
		Assert.Contains(lines, l => l.EndsWith("bird Egress 100 bar 1.0 | man stunmajor+knockedflat 0 bar 0.0"));
		// The fight goes on for 8 s after the fall before the next event.
		List<string> fight = lines.FindAll(l => l.StartsWith("bird fight "));
		Func<string, double> time = l => double.Parse(l.Split(' ')[2].TrimEnd(':'), CultureInfo.InvariantCulture);
		Assert.InRange(time(fight[fight.Count - 1]) - time(fight.Find(l => l.Contains("knockedflat 0 bar"))), 7.5, 8.5);
	}
}
