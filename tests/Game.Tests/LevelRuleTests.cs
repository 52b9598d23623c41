/*
 * Drives level controllers through whole simulated matches, using helpers inherited from LevelSim
 * to build units, pieces and roots, start the level, step the engine and kill things. Each test
 * fills the controller's fields inside the Make callback, calls Begin, then steps or polls with
 * Engine.StepUntil. It then checks isFinished, the units Active reports under a root, lives, and
 * log lines. A time bonus of -99 goes with the tests about losing and any other value with the
 * wins, and each test ends by requiring Engine.errors to be empty.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

/// <summary>The rules of the level controllers LevelTests and UnitTests leave out: escapes, bridges, stages, cows, waves.</summary>
public class LevelRuleTests : LevelSim
{
	/// <summary>A unit that bridges and hills find: a collider on the units' layer.</summary>
	static Interaction_Patrol Body(Interaction_Patrol p)
	{
		p.gameObject.layer = 18;
		p.gameObject.AddComponent<SphereCollider>();
		return p;
	}

	/// <summary>
	/// Crumble wraps the new object and returns its component, so .gameObject is the same object,
	/// now carrying the scrCrumble3 that later lines fetch with GetComponent.
	/// </summary>
	static GameObject Piece(string name) { return Crumble(new GameObject(name)).gameObject; }

	/// <summary>Takes the lives of each in turn: only the last one ends the level.</summary>
	static void OnlyTheLastEnds(scrLevelControlBase level, params Component[] pieces)
	{
		// Kills are spaced two steps apart so the controller registers each loss before the next
		// one. With pieces (bridge2, bridge3) the check expects false after i = 0 and true after i
		// = 1; with a single piece it just expects the level to end.
		for (int i = 0; i < pieces.Length; i++)
		{
			Kill(pieces[i]);
			Engine.Step(2);
			Assert.Equal(i == pieces.Length - 1, level.isFinished());
		}
	}

	static scrObjectiveArrow Arrow()
	{
		scrObjectiveArrow a = new GameObject("arrow").AddComponent<scrObjectiveArrow>();
		// The arrow field gets its own object, so the arrow component has a mesh object to work
		// with.
		a.arrow = new GameObject("mesh");
		return a;
	}

	static Animation Anim(GameObject go, string clip)
	{
		Animation a = go.AddComponent<Animation>();
		// The clip is registered under the name it carries, which is the name the tests pass in;
		// 60f is its frame rate.
		a.AddClip(new AnimationClip(clip, 60f), clip);
		return a;
	}

	/// <summary>The orbit camera with n game cameras for the stages.</summary>
	static void Cameras(int n)
	{
		// Both objects are switched off right after construction, so they exist while their own
		// Update code stays off.
		Make<scrPathDrawManagerOld>("Touch Control", p => p.enabled = false);
		scrOrbitCameraController cam = Make<scrOrbitCameraController>("Orbit Camera", o =>
		{
			o.enabled = false;
			o.gameCamera = o.gameObject.AddComponent<Camera>();
			o.target = o.transform;
		});
		// Each of the n game cameras is paired with the orbit camera's own transform, so both
		// arrays handed to SetGameCameras have length n.
		cam.SetGameCameras(Enumerable.Range(0, n).Select(i => new GameObject("cam").AddComponent<Camera>()).ToArray(), Enumerable.Repeat(cam.transform, n).ToArray());
	}

	/// <summary>
	/// An escaped runner vanishes and a new one takes its place. With killCount 2, the first kill
	/// after that still leaves the level running and only the second ends it, which shows the
	/// escape was not counted.
	/// </summary>
	[Fact]
	public void ARunnerThatEscapesIsReplacedWithoutCountingAndTheNthKillEndsTheLevel()
	{
		GameObject root = null;
		var level = Make<scrLevelControl_Runners>("Level", l =>
		{
			root = Root("Runners", l.transform);
			l.runners = new[] { Unit("runner", root.transform, 0f, 0f, new Vector3(3f, 0f, 0f)).gameObject };
			l.killCount = 2;
		});
		Begin(level);
		Interaction_Patrol first = Active(root).Single();
		// The template walks to a goal at (3, 0, 0); turning null means the escaped runner was
		// destroyed, not merely deactivated.
		Assert.True(Engine.StepUntil(() => first == null, 120));
		Assert.True(Engine.StepUntil(() => Active(root).Length == 1, 90));
		Kill(Active(root)[0]);
		Engine.Step(2);
		Assert.False(level.isFinished());
		// Active(root) can hold units whose isActive is false, so the next live runner is picked
		// out by isActive.
		Assert.True(Engine.StepUntil(() => Active(root).Any(r => r.isActive()), 90));
		Kill(Active(root).First(r => r.isActive()));
		Engine.Step(2);
		Assert.True(level.isFinished());
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// A boat that runs its course is destroyed without the 1/10 line appearing in the log. A hit
	/// on the replacement's hull writes that line and switches the hull off, and the level keeps
	/// running.
	/// </summary>
	[Fact]
	public void ABoatThatRunsItsCourseFreesItsSlotUncountedWhileASunkBoatCounts()
	{
		GameObject root = null;
		var level = Make<scrLevelControl_RiverSnake>("Level", l =>
		{
			root = Root("Boats", l.transform);
			GameObject go = Piece("boat");
			go.transform.parent = root.transform;
			scrBoatWakeFake b = go.AddComponent<scrBoatWakeFake>();
			// lodSolid points at the boat itself, so the sinking shows up as
			// hull.gameObject.active turning false.
			b.health = go.GetComponent<scrCrumble3>();
			b.health.lodSolid = go;
			b.target = Anim(Root("target", go.transform), "walk");
			b.boat = Anim(Root("hull", go.transform), "walk");
			b.wake = Anim(Root("wake", go.transform), "boatWake");
			b.fullspeed = b.animspeedTarget = 5f;
			l.boats = new[] { go };
		});
		Begin(level);
		scrBoatWakeFake first = root.GetComponentsInChildren<scrBoatWakeFake>().Single();
		Assert.True(Engine.StepUntil(() => first == null, 300));
		Assert.DoesNotContain(log, l => l.Contains(" 1/10 "));
		Assert.True(Engine.StepUntil(() => root.GetComponentsInChildren<scrBoatWakeFake>().Length == 1, 400));
		// The forty extra steps let the replacement get under way; a single doCollision with force
		// 10 must be enough to sink it.
		Engine.Step(40);
		scrCrumble3 hull = root.GetComponentsInChildren<scrBoatWakeFake>()[0].health;
		hull.doCollision(10f, null, null, PowerUpType.pu_None);
		Assert.False(hull.gameObject.active);
		Assert.Contains(log, l => l.Contains(" 1/10 "));
		Assert.False(level.isFinished());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AFallenBridgeKillsTheUnitsOnItAndThreeFallenBridgesWin()
	{
		GameObject root = null;
		var level = Make<scrLevelControl_HawksTalons>("Level", l =>
		{
			root = Root("Raiders", l.transform);
			l.runners = new[] { Body(Unit("raider", root.transform, 0f, 0f, new Vector3(0f, 0f, 40f))).gameObject };
			l.pathGrid = l.gameObject.AddComponent<ObstacleGridComponent>();
			l.bridge1 = Crumble(new GameObject("bridge 1"));
			l.bridge2 = Crumble(new GameObject("bridge 2"));
			l.bridge3 = Crumble(new GameObject("bridge 3"));
			l.bridge1blocker = new GameObject("blocker 1");
			// Only blocker 1 lies on the raiders' path, at z = 5 between their start and their
			// goal at z = 40. Blockers 2 and 3 share one object far off at x = 100, so only bridge
			// 1 has units on it to kill.
			l.bridge1blocker.transform.position = new Vector3(0f, 0f, 5f);
			l.bridge2blocker = new GameObject("blocker 2");
			l.bridge2blocker.transform.position = new Vector3(100f, 0f, 0f);
			l.bridge3blocker = l.bridge2blocker;
			l.catapult = Crumble(new GameObject("catapult"));
			l.crossbow = Crumble(new GameObject("crossbow"));
		});
		Begin(level);
		Assert.False(level.bridge1blocker.active);
		// Four raiders out plus forty more steps put them on their way before bridge 1 falls;
		// blocker 1 was inactive until then and turns active with the fall.
		Assert.True(Engine.StepUntil(() => Active(root).Length == 4, 60));
		Engine.Step(40);
		Kill(level.bridge1);
		Engine.Step(2);
		Assert.True(level.bridge1blocker.active);
		// Every active raider must have lives 0, so the fall killed all of them, not just some.
		Assert.All(Active(root), r => Assert.Equal(0, r.GetComponent<scrCrumble3>().lives));
		OnlyTheLastEnds(level, level.bridge2, level.bridge3);
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// With killCount 2, 150 steps of play must leave exactly two raiders out, both keeping the
	/// speed of 4 set on the template.
	/// </summary>
	[Fact]
	public void TheKeepSendsOnlyKillCountRaidersAndKillingThemAllWins()
	{
		GameObject root = null;
		var level = Make<scrLevelControl_HelmsKeep>("Level", l =>
		{
			root = Root("Raiders", l.transform);
			l.runners = new[] { Unit("raider", root.transform, 0f, 0f).gameObject };
			l.runners[0].GetComponent<SteeringAgentComponent>().m_maxSpeed = 4f;
			l.killCount = 2;
			l.pbGateHealth = new GameObject("gate").AddComponent<UIProgressBar>();
			l.pbGateHealth.Value = 1f;
			l.crown = new GameObject("crown").AddComponent<scrTriggerCaptureItem>();
			l.goReturnZone = new GameObject("return zone");
			l.arrReturn = Arrow();
		});
		Begin(level);
		Engine.Step(150);
		Assert.Equal(2, Active(root).Length);
		Assert.All(Active(root), p => Assert.Equal(4f, p.GetComponent<SteeringAgentComponent>().m_maxSpeed));   // the opening raiders keep their speed
		OnlyTheLastEnds(level, Active(root));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void EscapesAreCountedAndTheBridgeTheSupportsAndTheBossLeadThroughTheStages()
	{
		// Three game cameras, one per stage. The voice-over manager looked up next must already
		// exist, or the member access throws, and its knight slot is given a sound.
		Cameras(3);
		(Object.FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager).voices[(int)VoiceOverRace.vor_Knight].voice = Sfx();
		var level = Make<scrLevelControl_ForKingAndCountry>("Level", l =>
		{
			// All three spawn lists share one template whose goal at z = 3 is near, so an escape
			// shows in the log as 1/20 within 90 steps.
			l.spawn1 = l.spawn2 = l.spawn3 = new[] { Body(Unit("viking", l.transform, 0f, 0f, new Vector3(0f, 0f, 3f))).gameObject };
			l.stage1 = new[] { Root("Stage 1", null) };
			l.stage2 = new[] { Root("Stage 2", null) };
			l.stage3 = new[] { Root("Stage 3", null) };
			l.bridge = Crumble(new GameObject("bridge"));
			// One crumble fills all four siege fields, and support1 and support2 are also one
			// object, so a single kill covers both supports.
			l.catapult_stage1 = l.crossbow_stage1 = l.catapult_stage3 = l.crossbow_stage3 = Crumble(new GameObject("siege"));
			l.support1 = l.support2 = Crumble(new GameObject("support"));
			l.boss = Crumble(new GameObject("boss"));
		});
		Begin(level);
		Assert.True(Engine.StepUntil(() => log.Any(l => l.Contains(" 1/20 ")), 90));
		Kill(level.bridge);
		// The bridge's fall switches stage 2 on while stages 1 and 3 stay off. The support kill
		// then moves play on to stage 3, and only the boss's death ends the level, with a winning
		// time bonus.
		Assert.True(Engine.StepUntil(() => level.stage2[0].active, 200));
		Assert.False(level.stage1[0].active);
		Assert.False(level.stage3[0].active);
		Kill(level.support1);
		Assert.True(Engine.StepUntil(() => level.stage3[0].active, 200));
		Assert.False(level.isFinished());
		Kill(level.boss);
		Assert.True(Engine.StepUntil(level.isFinished, 10));
		Assert.NotEqual(-99, level.GetTimeBonus());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheBarracksOpenTheZeppelinStageAndTheKnightReachingTheScrollsAfterTheMageTowersWins()
	{
		Cameras(2);
		Interaction_Patrol knight = null;
		var level = Make<scrLevelControl_Samurai_CastleInTheSky>("Level", l =>
		{
			// The samurai template starts far off at z = 50.
			l.spawn1 = l.spawn2 = l.spawn3 = new[] { Unit("samurai", l.transform, 0f, 50f).gameObject };
			knight = Unit("knight", l.transform, 0f, 0f, new Vector3(0f, 0f, 30f));
			knight.tag = "friendlyUnit";
			knight.m_controlBase = l;
			l.gameObject.AddComponent<scrTowerBehaviour>();
			l.rushers2 = new[] { knight };
			l.stage1 = new[] { Root("Dockyard", null) };
			l.stage2 = new[] { Root("Castle", null) };
			// barracks_1_1 and barracks_1_2 are one object, so one kill stands for both.
			l.barracks_1_1 = l.barracks_1_2 = Crumble(new GameObject("barracks"));
			l.barracks_2_1 = Crumble(new GameObject("castle barracks"));
			l.mageTowers = new[] { Crumble(new GameObject("mage tower")) };
			l.zeppelin = Crumble(new GameObject("zeppelin"));
			l.catapult_stage1 = l.crossbow_stage1 = Crumble(new GameObject("siege"));
		});
		Begin(level);
		float z = knight.transform.position.z;
		Engine.Step(30);
		// Until the barracks fall, the knight must not leave its start.
		Assert.Equal(z, knight.transform.position.z);
		Assert.False(level.stage2[0].active);
		// The barracks kill switches stage 2 on within two steps, and stage 1 goes off within 120.
		Kill(level.barracks_1_1);
		Engine.Step(2);
		Assert.True(level.stage2[0].active);
		Assert.True(Engine.StepUntil(() => !level.stage1[0].active, 120));
		Kill(level.mageTowers[0]);
		// For 150 steps after the mage tower falls, the knight is still walking to its goal at z =
		// 30. The level ends once it arrives, and the knight is then no longer active.
		Engine.Step(150);
		Assert.False(level.isFinished());
		Assert.True(Engine.StepUntil(level.isFinished, 400));
		Assert.False(knight.isActive());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void APrePlacedUnitReachingItsGoalLosesTheLevelThroughUnitRemovedWithoutArgument()
	{
		Interaction_Patrol far = null;
		var level = Make<scrLevelControl_THD_TrueGrit>("Level", l =>
		{
			l.runnersRoot = Root("Gunmen", l.transform);
			far = Unit("far", l.runnersRoot.transform, 0f, 40f, new Vector3(0f, 0f, 80f));
			Unit("near", l.runnersRoot.transform, 0f, 0f, new Vector3(0f, 0f, 3f));
			l.killCount = 2;
		});
		Begin(level);
		// Killing the far gunman uses one of killCount 2, so the level only ends when the near one
		// reaches its goal at z = 3, and that end is a loss.
		Kill(far);
		Engine.Step(2);
		Assert.False(level.isFinished());
		Assert.True(Engine.StepUntil(level.isFinished, 90));
		Assert.Equal(-99, level.GetTimeBonus());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AnAbductedCowIsTakenAndLosingEveryCowLosesTheLevel()
	{
		Interaction_Patrol taken = null, grazing = null;
		var level = Make<scrLevelControl_THD_HighNoon>("Level", l =>
		{
			l.runnersRoot = Root("UFOs", l.transform);
			Unit("ufo", l.runnersRoot.transform, 0f, 50f);
			Unit("ufo", l.runnersRoot.transform, 5f, 50f);
			l.cowsRoot = Root("Cows", l.transform);
			// Only taken has m_controlBase and a goal close by. It must be switched off with lives
			// 0 within 90 steps, while grazing stays until killed, and losing it as the last cow
			// loses the level.
			taken = Unit("cow", l.cowsRoot.transform, 0f, 0f, new Vector3(0f, 0f, 3f));
			grazing = Unit("cow", l.cowsRoot.transform, 10f, 0f);
			taken.tag = grazing.tag = "friendlyUnit";
			taken.m_controlBase = l;
			l.sfxLevelSpecific = Sfx();
			l.gameObject.AddComponent<scrTowerBehaviour>();
		});
		Begin(level);
		Assert.True(Engine.StepUntil(() => !taken.gameObject.active, 90));
		Assert.Equal(0, taken.GetComponent<scrCrumble3>().lives);
		Engine.Step(2);
		Assert.False(level.isFinished());
		Kill(grazing);
		Engine.Step(2);
		Assert.True(level.isFinished());
		Assert.Equal(-99, level.GetTimeBonus());
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// With killCount 3 and spawns every half second, 300 steps must leave exactly two UFOs out.
	/// </summary>
	[Fact]
	public void ASingleUfoTemplateKeepsSendingUfos()
	{
		var level = Make<scrLevelControl_THD_HighNoon>("Level", l =>
		{
			l.runnersRoot = Root("UFOs", l.transform);
			Unit("ufo", l.runnersRoot.transform, 0f, 50f);
			l.cowsRoot = Root("Cows", l.transform);
			Unit("cow", l.cowsRoot.transform, 10f, 0f).tag = "friendlyUnit";
			l.sfxLevelSpecific = Sfx();
			l.killCount = 3;
			l.timeTillSpawnBase = 0.5f;
		});
		Begin(level);
		// Stepping on the thread pool with a 30 second wait turns a hang into a failed assertion
		// instead of a stalled run.
		Assert.True(Task.Run(() => Engine.Step(300)).Wait(30000));   // with one template the second spawn must not reroll forever
		Assert.Equal(2, Active(level.runnersRoot).Length);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void UnitsComeInPairsUntilTheBridgeFalls()
	{
		GameObject left = null, right = null;
		var level = Make<scrLevelControl_THD_LastSamurai>("Level", l =>
		{
			left = l.spawn1root = Root("Left", l.transform);
			right = l.spawn2root = Root("Right", l.transform);
			Unit("samurai", left.transform, -10f, 50f);
			Unit("samurai", right.transform, 10f, 50f);
			l.bridge = Crumble(new GameObject("bridge"));
			l.catapult_stage1 = l.crossbow_stage1 = Crumble(new GameObject("siege"));
		});
		Begin(level);
		// One samurai comes out on each side within 250 steps. After the bridge falls and 400 more
		// steps, the level has ended and the left side still holds exactly one.
		Assert.True(Engine.StepUntil(() => Active(left).Length == 1, 250));
		Assert.Single(Active(right));
		Assert.False(level.isFinished());
		Kill(level.bridge);
		Engine.Step(400);
		Assert.True(level.isFinished());
		Assert.Single(Active(left));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AFallenBridgeKillsTheVikingsOnItAndLosingTheKnightsLosesTheLevel()
	{
		GameObject root = null;
		Interaction_Patrol knight = null;
		var level = Make<scrLevelControl_Samurai_OdinsPromise>("Level", l =>
		{
			root = Root("Vikings", l.transform);
			// All three runner lists share one template on the units' layer, and bridge1process, a
			// sphere of radius 15, marks the span. After bridge_1 falls, every viking out has
			// lives 0, and the knight's death alone then ends the level as a loss.
			l.runners = l.runnersb = l.runnersc = new[] { Body(Unit("viking", root.transform, 0f, 0f, new Vector3(0f, 0f, 40f))).gameObject };
			knight = Unit("knight", l.transform, 20f, 0f);
			knight.tag = "friendlyUnit";
			l.rushers = new[] { knight };
			l.bridge_1 = l.bridge_2 = Crumble(new GameObject("bridge"));
			l.bridge1process = new GameObject("span").AddComponent<SphereCollider>();
			l.bridge1process.radius = 15f;
			l.catapult_stage1 = l.crossbow_stage1 = Crumble(new GameObject("siege"));
		});
		Begin(level);
		Assert.True(Engine.StepUntil(() => Active(root).Length == 3, 60));
		Engine.Step(40);
		Kill(level.bridge_1);
		Engine.Step(2);
		Assert.All(Active(root), r => Assert.Equal(0, r.GetComponent<scrCrumble3>().lives));
		OnlyTheLastEnds(level, knight);
		Assert.Equal(-99, level.GetTimeBonus());
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// Either siege weapon alone leaves the level running; losing the second ends it as a loss.
	/// </summary>
	[Fact]
	public void LosingBothSiegeWeaponsLosesTheZombieLevel()
	{
		var level = Make<scrLevelControl_Viking_FrozenDead>("Level", l =>
		{
			l.runnersRoot = Root("Zombies", l.transform);
			Unit("zombie", l.runnersRoot.transform, 0f, 50f);
			l.catapult_stage1 = Crumble(new GameObject("catapult"));
			l.crossbow_stage1 = Crumble(new GameObject("crossbow"));
			l.sfxZombies = Sfx();
		});
		Begin(level);
		OnlyTheLastEnds(level, level.catapult_stage1, level.crossbow_stage1);
		Assert.Equal(-99, level.GetTimeBonus());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheControlTowerOpensTheDrawbridgeForTheRamWhoseFallLosesTheLevel()
	{
		Cameras(2);
		var level = Make<scrLevelControl_Viking_OdinsTreasure>("Level", l =>
		{
			l.drawBridgeControlTower = Crumble(new GameObject("control tower"));
			l.drawBridgeAnim = Anim(new GameObject("drawbridge"), "open");
			l.arrControlTower = Arrow();
			l.batteringRam = Unit("ram", l.transform, 0f, 0f, new Vector3(0f, 0f, 40f));
			l.batteringRamHealth = l.batteringRam.GetComponent<scrCrumble3>();
			l.gateHealth = Crumble(new GameObject("gate"));
			l.spawn2 = new[] { Unit("witch", l.transform, 0f, 60f).gameObject, Unit("witch", l.transform, 5f, 60f).gameObject };
			l.witches = l.spawn2.Select(w => w.GetComponent<Interaction_Patrol>()).ToArray();
			l.stage1 = new[] { Root("Moat", null) };
		});
		Begin(level);
		float z = level.batteringRam.transform.position.z;
		Engine.Step(30);
		// The ram stays at its start until the control tower falls, and each witch has this level
		// as its m_controlBase.
		Assert.Equal(z, level.batteringRam.transform.position.z);
		Assert.All(level.witches, w => Assert.Same(level, w.m_controlBase));
		Kill(level.drawBridgeControlTower);
		Engine.Step(2);
		// Killing the tower plays the drawbridge animation at once. The moat stage goes off within
		// 120 steps, by which time the ram has moved past its start z, and the ram's death then
		// loses the level.
		Assert.True(level.drawBridgeAnim.isPlaying);
		Assert.True(Engine.StepUntil(() => !level.stage1[0].active, 120));
		Assert.True(level.batteringRam.transform.position.z > z);
		OnlyTheLastEnds(level, level.batteringRam);
		Assert.Equal(-99, level.GetTimeBonus());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void EndlessWavesBringWitchesAndComeBackFasterOnceAllAreKilled()
	{
		GameObject zombies = null, witches = null;
		var level = Make<scrLevelControl_Endless_FrozenDead>("Level", l =>
		{
			zombies = l.runnersRoot = Root("Zombies", l.transform);
			Unit("zombie", zombies.transform, 0f, 50f);
			witches = Root("Witches", l.transform);
			l.witches = new[] { Unit("witch", witches.transform, 5f, 50f).gameObject };
			// One wave of two with one special must bring two zombies at waveMoveSpeed 1 and one
			// witch at speed 2. Once all three are killed, the next zombie to come out has speed
			// 2, and the level is still running.
			l.waves = new[] { new EndlessWaveData { waveSpawnCount = 2, waveSpawnSpecial1 = 1, waveSpawnInterval = 0.5f, waveMoveSpeed = 1f } };
			l.timeTillSpawnBase = 0.5f;
			l.catapult_stage1 = l.crossbow_stage1 = Crumble(new GameObject("siege"));
			l.sfxZombies = Sfx();
		});
		Begin(level);
		Assert.True(Engine.StepUntil(() => Active(witches).Length == 1, 90));
		Assert.Equal(2, Active(zombies).Length);
		Assert.All(Active(zombies), z => Assert.Equal(1f, z.GetComponent<SteeringAgentComponent>().m_maxSpeed));
		Assert.Equal(2f, Active(witches)[0].GetComponent<SteeringAgentComponent>().m_maxSpeed);
		foreach (Interaction_Patrol p in Active(zombies).Concat(Active(witches))) Kill(p);
		Engine.Step(2);
		Assert.True(Engine.StepUntil(() => Active(zombies).Any(z => z.isActive()), 90));
		Assert.Equal(2f, Active(zombies).First(z => z.isActive()).GetComponent<SteeringAgentComponent>().m_maxSpeed);
		Assert.False(level.isFinished());
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// The friendly knight's death does not end the level; of the two vikings, only the second kill
	/// does, and the result is a win.
	/// </summary>
	[Fact]
	public void TheGeneralLevelCountsOnlyTheEnemiesItHolds()
	{
		Interaction_Patrol a = null, b = null, friend = null;
		var level = Make<scrLevelControl_SadViking_General>("Level", l =>
		{
			l.levelRoot = Root("Village", l.transform);
			a = Unit("viking", l.levelRoot.transform, 0f, 0f);
			b = Unit("viking", l.levelRoot.transform, 5f, 0f);
			friend = Unit("knight", l.levelRoot.transform, 10f, 0f);
			friend.tag = "friendlyUnit";
			a.m_controlBase = b.m_controlBase = friend.m_controlBase = l;
		});
		Begin(level);
		OnlyTheLastEnds(level, friend, a, b);
		Assert.NotEqual(-99, level.GetTimeBonus());
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// This level is started by calling StartControl after one step, not through Begin. Of four
	/// mummy templates, killCount 2 leaves two standing with one life each. Of three specials two
	/// stay active, and the count with true, which includes inactive children, shows all three
	/// still exist.
	/// </summary>
	[Fact]
	public void AnAsyncMummyLevelStandsKillCountMummiesAndTwoSpecials()
	{
		var level = Make<scrLevelControl_Async_Egyptian_Mummies>("Level", l =>
		{
			l.runnersRoot = Root("Mummies", l.transform);
			for (int i = 0; i < 4; i++) Anim(Unit("mummy", l.runnersRoot.transform, i, 0f).gameObject, "idle1");
			l.specialsRoot = Root("Specials", l.transform);
			for (int i = 0; i < 3; i++) Piece("special").transform.parent = l.specialsRoot.transform;
			l.killCount = 2;
		});
		Engine.Step();
		level.StartControl();
		Engine.Step(2);
		Interaction_Patrol[] standing = Active(level.runnersRoot);
		Assert.Equal(2, standing.Length);
		Assert.All(standing, m => Assert.Equal(1, m.GetComponent<scrCrumble3>().lives));
		Assert.Equal(2, level.specialsRoot.GetComponentsInChildren<scrCrumble3>().Length);
		Assert.Equal(3, level.specialsRoot.GetComponentsInChildren<scrCrumble3>(true).Length);
		Assert.Empty(Engine.errors);
	}
}
