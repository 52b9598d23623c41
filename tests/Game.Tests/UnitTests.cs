/*
 * Drives three level controllers through the simulated engine and checks how each treats its enemy
 * units: a boat killed by projectile hits, a rusher that walks to the end of its patrol, and a
 * runner that captures the crown and carries it to the return zone. Each test wires units into the
 * level's arrays inside Engine.Build, calls the local Begin, then steps frames and checks the
 * level's finished state, the log, the unit's activity and Engine.errors.
 */
using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

/// <summary>Units as their level controllers run them: deaths, goals and the crown.</summary>
public class UnitTests : LevelSim
{
	static Transform Point(float x, float z)
	{
		Transform t = new GameObject("point").transform;
		t.position = new Vector3(x, 0f, z);
		return t;
	}

	/// <summary>A unit as a level's scene holds it: lives, a steering agent and its patrol.</summary>
	static Interaction_Patrol Unit(Transform parent, float speed, params Transform[] patrol)
	{
		GameObject go = new GameObject("unit");
		go.tag = "enemyUnit";
		go.transform.parent = parent;
		Crumble(go);
		go.AddComponent<SteeringAgentComponent>().m_maxSpeed = speed;
		Interaction_Patrol p = go.AddComponent<Interaction_Patrol>();
		p.m_patrolPoints = patrol;
		return p;
	}

	/// <summary>
	/// Calls to Begin(level) in this class pick this overload over LevelSim's. It steps one frame,
	/// then hands control to the level and starts the game in the same frame, with no extra frames
	/// and no hook between the two.
	/// </summary>
	void Begin(scrLevelControlBase level)
	{
		Engine.Step();
		level.StartControl();
		tk.StartGame();
	}

	[Fact]
	public void AUnitAProjectileKillsIsCountedOnceByItsLevel()
	{
		scrLevelControl_CrescentMoonBay level = null;
		Engine.Build(() =>
		{
			level = new GameObject("Level").AddComponent<scrLevelControl_CrescentMoonBay>();
			level.boats = new GameObject[] { Unit(level.transform, 1f).gameObject };
			level.crews = level.fires = new GameObject[0];
			// With killCount 2, one kill leaves the level unfinished and logs " 1/2 ".
			level.killCount = 2;
		});
		Begin(level);
		Engine.Step(40);
		Interaction_Patrol boat = Object.FindObjectOfType(typeof(Interaction_Patrol)) as Interaction_Patrol;
		scrCrumble3 lives = boat.GetComponent<scrCrumble3>();
		// what a projectile's hit does; the second hit finds no lives left
		lives.doCollision(10f, null, null, PowerUpType.pu_None);
		lives.doCollision(10f, null, null, PowerUpType.pu_None);
		Engine.Step(30);
		Assert.Contains(log, l => l.Contains(" 1/2 "));
		// A second counted kill would have reached 2/2 and finished the level, so this is what
		// shows the double hit counted once.
		Assert.False(level.isFinished());
		Assert.False(boat.isActive());
		Engine.Step(60);
		// Unity's overloaded == makes a destroyed object equal null, so the boat must be destroyed
		// within these 60 frames.
		Assert.True(boat == null);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AUnitThatReachesItsGoalIsRemovedAndTheLevelEnds()
	{
		scrLevelControl_Samurai_FirstContact level = null;
		Interaction_Patrol unit = null;
		Engine.Build(() =>
		{
			level = new GameObject("Level").AddComponent<scrLevelControl_Samurai_FirstContact>();
			level.gameObject.AddComponent<scrTowerBehaviour>();
			// The unit starts at the origin with speed 4. After 20 frames its x must lie between 1
			// and 3.9, still short of the first waypoint at (4, 0).
			unit = Unit(level.transform, 4f, Point(4f, 0f), Point(4f, 4f));
			level.rushers = new Interaction_Patrol[] { unit };
			level.runners = level.runnersb = level.fires = new GameObject[0];
			level.catapult_stage1 = Crumble(new GameObject("catapult"));
			level.crossbow_stage1 = Crumble(new GameObject("crossbow"));
		});
		Begin(level);
		Engine.Step(20);
		Assert.False(level.isFinished());
		Assert.InRange(unit.transform.position.x, 1f, 3.9f);
		Assert.True(Engine.StepUntil(level.isFinished, 60));
		Assert.False(unit.isActive());
		Assert.Same(unit.GetComponent<scrCrumble3>(), level.GetComponent<scrTowerBehaviour>().lastKilledObjective);
		// It must end within its steering agent's arrive distance of the last waypoint (4, 0, 4).
		Assert.InRange((unit.transform.position - new Vector3(4f, 0f, 4f)).magnitude, 0f, unit.GetComponent<SteeringAgentComponent>().m_arriveDistance);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ACapturedCrownBroughtToTheReturnZoneEndsTheCaptureLevel()
	{
		scrLevelControl_Endless_DefenderOfTheCrown level = null;
		Engine.Build(() =>
		{
			level = new GameObject("Level").AddComponent<scrLevelControl_Endless_DefenderOfTheCrown>();
			level.gameObject.AddComponent<scrTowerBehaviour>();
			level.runners = new GameObject[] { Unit(level.transform, 10f, Point(0f, 10f)).gameObject };
			level.guards = new Interaction_Patrol[0];
			level.pbGateHealth = new GameObject("gate").AddComponent<UIProgressBar>();   // the gate is down
			level.goReturnZone = Point(-6f, 0f).gameObject;
			level.crown = new GameObject("crown").AddComponent<scrTriggerCaptureItem>();
			level.crown.transform.position = new Vector3(0f, 0f, 5f);
			level.crown.returnZone = level.goReturnZone;
			level.arrTents = level.arrGate = level.arrCrown = level.arrReturn = new GameObject("arrow").AddComponent<scrObjectiveArrow>();
			level.arrTents.arrow = new GameObject("mesh");
			scrOrbitCameraController cam = new GameObject("camera").AddComponent<scrOrbitCameraController>();
			cam.enabled = false;
			cam.gameCamera = cam.gameObject.AddComponent<Camera>();
			cam.target = cam.transform;
		});
		Begin(level);
		Assert.True(Engine.StepUntil(() => level.crown.isCaptured, 30));
		Assert.False(level.isFinished());
		Assert.True(Engine.StepUntil(level.isFinished, 60));
		Assert.True(level.crown.isReturned);
		Assert.Empty(Engine.errors);
	}
}
