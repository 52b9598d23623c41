using System.Linq;
using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

/// <summary>Level controllers running their rules over the game's own units: kills, spawns, stages, losses.</summary>
public class LevelTests : LevelSim
{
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
			Interaction_Patrol raider = Unit("raider", l.transform, 0f, 0f, new Vector3(3f, 0f, 0f));
			raider.m_goalMessage = "UnitEnteredTemple";
			Interaction_Patrol catcher = Unit("catcher", l.transform, 0f, 10f, new Vector3(0f, 0f, 16f));
			catcher.m_goalMessage = "UnitReachedMummyCat";
			l.spawn1 = new[] { raider.gameObject };
			l.spawn2 = new[] { catcher.gameObject };
			mummies = Root("Mummies", l.transform);
			l.mummySpawns = new[] { Unit("mummy", mummies.transform, 5f, 10f).gameObject };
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
}
