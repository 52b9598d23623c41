/*
 * Runs the pyramid level. Start keeps the runner patrols under runnersRoot as hidden spawn
 * templates, hides the boss templates and clones a rusher set. StartControl only raises a flag,
 * and the next Update runs DoStartControl to pause and register the rushers. After the time keeper
 * reports a start, the rushers move and Update clones random runners until every pyramid is
 * destroyed or both trebuchet_stage1 and crossbow_stage1 have zero lives. GetStarCount reads flags
 * that only the two bonus methods set, so it must be called after them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_Egyptian_Pyramids : scrLevelControlBase
{
	public List<GameObject> runners;
	public GameObject runnersRoot;
	public GameObject[] scarabBosses;
	public Interaction_Patrol[] rushers;
	public GameObject[] fires;
	public Water water;

	public bool cannotWin = false;

	protected int spawnCount = 0;

	bool tStar;
	bool aStar;

	public scrCrumble3 trebuchet_stage1;
	public scrCrumble3 crossbow_stage1;

	protected int unitsKilled;

	public int killCount = 15;
	public int maxEnemies = 15;
	public float timeTillSpawnBase = 5.0f;
	int lastSpawnIndex = -1;

	protected float timeTillSpawn;
	protected float timeTickSpawn;

	protected List<Interaction_Patrol> enemies;
	protected bool initialise;
	protected bool hasFinished;

	protected scrVoiceOverManager voManager;

	public Pyramid[] m_Pyramids;

	// Use this for initialization
	void Awake()
	{
		foreach (GameObject fire in fires)
		{
			fire.SetActiveRecursively(false);
		}
	}

	void Start()
	{
		// grab all runners
		Interaction_Patrol[] spawnPoints = runnersRoot.GetComponentsInChildren<Interaction_Patrol>();
		// Each runner stays in the scene as an inactive template; SpawnNewUnit clones them, so
		// only the clones ever move.
		runners = new List<GameObject>();
		foreach(Interaction_Patrol spawn in spawnPoints)
		{
			runners.Add(spawn.gameObject);
			spawn.gameObject.SetActiveRecursively(false);
		}
		
		// hide scarab bosses
		foreach(GameObject scarab in scarabBosses)
		{
			scarab.SetActiveRecursively(false);
		}

		// With no rushers set in the inspector, the whole runners branch is cloned, giving one
		// rusher per runner template.
		if (rushers == null || rushers.Length == 0)
		{
			// clone whole runners branch
			GameObject newRusherGO = Instantiate(runnersRoot) as GameObject;
			newRusherGO.transform.parent = runnersRoot.transform.parent;
	
			rushers = newRusherGO.GetComponentsInChildren<Interaction_Patrol>();
		}
		else
		{
			// create new root object for the rushers (for the named scene hierarchy)
			GameObject newRushersRootGO = new GameObject("rushersRoot");
			newRushersRootGO.transform.parent = runnersRoot.transform.parent;
			
			// clone alternative set of rushers
			for (int i = 0; i < rushers.Length; ++i)
			{
				// The array entries are replaced by the clones, so the later pause, unpause and
				// registration calls act on the copies and leave the assigned originals untouched.
				var newGO = (GameObject)Instantiate(rushers[i].gameObject);
				rushers[i] = newGO.GetComponent<Interaction_Patrol>();
				
				rushers[i].transform.parent = newRushersRootGO.transform;
			}
			
			// Setting a parent keeps world positions, so moving the root afterwards shifts every
			// cloned rusher by the same offset.
			newRushersRootGO.transform.position = runnersRoot.transform.position;
		}

		if (runners.Count > 0)
		{
			timeTillSpawn = timeTillSpawnBase;
		}
		else
		{
			timeTillSpawn = -1.0f;
		}

		gameStarted = false;

		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;

		enemies = new List<Interaction_Patrol>();
	}

	// Update is called once per frame
	void Update()
	{
		if (initialise)
		{
			initialise = false;
			DoStartControl();
		}
		else if (levelRunning)
		{
			if (gameStarted && !hasFinished)
			{
				// Every pyramid must report Destroyed; with an empty m_Pyramids array the flag
				// stays true and the level finishes on the first check after the start.
				bool pyramidsAreDestroyed = true;
				for (int i = 0; i < m_Pyramids.Length; ++i)
				{
					if (m_Pyramids[i].Destroyed == false)
					{
						pyramidsAreDestroyed = false;
						break;
					}
				}
				
				if (pyramidsAreDestroyed)
				{
					Debug.LogWarning("Pyramids are all dead!");
					hasFinished = true;
				}

				if (hasFinished)
				{
					voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Victory, 1.0f, true);
				}
				else
				{
					// timeTickSpawn grows by the time keeper's delta. Once it passes the interval
					// it resets, and a new interval of base plus up to 4 s is drawn, e.g. 5 + 0.5
					// × 4 = 7 s.
					if (timeTillSpawn > 0.0f && timeTickSpawn > timeTillSpawn)
					{
						timeTickSpawn = 0.0f;
						timeTillSpawn = timeTillSpawnBase + Random.value * 4.0f;
						SpawnNewUnit();
					}
					timeTickSpawn += sTK.f_deltaTime;

					if (trebuchet_stage1.lives == 0 && crossbow_stage1.lives == 0)
					{
						hasFinished = true;
					}
				}
			}
			else if (!gameStarted && sTK.b_gameStarted)
			{
				gameStarted = true;

				CommenceGame();
				
				MessageManager.Instance().Message("objectiveHeader", I18n.GetI18nStringFromTag("EGYPT_02_DESTROY_PYRAMIDS"));
			}
		}
	}

	void CommenceGame()
	{
		for (int i = 0; i < rushers.Length; ++i)
		{
			rushers[i].PausePatrol(false);
		}
	}

	// override functions
	public override void StartControl()
	{
		initialise = true;
	}
	
	void DoStartControl()
	{
		levelRunning = true;
		
		unitsKilled = 0;
		
		// hide the Egyptians that have been meshed into the level
		foreach (GameObject runner in runners)
		{
			runner.SetActiveRecursively(false);
		}

		// Rushers are held still until CommenceGame. They are listed as enemies so they count
		// toward maxEnemies and report their deaths here.
		for (int i = 0; i < rushers.Length; ++i)
		{
			rushers[i].PausePatrol(true);
			rushers[i].m_controlBase = this;
			enemies.Add(rushers[i]);
		}

		sGS.RemoveLoadingScreen();
	}
	
	public override void EndControl()
	{
		levelRunning = false;
	}
	
	public override bool isFinished()
	{
		return hasFinished;
	}

	public override void UnitDied(Interaction_Patrol unit)
	{
		// Before the start, after the finish or at game over the call is ignored: the unit stays
		// listed and is not destroyed here.
		if (!gameStarted || hasFinished || sTK.b_gameOver)
			return;

		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject, 3.0f);
	}

	public void UnitRemoved(Interaction_Patrol unit)
	{
		unit.m_controlBase = null;
		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject, 2.0f);
	}
	
	public void UnitChanged (Interaction_Patrol unit)
	{
		enemies.Add(unit);
	}

	void SpawnNewUnit() {

		// There are two caps: live enemies must stay below maxEnemies, and total spawns below
		// killCount minus the rushers, e.g. 15 − 5 rushers = 10 runner spawns.
		if (enemies.Count < maxEnemies && spawnCount < killCount - rushers.Length) {

			spawnCount++;

			// Random.value can be 1.0, so scaling by Count − 0.01 keeps the index below Count
			// (Count 4: 1.0 × 3.99 floors to 3). The loop redraws to avoid repeating the last
			// template unless only one exists.
			int spawnIndex = Mathf.FloorToInt((Random.value * (runners.Count - 0.01f)));
			while (spawnIndex == lastSpawnIndex && runners.Count > 1)
			{
				spawnIndex = Mathf.FloorToInt((Random.value * (runners.Count - 0.01f)));
			}
			lastSpawnIndex = spawnIndex;
			GameObject newInstance = Instantiate(runners[spawnIndex]) as GameObject;
			newInstance.transform.parent = runners[spawnIndex].transform.parent;
			newInstance.transform.position = runners[spawnIndex].transform.position;
			Interaction_Patrol ip = newInstance.GetComponentInChildren<Interaction_Patrol>();
			ip.m_controlBase = this;
			enemies.Add(ip);
		}
	}

	void SpawnScarabBoss()
	{
		spawnCount++;

		int spawnIndex = Mathf.FloorToInt((Random.value * (scarabBosses.Length - 0.01f)));
		GameObject newInstance = Instantiate(scarabBosses[spawnIndex]) as GameObject;
		newInstance.transform.parent = scarabBosses[spawnIndex].transform.parent;
		newInstance.transform.position = scarabBosses[spawnIndex].transform.position + (new Vector3(Random.value * 2.0f, 0.0f, Random.value * 2.0f));
		Interaction_Patrol ip = newInstance.GetComponentInChildren<Interaction_Patrol>();
		ip.m_controlBase = this;
		enemies.Add(ip);
	}

	void SpawnNewUnitDelayed(float delay)
	{
		StartCoroutine(_SpawnNewUnitDelayed(delay));
	}
	
	IEnumerator _SpawnNewUnitDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		if (!sTK.b_gameOver && levelRunning)
		{
			SpawnNewUnit();
		}
	}
	
	public override int GetTimeBonus()
	{
		// When both trebuchet_stage1 and crossbow_stage1 have no lives, -99 is returned instead of
		// a bonus and tStar is left unchanged.
		if (trebuchet_stage1.lives == 0 && crossbow_stage1.lives == 0)
			return -99;

		float gameTime = sTK.GetGameTimeF();

		// Each full 15 s past 120 s earns 1000, and the int cast truncates: 200 s gives 80/15 =
		// 5.33, so 5000; 110 s gives 0. tStar needs more than 4000, i.e. at least 195 s.
		int timeDiff = 1000 * (int)((gameTime - 120) / 15);

		tStar = timeDiff > 4000;

		if (timeDiff > 0)
			return timeDiff;

		return 0;
	}

	public override int GetAccuracyBonus()
	{
		if (trebuchet_stage1.lives == 0 && crossbow_stage1.lives == 0)
			return -99;

		scrTowerBehaviour tBehaviour = GetComponent<scrTowerBehaviour>();

		float accuracy = tBehaviour.GetAccuracy();
		
		// Accuracy tiers: below 0.15 gives 0, below 0.35 gives 2500, below 0.5 gives 5000. At 0.5
		// or more it gives 10000 plus the accuracy star, which nothing here clears.
		if (accuracy < 0.15f)
			return 0;
		else if (accuracy < 0.35f)
			return 2500;
		else if (accuracy < 0.5f)
			return 5000;

		aStar = true;
		return 10000;
	}

	public override int GetStarCount()
	{
		int starCount = 1;
		if (aStar)
			starCount++;
		if (tStar)
			starCount++;

		return starCount;
	}
	
	public void RemoveRunnerSpawnPoints(List<GameObject> runnersToRemove)
	{
		foreach (var runner in runnersToRemove)
		{
			runners.Remove(runner);
		}
	}
}
