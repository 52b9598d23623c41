/*
 * Runs a level in which runner units try to cross while the player destroys three bridges. Runners
 * are cloned from templates at a shrinking interval and a growing speed. The level ends once every
 * bridge has fallen or the catapult is destroyed. StartControl only raises a flag that the next
 * Update turns into DoStartControl. Play begins when the time keeper reports the game started;
 * CommenceGame then sends an opening wave and activates the guards. When a bridge falls, its
 * blocker is enabled, the path grid is rebuilt and nearby units are hit. Weather particles and
 * timed lightning run only on devices that InitLightning rates level 3 or above.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_HawksTalons : scrLevelControlBase 
{
	/// <summary>
	/// Templates cloned by SpawnNewUnit, set inactive in DoStartControl. If the array is empty,
	/// Start disables timed spawning.
	/// </summary>
	public GameObject[] runners;
	/// <summary>
	/// Switched off in Awake; Start turns them back on only on iPhone-platform players reporting
	/// the iPad2Gen or Unknown generation.
	/// </summary>
	public GameObject[] fires;
	public bool cannotWin;
	protected int unitsKilled;
	public Interaction_Patrol[] guards;
	public scrTriggerCaptureItem crown;
	public scrObjectiveArrow arrTents;
	public scrObjectiveArrow arrGate;
	public scrObjectiveArrow arrCrown;
	public scrObjectiveArrow arrReturn;
	public GameObject goReturnZone;
	public ObstacleGridComponent pathGrid;
		
	public scrCrumble3 bridge1;
	/// <summary>
	/// Each bridge has a blocker that is enabled when it falls and an alive flag that makes that
	/// handling run only once.
	/// </summary>
	public GameObject bridge1blocker;
	protected bool bridge1alive;
	public scrCrumble3 bridge2;
	public GameObject bridge2blocker;
	protected bool bridge2alive;
	public scrCrumble3 bridge3;
	public GameObject bridge3blocker;
	protected bool bridge3alive;
	
	public scrCrumble3 catapult;
	public scrCrumble3 crossbow;
	

	protected float timeTillSpawn;
	protected float timeTickSpawn;
	/// <summary>
	/// Speed multiplier passed to each timed spawn; it grows by 0.01 after each one.
	/// </summary>
	protected float gameSpeedMod;
	
	protected List<Interaction_Patrol>enemies;
	protected bool gateAlive;
	protected bool getCrown;
	protected bool hadCrown;
	protected bool firstTimeCrown;
	protected Interaction_Patrol getCrownUnit;
	protected bool initialise;
	protected bool hasFinished;
		
	protected scrVoiceOverManager voManager;
	
	protected scrTowerBehaviour tower;
	
	public GameObject weatherParticles;
	public GameObject[] lightning;
	/// <summary>
	/// Positive while waiting for a flash, between -5 and -10 while a flash is shown, and reset
	/// once it passes -10.
	/// </summary>
	protected float lightningSpawnTicker;
	
	protected bool isTegra;
	protected bool isTegra3;
	
	/// <summary>
	/// Cap on tracked units for SpawnNewUnit.
	/// </summary>
	protected int maxEnemies=15;
	
	private bool tStar;
	private bool aStar;
	
	
	//----------------------------------------------------------------
	// InitLightning
	//----------------------------------------------------------------
	void InitLightning()
	{
		string dev = SystemInfo.graphicsDeviceName;
		// Classification starts from whether the graphics device name contains "tegra" in any
		// letter case.
		isTegra = dev.ToLower().Contains("tegra");
		
		int tegraLevel = -1;
		
		// These PlayerPrefs flags are checked in this order, so a later one wins when several are
		// set. Only the last three also force a level.
		if (PlayerPrefs.GetInt("tegraOverride",0) == 1) {
			isTegra=true;
		}
		if (PlayerPrefs.GetInt("nonTegraOverride",0) == 1) {
			isTegra=false;
		}	
		if (PlayerPrefs.GetInt("overrideNonTegra",0) == 1) {
			isTegra = false;
			tegraLevel = 0;
		}	
		if (PlayerPrefs.GetInt("overrideTegra2",0) == 1) {
			isTegra = true;
			tegraLevel = 2;
		}	
		if (PlayerPrefs.GetInt("overrideTegra3",0) == 1) {
			isTegra = true;
			tegraLevel = 3;
		}	
		
		// For a device detected or forced this way, a "2" in the name sets level 2, otherwise a
		// "3" sets level 3, overriding any forced level. A name with both digits counts as level
		// 2; one with neither keeps the forced level or -1.
		if (isTegra) {
			if (dev.Contains("2")) {
				tegraLevel = 2;
			} else if (dev.Contains("3")) {
				tegraLevel = 3;
			}
		}
		
		// Only level 3 or above enables the effects.
		if (isTegra && tegraLevel >= 3) {
			isTegra3 = true;
		} else {
			isTegra3 = false;
		}
		
		if (isTegra3) {
			if (weatherParticles != null) {
				weatherParticles.SetActiveRecursively(true);
			}
			lightningSpawnTicker = 0;
		} else {
			// Otherwise the weather particles are activated and then destroyed. UpdateLightning
			// does nothing in this case, because isTegra3 is false.
			lightningSpawnTicker = 0;
				if (weatherParticles != null) {
				weatherParticles.SetActiveRecursively(true);
				Destroy(weatherParticles);
			}
		}	
	}
	
	//----------------------------------------------------------------
	// UpdateLightning
	//----------------------------------------------------------------
	void UpdateLightning()
	{
		if (isTegra3 && lightning.Length > 0) {
			lightningSpawnTicker-=sTK.f_deltaTime;
			// The first frame the ticker is below 0, a random lightning object turns on and the
			// ticker jumps to -5, which this window excludes. About 5 s later the ticker passes
			// -10, everything turns off and the next wait is a random 0 to 60 s. Because the
			// ticker starts at 0, the first flash comes at once.
			if (lightningSpawnTicker < 0 && lightningSpawnTicker > -5) {
				// Scaling by 0.9999 keeps the index below the length when Random.value is 1. With
				// 4 objects the product is at most 3.9996, which floors to 3.
				int setToSpawn = Mathf.FloorToInt(Random.value * (lightning.Length*0.9999f));
				lightning[setToSpawn].SetActiveRecursively(true);
				lightningSpawnTicker = -5f;
			}
			if (lightningSpawnTicker < -10) {
				foreach (GameObject go in lightning) {
					go.SetActiveRecursively(false);
				}
				lightningSpawnTicker = 0f + (Random.value*60f);
			}
		}
	}	
	
	//----------------------------------------------------------------
	// Awake
	//----------------------------------------------------------------
	void Awake()
	{
		foreach (GameObject flame in fires) {
			flame.SetActiveRecursively(false);
		}
			
	}
	
	//----------------------------------------------------------------
	// Start
	//----------------------------------------------------------------
	void Start()
	{
		// Without templates the interval is -1, which fails Update's positive check, so no timed
		// spawns happen.
		if (runners.Length > 0) {
			timeTillSpawn = 10f;
		} else {
			timeTillSpawn = -1f;
		}
	
		gameStarted=false;
	
		sTK = (scrTimeKeeper)FindObjectOfType(typeof(scrTimeKeeper));
		sGS = (scrGameSetup)FindObjectOfType(typeof(scrGameSetup));
		voManager = (scrVoiceOverManager)FindObjectOfType(typeof(scrVoiceOverManager));
		
		foreach (Interaction_Patrol guard in guards) {
			// Guards stay inactive until CommenceGame.
			guard.SetActive(false);
		}
		gateAlive = true;
		getCrown = false;
		hadCrown = false;
		firstTimeCrown = true;
		enemies = new List<Interaction_Patrol>();
		bridge1alive = true;
		bridge2alive = true;
		bridge3alive = true;
		gameSpeedMod = 1.0f;
		
		tower=GetComponent<scrTowerBehaviour>();
		
		if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) {
			// Ipod/iphone
			if (UnityEngine.iPhoneSettings.generation == iPhoneGeneration.iPad2Gen ||
				 UnityEngine.iPhoneSettings.generation == iPhoneGeneration.Unknown
				) {
				foreach (GameObject flame in fires) {
					flame.SetActiveRecursively(true);
				}
			}
		}
		
		InitLightning();
	}

	//----------------------------------------------------------------
	// Update
	//----------------------------------------------------------------	
	void Update() 
	{
		if (initialise) {
			initialise = false;
			DoStartControl();		
		} else if (levelRunning) {
			if (gameStarted) {
				hasFinished=false;
				// Each timed spawn shortens the interval by 0.1 s and uses the current multiplier,
				// then raises it by 0.01. Starting from 10 s and 1.0, the first timed spawn runs
				// at 1.0, the second at 1.01 after 9.9 s, and the tenth at 1.09.
				if (timeTillSpawn>0 && timeTickSpawn>timeTillSpawn) {
					timeTickSpawn=0;
					timeTillSpawn-=0.1f;
					SpawnNewUnit(gameSpeedMod);
					gameSpeedMod += 0.01f;
				}
				timeTickSpawn+=sTK.f_deltaTime;
				
				// Handled once per bridge: the blocker is enabled before the path grid is rebuilt,
				// then units within range of the blocker are hit.
				if (bridge1.lives == 0 && bridge1alive) {
					bridge1alive = false;
					bridge1blocker.SetActiveRecursively(true);
					pathGrid.Rasterize(true);
					ProcessUnitsOnBridge(bridge1blocker);
				}
				
				if (bridge2.lives == 0 && bridge2alive) {
					bridge2alive = false;
					bridge2blocker.SetActiveRecursively(true);
					pathGrid.Rasterize(true);
					ProcessUnitsOnBridge(bridge2blocker);
				}
				
				if (bridge3.lives == 0 && bridge3alive) {
					bridge3alive = false;
					bridge3blocker.SetActiveRecursively(true);
					pathGrid.Rasterize(true);
					ProcessUnitsOnBridge(bridge3blocker);
				}
				
				// The bridge flags never go back to true, so this keeps setting hasFinished after
				// the top-of-frame reset.
				if (!bridge1alive && !bridge2alive && !bridge3alive) {
					hasFinished = true;
				}
				
				if (catapult.lives==0) {
					hasFinished=true;
				}
				
				UpdateLightning();
			}
			else if (sTK.b_gameStarted) {
				gameStarted=true;
				
				CommenceGame();
				
				MessageManager.Instance().Message("objectiveHeader",I18n.StringFromTag("STOP_FROM_CROSSING"));
			}
		}
	}
	
	void ProcessUnitsOnBridge(GameObject bridge) {
		// Hits every collider with a scrCrumble3 within 15 units on physics layer 18, passing
		// 10000 and the tower as source.
		Collider[] hitColliders = Physics.OverlapSphere(bridge.transform.position, 15.0f, 1 << 18);
      int i = 0;
      while (i < hitColliders.Length) {
			scrCrumble3 pUnit = hitColliders[i].GetComponent<scrCrumble3>();
			if (pUnit != null) {
				pUnit.doCollision(10000.0f,tower,null,PowerUpType.pu_Red);
			}
         i++;
      }
	}
	
	void CommenceGame() 
	{
		// Opening wave at the base speed of 1: one unit now and one each at 0.5, 1 and 1.5 s;
		// gameSpeedMod is not used.
		SpawnNewUnit(1f);
		
		SpawnNewUnitDelayed(0.5f,1f);
		SpawnNewUnitDelayed(1f,1f);
		SpawnNewUnitDelayed(1.5f,1f);
		
		foreach (Interaction_Patrol guard in guards) {
			guard.SetActive(true);
		}
				
	}
	
	//----------------------------------------------------------------
	// StartControl
	//----------------------------------------------------------------
	public override void StartControl()
	{
		initialise = true;
	}
	
	//----------------------------------------------------------------
	// DoStartControl
	//----------------------------------------------------------------	
	void DoStartControl()
	{
		// Runner templates and all blockers go inactive, and the path grid is rebuilt before the
		// loading screen is removed.
		levelRunning = true;
		unitsKilled = 0;
		
		foreach (GameObject runner in runners) {
			runner.SetActiveRecursively(false);
		}
		
		bridge1blocker.SetActiveRecursively(false);
		bridge2blocker.SetActiveRecursively(false);
		bridge3blocker.SetActiveRecursively(false);
		
		pathGrid.Rasterize(true);
		
		sGS.RemoveLoadingScreen();
	}
	
	//----------------------------------------------------------------
	// EndControl
	//----------------------------------------------------------------
	public override void EndControl()
	{
		foreach (Interaction_Patrol enemy in enemies) {
			// Every tracked enemy is given Cheer(-1.0f) before the level stops running.
			enemy.Cheer(-1.0f);
		}
		levelRunning = false;
	}

	//----------------------------------------------------------------
	// isFinished
	//----------------------------------------------------------------
	public override bool isFinished()
	{
		if (cannotWin) return false;
		return hasFinished;
	}
	
	//----------------------------------------------------------------
	// UnitDied
	//----------------------------------------------------------------
	public override void UnitDied(Interaction_Patrol unit)
	{
		// Deaths before play starts or after game over are ignored. Other deaths are counted,
		// untracked, stop navigating and are destroyed after 5 s.
		if (sTK.b_gameOver || !gameStarted) return;
		unitsKilled++;
		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject,5);
	}
	
	//----------------------------------------------------------------
	// SpawnNewUnit
	//----------------------------------------------------------------
	void SpawnNewUnit(float speedModifier)
	{
		if (enemies.Count < maxEnemies && runners.Length > 0) {
			// The index is chosen so Random.value of 1 stays in range: with 3 templates the
			// product is at most 2.99, which floors to 2.
			int setToSpawn = Mathf.FloorToInt(Random.value * (runners.Length - 0.01f));
			
			GameObject cPatrolMan;
			cPatrolMan = Instantiate(runners[setToSpawn]) as GameObject ;
			cPatrolMan.transform.parent = runners[setToSpawn].transform.parent;
			Interaction_Patrol patrolComp = cPatrolMan.GetComponentInChildren<Interaction_Patrol>();
			SteeringAgentComponent sAgent = patrolComp.GetComponent<SteeringAgentComponent>();
			// The clone's max speed is multiplied; a template speed of 5 with 1.1 gives 5.5.
			// m_controlBase is set before Init runs.
			sAgent.m_maxSpeed *= speedModifier;
			patrolComp.m_controlBase = this;
			patrolComp.Init();
			enemies.Add(patrolComp);
		}
	}
	
	//----------------------------------------------------------------
	// SpawnNewUnitDelayed
	//----------------------------------------------------------------
	void SpawnNewUnitDelayed(float delay, float speedModifier) 
	{
		StartCoroutine(_SpawnNewUnitDelayed(delay,speedModifier));
	}
		
	//----------------------------------------------------------------
	// _SpawnNewUnitDelayed
	//----------------------------------------------------------------
	IEnumerator _SpawnNewUnitDelayed (float delay, float speedModifier) 
	{ 
		yield return new WaitForSeconds (delay); 
		// Checked after the wait because the game may have ended or the level stopped in the
		// meantime.
		if (!sTK.b_gameOver && levelRunning) {
			SpawnNewUnit(speedModifier);
		}
	}	
	
	//----------------------------------------------------------------
	// GetTimeBonus
	//----------------------------------------------------------------
	public override int GetTimeBonus()
	{	
		// Returns -99 only when both the catapult and the crossbow are destroyed.
		if (catapult.lives == 0 && crossbow.lives == 0) {
			return -99;
		}
		float gameTime = sTK.GetGameTimeF();
		// 1000 for each full 15 s past 120 s. 195 s gives 5000 and the time star; anything below
		// 135 s gives 0.
		int tBonus = 1000*((int)((gameTime - 120f) / 15f));
		tStar = (tBonus > 4000)?true:false;
		return (tBonus>0)?tBonus:0;
	}
	
	//----------------------------------------------------------------
	// GetAccuracyBonus
	//----------------------------------------------------------------
	public override int GetAccuracyBonus()
	{
		if (catapult.lives == 0 && crossbow.lives == 0) {
			return -99;
		}
		scrTowerBehaviour towerBehaviour = GetComponent<scrTowerBehaviour>();
		float accuracy = towerBehaviour.GetAccuracy();
		// Accuracy below 0.15 gives 0, below 0.35 gives 2500, below 0.5 gives 5000, and 0.5 or
		// more gives 10000 and the accuracy star.
		if (accuracy < 0.15f) {
			return 0;
		}
		if (accuracy < 0.35f) {
			return 2500;
		}
		if (accuracy < 0.50f) {
			return 5000;
		}
		aStar=true;
		return 10000;
	}
	
	//-------------------------------------------------
	// GetStarCount
	//-------------------------------------------------
	public override int GetStarCount()
	{
		// Always one star, plus one for each flag set by the bonus methods, so the result ranges
		// from 1 to 3.
		int starCount = 1;
		if (aStar) {
			starCount++;
		}
		if (tStar) {
			starCount++;
		}
		return starCount;
	}
}
