/*
 * Runs one level. Start turns the runner children of runnersRoot into hidden templates, copies
 * that root to supply the rushers, and triples the enemy cap when isTegra holds. StartControl only
 * sets a flag, and the next Update calls DoStartControl, which pauses and registers the rushers
 * and removes the loading screen. Once the time keeper reports the game started, the rushers are
 * unpaused and Update clones runners on a randomized timer. The death and removal callbacks keep
 * the enemies list current, and the bonus methods score the catapult and crossbow state, the game
 * time and the tower's accuracy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_Viking_WinterLanding : scrLevelControlBase {
	/// <summary>
	/// Filled in Start from the children of runnersRoot; these deactivated originals are the
	/// templates that SpawnNewUnit clones.
	/// </summary>
	public GameObject[]							runners;
	public GameObject							runnersRoot;
	
	/// <summary>
	/// Taken from the copy of runnersRoot made in Start; they are counted toward killCount without
	/// being spawned, which lowers the spawn limit.
	/// </summary>
	public Interaction_Patrol[]					rushers;
	
	/// <summary>
	/// Enemy-tagged deaths needed to finish. SpawnNewUnit also stops at killCount minus rushers, so
	/// 15 with 5 rushers allows at most 10 spawned runners.
	/// </summary>
	public int 									killCount 			= 15;
	/// <summary>
	/// Limit on entries in enemies, checked before each spawn; Start triples it when isTegra is
	/// true, so 15 becomes 45.
	/// </summary>
	public int									maxEnemies 			= 15;	
	public GameObject[]							fires;
	
	public Water 								water;
	
	public bool 								cannotWin;
	
	protected int 								spawnCount;
	
	public scrCrumble3							catapult_stage1;
	public scrCrumble3							crossbow_stage1;
	
	protected int 								unitsKilled;
	/// <summary>
	/// Current spawn interval in seconds; -1 when there are no templates, which turns spawning off.
	/// </summary>
	protected float								timeTillSpawn;	
	protected float								timeTickSpawn;	
	public float								timeTillSpawnBase	= 5f;
	
	protected List<Interaction_Patrol>			enemies;
	/// <summary>
	/// Set by StartControl and cleared on the next Update, so DoStartControl runs inside the frame
	/// loop.
	/// </summary>
	protected bool								initialise;
	protected bool								hasFinished;
	
	protected scrVoiceOverManager				voManager;	
	
	private void Awake() {
		foreach(GameObject go in fires) {
			go.SetActiveRecursively(false);
		}
	}
	
	// Use this for initialization
	private void Start() {
		// Every patrol under runnersRoot becomes a deactivated template, and the array is sized
		// from this lookup so it matches exactly.
		Interaction_Patrol[] runnersArray 	= runnersRoot.GetComponentsInChildren<Interaction_Patrol>();
		runners 							= new GameObject[runnersArray.Length];
		int index 							= 0;
		foreach(Interaction_Patrol runner in runnersArray) {
			runners[index++] 				= runner.gameObject;
			runner.gameObject.SetActiveRecursively(false);
		}
		
		// A second copy of the runner hierarchy, parented beside the original, is where the
		// rushers come from.
		GameObject patrolGO 				= Instantiate(runnersRoot) as GameObject;
		patrolGO.transform.parent 			= runnersRoot.transform.parent;		
		rushers 							= patrolGO.GetComponentsInChildren<Interaction_Patrol>();
		
		// With no templates the interval is -1, so Update never calls SpawnNewUnit.
		if(runners.Length > 0) {
			timeTillSpawn					= timeTillSpawnBase;
		} else {
			timeTillSpawn					= -1;
		}
		
		gameStarted 						= false;
		
		sTK 								= FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS 								= FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
		voManager							= FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
		enemies 							= new List<Interaction_Patrol>();
		
		// tegra overrides
		string gdName 						= SystemInfo.graphicsDeviceName;
		bool isTegra 						= gdName.ToLower().Contains("tegra");
		int currentGeneration				= -1;
		if(PlayerPrefs.GetInt("tegraOverride", 0) == 1) {
			isTegra 						= true;
		}
		if(PlayerPrefs.GetInt("nonTegraOverride", 0) == 1) {
			isTegra 						= false;
		}		

		if(isTegra) {
			if(gdName.Contains("2")) {
				currentGeneration 			= 2;	
			} else if(gdName.Contains("3")) {
				currentGeneration 			= 3;
			}	
		}
		bool isTegra3						= (isTegra && (!isTegra || currentGeneration >= 3));
		
		if(isTegra) {
			maxEnemies 						*= 3;			
		}
	}
	
	// Update is called once per frame
	private void Update() {
		if(initialise) {
			initialise 						= false;
			DoStartControl();
		} else if(levelRunning) {
			if(gameStarted) {
				// Recomputed each frame from the kill total; the check below also sets it once
				// both siege weapons are down.
				hasFinished 				= (unitsKilled >= killCount);
				if(hasFinished) {
					voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Victory, 1f, true);
				}
				
				// Spawning runs only while the interval is positive; after each spawn the next
				// interval is drawn from base to base plus 4 seconds, e.g. 5 to 9 with the
				// default.
				if(timeTillSpawn > 0) {
					if(timeTickSpawn > timeTillSpawn) {
						timeTickSpawn 		= 0;
						timeTillSpawn		= (timeTillSpawnBase + Random.value * 4);
						SpawnNewUnit();
					}
				}
				timeTickSpawn 				+= sTK.f_deltaTime;
				
				// player loses if the catapult and crossbow are both down
				if(catapult_stage1.lives == 0 && crossbow_stage1.lives == 0) {
					hasFinished 			= true;
				}
				
			}
			else if(sTK.b_gameStarted) {
				gameStarted 				= true;
				CommenceGame();
				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("DESTROY_THE_VILLAGE"));
			}
		}
	}
	
	private void CommenceGame() {
		foreach(Interaction_Patrol rusher in rushers) {
			rusher.PausePatrol(false);
		}
	}
	
	public override void StartControl() {	
		initialise						= true;
	}
	
	/// <summary>
	/// Runs once from Update after StartControl: resets the kill count, keeps the templates hidden,
	/// and pauses each rusher while tying it to this controller.
	/// </summary>
	private void DoStartControl() {
		levelRunning					= true;

		unitsKilled						= 0;
		foreach(GameObject go in runners) {
			go.SetActiveRecursively(false);	
		}
		
		foreach(Interaction_Patrol rusher in rushers) {
			rusher.PausePatrol(true);					
			rusher.m_controlBase 		= this;
			enemies.Add(rusher);
		}
		sGS.RemoveLoadingScreen();			
	}
		
	public override void EndControl() {
		levelRunning 					= false;		
	}
	
	public override bool isFinished() {
		return hasFinished;	
	}

	public override void UnitDied(Interaction_Patrol unit) {
		// Deaths before play starts, after game over or once finished are ignored, so such units
		// are not counted, not removed from enemies and not destroyed here.
		if(sTK.b_gameOver || !gameStarted || hasFinished) {
			return;	
		}
		
		// Only enemy-tagged units add to the count, but every unit is still removed below. The
		// progress message is skipped on the final kill, e.g. 15 of 15.
		if(unit.gameObject.tag == "enemyUnit") {
			unitsKilled++;
			if(unitsKilled < killCount) {
				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("KILLED") + " " + unitsKilled + "/" + killCount + " " + I18n.StringFromTag("UNITS") + ".");				
			}
		}
	
		enemies.Remove(unit);
		unit.CancelNavigation();
		
		Destroy(unit.gameObject, 3);
	}
	
	/// <summary>
	/// Unlike UnitDied, this detaches the unit from the controller, never counts a kill, and
	/// destroys the object after two seconds instead of three.
	/// </summary>
	public void UnitRemoved(Interaction_Patrol unit) {
		unit.m_controlBase		= null;
		enemies.Remove(unit);
		unit.CancelNavigation();
		
		Destroy(unit.gameObject, 2);
	}

	public void UnitChanged(Interaction_Patrol unit) {
		enemies.Add(unit);	
	}
	
	private void SpawnNewUnit() {
		// Both limits must hold: fewer live enemies than maxEnemies and fewer spawns than
		// killCount minus rushers.
		if(enemies.Count < maxEnemies && spawnCount < (killCount - rushers.Length)) {	
			spawnCount++;
			
			// Subtracting 0.01 keeps a Random.value of 1 from giving Length, so 3 templates give
			// at most floor(2.99) = 2.
			int index 							= Mathf.FloorToInt(Random.value * (runners.Length - 0.01f));
			

			GameObject enemy 					= Instantiate(runners[index]) as GameObject;
			enemy.transform.parent 				= runners[index].transform.parent;

			enemy.transform.position 			= runners[index].transform.position;
			Interaction_Patrol patrol 			= enemy.GetComponentInChildren<Interaction_Patrol>();
			patrol.m_controlBase 				= this;
			enemies.Add(patrol);
		}
	}

	private void SpawnNewUnitDelayed(float delay) {
		StartCoroutine(_SpawnNewUnitDelayed(delay));
	}
	
	private IEnumerator _SpawnNewUnitDelayed(float delay) {
		yield return new WaitForSeconds(delay);
		
		// Skips the spawn if the game ended or the level stopped during the wait.
		if(sTK.b_gameOver || !levelRunning) {
		} else {
			SpawnNewUnit();
		}
	}
			
	/// <summary>
	/// Returns -99 when both siege weapons are down. Otherwise it gives 1000 per whole 15 seconds
	/// past 120: 200 s gives (80/15) truncated to 5, so 5000, which also sets tStar. At 120 s or
	/// less it returns 0.
	/// </summary>
	public override int GetTimeBonus() {
		if(catapult_stage1.lives == 0 && crossbow_stage1.lives == 0) {
			return -99;	
		}
		
		float levelTime						= sTK.GetGameTimeF();

		int timeBonus 						= (int)(((levelTime - 120) / 15)) * 1000;
		tStar 								= (timeBonus > 4000);					
		if(timeBonus > 0) {
			return timeBonus;	
		} else {
			return 0;	
		}
	}
	
	private bool tStar, aStar;
	
	/// <summary>
	/// Reads accuracy from the tower on this same GameObject. Below 0.15 gives 0, below 0.35 gives
	/// 2500, below 0.5 gives 5000, and anything higher gives 10000 and sets aStar; 0.4 gives 5000.
	/// </summary>
	public override int GetAccuracyBonus() {
		if(catapult_stage1.lives == 0 && crossbow_stage1.lives == 0) {
			return -99;	
		}
		
		scrTowerBehaviour tower 			= GetComponent<scrTowerBehaviour>();
		float accuracy 						= tower.GetAccuracy();
		if(accuracy < .15f) {
			return 0;	
		} else if(accuracy < .35f) {
			return 2500;	
		} else if(accuracy < .5f) {
			return 5000;	
		} else {
			aStar 							= true;
			return 10000;	
		}
	}
	
	/// <summary>
	/// One star by default plus one each for aStar and tStar. Those flags are only set inside the
	/// two bonus methods, so call them first.
	/// </summary>
	public override int GetStarCount() {
		int starCount 						= 1;
		if(aStar) {
			starCount++;	
		}
		if(tStar) {
			starCount++;	
		}
		return starCount;
	}	
}
