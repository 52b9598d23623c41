/*
 * Runs level controllers over units built with the LevelSim helpers, checking what starts a level,
 * what it spawns, which stage it shows and when isFinished turns true. Begin's optional second
 * argument runs an action before play starts, which the tests use to kill a unit or a pyramid
 * early, check a position, or start a second level. Spawn tests that could loop forever step the
 * engine on a worker task with a time limit.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

/// <summary>Level controllers running their rules over the game's own units: kills, spawns, stages, losses.</summary>
public class LevelTests : LevelSim
{
	/// <summary>
	/// The scout's kill, made through Begin before the start, must not count. With killCount 2, the
	/// first runner kill leaves the level running and the second ends it.
	/// </summary>
	[Fact]
	public void AKillLevelIgnoresKillsBeforeTheStartAndEndsOnTheNthKill()
	{
		Interaction_Patrol scout = null;
		GameObject runners = null;
		var level = Make<scrLevelControl_RavineHalfRiver>("Level", l =>
		{
			runners = Root("Runners", l.transform);
			l.runners = new[] { Unit("viking", runners.transform, 0f, 0f).gameObject };
			l.fires = l.lightning = new GameObject[0];
			l.troll = new GameObject("troll");
			l.killCount = 2;
			scout = Unit("scout", l.transform, 5f, 0f);
			scout.m_controlBase = l;
		});
		Begin(level, () => Kill(scout));
		// Two runners within 120 steps both come from the single template.
		Assert.True(Engine.StepUntil(() => Active(runners).Length == 2, 120));
		Kill(Active(runners)[0]);
		Engine.Step(2);
		Assert.False(level.isFinished());
		Kill(Active(runners)[1]);
		Engine.Step(2);
		Assert.True(level.isFinished());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AFallenPyramidStopsItsRunnersAndTheLastOneEndsTheLevel()
	{
		Pyramid a = null, b = null;
		GameObject runners = null;
		var level = Make<scrLevelControl_Egyptian_Pyramids>("Level", l =>
		{
			runners = l.runnersRoot = Root("Runners", l.transform);
			l.rushers = new[] { Unit("rusher", l.transform, 0f, 20f) };
			l.scarabBosses = l.fires = new GameObject[0];
			l.trebuchet_stage1 = Crumble(new GameObject("trebuchet"));
			l.crossbow_stage1 = Crumble(new GameObject("crossbow"));
			l.timeTillSpawnBase = 0.5f;
			a = Crumble(new GameObject("pyramid A")).gameObject.AddComponent<Pyramid>();
			b = Crumble(new GameObject("pyramid B")).gameObject.AddComponent<Pyramid>();
			a.m_RunnerSpawnPoints.Add(Unit("runner A", runners.transform, -10f, 0f).gameObject);
			b.m_RunnerSpawnPoints.Add(Unit("runner B", runners.transform, 10f, 0f).gameObject);
			l.m_Pyramids = new[] { a, b };
		});
		// Pyramid A falls before the start, so every runner that spawns comes from B's point at x
		// = 10. At least three must appear within 600 steps, and killing B ends the level within
		// five.
		Begin(level, () => Kill(a));
		Assert.True(Engine.StepUntil(() => Active(runners).Length >= 3, 600));
		Assert.All(Active(runners), r => Assert.Equal(10f, r.transform.position.x));
		Assert.False(level.isFinished());
		Kill(b);
		Assert.True(Engine.StepUntil(level.isFinished, 5));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void KnightsSwallowedByAMirageLoseTheMirageLevel()
	{
		var level = Make<scrLevelControl_Egyptian_Mirage>("Level", l =>
		{
			l.runners = new GameObject[0];
			l.guards = new Interaction_Patrol[0];
			l.knightPrefab = Unit("knight", null, 0f, 0f).gameObject;
			l.knightPrefab.AddComponent<Interaction_MirageWander>();
			l.knightPrefab.SetActiveRecursively(false);
			// Two knights are sent in, and losing two to a mirage is the loss. Mirage 1 lies at x
			// = 5, near the knights' start, while mirages 2 and 3 share one far object at x = 100.
			l.numKnightsToSpawn = l.maxAlliesKilledInMirage = 2;
			l.m_Mirage1 = Crumble(new GameObject("pool")).gameObject.AddComponent<Mirage>();
			l.m_Mirage1.transform.position = new Vector3(5f, 0f, 0f);
			l.m_Mirage2 = l.m_Mirage3 = Crumble(new GameObject("far pool")).gameObject.AddComponent<Mirage>();
			l.m_Mirage2.transform.position = new Vector3(100f, 0f, 0f);
			l.trebuchet = Crumble(new GameObject("trebuchet"));
			l.crossbow = Crumble(new GameObject("crossbow"));
		});
		Begin(level);
		Assert.True(Engine.StepUntil(level.isFinished, 300));
		// After the loss, no wandering knight remains anywhere.
		Assert.Empty(Object.FindObjectsOfType(typeof(Interaction_MirageWander)));
		Assert.Equal(-99, level.GetTimeBonus());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AUnitInTheTempleOpensTheCatStageWhoseMummiesHuntItsUnits()
	{
		Make<scrPathDrawManagerOld>("Touch Control", p => p.enabled = false);
		scrOrbitCameraController cam = Make<scrOrbitCameraController>("Orbit Camera", o =>
		{
			o.enabled = false;
			o.gameCamera = o.gameObject.AddComponent<Camera>();
			o.target = o.transform;
		});
		cam.SetGameCameras(new[] { new GameObject("cam 0").AddComponent<Camera>(), new GameObject("cam 1").AddComponent<Camera>() }, new[] { cam.transform, cam.transform });
		GameObject mummies = null;
		var level = Make<scrLevelControl_Egyptian_Temple>("Level", l =>
		{
			l.runners = l.fires = new GameObject[0];
			l.rushers = new Interaction_Patrol[0];
			l.stage1 = new[] { Root("Outside", null) };
			l.stage2 = new[] { Root("Inside", null) };
			// The raider's goal at (3, 0, 0) sends UnitEnteredTemple, which swaps stage 1 for
			// stage 2; the catcher's goal sends UnitReachedMummyCat, which ends the level.
			Interaction_Patrol raider = Unit("raider", l.transform, 0f, 0f, new Vector3(3f, 0f, 0f));
			raider.m_goalMessage = "UnitEnteredTemple";
			Interaction_Patrol catcher = Unit("catcher", l.transform, 0f, 10f, new Vector3(0f, 0f, 16f));
			catcher.m_goalMessage = "UnitReachedMummyCat";
			l.spawn1 = new[] { raider.gameObject };
			l.spawn2 = new[] { catcher.gameObject };
			mummies = Root("Mummies", l.transform);
			l.mummySpawns = new[] { Unit("mummy", mummies.transform, 5f, 10f).gameObject };
			// Half-second waits and a spawn chance of 1 make a mummy appear within 60 steps of
			// stage 2. It is run by this level, and its chase pool holds the crumble of the stage
			// 2 unit.
			l.m_FirstMummySpawnWait = l.m_MummySpawnInterval = 0.5f;
			l.m_MummySpawnChance = 1f;
		});
		Begin(level);
		Assert.True(Engine.StepUntil(() => level.stage2[0].active, 300));
		Assert.False(level.stage1[0].active);
		Assert.False(level.isFinished());
		Assert.True(Engine.StepUntil(() => Active(mummies).Length > 0, 60));
		Interaction_Patrol mummy = Active(mummies)[0];
		Assert.Same(level, mummy.m_controlBase);
		Assert.Contains(Active(level.stage2[0])[0].GetComponent<scrCrumble3>(), mummy.m_chaseTargetPool);
		Assert.True(Engine.StepUntil(level.isFinished, 400));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheScarabBossWaitsForTheStartBringsScarabsAndItsFallEndsTheLevel()
	{
		Interaction_Patrol boss = null;
		GameObject scarabs = null;
		var level = Make<scrLevelControl_Egyptian_ScarabBoss>("Level", l =>
		{
			boss = Unit("boss", l.transform, 0f, 0f, new Vector3(0f, 0f, 30f));
			l.m_ScarabBoss = boss.gameObject;
			scarabs = Root("Scarabs", l.transform);
			l.m_SmallScarabPrefab = Unit("scarab", scarabs.transform, 0f, 0f).gameObject;
			l.m_SmallScarabPrefab.SetActiveRecursively(false);
			l.timeTillSpawnBase = 0.5f;
			l.m_Trebuchet = Crumble(new GameObject("trebuchet"));
			l.m_Crossbow = Crumble(new GameObject("crossbow"));
		});
		// Before the start, the boss must still be at the origin; killing it later ends the level
		// within five steps.
		Begin(level, () => Assert.Equal(Vector3.zero, boss.transform.position));
		Assert.True(Engine.StepUntil(() => Active(scarabs).Length > 0, 60));
		Interaction_Patrol scarab = Active(scarabs)[0];
		Assert.Same(level, scarab.m_controlBase);
		// beside the boss, which walks once the game has started
		Assert.InRange(scarab.transform.position.z - level.m_SmallScarabSpawnOffset.z, 0.1f, 29f);
		Assert.False(level.isFinished());
		Kill(boss);
		Assert.True(Engine.StepUntil(level.isFinished, 5));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void LevelsWithNoSpawnTemplatesStartAndSpawnNothing()
	{
		// Both levels get only empty template arrays, and the ravine is started through Begin's
		// callback; 120 steps must then create no unit anywhere.
		var bay = Make<scrLevelControl_CrescentMoonBay>("Bay", l => l.crews = l.boats = l.fires = new GameObject[0]);
		var ravine = Make<scrLevelControl_RavineHalfRiver>("Ravine", l =>
		{
			l.runners = l.fires = l.lightning = new GameObject[0];
			l.troll = new GameObject("troll");
		});
		Begin(bay, ravine.StartControl);
		Engine.Step(120);
		Assert.Empty(Object.FindObjectsOfType(typeof(Interaction_Patrol)));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AMummyLevelWithOneRunnerTemplateSpawnsAgainAndAgain()
	{
		GameObject runners = null;
		var level = Make<scrLevelControl_Egyptian_Mummies>("Level", l =>
		{
			runners = l.runnersRoot = Root("Runners", l.transform);
			Unit("mummy", runners.transform, 0f, 50f);
			l.catapult_stage1 = l.crossbow_stage1 = Crumble(new GameObject("siege"));
			l.timeTillSpawnBase = 0.5f;
		});
		Begin(level);
		// run apart, so that a spawn that never returns fails the test
		Task<bool> spawns = Task.Run(() => Engine.StepUntil(() => Active(runners).Length == 3, 600));
		// The task must both finish within 20 s and return true, meaning three runners are out
		// within 600 steps.
		Assert.True(spawns.Wait(20000) && spawns.Result);
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// Although a wave holds three, killCount 2 means two zombies come out, and the second kill
	/// ends the level.
	/// </summary>
	[Fact]
	public void EndlessWavesAreWonOnTheKillCountthKill()
	{
		GameObject zombies = null;
		var level = Make<scrLevelControl_Endless_FrozenDead>("Level", l =>
		{
			zombies = l.runnersRoot = Root("Zombies", l.transform);
			Unit("zombie", zombies.transform, 0f, 50f);
			l.waves = new[] { new EndlessWaveData { waveSpawnCount = 3, waveSpawnInterval = 0.5f, waveMoveSpeed = 1f } };
			l.killCount = 2;
			l.timeTillSpawnBase = 0.5f;
			l.catapult_stage1 = l.crossbow_stage1 = Crumble(new GameObject("siege"));
			l.sfxZombies = Sfx();
		});
		Begin(level);
		Assert.True(Engine.StepUntil(() => Active(zombies).Length == 2, 90));
		Kill(Active(zombies)[0]);
		Engine.Step(2);
		Assert.False(level.isFinished());
		Kill(Active(zombies)[1]);
		Engine.Step(2);
		Assert.True(level.isFinished());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void EndlessMummiesAreWonByKillsAndTheOpeningShowsOnce()
	{
		GameObject mummies = null;
		var level = Make<scrLevelControl_Endless_Mummies>("Level", l =>
		{
			mummies = l.runnersRoot = Root("Mummies", l.transform);
			Unit("mummy", mummies.transform, 0f, 50f);
			l.waves = new[] { new EgyptianEndlessWaveData { waveSpawnCount = 3, waveSpawnInterval = 0.5f, waveMoveSpeed = 1f } };
			l.killCount = 2;
			l.timeTillSpawnBase = 0.5f;
			l.catapult_stage1 = l.crossbow_stage1 = Crumble(new GameObject("siege"));
			l.sfxZombies = Sfx();
		});
		Begin(level);
		Assert.True(Engine.StepUntil(() => Active(mummies).Length == 2, 90));
		Engine.Step(120);   // the opening message has gone
		// shown marks the log length before the kills, so the check below looks only at lines
		// written afterwards. Killing both mummies ends the level within 30 steps without the
		// opening message appearing again.
		int shown = log.Count;
		foreach (Interaction_Patrol p in Active(mummies)) Kill(p);
		Engine.Step(30);
		Assert.True(level.isFinished());
		Assert.DoesNotContain(I18n.StringFromTag("ONLY_BEGINNING"), log.Skip(shown));
		Assert.Empty(Engine.errors);
	}
}
