/*
 * Runs a two-sided king of the hill match. Start turns the Interaction_Patrol children of each
 * side's root into hidden spawn templates and clones each root once as a starting group of
 * rushers. DoStartControl points the paused rushers at random spots on the hill, and CommenceGame
 * releases them when the time keeper starts play. Every two seconds, Update scores the hill for
 * whichever side has more units in it, while new pairs of units are cloned on a fixed interval. At
 * the time limit the match ends and the winning side's voice over plays; EndControl then makes the
 * winning side's units cheer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_Multiplayer_KotH_01 : scrLevelControlBase {
	public GameObject[] runnersLeft;
	public GameObject runnersLeftRoot;
	public Interaction_Patrol[] rushersLeft;

	public GameObject[] runnersRight;
	public GameObject runnersRightRoot;
	public Interaction_Patrol[] rushersRight;

	public GameObject[] heroes;
	public GameObject[] fires;
	public Water water;
	public bool cannotWin;
	
	public int killCount = 15;
	protected int spawnCount;
	public int maxEnemies = 15;
	protected int unitsKilled;
	public float timeTillSpawnBase = 5.0f;
	protected float timeTillSpawn;
	protected float timeTickSpawn;
	/// <summary>
	/// Side holding the hill: 0 is left, 1 is right, and -1 means nobody yet. It decides ties and
	/// whether the flags need swapping.
	/// </summary>
	protected int lastCaptureSide = -1;
	
	protected List<Interaction_Patrol> enemies;
	private int lastSpawnIndex = -1;

	protected bool initialise;
	protected bool hasFinished;
	
	protected scrVoiceOverManager voManager;

	protected int scoreLeft;
	protected int scoreRight;
	/// <summary>
	/// Seconds until the next hill check. It counts down with the time keeper's delta.
	/// </summary>
	protected float scoreTicker;
	/// <summary>
	/// Overwritten in DoStartControl from the left tower's level data.
	/// </summary>
	public float gameTimeLimit;
	public SphereCollider hillCollider;
	
	public VoiceOverRace leftPlayerVoice;
	public GameObject leftPlayerFlag;
	public scrTowerBehaviour leftPlayerTower;
	public VoiceOverRace rightPlayerVoice;
	public GameObject rightPlayerFlag;
	public scrTowerBehaviour rightPlayerTower;

	public SpriteText lblTimer;

	void Awake() {
		foreach(GameObject fire in fires) {
			fire.SetActiveRecursively(false);
		}
		// The first hill check comes two seconds after play starts.
		scoreTicker = 2f;
	}

	void Start() {
		// Each child carrying Interaction_Patrol becomes a template in the runners array and is
		// hidden.
		Interaction_Patrol[] runsleft = runnersLeftRoot.GetComponentsInChildren<Interaction_Patrol>();
		runnersLeft = new GameObject[runsleft.Length];
		int i = 0;
		foreach(Interaction_Patrol p in runsleft) {
			runnersLeft[i++] = p.gameObject;
			p.gameObject.SetActiveRecursively(false);
		}

		Interaction_Patrol[] runsright = runnersRightRoot.GetComponentsInChildren<Interaction_Patrol>();
		runnersRight = new GameObject[runsright.Length];
		i = 0;
		foreach(Interaction_Patrol p in runsright) {
			runnersRight[i++] = p.gameObject;
			p.gameObject.SetActiveRecursively(false);
		}

		foreach(GameObject hero in heroes) {
			hero.SetActiveRecursively(false);
		}

		// The root is cloned and parented beside the original, and the clone's patrol components
		// become the opening rushers.
		GameObject rusherLeftRoot = Instantiate(runnersLeftRoot) as GameObject;
		rusherLeftRoot.transform.parent = runnersLeftRoot.transform.parent;
		rushersLeft = rusherLeftRoot.GetComponentsInChildren<Interaction_Patrol>();

		GameObject rusherRightRoot = Instantiate(runnersRightRoot) as GameObject;
		rusherRightRoot.transform.parent = runnersRightRoot.transform.parent;
		rushersRight = rusherRightRoot.GetComponentsInChildren<Interaction_Patrol>();

		// A value of -1, set when the left side has no templates, turns timed spawning off.
		if(runnersLeft.Length>0)
			timeTillSpawn = timeTillSpawnBase;
		else
			timeTillSpawn = -1.0f;
		gameStarted = false;
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
		enemies = new List<Interaction_Patrol>();
		leftPlayerFlag.SetActiveRecursively(false);
		rightPlayerFlag.SetActiveRecursively(false);
	}
	
	void Update() {
		if(initialise) {
			initialise = false;
			DoStartControl();
			
			// Re-finds the timer label by name, keeping the assigned one if none is found.
			GameObject label = GameObject.Find(lblTimer.gameObject.name);
			if(label != null) {
				lblTimer = label.GetComponent<SpriteText>();
			}
		}
		else if(levelRunning) {
			if(gameStarted && !hasFinished) {
				if(hasFinished == false) {
					lblTimer.Text = (gameTimeLimit - sTK.GetGameTime()/100) + "s " + I18n.StringFromTag("TIME_LEFT");
					if(timeTillSpawn>0 && timeTickSpawn > timeTillSpawn) {
						timeTickSpawn = 0.0f;
						// The interval does not shrink here; it is reset to timeTillSpawnBase each
						// time.
						timeTillSpawn = timeTillSpawnBase;
						SpawnNewUnit();
					}
					timeTickSpawn += sTK.f_deltaTime;

					scoreTicker -= sTK.f_deltaTime;
					if(scoreTicker < 0f) {
						scoreTicker = 2f;
						ProcessUnitsInCollider(hillCollider);
						
						// At the time limit, the hill is scored once more on the same tick and
						// then the match ends. A tied score plays no victory voice over.
						if(sTK.GetGameTimeF() >= gameTimeLimit) {
							leftPlayerTower.lastKilledObjective = hillCollider.GetComponent<scrCrumble3>();
							rightPlayerTower.lastKilledObjective = leftPlayerTower.lastKilledObjective;
							ProcessUnitsInCollider(hillCollider);
							hasFinished = true;
							if(scoreLeft > scoreRight) {
								voManager.PlayVoiceOver(leftPlayerTower.teamRace, VoiceOverType.vot_Victory, 0f, true);
							}
							if(scoreLeft < scoreRight) {
								voManager.PlayVoiceOver(rightPlayerTower.teamRace, VoiceOverType.vot_Victory, 0f, true);
							}
						}
					}
				}
			} else {
				if(!gameStarted && sTK.b_gameStarted) {
					gameStarted = true;
					CommenceGame();
					MessageManager.Instance().Message(
						"objectiveHeader",
						I18n.StringFromTag("HOLD_THE_FLAG")
					);
				}
			}
		}
	}

	void ProcessUnitsInCollider(SphereCollider collider) {
		// The tag decides the side: friendlyUnit counts as left and every other tag counts as
		// right. No overlap means no score.
		Collider[] overlap = Physics.OverlapSphere(collider.center, collider.radius, 262144);
		if(overlap.Length == 0) return;
		int left = 0, right = 0;
		foreach(Collider c in overlap) {
			if(c.gameObject.tag == "friendlyUnit") {
				left++;
			} else {
				right++;
			}
		}
		// The majority side gains a point and 100 tower points. Its flag is shown and punched only
		// when control changes sides.
		if(left > right) {
			scoreLeft++;
			leftPlayerTower.AddPoints(100, 0);
			if(lastCaptureSide != 0) {
				leftPlayerFlag.SetActiveRecursively(true);
				rightPlayerFlag.SetActiveRecursively(false);
				iTween.PunchScale(leftPlayerFlag, Vector3.one * 1.4f, 1f);
			}
			lastCaptureSide = 0;
		} else if(left < right) {
			scoreRight++;
			rightPlayerTower.AddPoints(100, 0);
			if(lastCaptureSide != 1) {
				leftPlayerFlag.SetActiveRecursively(false);
				rightPlayerFlag.SetActiveRecursively(true);
				iTween.PunchScale(rightPlayerFlag, Vector3.one * 1.4f, 1f);
			}
			lastCaptureSide = 1;
		} else if(left == right) {
			if(lastCaptureSide == 0) {
				scoreLeft++;
				leftPlayerTower.AddPoints(100, 0);
			} else if(lastCaptureSide == 1) {
				scoreRight++;
				rightPlayerTower.AddPoints(100, 0);
			}
		}
	}
	
	void CommenceGame() {
		foreach(Interaction_Patrol p in rushersLeft) {
			p.PausePatrol(false);
		}
		foreach(Interaction_Patrol p in rushersRight) {
			p.PausePatrol(false);
		}
	}
	
	public override void StartControl() {
		initialise = true;
	}
	
	private void DoStartControl() {
		levelRunning = true;
		unitsKilled = 0;
		leftPlayerFlag.SetActiveRecursively(false);
		rightPlayerFlag.SetActiveRecursively(false);
		foreach(GameObject r in runnersLeft) {
			r.SetActiveRecursively(false);
		}
		foreach(GameObject r in runnersRight) {
			r.SetActiveRecursively(false);
		}
		// Rushers are held paused but given a target now, and CommenceGame unpauses them. Adding
		// them to enemies counts them toward maxEnemies.
		foreach(Interaction_Patrol p in rushersLeft) {
			p.PausePatrol(true);
			p.m_controlBase = this;
			// onUnitSphere times radius gives a point on the sphere's surface. Forcing y to 0
			// leaves the point no farther than radius from the center horizontally.
			Vector3 target = hillCollider.center+Random.onUnitSphere * (hillCollider.radius);
			target.y = 0f;
			p.MoveToPosition(target);
			enemies.Add(p);
		}
		foreach(Interaction_Patrol p in rushersRight) {
			p.PausePatrol(true);
			p.m_controlBase = this;
			Vector3 target = hillCollider.center+Random.onUnitSphere * (hillCollider.radius);
			target.y = 0f;
			p.MoveToPosition(target);
			enemies.Add(p);
		}
		gameTimeLimit = leftPlayerTower.GetGameLevelData().timeLimit;
		sGS.RemoveLoadingScreen();
	}
	
	public override void EndControl() {
		foreach(Interaction_Patrol p in enemies) {
			// Units on the side with the higher tower score cheer and the rest pause. On equal
			// scores every unit pauses.
			int leftScore = leftPlayerTower.GetScore();
			int rightScore = rightPlayerTower.GetScore();
			if((leftScore > rightScore && p.gameObject.tag == "friendlyUnit") ||
				(leftScore < rightScore && p.gameObject.tag == "enemyUnit")) {
				p.Cheer(-1f);
			} else {
				p.PausePatrol(true);
			}
		}
		levelRunning = false;
	}

	public override bool isFinished() {
		return hasFinished;
	}	
	
	public override void UnitDied(Interaction_Patrol unit) {
		// After the match ends, dead units are left in enemies and are not destroyed here.
		if(sTK.b_gameOver || !gameStarted || hasFinished) return;
		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject, 3f);
	}

	/// <summary>
	/// Detaches the unit from this controller, takes it out of the roster and destroys it after 2
	/// seconds.
	/// </summary>
	public void UnitRemoved(Interaction_Patrol unit) {
		unit.m_controlBase = null;
		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject, 2f);
	}

	/// <summary>
	/// Puts the unit back into the roster that counts toward maxEnemies.
	/// </summary>
	public void UnitChanged(Interaction_Patrol unit) {
		enemies.Add(unit);
	}

	private void SpawnNewUnit() {
		// Each call adds one unit per side, offset 0 to 2 units on x and z from its template, and
		// sends it toward a random hill point. The cap is checked once before both clones, so with
		// the default cap a call at 14 units leaves 16.
		if(enemies.Count < maxEnemies) {
			spawnCount++;

			int rIndex = Mathf.FloorToInt(Random.value * (runnersLeft.Length-0.01f));
			GameObject newUnit = Instantiate(runnersLeft[rIndex]) as GameObject;
			newUnit.transform.parent = runnersLeft[rIndex].transform.parent;
			newUnit.transform.position = runnersLeft[rIndex].transform.position + new Vector3(Random.value*2f, 0f, Random.value*2f);
			Interaction_Patrol newUnitPatrol = newUnit.GetComponentInChildren<Interaction_Patrol>();
			newUnitPatrol.m_controlBase = this;
			Vector3 pos = hillCollider.center+Random.onUnitSphere * (hillCollider.radius);
			pos.y = 0f;
			newUnitPatrol.MoveToPosition(pos);
			enemies.Add(newUnitPatrol);

			rIndex = Mathf.FloorToInt(Random.value * (runnersRight.Length-0.01f));
			newUnit = Instantiate(runnersRight[rIndex]) as GameObject;
			newUnit.transform.parent = runnersRight[rIndex].transform.parent;
			newUnit.transform.position = runnersRight[rIndex].transform.position + new Vector3(Random.value*2f, 0f, Random.value*2f);
			newUnitPatrol = newUnit.GetComponentInChildren<Interaction_Patrol>();
			newUnitPatrol.m_controlBase = this;
			pos = hillCollider.center+Random.onUnitSphere * (hillCollider.radius);
			pos.y = 0f;
			newUnitPatrol.MoveToPosition(pos);
			enemies.Add(newUnitPatrol);
		}
	}

	private void SpawnHero() {

	}

	private void SpawnNewUnitDelayed(float delay) {
		StartCoroutine(_SpawnNewUnitDelayed(delay));
	}
	
	/// <summary>
	/// Rechecks game over and levelRunning after the delay.
	/// </summary>
	private IEnumerator _SpawnNewUnitDelayed(float delay) {
		yield return new WaitForSeconds(delay);
		if(!sTK.b_gameOver && levelRunning) {
			SpawnNewUnit();
		}
	}

	bool tStar, aStar;
	/// <summary>
	/// This mode gives no time, accuracy or star result and reports -1 for each.
	/// </summary>
	public override int GetTimeBonus() {
		return -1;
	}
	
	public override int GetAccuracyBonus() {
		return -1;
	}
	
	public override int GetStarCount() {
		return -1;
	}
}
