/*
 * Checks unit-level behaviour through the simulated engine, judged by visible effects: witch orbs
 * and dropped bombs against pieces with lives, bosses that halt, cast a skill and sink before
 * their level counts them, and touch and mouse input for path drawing. It also covers wandering
 * sheep, boat wakes, river boats, the objective arrow and the follower scripts. Helpers build the
 * parts inside Engine.Build: teams with cameras, pieces, attackers with a spawn point, bosses,
 * river boats and a top-down camera. Each test then starts the game or steps frames and asserts on
 * lives, scores, logs, positions and Engine.errors.
 */
using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

/// <summary>Unit weapons and spells, bosses, drawn paths, critters, wakes, the objective arrow and followers.</summary>
public class UnitWeaponTests : LevelSim
{
	/// <summary>A team as a level holds it: score floaters seen through its camera.</summary>
	static scrTowerBehaviour Tower(string name)
	{
		scrTowerBehaviour t = new GameObject(name).AddComponent<scrTowerBehaviour>();
		t.floater = t.gameObject.AddComponent<scrSpriteTextFloater>();
		t.floater.textTemplate = new GameObject("score").AddComponent<SpriteText>();
		t.orbitCam = new GameObject("camera").AddComponent<scrOrbitCameraController>();
		// The orbit camera is switched off, gets its own Camera and targets the tower's transform.
		t.orbitCam.enabled = false;
		t.orbitCam.gameCamera = t.orbitCam.gameObject.AddComponent<Camera>();
		t.orbitCam.target = t.transform;
		return t;
	}

	/// <summary>A solid piece with lives under parent.</summary>
	static scrCrumble3 Piece(string name, Transform parent, Vector3 at, bool body = false)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.position = at;
		go.AddComponent<BoxCollider>();
		// Without gravity the body stays where it is placed. The witch test gives one to the
		// splashed piece and the far piece only.
		if (body) go.AddComponent<Rigidbody>().useGravity = false;
		return Crumble(go);
	}

	/// <summary>A unit of tower with weapon W that hunts targets; its weapon fires from a point above it.</summary>
	static W Attacker<W>(scrTowerBehaviour tower, params scrCrumble3[] targets) where W : scrUnitWeaponBase
	{
		GameObject go = new GameObject("unit");
		go.tag = "enemyUnit";
		go.transform.parent = tower.transform;
		Crumble(go);
		go.AddComponent<SteeringAgentComponent>();
		Interaction_Patrol p = go.AddComponent<Interaction_Patrol>();
		// The chase pool is the list of pieces the unit goes after; each test passes its targets
		// here.
		p.m_chaseTargetPool = targets;
		p.m_attackInterval = 5f;
		Transform hand = new GameObject("hand").transform;
		hand.parent = go.transform;
		hand.localPosition = new Vector3(0f, 2f, 0f);
		W w = go.AddComponent<W>();
		// The spawn point is set by name through reflection, so this works for any W with a public
		// field called spawnPoint. For a W without one, GetField returns null and the call throws.
		w.GetType().GetField("spawnPoint").SetValue(w, hand);
		return w;
	}

	static scrSpell_Orb Orb()
	{
		scrSpell_Orb orb = new GameObject("orb").AddComponent<scrSpell_Orb>();
		orb.gameObject.AddComponent<SphereCollider>();
		// The orb is kept inactive like a prefab, so FindObjectsOfType skips it and only orbs put
		// into play are found.
		orb.gameObject.SetActiveRecursively(false);
		return orb;
	}

	[Fact]
	public void AWitchCastsAHomingOrbThatKillsItsTargetAndSplashesWhatStandsBeside()
	{
		scrTowerBehaviour witches = null;
		scrCrumble3 target = null, beside = null, far = null;
		Engine.Build(() =>
		{
			witches = Tower("Witches");
			scrTowerBehaviour castle = Tower("Castle");
			target = Piece("knight", castle.transform, new Vector3(6f, 0f, 0f));
			beside = Piece("squire", castle.transform, new Vector3(7f, 0f, 1f), true);
			// The target is at x 6, the beside piece about 1.4 m from it and the far piece 14 m
			// from it. Only the far piece should escape the splash.
			far = Piece("king", castle.transform, new Vector3(20f, 0f, 0f), true);
			Attacker<scrUnitWeapon_Witch>(witches, target).spellBolt = Orb();
		});
		// There is no level controller here, so the game is started directly on the time keeper.
		tk.StartGame();
		Assert.True(Engine.StepUntil(() => target.lives == 0, 300));
		Assert.Equal(0, beside.lives);
		// A piece is made with one life and nothing here sets it otherwise, so 1 means the far
		// piece was never hit.
		Assert.Equal(1, far.lives);
		Assert.True(witches.GetScore() > 0);
		Engine.Step(30);
		// Thirty frames after the kill, no orb is left in play.
		Assert.Empty(Object.FindObjectsOfType(typeof(scrSpell_Orb)));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AnOrbSparesItsCastersKindAndExpiresAtTheEndOfItsLife()
	{
		scrCrumble3 kin = null;
		Engine.Build(() =>
		{
			scrTowerBehaviour witches = Tower("Witches");
			kin = Piece("witch", Tower("Castle").transform, new Vector3(6f, 0f, 0f));
			// This piece is tagged like the witches' own units yet is the witch's only chase
			// target, so the orb must fly at it without harming it.
			kin.tag = "enemyUnit";
			Attacker<scrUnitWeapon_Witch>(witches, kin).spellBolt = Orb();
		});
		tk.StartGame();
		Assert.True(Engine.StepUntil(() => Object.FindObjectOfType(typeof(scrSpell_Orb)) != null, 60));
		scrSpell_Orb orb = Object.FindObjectOfType(typeof(scrSpell_Orb)) as scrSpell_Orb;
		// The test steps until game time passes 8 s, at most 300 frames. The orb must still be
		// active then, and it must be destroyed within 120 more frames.
		Engine.StepUntil(() => Time.time > 8f, 300);
		Assert.Equal(1, kin.lives);
		Assert.True(orb.gameObject.active);
		Assert.True(Engine.StepUntil(() => orb == null, 120));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ABomberDropsABombThatBlastsItsTargetForItsTeam()
	{
		scrTowerBehaviour bombers = null;
		scrCrumble3 target = null;
		Engine.Build(() =>
		{
			bombers = Tower("Bombers");
			target = Piece("hut", Tower("Village").transform, new Vector3(0f, 0f, 0f));
			scrUnitWeapon_BombDrop w = Attacker<scrUnitWeapon_BombDrop>(bombers, target);
			// The bomber hovers 10 m straight above the hut at the origin.
			w.transform.position = new Vector3(0f, 10f, 0f);
			scrBullet bomb = new GameObject("bomb").AddComponent<scrBullet>();
			bomb.gameObject.AddComponent<SphereCollider>();
			bomb.gameObject.AddComponent<Rigidbody>();
			bomb.soundFx = bomb.gameObject.AddComponent<scrAudioMute>();
			bomb.soundFx.sources = new[] { bomb.gameObject.AddComponent<AudioSource>() };
			// The bomb's sound has one clip and one volume so that its blast has something to
			// play.
			bomb.soundFx.clips = new[] { new AudioClip() };
			bomb.soundFx.volumes = new[] { 1f };
			bomb.gameObject.SetActiveRecursively(false);
			w.bomb = bomb;
		});
		tk.StartGame();
		Engine.Step(30);
		// After 30 frames the hut still has its one life, so the bomb's drop and blast take longer
		// than that.
		Assert.Equal(1, target.lives);
		Assert.True(Engine.StepUntil(() => target.lives == 0, 60));
		Assert.True(bombers.GetScore() > 0);
		// The dropped bomb ends up under the bombers' tower object, which is also the team the
		// score goes to.
		Assert.NotEmpty(bombers.GetComponentsInChildren<scrBullet>());
		Assert.Empty(Engine.errors);
	}

	/// <summary>A kill level that takes control and starts; its one runner template stands still.</summary>
	scrLevelControl_RavineHalfRiver KillLevel()
	{
		var level = Make<scrLevelControl_RavineHalfRiver>("Level", l =>
		{
			// This is the level's one runner template: it has a steering agent but no patrol
			// points.
			l.runners = new[] { new GameObject("runner").AddComponent<Interaction_Patrol>().gameObject };
			l.runners[0].AddComponent<SteeringAgentComponent>();
			l.fires = l.lightning = new GameObject[0];
			l.troll = new GameObject("troll");
			// A kill target of 50 gives the " 1/50 " log line that DiesSinksAndIsCounted waits
			// for.
			l.killCount = 50;
		});
		// The order is one frame, then the level takes control, then the game starts, as in
		// UnitTests' Begin.
		Engine.Step();
		level.StartControl();
		tk.StartGame();
		return level;
	}

	/// <summary>A boss B walking away under level, its lives on a body piece, with one special skill (animation, effect at a locator, two sounds).</summary>
	static B Boss<B>(scrLevelControlBase level) where B : MonoBehaviour
	{
		B boss = null;
		Engine.Build(() =>
		{
			GameObject go = new GameObject("boss");
			go.tag = "enemyUnit";
			go.transform.parent = level.transform;
			go.AddComponent<SteeringAgentComponent>().m_maxSpeed = 2f;
			Animation anim = go.AddComponent<Animation>();
			// These clip names are the ones the tests check: hits3 on a hit, roar for the skill
			// and death at the end.
			foreach (string clip in new[] { "hits3", "death", "roar" }) anim.AddClip(new AnimationClip(clip, 1f), clip);
			Interaction_Patrol p = go.AddComponent<Interaction_Patrol>();
			p.m_patrolPoints = new[] { new GameObject("far").transform };
			// The one patrol point lies 100 m along z, so the boss walks away along +z. The hit
			// test checks this by its z position.
			p.m_patrolPoints[0].position = new Vector3(0f, 0f, 100f);
			p.m_controlBase = level;
			// dynamic lets the same code fill the skill fields for any B. A B lacking one of these
			// members fails at run time with a binder exception.
			dynamic b = boss = go.AddComponent<B>();
			// The boss's lives are held on this body piece, which starts with 3.
			b.crMyself = Piece("body", go.transform, Vector3.zero);
			b.crMyself.lives = 3;
			b.specialSkillAnims = new[] { "roar" };
			b.specialSkillLocator = new[] { new GameObject("locator").transform };
			b.specialSkillLocator[0].position = new Vector3(5f, 1f, 5f);
			scrParticleEffectManager fx = new GameObject("effects").AddComponent<scrParticleEffectManager>();
			// No pool is built; the single effect given here is the one the hit test expects at
			// the locator.
			fx.buildPool = false;
			fx.particlePool = new[] { new GameObject("effect").AddComponent<scrParticleEffect>() };
			b.specialSkillEffects = new[] { fx };
			// These are two sound indexes into the two clips, each with a 0.2 s delay. The hit
			// test waits for exactly two one-shots on the boss's source.
			b.specialSkillSounds = new[] { 0, 1 };
			b.specialSkillEffectDelays = new[] { 0.2f, 0.2f };
			scrAudioMute sfx = b.soundFx = go.AddComponent<scrAudioMute>();
			sfx.sources = new[] { go.AddComponent<AudioSource>() };
			sfx.clips = new[] { new AudioClip(), new AudioClip() };
			sfx.volumes = new[] { 1f, 1f };
		});
		return boss;
	}

	/// <summary>
	/// Reads crMyself dynamically, since the boss types are passed as MonoBehaviour.
	/// </summary>
	static scrCrumble3 Body(MonoBehaviour boss) { return ((dynamic)boss).crMyself; }

	/// <summary>Once the body has no lives: the death plays, the boss sinks and only then its level counts it, once.</summary>
	void DiesSinksAndIsCounted(MonoBehaviour boss)
	{
		Assert.True(Engine.StepUntil(() => Body(boss).lives == 0, 120));
		Engine.Step();
		// One frame after the body runs out of lives, the death animation is playing.
		Assert.True(boss.animation["death"].enabled);
		float diedAt = Time.time, y = boss.transform.position.y;
		Assert.True(Engine.StepUntil(() => log.Exists(l => l.Contains(" 1/50 ")), 300));
		// The count comes 8 to 8.2 s of game time after the death, and by then the boss has sunk
		// by between 3.8 and 4.2 m.
		Assert.InRange(Time.time - diedAt, 8f, 8.2f);
		Assert.InRange(boss.transform.position.y - y, -4.2f, -3.8f);
		Engine.Step(60);
		Assert.DoesNotContain(log, l => l.Contains(" 2/50 "));   // counted once
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AHitBossHaltsFiresItsSkillAndWhenKilledSinksBeforeItsLevelCountsIt()
	{
		scrLevelControl_RavineHalfRiver level = KillLevel();
		scrBossController boss = Boss<scrBossController>(level);
		Engine.StepUntil(() => Time.time > 1.5f, 60);
		// After 1.5 s of game time the boss has moved more than 1 m toward its far point.
		Assert.True(boss.transform.position.z > 1f);
		Body(boss).doCollision(10f, null, null, PowerUpType.pu_None);
		Engine.Step(2);
		Vector3 at = boss.transform.position;
		Assert.True(boss.animation["hits3"].enabled);
		AudioSource voice = boss.GetComponent<AudioSource>();
		// Both skill sounds must play within 90 frames. The position check after this shows the
		// boss stood still at the spot where the hit stopped it.
		Assert.True(Engine.StepUntil(() => voice.oneShots.Count == 2, 90));
		Assert.Equal(at, boss.transform.position);
		Assert.True(boss.animation["roar"].enabled);
		Assert.Equal(boss.specialSkillLocator[0].position, boss.specialSkillEffects[0].particlePool[0].transform.position);
		// After the skill, the boss walks on within 60 frames.
		Assert.True(Engine.StepUntil(() => boss.transform.position != at, 60));
		Body(boss).lives = 0;
		DiesSinksAndIsCounted(boss);
	}

	[Fact]
	public void AnAndroidBossFallsOnlyOnceEveryArmIsDown()
	{
		scrLevelControl_RavineHalfRiver level = KillLevel();
		scrCrumble3 left = null, right = null;
		scrBossController_Android boss = Boss<scrBossController_Android>(level);
		Engine.Build(() =>
		{
			left = Piece("left arm", boss.transform, new Vector3(-1f, 1f, 0f));
			right = Piece("right arm", boss.transform, new Vector3(1f, 1f, 0f));
			boss.armLasers = new[] { left, right };
			boss.armLightning = new GameObject("lightning");
			boss.healthBar = new GameObject("bar").AddComponent<scrGui_BarGraph>();
			boss.healthBar.guiBar = boss.healthBar.gameObject.AddComponent<UIProgressBar>();
			// rangeMax 2 matches the two arms. With one arm down the bar reads 1, and with both
			// down it reads 0.
			boss.healthBar.rangeMax = 2f;
			// The body needs the red power-up, so the plain pu_None hit below leaves all 3 of its
			// lives.
			Body(boss).requiredPowerUp = PowerUpType.pu_Red;
		});
		Engine.StepUntil(() => Time.time > 1.5f, 60);
		Body(boss).doCollision(10f, null, null, PowerUpType.pu_None);
		left.lives = 0;
		Engine.Step();
		Assert.Equal(1f, boss.healthBar.CurrValue);
		Assert.Equal(3, Body(boss).lives);
		Assert.True(boss.armLightning.active);
		right.lives = 0;
		Engine.Step();
		Assert.Equal(0f, boss.healthBar.CurrValue);
		Assert.False(boss.armLightning.active);
		// Nothing here sets the body's lives, so the wait in DiesSinksAndIsCounted passes only if
		// losing both arms takes them to 0.
		DiesSinksAndIsCounted(boss);
	}

	/// <summary>A screen point dx, dy pixels from the centre.</summary>
	static Vector2 At(float dx, float dy) { return new Vector2(480f + dx, 320f + dy); }

	/// <summary>The scene's main camera, 20 units above the origin looking down.</summary>
	static void MainCamera()
	{
		Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
		cam.transform.position = new Vector3(0f, 20f, 0f);
		// Pitched 90° about x, the camera looks straight down at the ground.
		cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
	}

	static void Touch(int finger, TouchPhase phase, Vector2 at)
	{
		Engine.Touch(finger, phase, at);
		// One frame is stepped after each touch so that its phase is handled before the asserts.
		Engine.Step();
	}

	[Fact]
	public void AFingerThatStartsOnAReceiverSteersItUntilItIsLifted()
	{
		scrPathDrawReceiver unit = null;
		Engine.Build(() =>
		{
			MainCamera();
			// The picker layer and the unit's layer are both 9, so a touch over the unit picks it.
			Make<scrPathDrawManager>("Touch Control", m => m.pickerLayer = 9);
			unit = new GameObject("unit").AddComponent<scrPathDrawReceiver>();
			unit.gameObject.AddComponent<BoxCollider>();
			unit.gameObject.layer = 9;
		});
		Touch(17, TouchPhase.Began, At(0f, 0f));
		Assert.Equal(TouchPhase.Began, unit.avePhase);
		Assert.Equal(2, unit.fingerId);
		Touch(17, TouchPhase.Moved, At(30f, 0f));
		// avePos is in screen pixels: the centre moved 30 px right, giving (510, 320, 0).
		Assert.Equal(new Vector3(510f, 320f, 0f), unit.avePos);
		// The averaged velocity is positive but under the 30 px the finger moved.
		Assert.InRange(unit.aveVel.x, 1f, 29f);
		Engine.Step();
		// A frame with no new touch event turns the phase to Stationary.
		Assert.Equal(TouchPhase.Stationary, unit.avePhase);
		// a second finger that starts off the unit does not move it
		Touch(4, TouchPhase.Began, new Vector2(20f, 20f));
		Touch(4, TouchPhase.Moved, new Vector2(40f, 20f));
		Assert.Equal(new Vector3(510f, 320f, 0f), unit.avePos);
		Touch(17, TouchPhase.Ended, At(60f, 0f));
		Assert.Equal(TouchPhase.Ended, unit.avePhase);
		Touch(17, TouchPhase.Began, At(0f, 0f));
		// A touch cancelled right after it began leaves the phase at Ended.
		Touch(17, TouchPhase.Canceled, At(0f, 0f));
		Assert.Equal(TouchPhase.Ended, unit.avePhase);
		Touch(17, TouchPhase.Began, new Vector2(20f, 20f));
		Touch(17, TouchPhase.Moved, new Vector2(40f, 20f));
		// Finger 17, starting this time off the unit, does not move it. avePos stays at the
		// centre, where the cancelled touch began.
		Assert.Equal(At(0f, 0f), (Vector2)unit.avePos);
		Assert.DoesNotContain("oops", log);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheOldPathControllerDrawsTheGroundPathAFingerTraces()
	{
		LineRenderer line = null;
		Engine.Build(() =>
		{
			MainCamera();
			GameObject ground = new GameObject("ground");
			ground.layer = 8;
			ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
			ground.transform.position = new Vector3(0f, -0.5f, 0f);
			// The test keeps only the line renderer, whose point count stands for the path kept.
			line = Make<scrPathDrawController>("mover", c => c.pathRenderer = c.gameObject.AddComponent<LineRenderer>()).pathRenderer;
		});
		Touch(0, TouchPhase.Began, At(0f, 0f));
		Assert.True(line.enabled);
		// A touch that begins on the ground puts down two points.
		Assert.Equal(2, line.positionCount);
		// a point within about a unit of the last one is not kept
		Touch(0, TouchPhase.Moved, At(20f, 0f));
		Assert.Equal(2, line.positionCount);
		Touch(0, TouchPhase.Moved, At(100f, 0f));
		Touch(0, TouchPhase.Ended, At(100f, 100f));
		// The 100 px move and the end point 100 px further each add one point, giving four.
		Assert.Equal(4, line.positionCount);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheOldPathControllerSeesEachPressAtAnyPhysicsRateAndKeepsNoPointOffTheGround()
	{
		scrPathDrawController mover = null;
		Engine.Build(() =>
		{
			MainCamera();
			GameObject ground = new GameObject("ground");   // 10 m across: about 270 px on screen
			ground.layer = 8;
			ground.AddComponent<BoxCollider>().size = new Vector3(10f, 1f, 10f);
			ground.transform.position = new Vector3(0f, -0.5f, 0f);
			mover = Make<scrPathDrawController>("mover", c => c.pathRenderer = c.gameObject.AddComponent<LineRenderer>());
		});
		Engine.Step();
		Time.fixedDeltaTime = 0.1f;   // after the game setup's own: physics now steps slower than the frames
		Touch(0, TouchPhase.Began, At(0f, 0f));
		Assert.Equal(2, mover.pathRenderer.positionCount);
		Touch(0, TouchPhase.Moved, At(80f, 0f));
		// The ground's edge is about 135 px from the centre, half of 270. So 80 px is still over
		// the ground and far enough to add a point.
		Assert.Equal(3, mover.pathRenderer.positionCount);
		Touch(0, TouchPhase.Moved, At(300f, 0f));   // off the ground
		Touch(0, TouchPhase.Ended, At(300f, 100f));
		// Neither the 300 px move nor the end point at (300, 100) lies over the ground, so the
		// count stays at 3.
		Assert.Equal(3, mover.pathRenderer.positionCount);
		// the mouse, after a frame with its button up, starts a new path
		mover.keyboardInput = true;
		Engine.Step();
		Engine.Mouse(TouchPhase.Began, At(0f, 0f));
		Engine.Step();
		// The mouse press starts a new path with two points, as a touch does.
		Assert.Equal(2, mover.pathRenderer.positionCount);
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// The two vectors must be within a millimetre of each other.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) { Assert.InRange((expected - actual).magnitude, 0f, 1e-3f); }

	static Animation Anim(GameObject go, string clip, float length)
	{
		Animation a = go.AddComponent<Animation>();
		a.AddClip(new AnimationClip(clip, length), clip);
		return a;
	}

	[Fact]
	public void ASheepIdlesThenWandersLevelAtItsSpeedThenIdlesAgain()
	{
		scrAiSheep sheep = Make<scrAiSheep>("sheep", s =>
		{
			s.gameObject.AddComponent<Rigidbody>().useGravity = false;
			// Idle time is exactly 1 s and speed exactly 2 m/s, so the test can time each phase.
			s.idleRangeMin = s.idleRangeMax = 1f;
			s.moveSpeedMin = s.moveSpeedMax = 2f;
		});
		Engine.StepUntil(() => Time.time > 0.95f, 60);
		Near(Vector3.zero, sheep.transform.position);
		Engine.StepUntil(() => Time.time > 1.95f, 60);
		Vector3 walked = sheep.transform.position;
		// With gravity off, the walk stays level at y 0.
		Assert.Equal(0f, walked.y);
		// The sheep walks between 0.3 and 2 m in the second second; 2 m is the most it can cover
		// in 1 s at 2 m/s.
		Assert.InRange(walked.magnitude, 0.3f, 2f);
		// It faces the way it walked, within 5°.
		Assert.InRange(Vector3.Angle(sheep.transform.forward, walked), 0f, 5f);
		Engine.StepUntil(() => Time.time > 2.1f, 60);
		Vector3 stopped = sheep.transform.position;
		Engine.StepUntil(() => Time.time > 2.9f, 60);
		// It has stopped by 2.1 s and does not move through 2.9 s.
		Near(stopped, sheep.transform.position);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ABoatsWakeGrowsWithItsSpeedAndFadesWhenItStops()
	{
		Rigidbody boat = null;
		scrBoatWake wake = null;
		Engine.Build(() =>
		{
			boat = new GameObject("boat").AddComponent<Rigidbody>();
			boat.useGravity = false;
			wake = new GameObject("wake").AddComponent<scrBoatWake>();
			wake.boat = boat;
			wake.fullspeed = 100f;
			wake.animspeed = 2f;
			wake.wake = Anim(wake.gameObject, "boatWake", 1f);
		});
		Engine.Step();
		// While the boat is still, the wake starts at zero scale.
		Assert.Equal(0f, wake.transform.localScale.x);
		boat.velocity = new Vector3(5f, 0f, 0f);
		Engine.StepUntil(() => Time.time > 3f, 120);
		float grown = wake.transform.localScale.x;
		// At 5 m/s against a full speed of 100, the scale is between 0.05 and 0.25 after 3 s. x
		// and z match, and the animation runs at animspeed 2 times that scale.
		Assert.InRange(grown, 0.05f, 0.25f);
		Assert.Equal(grown, wake.transform.localScale.z);
		Assert.Equal(2f * grown, wake.wake["boatWake"].speed, 4);
		boat.velocity = Vector3.zero;
		Engine.Step(10);
		// Ten frames after the boat stops, the scale has dropped but not to zero.
		Assert.InRange(wake.transform.localScale.x, 0.01f, grown - 0.01f);
		Assert.Empty(Engine.errors);
	}

	/// <summary>A boat that runs along its river by animation: a hull with lives whose rig (wake, walk) goes when it sinks.</summary>
	static GameObject RiverBoat(Transform parent)
	{
		GameObject boat = new GameObject("boat");
		boat.transform.parent = parent;
		scrCrumble3 hull = Crumble(boat);
		GameObject rig = new GameObject("rig");
		rig.transform.parent = boat.transform;
		// The rig is the hull's only level-of-detail part.
		hull.lodThis = new[] { rig };
		scrBoatWakeFake f = rig.AddComponent<scrBoatWakeFake>();
		f.health = hull;
		f.fullspeed = 100f;
		f.animspeedTarget = 4f;
		f.target = Anim(boat, "walk", 30f);
		// target is the boat's own 30 s walk clip, and boat is the rig's.
		f.boat = Anim(rig, "walk", 30f);
		GameObject wake = new GameObject("wake");
		wake.transform.parent = rig.transform;
		f.wake = Anim(wake, "boatWake", 1f);
		return boat;
	}

	[Fact]
	public void ASunkBoatCountsForTheRiverLevelButOneThatEndsItsRunDoesNot()
	{
		var level = Make<scrLevelControl_RiverSnake>("Level", l =>
		{
			l.crews = l.fires = new GameObject[0];
			l.boats = new[] { RiverBoat(l.transform) };
		});
		Engine.Step();
		level.StartControl();
		tk.StartGame();
		Engine.Step(2);
		scrBoatWakeFake first = null, second = null;
		Assert.True(Engine.StepUntil(() => (first = Object.FindObjectOfType(typeof(scrBoatWakeFake)) as scrBoatWakeFake) != null, 10));
		Engine.StepUntil(() => Time.time > 1.5f, 60);
		first.health.doCollision(10f, null, null, PowerUpType.pu_None);
		// The hit takes the hull's last life. The rig goes inactive at once and " 1/10 " is logged
		// in the same call.
		Assert.False(first.gameObject.active);
		Assert.Contains(log, l => l.Contains(" 1/10 "));
		Assert.True(Engine.StepUntil(() => first == null, 100));
		Assert.True(Engine.StepUntil(() => (second = Object.FindObjectOfType(typeof(scrBoatWakeFake)) as scrBoatWakeFake) != null, 400));
		Assert.True(Engine.StepUntil(() => !second.gameObject.active, 200));
		Assert.True(Engine.StepUntil(() => second == null, 100));
		// The second boat is never hit, so its run ends with it going inactive and destroyed. No "
		// 2/10 " may appear.
		Assert.DoesNotContain(log, l => l.Contains(" 2/10 "));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheObjectiveArrowBouncesOverItsObjectiveOnlyBeforeTheStartOrWhilePaused()
	{
		scrObjectiveArrow arrow = Make<scrObjectiveArrow>("arrow", a =>
		{
			a.arrow = new GameObject("mesh");
			a.arrow.transform.parent = a.transform;
			a.objective = Crumble(new GameObject("tent"));
		});
		// Before the start, the arrow shows, and its height changes between frames.
		tk.PreStartGame();
		Engine.Step(5);
		Assert.True(arrow.arrow.active);
		float height = arrow.arrow.transform.localPosition.y;
		Engine.Step(5);
		Assert.NotEqual(height, arrow.arrow.transform.localPosition.y);
		tk.StartGame();
		Engine.Step();
		Assert.False(arrow.arrow.active);
		tk.Pause();
		Engine.Step();
		Assert.True(arrow.arrow.active);
		arrow.objective.lives = 0;
		Engine.Step();
		// Even while paused, the arrow hides once its objective has no lives.
		Assert.False(arrow.arrow.active);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void FollowersKeepTheirPlaceBesideWhatTheyFollow()
	{
		Transform a = null, b = null;
		Rigidbody ship = null;
		Transform group = null, flag = null, ghost = null;
		Engine.Build(() =>
		{
			a = new GameObject("a").transform;
			b = new GameObject("b").transform;
			b.position = new Vector3(10f, 0f, 0f);
			group = new GameObject("group").transform;
			group.position = new Vector3(0f, 5f, 0f);
			// The group starts 5 m above a and at (-10, 5, 0) from b. Those are the offsets it
			// keeps to each.
			group.gameObject.AddComponent<scrFollowerGroup_TransformOffset>().targets = new[] { a, b };
			ship = new GameObject("ship").AddComponent<Rigidbody>();
			ship.useGravity = false;
			flag = new GameObject("flag").transform;
			flag.position = new Vector3(0f, 2f, 0f);
			// The flag starts 2 m above the resting ship and must stay 2 m above it as the ship
			// moves.
			flag.gameObject.AddComponent<scrFollower_RigidbodyVelocity>().target = ship;
			ghost = new GameObject("ghost").transform;
			// The ghost follows a's position and rotation exactly.
			ghost.gameObject.AddComponent<scrFollower_Transform>().target = a;
		});
		Engine.Step();
		a.position = new Vector3(1f, 0f, 1f);
		a.rotation = Quaternion.Euler(0f, 90f, 0f);
		ship.velocity = new Vector3(3f, 0f, 0f);
		Engine.Step(10);
		Near(a.position + new Vector3(0f, 5f, 0f), group.position);
		Near(ship.position + new Vector3(0f, 2f, 0f), flag.position);
		Near(a.position, ghost.position);
		Assert.InRange(Quaternion.Angle(a.rotation, ghost.rotation), 0f, 0.1f);
		// the group moves on to a target still standing, at that one's own offset; with none left it stays
		a.gameObject.active = false;
		Engine.Step(2);
		Near(b.position + new Vector3(-10f, 5f, 0f), group.position);
		b.gameObject.active = false;
		b.position = Vector3.zero;
		Engine.Step(2);
		// With both targets inactive, the group stays at (0, 5, 0) even though b was moved to the
		// origin.
		Near(new Vector3(0f, 5f, 0f), group.position);
		Assert.Empty(Engine.errors);
	}
}
