/*
 * Runs a level in which enemy units rush the player's defences. The patrolling children of
 * runnersRoot are hidden as spawn templates, and a cloned copy of that root becomes the opening
 * rushers. The rushers stay paused until the time keeper reports that the game has started, and
 * more units then spawn on a randomised timer. StartControl only sets a flag, and the next Update
 * does the setup. The level ends at killCount enemy kills or when both defence structures run out
 * of lives, and the bonus methods set the star flags that GetStarCount reads.
 */
using System.Collections;

using System.Collections.Generic;

using UnityEngine;



public class scrLevelControl_THD_SamuraiAliens : scrLevelControlBase

{

	public GameObject[] runners;

	public GameObject runnersRoot;

	public Interaction_Patrol[] rushers;

	public GameObject[] fires;



	public Water water;



	/// <summary>
	/// Count of timer spawns so far, capped in SpawnNewUnit at killCount minus the number of
	/// rushers.
	/// </summary>
	protected int spawnCount = 0;



	public bool cannotWin = false;



	public scrCrumble3 catapult_stage1;

	public scrCrumble3 crossbow_stage1;



	protected int unitsKilled = 0;



	/// <summary>
	/// Seconds until the next timed spawn; -1 disables spawning because Update only spawns while
	/// this is positive.
	/// </summary>
	protected float timeTillSpawn = 0.0f;

	protected float timeTickSpawn = 0.0f;



	public int killCount = 15;

	/// <summary>
	/// Upper limit on the size of the enemies list; Start triples it on Tegra devices, so the
	/// default 15 becomes 45.
	/// </summary>
	public int maxEnemies = 15;



	public float timeTillSpawnBase = 5.0f;



	protected List<Interaction_Patrol> enemies;



	/// <summary>
	/// Set by StartControl and cleared by the next Update, which then runs DoStartControl once.
	/// </summary>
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

			// Each patrolling child becomes a template and is deactivated, so only its clones take
			// part in play.
			runners[i++] = ip.gameObject;

			ip.gameObject.SetActiveRecursively(false);

		}

		

		// A copy of the whole root, under the same parent, supplies the opening rushers apart from
		// the templates.
		GameObject newRoot = Object.Instantiate(runnersRoot) as GameObject;

		newRoot.transform.parent = runnersRoot.transform.parent;

		rushers = newRoot.GetComponentsInChildren<Interaction_Patrol>();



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



		// This is checked after tegraOverride, so when both preferences are 1 the device counts as
		// non-Tegra.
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

			DoStartControl();

		}

		else if (levelRunning)

		{

			if (gameStarted && !hasFinished)

			{

				// Kills are tested first; the defence-loss check below only runs while kills are
				// still short of killCount.
				hasFinished = (unitsKilled >= killCount);

				if (hasFinished)

				{

					voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Victory, 1.0f, true);

				}

				else

				{

					if (timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn)

					{

						// The sound index is 0 to 2, because the floor of a value below 2.99 never
						// reaches 3. It plays after a random delay of up to one second.
						sfxZombies.PlaySFXDelayed(Mathf.FloorToInt(Random.value * 2.99f), Random.value);

						timeTickSpawn = 0.0f;

						// With the default base of 5, the next interval falls between 5 and 9
						// seconds.
						timeTillSpawn = timeTillSpawnBase + Random.value * 4.0f;





						SpawnNewUnit();

					}



					// The tick is advanced after the check, so a spawn fires on the first frame
					// after the accumulated time has passed the interval.
					timeTickSpawn += sTK.f_deltaTime;



					hasFinished = ( (catapult_stage1.lives == 0 && crossbow_stage1.lives == 0));

				}

			}

			else if (!gameStarted && sTK.b_gameStarted)

			{

				gameStarted = true;

				

				CommenceGame();

				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("THEYRE_EVERYWHERE"));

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

		// In these states the death is ignored entirely, including the list removal and
		// destruction below.
		if (sTK.b_gameOver || !gameStarted || hasFinished)

			return;

		

		if (unit.gameObject.tag == "enemyUnit")

		{

			unitsKilled++;



			// With killCount 15, the kill message shows at 5 and then at every kill from 6 to 15.
			if (unitsKilled > killCount - 10)

				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("KILLED") + " " + unitsKilled + "/" + killCount + " " + I18n.StringFromTag("ANDROIDS") + ".");

			else if (unitsKilled < killCount && ((unitsKilled % 5) == 0))

				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("KILLED") + " " + unitsKilled + "/" + killCount + " " + I18n.StringFromTag("ANDROIDS") + ".");

		}

		

		enemies.Remove(unit);

		unit.CancelNavigation();

		// The unit leaves tracking at once but stays in the scene for 3 seconds.
		Destroy(unit.gameObject, 3.0f);

	}



	/// <summary>
	/// Drops a unit without counting a kill and detaches it from this controller before it is
	/// destroyed 2 seconds later.
	/// </summary>
	public void UnitRemoved(Interaction_Patrol unit)

	{

		unit.m_controlBase = null;

		enemies.Remove(unit);

		unit.CancelNavigation();

		Destroy(unit.gameObject, 2.0f);

	}



	public void UnitChanged(Interaction_Patrol unit)

	{

		// Appends the unit without checking whether it is already listed.
		enemies.Add(unit);

	}



	protected int lastSpawnIndex = -1;

	void SpawnNewUnit()

	{

		if (enemies.Count < maxEnemies)

		{

			// For example, 15 kills and 5 rushers allow 10 spawns, so spawns plus rushers equal
			// killCount.
			if (spawnCount < (killCount - rushers.Length))

			{

				spawnCount++;

				// Subtracting 0.01 keeps the index between 0 and Length - 1. The index is redrawn
				// while it repeats the last template, unless only one template exists.
				int index = Mathf.FloorToInt(Random.value * (runners.Length - 0.01f));

				while (index == lastSpawnIndex && runners.Length > 1)

					index = Mathf.FloorToInt(Random.value * (runners.Length - 0.01f));

				lastSpawnIndex = index;

				GameObject newUnit = Object.Instantiate(runners[index]) as GameObject;

				newUnit.transform.parent = runners[index].transform.parent;

				// The clone is offset from its template by 0 to 2 units on both x and z.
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

		yield return new WaitForSeconds(delay);

		if (!sTK.b_gameOver && levelRunning)

			SpawnNewUnit();

	}



	public override int GetTimeBonus()

	{

		if ((catapult_stage1.lives == 0 && crossbow_stage1.lives == 0))

			return -99;



		float	gameTime = sTK.GetGameTimeF();

		// The cast truncates toward zero. For example, gameTime = 200 gives (80/15 = 5.33) → 5 →
		// 5000, which earns the time star because it is above 4000. Below 135 s the result is 0 or
		// less, which returns 0.
		int 	bonus = 1000 * (int)(((gameTime - 120.0f) / 15.0f));

		// This is a side effect, so GetStarCount counts the time star only after this method has
		// run.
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

		

		// For example, accuracy 0.4 gives 5000, and 0.5 or more gives 10000 and the accuracy star.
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
	/// Returns 1 to 3: one star always, plus one for each flag set by the bonus methods.
	/// </summary>
	public override int GetStarCount()

	{

		int stars = 1;

		

		if (aStar) stars++;

		if (tStar) stars++;



		return stars;

	}

}
