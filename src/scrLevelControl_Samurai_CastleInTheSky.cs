/*
 * Runs a three-stage level from a per-frame state machine in Update. StartControl only raises a
 * flag, so setup happens on the next Update, and play then waits for the time keeper's start
 * signal before unpausing the first attackers. Stage 0 spawns units until both stage-one barracks
 * fall, stage 1 spawns until every mage tower falls, and stage 2 spawns until UnitRemoved marks it
 * complete. Each stage change waits out gameStageChangeDelay, and no units spawn during that wait.
 * The enemies list is shared by the spawner and the death and change callbacks, and it is what the
 * spawn cap counts; the bonus methods set the flags that GetStarCount reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class scrLevelControl_Samurai_CastleInTheSky : scrLevelControlBase
{
	public GameObject[] runners;
	public GameObject[] fires;

	//assaulters
	public Interaction_Patrol[] rushers;
	/// <summary>
	/// Kept paused from setup until both stage-one barracks are destroyed, then unpaused as the
	/// stage-0 countdown begins.
	/// </summary>
	public Interaction_Patrol[] rushers2;

	/// <summary>
	/// Stage 1 ends only when no entry here has lives above zero, so an empty array ends it on the
	/// first stage-1 frame.
	/// </summary>
	public scrCrumble3[] mageTowers;
	public scrCrumble3 zeppelin;

	/// <summary>
	/// Stage 0 advances when both of these reach exactly zero lives.
	/// </summary>
	public scrCrumble3 barracks_1_1, barracks_1_2;
	public scrCrumble3 barracks_2_1;
	/// <summary>
	/// If both reach zero while stage 0 waits on the barracks, the level fails. The same condition
	/// makes both bonus methods return -99 at any stage.
	/// </summary>
	public scrCrumble3 catapult_stage1, crossbow_stage1;

	public GameObject[] stage1;
	public GameObject[] stage2;
	public GameObject[] stage3;

	public GameObject[] spawn1;
	public GameObject[] spawn2;
	public GameObject[] spawn2b;
	public GameObject[] spawn3;

	public int killCount = 15;
	/// <summary>
	/// Spawn cap on the enemies list; Start triples it on Tegra devices, so 15 becomes 45.
	/// </summary>
	public int maxEnemies = 15;

	public scrObjectiveArrow arrWall;

	/// <summary>
	/// Minimum spawn interval in the time keeper's f_deltaTime units. Each spawn adds a random
	/// extra of up to 3 in stages 0 and 1 or up to 2 in stage 2, so the default 5 gives intervals
	/// of 5–8 or 5–7.
	/// </summary>
	public float timeTillSpawnBase = 5;
	public bool cannotWin;

	/// <summary>
	/// Takes the values 0, 1 or 2, and selects both the Update branch and the spawn arrays that
	/// SpawnNewUnit draws from.
	/// </summary>
	protected int gameStage;
	/// <summary>
	/// Countdown shared by every stage change: 0 means idle and a positive value is still counting
	/// down. Once the subtraction leaves a negative value, the next frame performs the change and
	/// resets it to 0.
	/// </summary>
	protected float gameStageChangeDelay;
	protected int unitsKilled;
	/// <summary>
	/// In stage 1 it is recomputed every frame from the mage towers; in stage 2 only UnitRemoved
	/// sets it.
	/// </summary>
	protected bool completed;

	/// <summary>
	/// A value of zero or less switches spawning off; timeTickSpawn accumulates until it exceeds
	/// this.
	/// </summary>
	protected float timeTillSpawn;
	protected float timeTickSpawn;

	/// <summary>
	/// Units counted against maxEnemies: spawned clones plus units passed to UnitChanged. UnitDied
	/// takes them out again.
	/// </summary>
	protected List<Interaction_Patrol> enemies;

	/// <summary>
	/// Set by StartControl and cleared by the next Update, which runs DoStartControl.
	/// </summary>
	protected bool initialise = false;
	protected bool hasFinished = false;

	protected scrVoiceOverManager voManager;
	protected scrOrbitCameraController camManager;


	/// <summary>
	/// Set as a side effect of GetTimeBonus and GetAccuracyBonus. GetStarCount only reads these
	/// flags, so it must run after both bonus methods.
	/// </summary>
	private bool tStar = false;
	private bool aStar = false;


	/// <summary>
	/// Fires are hidden in Awake, which runs before Start and before the first Update.
	/// </summary>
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
		// timeTickSpawn starts at 0, so the first stage-0 spawn comes once it passes this base
		// value, about 5 units in with the default.
		timeTillSpawn = timeTillSpawnBase;
		gameStarted = false;

		//find the time keeper in the scene
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
		camManager = FindObjectOfType(typeof(scrOrbitCameraController)) as scrOrbitCameraController;
		enemies = new List<Interaction_Patrol>();

		string deviceName = SystemInfo.graphicsDeviceName;
		bool isTegra = deviceName.ToLower().Contains("tegra");
		int tegraVersion = -1;

		// nonTegraOverride is checked after this, so it wins when both preference keys are 1.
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
			// '2' is tested first, so a name containing both digits is taken as version 2.
			if( deviceName.Contains("2") )
			{
				tegraVersion = 2;
			}
			else if( deviceName.Contains("3") )
			{
				tegraVersion = 3;
			}
		}

		// isTegra3 is computed but not read in this method.
		bool isTegra3 = isTegra && tegraVersion >= 3;

		if( isTegra ) 
		{
			maxEnemies *= 3;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// This is where StartControl's request is carried out, on the first Update after the call.
		if( initialise )
		{
			initialise = false;
			DoStartControl();
		}
		else if( levelRunning )
		{
			if( gameStarted )
			{
				if( gameStage == 0 )
				{
					// While the delay is idle, stage 0 first checks whether to advance; only if it
					// does not advance does it spawn and check for failure.
					if( gameStageChangeDelay == 0 )
					{
						if( barracks_1_1.lives == 0 && barracks_1_2.lives == 0 )
						{
							gameStageChangeDelay = 3;
							MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag("PROTECT_YOUR_ZEPPELIN") );

							//setup stage2
							foreach( GameObject go in stage2 )
							{
								go.SetActiveRecursively(true);
							}
							//unleash the unit
							foreach( Interaction_Patrol ip in rushers2 )
							{
								ip.PausePatrol( false );
							}
						}
						else
						{
							//need to spawn new units
							if( timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn )
							{
								// Worked example: with base 5 and Random.value 0.5, the next
								// interval is 6.5. The tick is reset rather than reduced, so any
								// overshoot past the old interval is dropped.
								timeTickSpawn = 0;
								timeTillSpawn = timeTillSpawnBase + (UnityEngine.Random.value*3);
								SpawnNewUnit();
							} 

							timeTickSpawn += sTK.f_deltaTime;

							// Failure is checked only while stage 0 waits on the barracks;
							// hasFinished then makes isFinished report true.
							if( catapult_stage1.lives == 0 && crossbow_stage1.lives == 0 )
							{
								MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag("WE_HAVE_FAILED") );
								hasFinished = true;
							}
						}

					}
					else if( gameStageChangeDelay > 0 )
					{
						// Subtracting past zero leaves a negative value, which selects the branch
						// below on the next frame.
						gameStageChangeDelay -= sTK.f_deltaTime;
					}
					else if( gameStageChangeDelay < 0.1f )
					{
						// This branch is reached only with a negative delay, so the < 0.1f test
						// always holds here.
						voManager.PlayVoiceOver( VoiceOverRace.vor_Knight, VoiceOverType.vot_Taunt, 1, true );

						gameStageChangeDelay = 0;
						gameStage = 1;

						camManager.ChangeGameCamera( 1 );

						//remove all other stuff
						foreach( GameObject go in stage1 )
						{
							// Stage-one objects are hidden only after the countdown, whereas the
							// stage-two objects were shown when it began.
							go.SetActiveRecursively(false);
						}
					}

					// This check runs on every stage-0 frame, so the voice-over call repeats for
					// as long as hasFinished is set.
					if( hasFinished )
					{
						voManager.PlayVoiceOver( VoiceOverRace.vor_Knight, VoiceOverType.vot_Victory, 1, true );
					}
				}
				else if( gameStage == 1 )
				{
					//determine completion
					completed = true;
					// A tower with zero or fewer lives counts as destroyed; any living tower
					// clears completed for this frame.
					foreach( scrCrumble3 crumb in mageTowers )
					{
						if( crumb.lives > 0 )
						{
							completed = false;
						}
					}

					if( completed == true )
					{
						//show message
						if( gameStageChangeDelay == 0 )
						{
							gameStageChangeDelay = 3f;
							MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag("GET_TO_THE_SCROLLS") );
						}
						else if( gameStageChangeDelay > 0 )
						{
							gameStageChangeDelay -= sTK.f_deltaTime;
						}
						else if( gameStageChangeDelay < 0.1f )
						{
							voManager.PlayVoiceOver( VoiceOverRace.vor_Knight, VoiceOverType.vot_Taunt, 1, true );

							gameStageChangeDelay = 0;
							gameStage = 2;

							// Cleared so that stage 2 waits for UnitRemoved rather than carrying
							// over the mage-tower result.
							completed = false;
						}
					}
					else
					{
						//need to spawn new units
						if( timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn )
						{
							timeTickSpawn = 0;
							timeTillSpawn = timeTillSpawnBase + (UnityEngine.Random.value*3);
							SpawnNewUnit();
						} 

						timeTickSpawn += sTK.f_deltaTime;
					}
				}
				else if( gameStage == 2 )
				{
					if( completed == true )
					{
						//show message
						if( gameStageChangeDelay == 0 )
						{
							// Rushers are unpaused once, when this countdown starts, and the wait
							// here is 4 rather than 3.
							foreach( Interaction_Patrol ip in rushers )
							{
								ip.PausePatrol( false );
							}

							gameStageChangeDelay = 4f;
							MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag("VICTORY_IS_OURS") );

							voManager.PlayVoiceOver( VoiceOverRace.vor_Knight, VoiceOverType.vot_Victory, 1, true );
						}
						else if( gameStageChangeDelay > 0 )
						{
							gameStageChangeDelay -= sTK.f_deltaTime;
						}
						else if( gameStageChangeDelay < 0.1f )
						{
							gameStageChangeDelay = 0;
							gameStage = 1;

							// isFinished returns true from this point, which is how the level
							// reports the win.
							hasFinished = true;
						}
					}
					else
					{
						//need to spawn new units
						if( timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn )
						{
							timeTickSpawn = 0;
							timeTillSpawn = timeTillSpawnBase + (UnityEngine.Random.value*2);
							SpawnNewUnit();
						} 

						timeTickSpawn += sTK.f_deltaTime;
					}
				}
			}
			else if( sTK.b_gameStarted ) //first check means the start signal has been received
			{
				// The start signal is read from the time keeper once; after this, gameStarted
				// keeps control in the stage branches.
				gameStarted = true;
				CommenceGame();

				MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag("SECURE_ZEPPELIN_DOCKYARD") );
			}
		}
	}

	/// <summary>
	/// Unpauses the rushers that DoStartControl paused, letting the first attackers move.
	/// </summary>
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

	/// <summary>
	/// Spawn templates are hidden here, so only the clones made by SpawnNewUnit take part, and
	/// stage-two objects stay hidden until the barracks fall.
	/// </summary>
	void DoStartControl()
	{
		levelRunning = true;
		unitsKilled = 0;
		gameStage = 0;

		foreach( GameObject go in stage1 )
		{
			go.SetActiveRecursively(true);
		}
		foreach( GameObject go in stage2 )
		{
			go.SetActiveRecursively(false);
		}
		foreach( GameObject go in stage3 )
		{
			go.SetActiveRecursively(false);
		}

		foreach( GameObject go in spawn1 )
		{
			go.SetActiveRecursively(false);
		}
		foreach( GameObject go in spawn2 )
		{
			go.SetActiveRecursively(false);
		}
		foreach( GameObject go in spawn2b )
		{
			go.SetActiveRecursively(false);
		}
		foreach( GameObject go in spawn3 )
		{
			go.SetActiveRecursively(false);
		}

		foreach( GameObject go in runners )
		{
			go.SetActiveRecursively(false);
		}

		foreach( Interaction_Patrol ip in rushers )
		{
			ip.PausePatrol( true );
		}

		foreach( Interaction_Patrol ip in rushers2 )
		{
			ip.PausePatrol( true );
		}

		// Removed last, after every object has been given its starting state.
		sGS.RemoveLoadingScreen();
	}

	public override void EndControl()
	{
		levelRunning = false;
	}

	/// <summary>
	/// Posts the failure message on every call while the zeppelin has no lives. It reports finished
	/// for either a win or that loss.
	/// </summary>
	public override bool isFinished()
	{
		if( zeppelin.lives == 0 )
		{
			MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag("WE_HAVE_FAILED") );
		}

		return hasFinished || zeppelin.lives == 0;
	}

	public override void UnitDied( Interaction_Patrol unit )
	{
		//do nothing if the game isn't started yet
		if( sTK.b_gameOver || !gameStarted )
		{
			return;
		}
			
		// Only units tagged enemyUnit count as kills, but every unit is removed from the list,
		// which frees a spawn slot.
		if( unit.gameObject.tag == "enemyUnit" )
		{
			unitsKilled++;
		}
		
		enemies.Remove( unit );
		unit.CancelNavigation();
		// The object is destroyed 3 seconds later; its navigation is cancelled first so it no
		// longer navigates during that time.
		Destroy( unit.gameObject, 3 );
	}

	/// <summary>
	/// Records the unit's scrCrumble3 on the tower behaviour as lastKilledObjective and sets
	/// completed. Only stage 2 reads completed without recomputing it, so this call ends the level
	/// only in that stage.
	/// </summary>
	public void UnitRemoved( Interaction_Patrol unit )
	{
		scrTowerBehaviour stb = GetComponent<scrTowerBehaviour>();
		stb.lastKilledObjective = unit.GetComponent<scrCrumble3>();
		completed = true;
	}

	/// <summary>
	/// Adds the unit to the count against the cap; List.Add does not check for duplicates.
	/// </summary>
	public void UnitChanged( Interaction_Patrol unit )
	{
		enemies.Add( unit );
	}

	/// <summary>
	/// Does nothing once enemies holds maxEnemies units. Otherwise it clones a random template for
	/// the current stage at that template's parent, position and facing, points the clone back at
	/// this controller, and lists it.
	/// </summary>
	void SpawnNewUnit()
	{
		if( enemies.Count < maxEnemies )
		{
			if( gameStage == 0 )
			{
				// Random.value can be exactly 1, which is why the length is reduced by 0.01. With
				// 4 templates the largest product is 3.96, which floors to index 3.
				int rand = Mathf.FloorToInt( UnityEngine.Random.value * (spawn1.Length-0.01f) );
				GameObject sentry = Instantiate( spawn1[rand] ) as GameObject;
				sentry.transform.parent = spawn1[rand].transform.parent;
				sentry.transform.position = spawn1[rand].transform.position;
				sentry.transform.forward = spawn1[rand].transform.forward;
				Interaction_Patrol newIP = sentry.GetComponentInChildren<Interaction_Patrol>();
				newIP.m_controlBase = this;
				enemies.Add( newIP );	
			}
			else if( gameStage == 1 )
			{
				int rand = Mathf.FloorToInt( UnityEngine.Random.value * (spawn2.Length-0.01f) );
				GameObject sentry = Instantiate( spawn2[rand] ) as GameObject;
				sentry.transform.parent = spawn2[rand].transform.parent;
				sentry.transform.position = spawn2[rand].transform.position;
				sentry.transform.forward = spawn2[rand].transform.forward;
				Interaction_Patrol newIP = sentry.GetComponentInChildren<Interaction_Patrol>();
				newIP.m_controlBase = this;
				enemies.Add( newIP );		
			}
			else if( gameStage == 2 )
			{
				int rand = Mathf.FloorToInt( UnityEngine.Random.value * (spawn2.Length-0.01f) );
				GameObject sentry = Instantiate( spawn2[rand] ) as GameObject;
				sentry.transform.parent = spawn2[rand].transform.parent;
				sentry.transform.position = spawn2[rand].transform.position;
				sentry.transform.forward = spawn2[rand].transform.forward;
				Interaction_Patrol newIP = sentry.GetComponentInChildren<Interaction_Patrol>();
				newIP.m_controlBase = this;
				enemies.Add( newIP );

				//and maybe another one
				if( barracks_2_1.lives > 0 )
				{
					// While barracks_2_1 stands, each stage-2 spawn adds a second unit from
					// spawn3.
					rand = Mathf.FloorToInt( UnityEngine.Random.value * (spawn3.Length-0.01f) );
					sentry = Instantiate( spawn3[rand] ) as GameObject;
					sentry.transform.parent = spawn3[rand].transform.parent;
					sentry.transform.position = spawn3[rand].transform.position;
					sentry.transform.forward = spawn3[rand].transform.forward;
					newIP = sentry.GetComponentInChildren<Interaction_Patrol>();
					newIP.m_controlBase = this;
					enemies.Add( newIP );	
				}
			}
		}
	}

	/// <summary>
	/// Runs SpawnNewUnit after delay seconds of Unity's WaitForSeconds time rather than the time
	/// keeper's. It skips the spawn if the game ended or the level stopped in the meantime.
	/// </summary>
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
	/// Example: a game time of 200 gives (200-120)/15 = 5.33, truncated to 5, so 5000 and the time
	/// star. A time of 190 gives 4000 and no star, because the test is strictly above 4000. Below
	/// 135 the bonus is zero or negative and 0 is returned. The -99 path leaves tStar unchanged.
	/// </summary>
	public override int GetTimeBonus()
	{
		if( zeppelin.lives == 0 || (catapult_stage1.lives == 0 && crossbow_stage1.lives == 0) )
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

	/// <summary>
	/// The tower behaviour's accuracy is placed in bands: 0.4 earns 5000 and no star, while 0.5 or
	/// above earns 10000 and the accuracy star.
	/// </summary>
	public override int GetAccuracyBonus()
	{
		if( zeppelin.lives == 0 || (catapult_stage1.lives == 0 && crossbow_stage1.lives == 0) )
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
	/// One star for finishing plus one per flag. The flags stay false unless the bonus methods ran
	/// first, and nothing in this class resets them.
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
