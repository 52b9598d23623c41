/*
 * Runs a level in which the patrolling units already under runnersRoot form the only wave. They
 * are paused at setup and released when the time keeper reports that the game has started.
 * StartControl sets a flag, and the next Update performs the setup. Update finishes the level once
 * killCount enemy-tagged units have died. UnitRemoved ends it at once as a failure, which makes
 * both bonus methods return -99.
 */
using System.Collections;

using System.Collections.Generic;

using UnityEngine;



public class scrLevelControl_THD_TrueGrit : scrLevelControlBase

{

	public GameObject[] runners;

	public GameObject runnersRoot;

	public GameObject cowsRoot;

	public GameObject[] cows;

	public Interaction_Patrol[] rushers;

	public GameObject[] fires;



	public Water water;



	protected int spawnCount = 0;



	public bool cannotWin = false;



	public scrCrumble3 catapult_stage1;

	public scrCrumble3 crossbow_stage1;



	protected int unitsKilled = 0;



	protected float timeTillSpawn = 0.0f;

	protected float timeTickSpawn = 0.0f;



	public int killCount = 15;

	public int maxEnemies = 15;



	public float timeTillSpawnBase = 5.0f;



	protected List<Interaction_Patrol> enemies;



	protected bool initialise = false;



	protected bool hasFinished = false;



	protected scrVoiceOverManager voManager;



	public scrAudioMute sfxLevelSpecific;



	public int idxCow;

	public int idxUFO;



	/// <summary>
	/// Set only by UnitRemoved; it makes both bonus methods return -99.
	/// </summary>
	protected bool failed = false;



	void Awake()

	{

		foreach (GameObject f in fires)

			f.SetActiveRecursively(false);

	}



	// Use this for initialization

	void Start () 

	{

		// Uses runnersRoot itself rather than a copy, so the rushers are the scene's own units.
		// Setting the parent to its current parent leaves the root where it is.
		GameObject newRoot = runnersRoot;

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



		// Cleared here so that the kill check in Update starts from an unfinished level.
		hasFinished = false;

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

				// Only the kill count ends the level here; failure is signalled through
				// UnitRemoved.
				hasFinished = (unitsKilled >= killCount);

				if (hasFinished)

				{

					voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Victory, 1.0f, true);

				}

			}

			else if (!gameStarted && sTK.b_gameStarted)

			{

				gameStarted = true;

				

				CommenceGame();

				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("PROTECT_UFO_PARTS"));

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

		

		// In this level the runners array comes from the inspector rather than from Start.
		foreach (GameObject g in runners)

			g.SetActiveRecursively(false);

		

		foreach (Interaction_Patrol ip in rushers)

		{

			ip.PausePatrol(true);

			// Registering this controller lets each rusher report its death or removal back here.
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

		// Deaths in these states are ignored entirely, so they leave the list untouched.
		if (sTK.b_gameOver || !gameStarted || hasFinished)

			return;

		

		if (unit.gameObject.tag == "enemyUnit")

		{

			unitsKilled++;

		}

		

		enemies.Remove(unit);

		// The unit stops tracking and navigating, but it is not destroyed here.
		unit.CancelNavigation();

	}



	/// <summary>
	/// Takes no unit: any call ends the level as failed, and the Update kill check stops because
	/// hasFinished is already true.
	/// </summary>
	public void UnitRemoved()

	{

		hasFinished = true;

		failed = true;

	}



	public void UnitChanged(Interaction_Patrol unit)

	{

		enemies.Add(unit);

	}



	protected int lastSpawnIndex = -1;

	void SpawnNewUnit()

	{

		if (enemies.Count < maxEnemies)

		{

			// For example, killCount 15 with 6 rushers allows 9 spawns.
			if (spawnCount < (killCount - rushers.Length))

			{

				spawnCount++;

				// The 0.01 keeps the floor below runners.Length, and a repeat of the last template
				// is redrawn when more than one template exists.
				int index = Mathf.FloorToInt(Random.value * (runners.Length - 0.01f));

				while (index == lastSpawnIndex && runners.Length > 1)

					index = Mathf.FloorToInt(Random.value * (runners.Length - 0.01f));

				lastSpawnIndex = index;

				GameObject newUnit = Object.Instantiate(runners[index]) as GameObject;

				newUnit.transform.parent = runners[index].transform.parent;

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

		if (failed)

			return -99;



		float	gameTime = sTK.GetGameTimeF();

		// The result is a multiple of 1000, so bonus < 180 means bonus ≤ 0, i.e. gameTime under 135 s.
		// For example, 130 s gives 0, which earns the star, while 140 s gives 1000, which does not.
		int 	bonus = 1000 * (int)(((gameTime - 120.0f) / 15.0f));

		// This is a side effect that GetStarCount reads later.
		tStar = (bonus < 180);

		

		if (bonus > 0)

			return bonus;

		else

			return 0;

	}



	public override int GetAccuracyBonus()

	{

		if (failed)

			return -99;



		scrTowerBehaviour tb = GetComponent<scrTowerBehaviour>();

		

		float acc = tb.GetAccuracy();

		

		// Accuracy 0.5 gives 2500, 0.7 gives 5000, and 0.75 or more gives 10000 plus the accuracy
		// star.
		if (acc < 0.35f) 

			return 0;

		else if (acc < 0.6f)

			return 2500;

		else if (acc < 0.75f)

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
	/// One star always, plus one for each flag set by the bonus methods, for a result of 1 to 3.
	/// </summary>
	public override int GetStarCount()

	{

		int stars = 1;

		

		if (aStar) stars++;

		if (tStar) stars++;



		return stars;

	}

}
