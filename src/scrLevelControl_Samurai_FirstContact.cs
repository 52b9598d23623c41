/*
 * Runs a single-stage level. StartControl defers setup to the next Update, and after the time
 * keeper's start signal the rushers are unpaused and units are spawned in pairs, one from runners
 * and one from runnersb, at random intervals. Spawning stops while the enemies list holds
 * maxEnemies units, and for good after killCount spawn rounds. The level finishes when UnitRemoved
 * is called or when both catapult_stage1 and crossbow_stage1 reach zero lives; the latter also
 * makes both bonuses -99. The bonus methods set the flags that GetStarCount reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class scrLevelControl_Samurai_FirstContact : scrLevelControlBase
{
	public GameObject[] runners;
	public GameObject[] runnersb;
	public GameObject runnersRoot;
	public GameObject[] fires;

	public Interaction_Patrol[] rushers;

	public Water water;

	public scrCrumble3 catapult_stage1, crossbow_stage1;

	public int killCount = 15;
	public int maxEnemies = 15;
	public float timeTillSpawnBase = 5;
	public bool cannotWin;

	protected int spawnCount;
	protected int unitsKilled;

	protected float timeTillSpawn;
	protected float timeTickSpawn;

	protected List<Interaction_Patrol> enemies;

	protected bool initialise = false;
	protected bool hasFinished = false;

	protected scrVoiceOverManager voManager;

	private bool tStar = false;
	private bool aStar = false;


	void Awake()
	{
		foreach( GameObject go in fires )
		{
			go.SetActiveRecursively(false);
		}
	}

	// Use this for initialization
	void Start ()
	{
		// With no runner templates the interval is -1, which switches spawning off for the whole
		// level.
		if( runners.Length > 0 )
		{
			timeTillSpawn = timeTillSpawnBase;
		}
		else
		{
			timeTillSpawn = -1;
		}

		// Starting the tick one below the interval makes the first spawn come about 1 unit after
		// the start signal, since 4 must grow past 5.
		timeTickSpawn = timeTillSpawn - 1;

		gameStarted = false;

		//find the time keeper in the scene
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
		enemies = new List<Interaction_Patrol>();

		string deviceName = SystemInfo.graphicsDeviceName;
		bool isTegra = deviceName.ToLower().Contains("tegra");
		int tegraVersion = -1;
		
		if( PlayerPrefs.GetInt("tegraOverride", 0) == 1 )
		{
			isTegra = true;
		}
		
		if( PlayerPrefs.GetInt("nonTegraOverride", 0) == 1 )
		{
			isTegra = false;
		}
		
		if( isTegra )
		{
			if( deviceName.Contains("2") )
			{
				tegraVersion = 2;
			}
			else if( deviceName.Contains("3") )
			{
				tegraVersion = 3;
			}
		}
		
		bool isTegra3 = isTegra && tegraVersion >= 3;
		
		if( isTegra ) 
		{
			maxEnemies *= 3;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if( initialise )
		{
			initialise = false;
			DoStartControl();
		}
		else if( levelRunning )
		{
			if( gameStarted )
			{
				// Checked on every running frame, so the voice-over call repeats once hasFinished
				// is set.
				if( hasFinished )
				{
					voManager.PlayVoiceOver( VoiceOverRace.vor_Samurai, VoiceOverType.vot_Victory, 1, true );
				}

				//need to spawn new units
				if( timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn )
				{
					timeTickSpawn = 0;
					// Each interval is the base plus up to 4, so 5 to 9 with the default.
					timeTillSpawn = timeTillSpawnBase + (UnityEngine.Random.value*4);
					SpawnNewUnit();
				}
				timeTickSpawn += sTK.f_deltaTime;

				if( catapult_stage1.lives == 0 && crossbow_stage1.lives == 0 )
				{
					hasFinished = true;
				}
			}
			else if( sTK.b_gameStarted ) //first check means the start signal has been received
			{
				gameStarted = true;
				CommenceGame();

				MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag("CAPTURE_THE_ZEPPELIN") );
			}
		}
	}

	void CommenceGame()
	{
		foreach( Interaction_Patrol ip in rushers )
		{
			ip.PausePatrol( false );
		}
	}

	public override void StartControl()
	{
		initialise = true;
	}

	void DoStartControl()
	{
		levelRunning = true;
		unitsKilled = 0;

		foreach( GameObject go in runners )
		{
			go.SetActiveRecursively(false);
		}

		foreach( GameObject go in runnersb )
		{
			go.SetActiveRecursively(false);
		}

		// Rushers stay paused until the start signal and are listed, so they count against
		// maxEnemies from the start.
		foreach( Interaction_Patrol ip in rushers )
		{
			ip.PausePatrol( true );
			ip.m_controlBase = this;
			enemies.Add( ip );	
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

	public override void UnitDied( Interaction_Patrol unit )
	{
		//do nothing if the game isn't started yet
		if( sTK.b_gameOver || !gameStarted || hasFinished )
		{
			return;
		}

		if( unit.gameObject.tag == "enemyUnit" )
		{
			unitsKilled++;
		}
		
		enemies.Remove( unit );
		unit.CancelNavigation();

		Destroy( unit.gameObject, 3 );
	}

	public void UnitRemoved( Interaction_Patrol unit )
	{
		scrTowerBehaviour stb = GetComponent<scrTowerBehaviour>();
		stb.lastKilledObjective = unit.GetComponent<scrCrumble3>();
		// Any call ends the level, whichever unit is passed.
		hasFinished = true;
	}

	public void UnitChanged( Interaction_Patrol unit )
	{
		enemies.Add( unit );
	}

	void SpawnNewUnit()
	{
		// spawnCount counts rounds, not units: a killCount of 15 allows 15 rounds and up to 30
		// units. Each round also needs the list to be under maxEnemies before it starts.
		if( enemies.Count < maxEnemies && spawnCount < killCount )
		{
			spawnCount++;

			// Subtracting 0.01 keeps the index in range even when Random.value is 1: with 3
			// templates the largest product is 2.99, which floors to index 2.
			int rand = Mathf.FloorToInt( UnityEngine.Random.value * (runners.Length-0.01f) );

			// Clones copy the template's parent and position, but not its facing.
			GameObject sentry = Instantiate( runners[rand] ) as GameObject;
			sentry.transform.parent = runners[rand].transform.parent;
			sentry.transform.position = runners[rand].transform.position;
			Interaction_Patrol newIP = sentry.GetComponentInChildren<Interaction_Patrol>();
			newIP.m_controlBase = this;
			enemies.Add( newIP );

			rand = Mathf.FloorToInt( UnityEngine.Random.value * (runnersb.Length-0.01f) );
			sentry = Instantiate( runnersb[rand] ) as GameObject;
			sentry.transform.parent = runnersb[rand].transform.parent;
			sentry.transform.position = runnersb[rand].transform.position;
			newIP = sentry.GetComponentInChildren<Interaction_Patrol>();
			newIP.m_controlBase = this;
			enemies.Add( newIP );
		}
	}

	void SpawnNewUnitDelayed( float delay )
	{
		StartCoroutine( _SpawnNewUnitDelayed(delay) );
	}

	IEnumerator _SpawnNewUnitDelayed( float delay )
	{
		yield return new WaitForSeconds(delay);

		if( !sTK.b_gameOver && levelRunning )
		{
			SpawnNewUnit();
		}
	}

	/// <summary>
	/// 1000 points for each full 15 units of game time beyond 120; the star needs more than 4000,
	/// so at least 195. The result is -99 when both catapult and crossbow are destroyed.
	/// </summary>
	public override int GetTimeBonus()
	{
		if( catapult_stage1.lives == 0 && crossbow_stage1.lives == 0 )
		{
			return -99;
		}

		float gameTime = sTK.GetGameTimeF();
		
		int bonus = 1000 * (int)( (gameTime-120)/15 );
		
		tStar = bonus > 4000;
		
		if( bonus > 0 )
		{
			return bonus;
		}
		
		return 0;
	}
	
	public override int GetAccuracyBonus()
	{
		if( catapult_stage1.lives == 0 && crossbow_stage1.lives == 0 )
		{
			return -99;
		}

		scrTowerBehaviour stb = GetComponent<scrTowerBehaviour>();
		float accuracy = stb.GetAccuracy();
		
		if( accuracy < 0.15f )
		{
			return 0;
		}
		else if( accuracy < 0.35f )
		{
			return 2500;
		}
		else if( accuracy < 0.5f )
		{
			return 5000;
		}
		
		aStar = true;
		return 10000;
	}
	
	/// <summary>
	/// One star plus one per flag, so both bonus methods must have run before this for the extra
	/// stars to count.
	/// </summary>
	public override int GetStarCount()
	{
		int stars = 1;
		if( aStar )
		{
			stars++;
		}
		if( tStar )
		{
			stars++;
		}
		
		return stars;
	}
}
