/*
 * Runs a three-stage level in which the player must stop spawned enemy units from escaping.
 * StartControl only raises a flag, and the next Update turns it into DoStartControl. Play begins
 * once the time keeper reports the game started; CommenceGame then sends the opening wave. Each
 * stage clones units from its own template array on a timer until its target reaches zero lives:
 * the bridge in stage one, either support in stage two, the boss in stage three. A
 * gameStageChangeDelay countdown then swaps the active stage objects and camera. Escapes reported
 * through UnitRemoved add up toward escapeCount, and the bonus methods set the star flags that
 * GetStarCount reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_ForKingAndCountry : scrLevelControlBase 
{
	public GameObject[] stage1;
	public GameObject[] stage2;
	public GameObject[] stage3;
	public GameObject[] spawn1;
	public GameObject[] spawn2;
	public GameObject[] spawn3;
	/// <summary>
	/// When set, isFinished returns false whatever the level state.
	/// </summary>
	public bool cannotWin;
	
	protected int unitsKilled;
	/// <summary>
	/// unitsEscaped is set to 0 only in Start, so escapes from the first two stages add together
	/// toward this limit of 20.
	/// </summary>
	protected int escapeCount = 20;
	protected int unitsEscaped;
	/// <summary>
	/// Values 0, 1 and 2 are the three playing stages; 3 is set once the boss is destroyed, and no
	/// Update branch handles it.
	/// </summary>
	protected int gameStage;
	/// <summary>
	/// Countdown in seconds between a stage event and its outcome. 0 means no countdown is running,
	/// and SpawnNewUnit creates nothing unless it is exactly 0.
	/// </summary>
	protected float gameStageChangeDelay;
	
	public scrCrumble3 bridge;
	public scrCrumble3 catapult_stage1;
	public scrCrumble3 crossbow_stage1;
	public scrCrumble3 support1;
	public scrCrumble3 support2;
	public scrCrumble3 boss;
	public scrCrumble3 catapult_stage3;
	public scrCrumble3 crossbow_stage3;

	public scrObjectiveArrow arrTents;
	public scrObjectiveArrow arrGate;
	public scrObjectiveArrow arrCrown;
	public scrObjectiveArrow arrReturn;
	
	public GameObject goReturnZone;
	
	/// <summary>
	/// Current spawn interval in seconds. Update spawns when timeTickSpawn exceeds it, and stops
	/// timed spawning once it is no longer positive.
	/// </summary>
	protected float timeTillSpawn;
	protected float timeTickSpawn;
	
	/// <summary>
	/// Units spawned by this controller that are still tracked. Its count caps spawning, and it is
	/// the set that PauseAllEnemies and ProcessAllEnemies act on; UnitDied and UnitRemoved take
	/// units out of it.
	/// </summary>
	protected List<Interaction_Patrol>enemies;
	protected Interaction_Patrol getCrownUnit;
	protected bool initialise;
	/// <summary>
	/// Cleared at the top of every in-play Update and set again each frame by whichever end branch
	/// still holds; SpawnNewUnit also returns early while it is set.
	/// </summary>
	protected bool hasFinished;
		
	protected scrVoiceOverManager voManager;
	protected scrOrbitCameraController camManager;
	
	protected scrTowerBehaviour tower;
	
	/// <summary>
	/// tStar is written by GetTimeBonus and aStar by GetAccuracyBonus, and GetStarCount only reads
	/// them, so the star count reflects bonus calls already made.
	/// </summary>
	private bool tStar;
	private bool aStar;
	
	//----------------------------------------------------------------
	// Start
	//----------------------------------------------------------------
	void Start()
	{
		gameStarted=false;
	
		sTK = (scrTimeKeeper)FindObjectOfType(typeof(scrTimeKeeper));
		sGS = (scrGameSetup)FindObjectOfType(typeof(scrGameSetup));
		voManager = (scrVoiceOverManager)FindObjectOfType(typeof(scrVoiceOverManager));
		camManager = (scrOrbitCameraController)FindObjectOfType(typeof(scrOrbitCameraController));
		
		enemies = new List<Interaction_Patrol>();
		
		tower=GetComponent<scrTowerBehaviour>();
		
		// Stage one's timed spawns start at an 8-second interval.
		timeTillSpawn = 8f;
		unitsEscaped = 0;
	}

	//----------------------------------------------------------------
	// Update
	//----------------------------------------------------------------	
	void Update() 
	{
		// StartControl's request is carried out here, on the frame after it was made, rather than
		// inside the call.
		if (initialise) {
			initialise = false;
			DoStartControl();		
		} else if (levelRunning) {
			if (gameStarted) {
				hasFinished=false;
				
				if (gameStage == 0) {
					// Stage 1
					if (bridge.lives == 0) {
						// Held at 6 while the bridge is down. Stage two keeps this value as its
						// starting spawn interval, because the switch to stage two does not set
						// it.
						timeTillSpawn=6;
						// On the first frame after the bridge falls, units near the bridge are hit
						// and every tracked enemy cheers for 5 s. Each tracked enemy is also given
						// a delayed hit, and a 5-second countdown starts.
						if (gameStageChangeDelay == 0.0f) {
							ProcessUnitsOnBridge(bridge.gameObject);
							PauseAllEnemies();
							ProcessAllEnemies();
							gameStageChangeDelay = 5.0f;
							MessageManager.Instance().Message("objectiveHeader",I18n.StringFromTag("ANOTHER_ROUTE"));
						} else if (gameStageChangeDelay > 0.0f) {
							// The delay counts down by the time keeper's frame time. The final
							// branch is reached only once the delay has dropped below zero, so the
							// switch happens on the frame after the countdown passes zero.
							gameStageChangeDelay -= sTK.f_deltaTime;
						} else if (gameStageChangeDelay < 0.1f) {
							MessageManager.Instance().Message("objectiveHeader",I18n.StringFromTag("CUT_OFF_EXIT"));
							voManager.PlayVoiceOver(VoiceOverRace.vor_Knight,VoiceOverType.vot_Taunt,1.0f,true);
							// Resetting to exactly 0 lets SpawnNewUnit run again in the new stage.
							gameStageChangeDelay = 0.0f;
							gameStage = 1;
							camManager.ChangeGameCamera(1);
							// stage1 objects go off and stage2 objects go on. After that, the
							// spawn2 templates are set inactive again, because SpawnNewUnit clones
							// them.
							foreach (GameObject go_stage1 in stage1) {
								go_stage1.SetActiveRecursively(false);
							}
							foreach (GameObject go_stage2 in stage2) {
								go_stage2.SetActiveRecursively(true);
							}
							foreach (GameObject go_spawn2 in spawn2) {
								go_spawn2.SetActiveRecursively(false);
							}
						}
					} else if (catapult_stage1.lives == 0 || unitsEscaped >= escapeCount) {
						// you failed
						if (gameStageChangeDelay == 0.0f) {
							// Failure when the stage-one catapult is destroyed or the escape limit
							// is reached: a 3-second countdown, then hasFinished. The delay stays
							// negative afterwards, so the last branch keeps setting hasFinished
							// every frame.
							gameStageChangeDelay = 3.0f;
							voManager.PlayVoiceOver(VoiceOverRace.vor_Viking,VoiceOverType.vot_Taunt,1.0f,true);
							MessageManager.Instance().Message("objectiveHeader",I18n.StringFromTag("FAILED_QUEST"));
						} else if (gameStageChangeDelay > 0.0f) {
							gameStageChangeDelay -= sTK.f_deltaTime;
						} else if (gameStageChangeDelay < 0.1f) {
							hasFinished = true;
						}
					} else {
						// Elapsed time is added every frame. The interval starts at 8 s, so the
						// first timed spawn comes after just over 8 s and the next after 7.9 s;
						// after about 80 spawns the interval is no longer positive and timed
						// spawning stops.
						if (timeTillSpawn>0 && timeTickSpawn>timeTillSpawn) {
							timeTickSpawn=0;
							timeTillSpawn-=0.1f;
							SpawnNewUnit();
						}
						timeTickSpawn+=sTK.f_deltaTime;
					}
				
				} else if (gameStage == 1) {
					// Stage 2
					if (support1.lives == 0 ||  support2.lives == 0) {
						// Stage two ends when either support reaches zero lives. Every tracked
						// enemy gets a delayed hit, and a 5-second countdown runs before stage
						// three.
						if (gameStageChangeDelay == 0.0f) {
							gameStageChangeDelay = 5.0f;
							MessageManager.Instance().Message("objectiveHeader",I18n.StringFromTag("WELL_DONE"));
							ProcessAllEnemies();
						} else if (gameStageChangeDelay > 0.0f) {
							gameStageChangeDelay -= sTK.f_deltaTime;
						} else if (gameStageChangeDelay < 0.1f) {
							voManager.PlayVoiceOver(VoiceOverRace.vor_Knight,VoiceOverType.vot_Victory,1.0f,true);
							gameStageChangeDelay = 0.0f;
							gameStage = 2;
							// Stage three starts again at an 8-second interval, and its spawn
							// branch replaces the interval instead of shortening it.
							timeTillSpawn = 8f;
							foreach (GameObject go_stage2 in stage2) {
								go_stage2.SetActiveRecursively(false);
							}
							camManager.ChangeGameCamera(2);
							foreach (GameObject go_stage3 in stage3) {
								go_stage3.SetActiveRecursively(true);
							}
							foreach (GameObject go_spawn3 in spawn3) {
								go_spawn3.SetActiveRecursively(false);
							}
						}
					} else if (unitsEscaped >= escapeCount) {
						// you failed
						if (gameStageChangeDelay == 0.0f) {
							// Stage two fails only on escapes, and the count includes those from
							// stage one.
							gameStageChangeDelay = 3.0f;
							voManager.PlayVoiceOver(VoiceOverRace.vor_Viking,VoiceOverType.vot_Taunt,1.0f,true);
							MessageManager.Instance().Message("objectiveHeader",I18n.StringFromTag("FAILED_QUEST"));
						} else if (gameStageChangeDelay > 0.0f) {
							gameStageChangeDelay -= sTK.f_deltaTime;
						} else if (gameStageChangeDelay < 0.1f) {
							hasFinished = true;
						}
					} else {
						if (timeTillSpawn>0 && timeTickSpawn>timeTillSpawn) {
							timeTickSpawn=0;
							timeTillSpawn-=0.1f;
							SpawnNewUnit();
						}
						timeTickSpawn+=sTK.f_deltaTime;
					}
				} else if (gameStage == 2) {
					// Stage 3
					if (boss.lives == 0) {
						if (gameStageChangeDelay == 0.0f) {
							// The boss kill uses a 0.1-second countdown, after which the final
							// branch moves to stage 3 and sets hasFinished.
							gameStageChangeDelay = 0.1f;
							voManager.PlayVoiceOverIndexed(VoiceOverRace.vor_Knight,0,0f,true);
						} else if (gameStageChangeDelay > 0.0f) {
							gameStageChangeDelay -= sTK.f_deltaTime;
						} else if (gameStageChangeDelay < 0.1f) {
							gameStageChangeDelay = 0.0f;
							gameStage = 3;
							hasFinished = true;
						}
					} else {
						if (timeTillSpawn>0 && timeTickSpawn>timeTillSpawn) {
							timeTickSpawn=0;
							SpawnNewUnit();
							// After each spawn, the next interval is drawn between 6 and 8 s;
							// SpawnNewUnit caps this stage at 4 tracked units.
							timeTillSpawn = 6f + (Random.value*2f);
						}
						timeTickSpawn+=sTK.f_deltaTime;
					}
				}
				
			}
			else if (sTK.b_gameStarted) {
				// Runs once; gameStarted then stays true, so later frames take the stage branch.
				gameStarted=true;
				CommenceGame();
				MessageManager.Instance().Message("objectiveHeader",I18n.StringFromTag("STOP_ESCAPING"));
			}
		}
	}
	
	/// <summary>
	/// Finds colliders within 15 units of the given object on physics layer 18 (mask 1 &lt;&lt;
	/// 18). Each one that carries a scrCrumble3 gets doCollision with 10000 and the tower as
	/// source; others are skipped.
	/// </summary>
	void ProcessUnitsOnBridge(GameObject bridge) {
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
	
	void PauseAllEnemies() {
		foreach (Interaction_Patrol unit in enemies) {
			// Each tracked enemy cheers for 5 s while the bridge collapse plays out.
			unit.Cheer(5.0f);
		}
	}
	
	void ProcessAllEnemies() {
		foreach (Interaction_Patrol unit in enemies) {
			scrCrumble3 pUnit = unit.GetComponent<scrCrumble3>();
			if (pUnit != null) {
				// Every tracked enemy that has a scrCrumble3 receives a hit delayed by 2 s.
				pUnit.doDelayedCollision(10000.0f,tower,null,PowerUpType.pu_Red,2.0f);
			}
		}
	}
	
	void CommenceGame() 
	{
		// Opening wave: one unit now and one each at 1, 2 and 3 s. Each one still goes through
		// SpawnNewUnit's stage, countdown and cap checks.
		SpawnNewUnit();
		SpawnNewUnitDelayed(1.0f);
		SpawnNewUnitDelayed(2.0f);
		SpawnNewUnitDelayed(3.0f);
		
				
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
		// Play starts in stage one, with the later stages' objects and every spawn template
		// inactive; the loading screen is removed last.
		levelRunning = true;
		unitsKilled = 0;
		
		gameStage = 0;
		
		foreach (GameObject go_stage2 in stage2) {
			go_stage2.SetActiveRecursively(false);
		}
		foreach (GameObject go_stage3 in stage3) {
			go_stage3.SetActiveRecursively(false);
		}
		foreach (GameObject go_spawn1 in spawn1) {
			go_spawn1.SetActiveRecursively(false);
		}
		foreach (GameObject go_spawn2 in spawn2) {
			go_spawn2.SetActiveRecursively(false);
		}
		foreach (GameObject go_spawn3 in spawn3) {
			go_spawn3.SetActiveRecursively(false);
		}
		
		sGS.RemoveLoadingScreen();
	}
	
	//----------------------------------------------------------------
	// EndControl
	//----------------------------------------------------------------
	public override void EndControl()
	{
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
		// Deaths before play starts or after game over are ignored entirely. Other deaths are
		// counted, untracked, stop navigating and are destroyed after 5 s.
		if (sTK.b_gameOver || !gameStarted) return;
		unitsKilled++;
		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject,5);
	}
	
	//----------------------------------------------------------------
	// UnitRemoved
	//----------------------------------------------------------------
	public void UnitRemoved(Interaction_Patrol unit)
	{
		if (sTK.b_gameOver ) return;
		// Escapes count only in the first two stages and only for units tagged enemyUnit. No
		// message is shown for the escape that reaches the limit (the 20th), because Update's
		// failure branch shows its own.
		if (gameStage < 2 && unit.gameObject.tag == "enemyUnit") {
			unitsEscaped ++;
			if (unitsEscaped < escapeCount) {
				MessageManager.Instance().Message("objectiveHeader",I18n.StringFromTag("VIKINGS_ESCAPED")+" "+unitsEscaped+"/"+escapeCount+" "+I18n.StringFromTag("UNITS")+".");
			}
		}
		// Every removed unit, counted or not, has its m_controlBase cleared, leaves enemies and is
		// destroyed after 2 s.
		unit.m_controlBase = null;
		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject, 2);
	}
	
	//----------------------------------------------------------------
	// SpawnNewUnit
	//----------------------------------------------------------------
	void SpawnNewUnit()
	{
		if (hasFinished) return;
		
		// Each stage clones a random template from its own array, but only while no stage
		// countdown is running. Stages one and two cap tracked enemies at 15, stage three at 4.
		if (gameStage == 0 && gameStageChangeDelay == 0.0f) {
			if (enemies.Count < 15) {
				// Random.value can be exactly 1, so 0.01 is taken off the length to keep the index
				// in range. With 3 templates the product is at most 2.99, which floors to 2; the
				// array must be non-empty.
				int setToSpawn = Mathf.FloorToInt(Random.value * (spawn1.Length - 0.01f));
			
				GameObject cPatrolMan;
				cPatrolMan = Instantiate(spawn1[setToSpawn]) as GameObject ;
				// The clone is placed under the template's parent. Its Interaction_Patrol, found
				// anywhere in its hierarchy, gets this controller as m_controlBase and is tracked.
				cPatrolMan.transform.parent = spawn1[setToSpawn].transform.parent;
				Interaction_Patrol patrolComp = cPatrolMan.GetComponentInChildren<Interaction_Patrol>();
				patrolComp.m_controlBase = this;
				enemies.Add(patrolComp);
			}
		} else if (gameStage == 1 && gameStageChangeDelay == 0.0f) {
			if (enemies.Count < 15) {
				int setToSpawn = Mathf.FloorToInt(Random.value * (spawn2.Length - 0.01f));
			
				GameObject cPatrolMan;
				cPatrolMan = Instantiate(spawn2[setToSpawn]) as GameObject ;
				cPatrolMan.transform.parent = spawn2[setToSpawn].transform.parent;
				Interaction_Patrol patrolComp = cPatrolMan.GetComponentInChildren<Interaction_Patrol>();
				patrolComp.m_controlBase = this;
				enemies.Add(patrolComp);
			}
		} else if (gameStage == 2 && gameStageChangeDelay == 0.0f) {
			if (enemies.Count < 4) {
				int setToSpawn = Mathf.FloorToInt(Random.value * (spawn3.Length - 0.01f));
			
				GameObject cPatrolMan;
				cPatrolMan = Instantiate(spawn3[setToSpawn]) as GameObject ;
				cPatrolMan.transform.parent = spawn3[setToSpawn].transform.parent;
				Interaction_Patrol patrolComp = cPatrolMan.GetComponentInChildren<Interaction_Patrol>();
				patrolComp.m_controlBase = this;
				enemies.Add(patrolComp);
			}
		}
	}
	
	//----------------------------------------------------------------
	// SpawnNewUnitDelayed
	//----------------------------------------------------------------
	void SpawnNewUnitDelayed(float delay) 
	{
		StartCoroutine(_SpawnNewUnitDelayed(delay));
	}
		
	//----------------------------------------------------------------
	// _SpawnNewUnitDelayed
	//----------------------------------------------------------------
	IEnumerator _SpawnNewUnitDelayed (float delay) 
	{ 
		yield return new WaitForSeconds (delay); 
		// Checked after the wait because the game may have ended or the level stopped in the
		// meantime.
		if (!sTK.b_gameOver && levelRunning) {
			SpawnNewUnit();
		}
	}	
	
	//----------------------------------------------------------------
	// GetTimeBonus
	//----------------------------------------------------------------
	public override int GetTimeBonus()
	{	
		// Returns -99 if the stage-one catapult and crossbow are both destroyed, the stage-three
		// pair are both destroyed, or the escape limit was reached.
		if (catapult_stage1.lives == 0 && crossbow_stage1.lives == 0) {
			return -99;
		}
		if (catapult_stage3.lives == 0 && crossbow_stage3.lives == 0) {
			return -99;
		}
		if (unitsEscaped >= escapeCount) {
			return -99;
		}
		float gameTime = sTK.GetGameTimeF();
		// Each full 15 s of game time beyond 120 s is worth 1000, and the cast truncates toward
		// zero. 210 s gives 6000 and the time star; 180 s gives exactly 4000, which is not above
		// 4000; 100 s gives -1000, which is returned as 0.
		int tBonus = 1000*((int)((gameTime - 120f) / 15f));
		tStar = (tBonus > 4000)?true:false;
		return (tBonus>0)?tBonus:0;
	}
	
	//----------------------------------------------------------------
	// GetAccuracyBonus
	//----------------------------------------------------------------
	public override int GetAccuracyBonus()
	{
		if (catapult_stage1.lives == 0 && crossbow_stage1.lives == 0) {
			return -99;
		}
		if (catapult_stage3.lives == 0 && crossbow_stage3.lives == 0) {
			return -99;
		}
		if (unitsEscaped >= escapeCount) {
			return -99;
		}
		scrTowerBehaviour towerBehaviour = GetComponent<scrTowerBehaviour>();
		float accuracy = towerBehaviour.GetAccuracy();
		// Tiers by tower accuracy: below 0.15 gives 0, below 0.35 gives 2500, below 0.5 gives
		// 5000, and 0.5 or more gives 10000 plus the accuracy star. For example, 0.4 gives 5000.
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
		// Always one star, plus one for each flag, so the result ranges from 1 to 3.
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
