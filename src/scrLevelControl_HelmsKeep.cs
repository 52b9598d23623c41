/*
 * Runs a wave-defence level. After the loading step, units are cloned from the runners templates
 * on a shrinking timer and sent in, while the placed guards are held until play begins. Update
 * first waits for the gate health bar to reach zero, then tracks the crown. When the crown is
 * captured, the other units wander off and the carrier slows down; when the carrier drops it, the
 * nearest unit is sent to pick it up. The level ends once the kill count is reached or the crown
 * is returned, and the bonus methods set the flags that GetStarCount reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_HelmsKeep : scrLevelControlBase {
	public GameObject[] runners;
	public bool cannotWin;
	
	/// <summary>
	/// Target kills. It also caps bornCount, so at most this many units are ever cloned.
	/// </summary>
	public int killCount = 30;
	/// <summary>
	/// Upper bound on live units in enemies. Start triples it when a Tegra 3 class GPU is detected.
	/// </summary>
	protected int maxEnemies = 15;
	protected int bornCount;
	protected int unitsKilled;
	/// <summary>
	/// Seconds between timed spawns. A value of -1, set when there are no runners, turns the timer
	/// off in Update.
	/// </summary>
	protected float timeTillSpawn;
	protected float timeTickSpawn;
	/// <summary>
	/// Speed multiplier passed to each timed spawn. It rises by 0.015 per successful spawn.
	/// </summary>
	protected float gameSpeedMod;
	
	protected List<Interaction_Patrol> enemies;

	public GameObject[] goGateDoors;
	protected bool gateAlive;
	public UIProgressBar pbGateHealth;

	public Interaction_Patrol[] guards;

	public scrTriggerCaptureItem crown;
	protected bool getCrown;
	/// <summary>
	/// True while a unit is known to hold the crown. False means either a new carrier must be found
	/// or the enemies have not yet been told the crown was taken.
	/// </summary>
	protected bool hadCrown;
	/// <summary>
	/// Makes the arrows, return zone, messages and voice over for the first capture run only once.
	/// </summary>
	protected bool firstTimeCrown;
	protected Interaction_Patrol getCrownUnit;

	public scrObjectiveArrow arrTents;
	public scrObjectiveArrow arrGate;
	public scrObjectiveArrow arrCrown;
	public scrObjectiveArrow arrReturn;

	public GameObject goReturnZone;

	protected bool initialise;
	protected bool hasFinished;
	
	protected scrVoiceOverManager voManager;
	protected scrOrbitCameraController camManager;

	void Start() {
		if(runners.Length>0)
			timeTillSpawn = 7.0f;
		else
			timeTillSpawn = -1.0f;
		gameSpeedMod = 1.0f;
		gameStarted = false;
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
		camManager = FindObjectOfType(typeof(scrOrbitCameraController)) as scrOrbitCameraController;
		foreach(Interaction_Patrol p in guards) {
			p.SetActive(false);
		}
		gateAlive = true;
		getCrown = false;
		hadCrown = false;
		firstTimeCrown = true;
		enemies = new List<Interaction_Patrol>();
		// The GPU name decides the Tegra path, but the two PlayerPrefs overrides take precedence.
		// nonTegraOverride is applied last, so it wins when both are set.
		string gpu = SystemInfo.graphicsDeviceName;
		bool isTegra = gpu.ToLower().Contains("tegra");
		int tegraLevel = -1;
		if(PlayerPrefs.GetInt("tegraOverride", 0) == 1) {
			isTegra = true;
		}
		if(PlayerPrefs.GetInt("nonTegraOverride", 0) == 1) {
			isTegra = false;
		}
		// "2" is tested before "3", so a name containing both counts as level 2 and gets no boost.
		if(isTegra == true) {
			if(gpu.Contains("2"))
				tegraLevel = 2;
			else if(gpu.Contains("3"))
				tegraLevel = 3;
		}
		
		// Example: maxEnemies goes from 15 to 45, and the first spawn interval goes from 7 to 3.5
		// seconds.
		if(isTegra && tegraLevel >= 3) {
			maxEnemies *= 3;
			timeTillSpawn *= 0.5f;
		}
	}

	void Update() {
		// StartControl only raises this flag, so DoStartControl runs on the next Update.
		if(initialise) {
			initialise = false;
			DoStartControl();
		}
		else if(levelRunning) {
			if(gameStarted) {
				hasFinished = unitsKilled >= killCount;
				if(timeTillSpawn>0 && timeTickSpawn > timeTillSpawn) {
					timeTickSpawn = 0.0f;
					// Example: intervals run 7, 6.8, 6.6 and so on until the value no longer
					// exceeds 0.2, after which the interval stays fixed.
					if(timeTillSpawn > 0.2f)
						timeTillSpawn -= 0.2f;
					// The speed modifier only grows when a unit actually spawns, so a full roster
					// or the kill cap stops the ramp. Each spawn adds 0.015, so after 20 spawns
					// new units move at 1.3 times their prefab speed.
					if(SpawnNewUnit(gameSpeedMod)) {
						gameSpeedMod += 0.015f;
					}
				}
				timeTickSpawn += sTK.f_deltaTime;

				foreach(Interaction_Patrol p in guards) {
					// Guards that have gone inactive are removed. The null test skips guards
					// already destroyed on an earlier frame.
					if(p != null && !p.isActive()) {
						p.CancelNavigation();
						Destroy(p.gameObject);
					}
				}

				if(gateAlive) {
					// The gate opening happens once: gateAlive goes false here, so the messages,
					// voice over and camera change fire a single time.
					if(pbGateHealth.Value == 0) {
						gateAlive = false;
						MessageManager.Instance().Message(
							"objectiveHeader",
							I18n.StringFromTag("SAVE_THE_CROWN_PART1")
							);
						MessageManager.Instance().Message(
							"objectiveHeader",
							I18n.StringFromTag("SAVE_THE_CROWN_PART2")
						);
						pbGateHealth.Hide(true);
						getCrown = true;
						arrGate.Deactivate();
						arrTents.Deactivate();
						voManager.PlayVoiceOver(VoiceOverRace.vor_Viking, VoiceOverType.vot_Taunt, 1f, true);
						camManager.ChangeGameCameraDelayed(1, 2.0f);
					}
				}

				if(getCrown) {
					if(crown.isCaptured) {
						if(firstTimeCrown) {
							arrCrown.Deactivate();
							arrReturn.Activate();
							goReturnZone.active = true;
							MessageManager.Instance().Message(
								"objectiveHeader",
								I18n.StringFromTag("CROWN_TAKEN_PART1")
							);
							MessageManager.Instance().Message(
								"objectiveHeader",
								I18n.StringFromTag("CROWN_TAKEN_PART2")
							);
							firstTimeCrown = false;
							voManager.PlayVoiceOver(VoiceOverRace.vor_Viking, VoiceOverType.vot_Victory, 1f, true);
						}
						// Runs once per capture. Non-carriers switch to free wandering, and the
						// carrier is remembered and slowed to 75% of its current speed.
						if(!hadCrown) {
							foreach(Interaction_Patrol p in enemies) {
								if(!p.hasItem) {
									p.FreeWander();
								} else {
									getCrownUnit = p;
									SteeringAgentComponent sa = p.GetComponent<SteeringAgentComponent>();
									sa.m_maxSpeed *= 0.75f;
								}
							}
						}
						hadCrown = true;
						// Returning the crown finishes the level and hands the carrier's
						// scrCrumble3 to the tower as the last killed objective.
						if(crown.isReturned) {
							goReturnZone.active = false;
							hasFinished = true;
							scrTowerBehaviour tower = GetComponent<scrTowerBehaviour>();
							tower.lastKilledObjective = getCrownUnit.GetComponent<scrCrumble3>();
							arrReturn.Deactivate();
							getCrownUnit.PausePatrol(true);
							voManager.PlayVoiceOver(VoiceOverRace.vor_Viking, VoiceOverType.vot_Taunt, 0f, true);
						}
					} else if(hadCrown) {
						// A search radius of 6 is tried first, widening to 30 only if nothing is
						// found.
						Collider[] overlap = Physics.OverlapSphere(crown.transform.position, 6f, 262144);
						if(overlap.Length == 0)
							overlap = Physics.OverlapSphere(crown.transform.position, 30f, 262144);
						// 900 is 30 squared, so only colliders closer than 30 units can be chosen,
						// even from the wide search.
						float distance = 900;
						float sqrDist;
						Collider closest = null;
						foreach(Collider c in overlap) {
							sqrDist = (c.transform.position - crown.transform.position).sqrMagnitude;
							if(sqrDist < distance) {
								distance = sqrDist;
								closest = c;
							}
						}
						// Clearing hadCrown makes the next capture repeat the wander-and-slow step
						// for the new carrier.
						if(closest != null) {
							hadCrown = false;
							Interaction_Patrol newCrownHolder = closest.GetComponent<Interaction_Patrol>();
							newCrownHolder.MoveToGameObject(crown.gameObject);
							getCrownUnit = newCrownHolder;
						}
					}
				}
			} else {
				if(sTK.b_gameStarted) {
					gameStarted = true;
					CommenceGame();
					MessageManager.Instance().Message(
						"objectiveHeader",
						I18n.StringFromTag("GET_INSIDE_GATES")
					);
				}
			}
		}
	}

	void CommenceGame() {
		// One unit spawns at once and three more at 1, 2 and 3 seconds, all at base speed. The
		// held guards are then released.
		SpawnNewUnit(1.0f);
		SpawnNewUnitDelayed(1.0f, 1.0f);
		SpawnNewUnitDelayed(2.0f, 1.0f);
		SpawnNewUnitDelayed(3.0f, 1.0f);
		foreach(Interaction_Patrol p in guards) {
			p.SetActive(true);
		}
	}
	
	public override void StartControl() {
		initialise = true;
	}

	private void DoStartControl() {
		levelRunning = true;
		unitsKilled = 0;
		arrReturn.Deactivate();
		goReturnZone.active = false;
		// Runner templates are hidden so that only their clones take part.
		foreach(GameObject r in runners) {
			r.SetActiveRecursively(false);
		}
		sGS.RemoveLoadingScreen();
	}
	
	public override void EndControl() {
		levelRunning = false;
	}
	
	/// <summary>
	/// cannotWin keeps the level from ever reporting done.
	/// </summary>
	public override bool isFinished() {
		if(cannotWin)
			return false;
		return hasFinished;
	}

	public override void UnitDied(Interaction_Patrol unit) {
		// Deaths before play starts or after game over are not counted.
		if(sTK.b_gameOver || !gameStarted) return;
		// Losing the carrier sets hadCrown, so Update looks for the nearest unit to pick up the
		// dropped crown.
		if(getCrownUnit == unit) {
			hadCrown = true;
		}
		unitsKilled++;
		// The progress message is skipped for the final kill.
		if(unitsKilled < killCount)
			MessageManager.Instance().Message(
				"objectiveHeader",
				I18n.StringFromTag("KILLED")+" "+unitsKilled+"/"+killCount+" "+
				I18n.StringFromTag("VIKING_MARAUDERS")+"."
			);
		enemies.Remove(unit);
		unit.CancelNavigation();
		// The body stays for 5 seconds before it is destroyed.
		Destroy(unit.gameObject, 5f);
		if(unitsKilled >= killCount) {
			hasFinished = true;
		}
	}
	
	private bool SpawnNewUnit(float speedModifier) {
		// Returns true only when a clone is made. It returns false when the level is finished, the
		// roster is full, bornCount has reached killCount or there are no runners.
		if(!hasFinished && enemies.Count < maxEnemies) {
			if(bornCount < killCount && runners.Length > 0) {
				// Subtracting 0.01 keeps the index below runners.Length even when Random.value
				// returns 1.0.
				int rIndex = Mathf.FloorToInt(UnityEngine.Random.value * (runners.Length-0.01f));
				GameObject newUnit = Instantiate(runners[rIndex]) as GameObject;
				newUnit.transform.parent = runners[rIndex].transform.parent;
				Interaction_Patrol newUnitPatrol = newUnit.GetComponentInChildren<Interaction_Patrol>();
				SteeringAgentComponent sa = newUnitPatrol.GetComponent<SteeringAgentComponent>();
				sa.m_maxSpeed *= speedModifier;
				newUnitPatrol.m_controlBase = this;
				// Units born after the crown is taken wander instead of following their patrol.
				if(crown.isCaptured) {
					newUnitPatrol.FreeWander();
				}
				enemies.Add(newUnitPatrol);
				bornCount++;
				return true;
			}
		}
		return false;
	}
	
	private void SpawnNewUnitDelayed(float delay, float speedModifier) {
		StartCoroutine(_SpawnNewUnitDelayed(delay, speedModifier));
	}
	
	/// <summary>
	/// Rechecks game over and levelRunning after the wait, since the level may have ended in the
	/// meantime.
	/// </summary>
	private IEnumerator _SpawnNewUnitDelayed(float delay, float speedModifier) {
		yield return new WaitForSeconds(delay);
		if(!sTK.b_gameOver && levelRunning) {
			SpawnNewUnit(speedModifier);
		}
	}

	bool tStar, aStar;
	/// <summary>
	/// Returns -99 unless every kill was made. Example: a game time of 200 gives (200 - 120) / 15 =
	/// 5.33, truncated to 5, so the bonus is 5000 and the time star is earned. A time of 180 gives
	/// 4000, which is not above 4000, so no star. Times under 120 give 0.
	/// </summary>
	public override int GetTimeBonus() {
		if(unitsKilled < killCount)
			return -99;
		float time = sTK.GetGameTimeF();
		int bonus = 1000 * (int)((time - 120) / 15);
		tStar = bonus > 4000;
		if(bonus > 0)
			return bonus;
		else 
			return 0;
	}

	/// <summary>
	/// Bands: below 0.15 gives 0, below 0.35 gives 2500, below 0.5 gives 5000, and anything higher
	/// gives 10000 plus the accuracy star.
	/// </summary>
	public override int GetAccuracyBonus() {
		if(unitsKilled < killCount)
			return -99;
		scrTowerBehaviour tower = GetComponent<scrTowerBehaviour>();
		float acc = tower.GetAccuracy();
		
		if(acc < 0.15f)
			return 0;
		if(acc < 0.35f)
			return 2500;
		if(acc < 0.5f)
			return 5000;
		
		aStar = true;
		return 10000;
	}

	/// <summary>
	/// Starts at one star. The flags are set only by GetTimeBonus and GetAccuracyBonus, so those
	/// must run first for extra stars to count.
	/// </summary>
	public override int GetStarCount() {
		int count = 1;
		if(aStar)
			count++;
		if(tStar)
			count++;
		return count;
	}

}
