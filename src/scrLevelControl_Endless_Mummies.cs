/*
 * Runs an endless wave level. Runner and scarab boss templates in the scene are hidden, then
 * cloned on a timer; each clone is tracked in enemies until it dies or is removed. A wave ends
 * once its spawn quota is met and the list is empty, and after the last wave the cycle restarts
 * with faster runners. StartControl only sets a flag, Update does the real start on the next
 * frame, and spawning waits for the time keeper's game start. The level finishes at killCount
 * kills or when both crumble objects reach zero lives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_Endless_Mummies : scrLevelControlBase
{
	public GameObject[] runners;
	public GameObject runnersRoot;
	public GameObject[] scarabBosses;
	/// <summary>
	/// Total UnitDied kills across all waves needed for victory; the count is reset in
	/// DoStartControl.
	/// </summary>
	public int killCount = 15;
	public int maxEnemies = 15;
	public Interaction_Patrol[] rushers;
	public GameObject[] fires;
	public Water water;
	public bool cannotWin;
	
	protected int spawnCount = 0;
	public scrCrumble3 catapult_stage1;
	public scrCrumble3 crossbow_stage1;

	protected int unitsKilled;
	protected float timeTillSpawn;
	protected float timeTickSpawn;
	protected List<Interaction_Patrol> enemies;
	protected bool initialise;
	protected bool hasFinished;
	protected scrVoiceOverManager voManager;
	
	// Sound FX
	public scrAudioMute sfxZombies;

	// waves
	protected int currWaveIndex;
	protected int currWaveSpawns; // number of spawns of this wave
	protected int currWaveWitchSpan;
	protected int currWaveScarabBossSpan;

	protected int currWaveRedo;	// incraments each time we complete all waves. Used to increase the move speed.

	public EgyptianEndlessWaveData[] waves;

	public float timeTillSpawnBase = 5.0f;

	bool tStar;
	bool aStar;
	
	/// <summary>
	/// Last runner template index, so SpawnNewUnit avoids picking it twice in a row; -1 means none
	/// yet.
	/// </summary>
	private int lastSpawnIndex = -1;

	void Awake()
	{
		foreach ( GameObject fire in fires ) {
			fire.SetActiveRecursively( false );
		}
	}

	// Use this for initialization
	void Start () {
	
		// Replaces any Inspector-assigned runners with the Interaction_Patrol children of
		// runnersRoot, hidden so only clones take part.
		Interaction_Patrol[] runnerPatrols = runnersRoot.GetComponentsInChildren<Interaction_Patrol>();
		runners = new GameObject[ runnerPatrols.Length ];
		int count = 0;
		foreach ( Interaction_Patrol runner in runnerPatrols ) {
			runners[ count++ ] = runner.gameObject;
			runner.gameObject.SetActiveRecursively( false );
		}
		foreach ( GameObject boss in scarabBosses ) {
			boss.SetActiveRecursively( false );
		}
		if ( runners.Length > 0 ) {
			timeTillSpawn = timeTillSpawnBase;
		} else {
			// A negative delay keeps the spawn check in Update from firing when there are no
			// templates.
			timeTillSpawn = -1f;
		}
		gameStarted = false;
		
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
		
		enemies = new List<Interaction_Patrol>();

		currWaveRedo = 0;
		currWaveIndex = 0;
		currWaveSpawns = 0;
		
		// Integer division gives the spawns between bosses, e.g. 20 spawns with 4 bosses is a span
		// of 5; 0 means no bosses. waves needs at least one entry.
		currWaveScarabBossSpan = waves[ 0 ].waveSpawnScarabBoss > 0 ? waves[ 0 ].waveSpawnCount / waves[ 0 ].waveSpawnScarabBoss : 0;
	}

	// Update is called once per frame
	void Update ()
	{
		if ( initialise ) {
			initialise = false;
			DoStartControl();
		}
		else if ( levelRunning ) {
			if ( gameStarted && !hasFinished ) {
				// Checked before spawning, so reaching the kill target ends the level even
				// mid-wave.
				hasFinished = unitsKilled >= killCount;
				
				if (hasFinished)
				{
					// victory so play samurai victory line
					voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Victory, 1f, true);
				}
				else
				{
					if ( currWaveSpawns == waves[ currWaveIndex ].waveSpawnCount ) {
						if ( enemies.Count == 0 ) {
							
							MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag( "WAVE" ) + " " + ( currWaveIndex + 1 ) + " " + I18n.StringFromTag( "COMPLETE" ) );
							currWaveSpawns = 0;
							
							currWaveIndex++;
							// Wrapping to the first wave raises currWaveRedo, which SpawnNewUnit
							// adds to runner speed.
							if ( currWaveIndex >= waves.Length ) {
								currWaveIndex = 0;
								currWaveRedo++;
							}
							currWaveScarabBossSpan = waves[ currWaveIndex ].waveSpawnScarabBoss > 0 ? waves[ currWaveIndex ].waveSpawnCount / waves[ currWaveIndex ].waveSpawnScarabBoss : 0;
						}
					}
					else {
						// A spawn fires once the tick passes the delay; the next delay is interval
						// plus up to waveSpawnRandom, e.g. 3 and 2 give 3 to 5 seconds.
						if ( timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn ) {
							// play raising from tombs sfx
							sfxZombies.PlaySFXDelayed(Mathf.FloorToInt(Random.value * 2.99f) , Random.value);
							
							timeTickSpawn = 0;
							timeTillSpawn = waves[ currWaveIndex ].waveSpawnInterval + Random.value * waves[ currWaveIndex ].waveSpawnRandom;
							SpawnNewUnit();
							currWaveSpawns++;

							// Bosses don't add to currWaveSpawns but do join enemies, so the wave
							// also waits for them.
							if ( currWaveScarabBossSpan > 0 ) {
								if ( currWaveSpawns % currWaveScarabBossSpan == 0 ) {
									SpawnScarabBoss();
								}
							}
						}
						timeTickSpawn += sTK.f_deltaTime;
					}
					// check if the player has lost
					if ( ( catapult_stage1.lives == 0 && crossbow_stage1.lives == 0 ) )
					{
						// A loss sets the same flag as victory, so isFinished is true for both.
						hasFinished = true;
					}
				}
			}
			else if ( !gameStarted && sTK.b_gameStarted ) {
				gameStarted = true;
				CommenceGame();
				MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag( "ONLY_BEGINNING" ) );
			}			
		}	
	}
	
	private void CommenceGame()
	{
		foreach ( Interaction_Patrol r in rushers ) {
			r.PausePatrol( false );
		}
	}
	
	public override void StartControl()
	{
		initialise = true;
	}
	
	private void DoStartControl()
	{
		levelRunning = true;
		unitsKilled = 0;
		foreach ( GameObject r in runners ) {
			r.SetActiveRecursively( false );
		}
		sGS.RemoveLoadingScreen();
	}
	
	public override void EndControl()
	{
		levelRunning = false;
	}
	
	public override bool isFinished() {
		return hasFinished;
	}



	public override void UnitDied( Interaction_Patrol unit )
	{
		// Ignored deaths leave the unit tracked in enemies and it is not destroyed.
		if ( !gameStarted || hasFinished || sTK.b_gameOver ) {
			return;
		}
		unitsKilled++;
		enemies.Remove( unit );
		unit.CancelNavigation();
		
		Destroy( unit.gameObject, 3f );
	}
	
	/// <summary>
	/// Unlike UnitDied, removal isn't counted as a kill and also clears the unit's m_controlBase.
	/// </summary>
	public void UnitRemoved( Interaction_Patrol unit )
	{
		unit.m_controlBase = null;
		enemies.Remove( unit );
		unit.CancelNavigation();
		
		Destroy( unit.gameObject, 2f );
	}
	
	public void UnitChanged( Interaction_Patrol unit )
	{
		enemies.Add( unit );
	}
	
	private void SpawnNewUnit()
	{
		spawnCount++;
		// Random.value can be 1, so scaling by Length - 0.01 keeps the index in range; 3 templates
		// give 0 to 2.
		int index = Mathf.FloorToInt( Random.value * ( runners.Length - 0.01f ) );
		// With one template a repeat is allowed, otherwise this loop would never end.
		while (index == lastSpawnIndex && runners.Length > 1)
			index = Mathf.FloorToInt( Random.value * ( runners.Length - 0.01f ) );
		lastSpawnIndex = index;
		GameObject newUnit = Instantiate( runners[ index ] ) as GameObject;
		newUnit.transform.parent = runners[index].transform.parent;
		newUnit.transform.position = runners[ index ].transform.position + new Vector3(Random.value * 2f,0,Random.value * 2f);
		
		Interaction_Patrol patrol = newUnit.GetComponentInChildren<Interaction_Patrol>();
		patrol.m_controlBase = this;
		
		SteeringAgentComponent sac = patrol.GetComponent<SteeringAgentComponent>();
		// Base wave speed plus one per full cycle, e.g. 3.5 becomes 4.5 on the second pass.
		sac.m_maxSpeed = waves[ currWaveIndex ].waveMoveSpeed + currWaveRedo;
		
		enemies.Add( patrol );
	}
	
	private void SpawnScarabBoss()
	{
		spawnCount++;
		int index = Mathf.FloorToInt( Random.value * ( scarabBosses.Length - 0.01f ) );
		GameObject newUnit = Instantiate( scarabBosses[ index ] ) as GameObject;
		newUnit.transform.parent = scarabBosses[ index ].transform.parent;
		newUnit.transform.position = scarabBosses[ index ].transform.position + new Vector3(Random.value * 2f,0,Random.value * 2f);
		Interaction_Patrol patrol = newUnit.GetComponentInChildren<Interaction_Patrol>();
		patrol.m_controlBase = this;
		enemies.Add( patrol );
	}
	
	private void SpawnNewUnitDelayed( float delay )
	{
		StartCoroutine( _SpawnNewUnitDelayed( delay ) );
	}

	private IEnumerator _SpawnNewUnitDelayed( float delay )
	{
		yield return new WaitForSeconds( delay );
		// Spawns after the wait only if the level is still running and the game isn't over.
		if ( !sTK.b_gameOver && levelRunning ) {
			SpawnNewUnit();
		}
		yield break;
	}

	public override int GetTimeBonus () {
		float gameTime = sTK.GetGameTimeF();
		// The cast truncates, e.g. 200 seconds gives 80/15 = 5, so 5000; tStar needs at least 195
		// seconds.
		int timeBonus = 1000 * (int)(( gameTime - 120 ) / 15); // 1000 bonus for every 15 seconds over 2 minutes
		tStar = timeBonus > 4000;		
		if ( timeBonus > 0 ) {
			return timeBonus;
		}
		return 0;
	}

	public override int GetAccuracyBonus () {
		scrTowerBehaviour towerBehaviour = GetComponent<scrTowerBehaviour>();
		float accuracy = towerBehaviour.GetAccuracy();
		if ( accuracy < 0.15f ) {
			return 0;
		} else if ( accuracy < 0.35f ) {
			return 2500;
		} else if ( accuracy < 0.50f ) {
			return 5000;
		}
		// Only accuracy of 0.5 or more sets aStar, and nothing here clears it.
		aStar = true;
		return 10000;
	}

	public override int GetStarCount () {
		// Gives 1 to 3 stars from flags set by GetTimeBonus and GetAccuracyBonus, so those must
		// run first.
		int stars = 1;
		if ( aStar ) {
			stars++;
		}
		if ( tStar ) {
			stars++;
		}
		return stars;
	}
}
