/*
 * Runs a level in which a cloned wave of rushers is released when the time keeper reports that the
 * game has started. After that, units spawned from hidden templates arrive on a random timer, and
 * the number of live units is capped. Kills of enemy-tagged units are counted and reported. The
 * level finishes at killCount kills, or when both defence structures have no lives left.
 * StartControl defers the setup to the next Update. The bonus methods score the result and set the
 * star flags that GetStarCount adds up.
 */
using System.Collections;

using System.Collections.Generic;

using UnityEngine;



public class scrLevelControl_THD_Tombstone : scrLevelControlBase

{

	public GameObject[] runners;

	public GameObject runnersRoot;

	public Interaction_Patrol[] rushers;

	public GameObject[] fires;



	public Water water;



	/// <summary>
	/// Number of units spawned by the timer; spawning stops once it reaches killCount minus the
	/// number of rushers.
	/// </summary>
	protected int spawnCount = 0;



	public bool cannotWin = false;



	public scrCrumble3 catapult_stage1;

	public scrCrumble3 crossbow_stage1;



	protected int unitsKilled = 0;



	protected float timeTillSpawn = 0.0f;

	/// <summary>
	/// Seconds since the last timed spawn, advanced each frame by the time keeper's delta.
	/// </summary>
	protected float timeTickSpawn = 0.0f;



	public int killCount = 15;

	public int maxEnemies = 15;



	public float timeTillSpawnBase = 5.0f;



	/// <summary>
	/// Units that this controller currently tracks; its count is compared with maxEnemies before
	/// each spawn.
	/// </summary>
	protected List<Interaction_Patrol> enemies;



	protected bool initialise = false;



	protected bool hasFinished = false;



	protected scrVoiceOverManager voManager;



	public scrAudioMute sfxZombies;



	void Awake()

	{

		foreach (GameObject f in fires)

			f.SetActiveRecursively(false);

	}

	// Use this for initialization

	void Start () 

	{

		Interaction_Patrol[] ips = runnersRoot.GetComponentsInChildren<Interaction_Patrol>();

		runners = new GameObject[ips.Length];

		int i = 0;

		foreach (Interaction_Patrol ip in ips)

		{

			// The templates are deactivated before the root is copied, and only their clones ever
			// act.
			runners[i++] = ip.gameObject;

			ip.gameObject.SetActiveRecursively(false);

		}

		

		GameObject newRoot = Object.Instantiate(runnersRoot) as GameObject;

		newRoot.transform.parent = runnersRoot.transform.parent;

		rushers = newRoot.GetComponentsInChildren<Interaction_Patrol>();



		// Without templates, -1 stops the spawn test in Update from ever passing.
		if (runners.Length > 0)

			timeTillSpawn = timeTillSpawnBase;

		else

			timeTillSpawn = -1.0f;



		gameStarted = false;

		// Cache the time keeper

		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;

		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;



		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;



		enemies = new List<Interaction_Patrol>();



		string deviceName = SystemInfo.graphicsDeviceName;

		bool isTegra = deviceName.ToLower().Contains("tegra");

		int tegraGen = -1;

		if (PlayerPrefs.GetInt("tegraOverride", 0) == 1)

			isTegra = true;



		// This wins over tegraOverride when both preferences are set.
		if (PlayerPrefs.GetInt("nonTegraOverride", 0) == 1)

			isTegra = false;



		if (isTegra)

		{

			if (deviceName.Contains("2"))

				tegraGen = 2;

			else if (deviceName.Contains("3"))

				tegraGen = 3;

		}



		bool isTegra3 = (isTegra && !isTegra || (isTegra && tegraGen >= 3));



		if (isTegra)

			maxEnemies *= 3;

	}

	

	// Update is called once per frame

	void Update () 

	{

		if (initialise)

		{

			initialise = false;

			// The setup runs inside a frame after Start has filled rushers and found sGS.
			DoStartControl();

		}

		else if (levelRunning)

		{

			if (gameStarted && !hasFinished)

			{

				hasFinished = (unitsKilled >= killCount);

				if (hasFinished)

				{

					voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Victory, 1.0f, true);

				}

				else

				{

					if (timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn)

					{

						// Plays one of three sounds, index 0 to 2, after a random delay below one
						// second.
						sfxZombies.PlaySFXDelayed(Mathf.FloorToInt(Random.value * 2.99f), Random.value);

						timeTickSpawn = 0.0f;

						// The next gap is the base plus up to 4 seconds, for example 5 to 9 with
						// the default.
						timeTillSpawn = timeTillSpawnBase + Random.value * 4.0f;





						SpawnNewUnit();

					}



					timeTickSpawn += sTK.f_deltaTime;



					// This is reached only while kills are below killCount, so it cannot override
					// a win by kills.
					hasFinished = ( (catapult_stage1.lives == 0 && crossbow_stage1.lives == 0));

				}

			}

			else if (!gameStarted && sTK.b_gameStarted)

			{

				gameStarted = true;

				

				// Releases the rushers that DoStartControl paused.
				CommenceGame();

				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("COMING_STRAIGHT_FOR_US"));

			}

		}

	}

	

	void CommenceGame()

	{

		foreach (Interaction_Patrol ip in rushers)

			ip.PausePatrol(false);

	}



	public override void StartControl()

	{

		initialise = true;

	}



	void DoStartControl()

	{

		levelRunning = true;

		unitsKilled = 0;

		

		foreach (GameObject g in runners)

			g.SetActiveRecursively(false);

		

		foreach (Interaction_Patrol ip in rushers)

		{

			ip.PausePatrol(true);

			// Registering this controller routes the unit's later death or removal back here.
			ip.m_controlBase = this;

			enemies.Add(ip);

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

		// Deaths are ignored in these states, so the unit is neither removed from the list nor
		// destroyed.
		if (sTK.b_gameOver || !gameStarted || hasFinished)

			return;

		

		if (unit.gameObject.tag == "enemyUnit")

		{

			unitsKilled++;



			// Every kill before the last one is announced; for example, with killCount 15, kills 1
			// to 14 show a message.
			if (unitsKilled < killCount)

				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("KILLED") + " " + unitsKilled + "/" + killCount + " " + I18n.StringFromTag("ANDROIDS") + ".");

		}

		

		enemies.Remove(unit);

		unit.CancelNavigation();

		// Tracking ends now, but the unit stays in the scene for 3 seconds before it is destroyed.
		Destroy(unit.gameObject, 3.0f);

	}



	public void UnitRemoved(Interaction_Patrol unit)

	{

		// Detaches the unit so that no kill is counted, then destroys it after 2 seconds.
		unit.m_controlBase = null;

		enemies.Remove(unit);

		unit.CancelNavigation();

		Destroy(unit.gameObject, 2.0f);

	}



	public void UnitChanged(Interaction_Patrol unit)

	{

		// The list does not reject a unit that is already present.
		enemies.Add(unit);

	}



	protected int lastSpawnIndex = -1;

	void SpawnNewUnit()

	{

		// Both limits must hold: live units below maxEnemies, and total spawns below killCount
		// minus the rushers.
		if (enemies.Count < maxEnemies)

		{

			if (spawnCount < (killCount - rushers.Length))

			{

				spawnCount++;

				// The index stays within 0 to Length - 1. It is redrawn when it equals the
				// previous one, as long as there are at least two templates.
				int index = Mathf.FloorToInt(Random.value * (runners.Length - 0.01f));

				while (index == lastSpawnIndex && runners.Length > 1)

					index = Mathf.FloorToInt(Random.value * (runners.Length - 0.01f));

				lastSpawnIndex = index;

				GameObject newUnit = Object.Instantiate(runners[index]) as GameObject;

				newUnit.transform.parent = runners[index].transform.parent;

				// The clone is placed beside its template, 0 to 2 units away on x and z.
				newUnit.transform.position = runners[index].transform.position + new Vector3(Random.value * 2.0f, 0, Random.value * 2.0f);

				Interaction_Patrol npcScript = newUnit.GetComponentInChildren<Interaction_Patrol>();

				npcScript.m_controlBase = this;

				enemies.Add(npcScript);

			}

		}

	}



	void SpawnNewUnitDelayed(float delay)

	{

		StartCoroutine(_SpawnNewUnitDelayed(delay));

	}



	IEnumerator _SpawnNewUnitDelayed(float delay)

	{

		// The spawn is skipped if the game ended or the level stopped during the wait.
		yield return new WaitForSeconds(delay);

		if (!sTK.b_gameOver && levelRunning)

			SpawnNewUnit();

	}



	public override int GetTimeBonus()

	{

		// Both defences lost means failure, and the method returns -99.
		if ((catapult_stage1.lives == 0 && crossbow_stage1.lives == 0))

			return -99;



		float	gameTime = sTK.GetGameTimeF();

		// For example, gameTime = 180 gives 60/15 = 4 → 4000, which is not above 4000, so no star.
		// gameTime = 195 gives 5000 and earns the star.
		int 	bonus = 1000 * (int)(((gameTime - 120.0f) / 15.0f));

		// GetStarCount relies on this flag being set here first.
		tStar = (bonus > 4000);

		

		if (bonus > 0)

			return bonus;

		else

			return 0;

	}



	public override int GetAccuracyBonus()

	{

		if ((catapult_stage1.lives == 0 && crossbow_stage1.lives == 0))

			return -99;



		scrTowerBehaviour tb = GetComponent<scrTowerBehaviour>();

		

		float acc = tb.GetAccuracy();

		

		// Accuracy 0.2 gives 2500, 0.4 gives 5000, and 0.5 or more gives 10000 plus the accuracy
		// star.
		if (acc < 0.15f) 

			return 0;

		else if (acc < 0.35f)

			return 2500;

		else if (acc < 0.5f)

			return 5000;

		else

		{

			aStar = true;

			return 10000;

		}

	}



	bool tStar = false;

	bool aStar = false;

	/// <summary>
	/// The count always starts at 1, so the result is 1 to 3.
	/// </summary>
	public override int GetStarCount()

	{

		int stars = 1;

		

		if (aStar) stars++;

		if (tStar) stars++;



		return stars;

	}

}
