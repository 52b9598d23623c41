/*
 * Runs a two-stage temple level. Start hides stage1, and DoStartControl, run by Update after
 * StartControl raises a flag, pauses the rushers and hides the runners, stage objects, mummy
 * spawns and spawn templates. When the time keeper reports a start, stage1 is shown and Update
 * clones spawn1 units into stage1[0] at random intervals. Stage 0 ends either on killCount kills,
 * which finishes the level, or when UnitEnteredTemple fires, which swaps the camera and stage
 * objects and starts stage 1 with spawn2 units and chance-based mummies. Stage 1 ends on killCount
 * kills or UnitReachedMummyCat, which unpauses the rushers and finishes the level after a delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_Egyptian_Temple : scrLevelControlBase
{
	public GameObject[] runners;
	public GameObject[] fires;
	public Interaction_Patrol[] rushers;
	public Water water;

	public GameObject[] stage1;
	public GameObject[] stage2;

	public GameObject[] spawn1;
	public GameObject[] spawn2;
	public GameObject[] mummySpawns;

	public float m_FirstMummySpawnWait = 7.0f;
	public float m_MummySpawnInterval = 5.0f;
	public float m_MummySpawnChance = 0.5f;

	private float m_MummySpawnTimer = 0.0f;
	private bool m_CanSpawnMummies = false;


	public bool cannotWin = false;

	protected int gameStage;
	/// <summary>
	/// A value of 0 means the stage transition has not started, a positive value counts down, and a
	/// negative value completes the transition on the next frame.
	/// </summary>
	protected float gameStageChangeDelay;

	bool tStar;
	bool aStar;

	public int killCount = 15;
	public int maxEnemies = 15;
	public float timeTillSpawnBase = 5.0f;

	protected int unitsKilled;
	protected bool completed;
	/// <summary>
	/// While true, UnitDied ignores every call; it is raised only around the bulk activation
	/// changes.
	/// </summary>
	private bool dontCountKills = false;
	private bool stage1Complete = false;
	private bool stage2Complete = false;

	protected float timeTillSpawn;
	protected float timeTickSpawn;

	/// <summary>
	/// Holds each spawned unit's max speed; it starts at 1 and grows with each spawn up to
	/// m_MaxSpeed.
	/// </summary>
	private float m_SpeedMultiplier = 1.0f;
	public float m_SpeedMultiplierIncrease = 0.05f;
	public float m_MaxSpeed = 2.0f;

	protected List<Interaction_Patrol> enemies;

	protected List<Interaction_Patrol> mummies;
	protected bool initialise;
	protected bool hasFinished;

	protected scrVoiceOverManager voManager;
	protected scrOrbitCameraController camManager;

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
		timeTillSpawn = timeTillSpawnBase;
			
		gameStarted = false;

		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
		camManager = FindObjectOfType(typeof(scrOrbitCameraController)) as scrOrbitCameraController;

		enemies = new List<Interaction_Patrol>();
		mummies = new List<Interaction_Patrol>();

		foreach (GameObject gameObj in stage1)
		{
			gameObj.SetActiveRecursively(false);
		}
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
			if (gameStarted)
			{
				if (gameStage == 0)
				{
					if (stage1Complete || unitsKilled >= killCount)
					{
						// On the first frame of the transition, start a 3 s delay, post the
						// outcome messages and empty enemies. Units still in the scene then no
						// longer count toward maxEnemies.
						if (gameStageChangeDelay == 0.0f)
						{
							gameStageChangeDelay = 3.0f;
							if (stage1Complete)
							{
								MessageManager.Instance ().Message ("objectiveHeader", I18n.GetI18nStringFromTag ("EGYPT_03_BROKEN_THROUGH"));
								MessageManager.Instance().Message("objectiveHeader", I18n.GetI18nStringFromTag("EGYPT_03_STOP_MUMMY_CAT"));
							}
							else
							{
								MessageManager.Instance().Message("objectiveHeader", I18n.GetI18nStringFromTag("EGYPT_03_SUCCESS_PROTECTED_MUMMY_CAT"));
							}
							enemies.Clear();
						}
						else if (gameStageChangeDelay > 0.0f)
						{
							gameStageChangeDelay -= sTK.f_deltaTime;
						}
						else if (gameStageChangeDelay < 0.1f)
						{
							// Only the temple path moves on to stage 1; reaching killCount in
							// stage 0 finishes the level.
							if (stage1Complete)
							{
								voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Taunt, 1.0f, true);
								gameStageChangeDelay = 0.0f;
								gameStage = 1;
								camManager.ChangeGameCamera(1);
								
								dontCountKills = true;
								
								foreach (GameObject spawn in stage1)
								{
									spawn.SetActiveRecursively(false);
								}
								
								foreach (GameObject spawn in stage2)
								{
									spawn.SetActiveRecursively(true);
								}
								
								dontCountKills = false;
								
								// gameStage is already 1, so both units come from spawn2 into
								// stage2[0], one now and one after 1 s.
								SpawnNewUnit();
								SpawnNewUnitDelayed(1.0f);
							}
							else
							{
								gameStageChangeDelay = 0.0f;
								gameStage = 1;
								hasFinished = true;
							}
						}
					}
					else
					{
						if (timeTillSpawn > 0.0f && timeTickSpawn > timeTillSpawn)
						{
							timeTickSpawn = 0.0f;
							// The stage 0 interval is base plus up to 2 s, e.g. 5 + 0.25 × 2 = 5.5
							// s.
							timeTillSpawn = timeTillSpawnBase + Random.value * 2.0f;
							SpawnNewUnit();
						}
						timeTickSpawn += sTK.f_deltaTime;
					}
				}
				else if (gameStage == 1)
				{
					// unitsKilled is not reset between stages, so with killCount 15 and 9 kills
					// from stage 0, 6 more kills end stage 1.
					if (stage2Complete || unitsKilled >= killCount)
					{
						if (gameStageChangeDelay == 0.0f)
						{
							// Rushers are released when stage 1 ends, whichever way it ended.
							for (int i = 0; i < rushers.Length; ++i)
							{
								rushers[i].PausePatrol(false);
							}
							
							gameStageChangeDelay = 4.0f;
							
							if (stage2Complete)
							{
								MessageManager.Instance().Message("objectiveHeader", I18n.GetI18nStringFromTag("EGYPT_03_FAILED_MUMMY_CAT"));
							}
							else
							{
								MessageManager.Instance().Message("objectiveHeader", I18n.GetI18nStringFromTag("EGYPT_03_SUCCESS_PROTECTED_MUMMY_CAT"));
							}
							voManager.PlayVoiceOver(VoiceOverRace.vor_Knight, VoiceOverType.vot_Victory, 1.0f, true);
						}
						else if (gameStageChangeDelay > 0.0f)
						{
							gameStageChangeDelay -= sTK.f_deltaTime;
						}
						else if (gameStageChangeDelay < 0.1f)
						{
							gameStageChangeDelay = 0.0f;
							gameStage = 1;
							hasFinished = true;
						}
					}
					else
					{
						if (timeTillSpawn > 0.0f && timeTickSpawn > timeTillSpawn)
						{
							timeTickSpawn = 0.0f;
							timeTillSpawn = timeTillSpawnBase + Random.value * 2.0f;
							SpawnNewUnit();
						}
						timeTickSpawn += sTK.f_deltaTime;
						
						// The mummy timer runs only inside this stage 1 loop. It must first exceed
						// m_FirstMummySpawnWait; after that, each m_MummySpawnInterval rolls
						// against m_MummySpawnChance. With the defaults, the first roll comes
						// about 12 s in and succeeds half the time.
						m_MummySpawnTimer += sTK.f_deltaTime;
						if (m_CanSpawnMummies)
						{
							if (m_MummySpawnTimer >= m_MummySpawnInterval)
							{
								m_MummySpawnTimer = 0.0f;
								
								if (Random.value <= m_MummySpawnChance)
								{
									SpawnNewMummy();
								}
							}
						}
						else
						{
							if (m_MummySpawnTimer > m_FirstMummySpawnWait)
							{
								m_CanSpawnMummies = true;
								m_MummySpawnTimer = 0.0f;
							}
						}
					}
				}
			}
			else
			{
				if (sTK.b_gameStarted)
				{
					gameStarted = true;
					
					CommenceGame();
					
					MessageManager.Instance().Message("objectiveHeader", I18n.GetI18nStringFromTag("EGYPT_03_PROTECT_TEMPLE"));

					// This runs after CommenceGame, so activating stage1 also activates the clone
					// just parented to stage1[0], since SetActiveRecursively reaches every child.
					foreach (GameObject gameObj in stage1)
					{
						gameObj.SetActiveRecursively(true);
					}
				}
			}
		}
	}

	void CommenceGame()
	{
		SpawnNewUnit();
		SpawnNewUnitDelayed(1.0f);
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
		
		for (int i = 0; i < rushers.Length; ++i)
		{
			rushers[i].PausePatrol(true);
		}
		
		gameStage = 0;
		dontCountKills = true;

		foreach (GameObject spawn in stage1)
		{
			spawn.SetActiveRecursively(false);
		}
		
		foreach (GameObject spawn in stage2)
		{
			spawn.SetActiveRecursively(false);
		}
		
		foreach (GameObject spawn in mummySpawns)
		{
			spawn.SetActiveRecursively(false);
		}
		
		dontCountKills = false;
		
		foreach (GameObject spawn in spawn1)
		{
			spawn.SetActiveRecursively(false);
		}

		foreach (GameObject spawn in spawn2)
		{
			spawn.SetActiveRecursively(false);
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

	public void UnitEnteredTemple()
	{
		// Ignored until the time keeper reports a start.
		if (sTK.b_gameStarted)
			stage1Complete = true;
	}
	
	public void UnitReachedMummyCat()
	{
		stage2Complete = true;
	}
	
	public override void UnitDied(Interaction_Patrol unit)
	{		
		if (dontCountKills || sTK.b_gameOver || !gameStarted)
			return;

		// Only units tagged enemyUnit add to unitsKilled and show the localized count, e.g. 3/15.
		// Other units are still unlisted and destroyed.
		if (unit.gameObject.tag == "enemyUnit")
		{
			unitsKilled++;
			MessageManager.Instance().Message("objectiveHeader", I18n.GetI18nStringFromTag("KILLED") + " " + unitsKilled + "/" + killCount + " " + I18n.GetI18nStringFromTag("EGYPTIANS_LOWERCASE") + ".");
		}

		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject, 3.0f);
	}
	
	public void UnitRemoved(Interaction_Patrol unit)
	{
		// Only sets completed; the unit stays in enemies and is not destroyed here.
		completed = true;
	}
	
	public void UnitChanged (Interaction_Patrol unit)
	{
		enemies.Add(unit);
	}
	
	void SpawnNewMummy()
	{
		// Random.Range with ints excludes the upper bound, so any mummySpawns entry can be chosen.
		// An entry without Interaction_Patrol makes this roll spawn nothing.
		GameObject spawnInstance = mummySpawns[ Random.Range(0, mummySpawns.Length) ];
		Interaction_Patrol mummySpawnIP = spawnInstance.GetComponent<Interaction_Patrol>();
		if (mummySpawnIP == null)
		{
			return;
		}
		
		GameObject newInstance = Instantiate(spawnInstance) as GameObject;
		mummySpawnIP = newInstance.GetComponent<Interaction_Patrol>();
		newInstance.transform.parent = spawnInstance.transform.parent;
		newInstance.transform.position = spawnInstance.transform.position;
		newInstance.transform.forward = spawnInstance.transform.forward;
		mummySpawnIP.m_controlBase = this;

		// Chase targets are the scrCrumble3 parts of the enemies listed at spawn time; units
		// spawned later are not added to this mummy's pool.
		List<scrCrumble3> crumbles = new List<scrCrumble3>();
		foreach (var ip in enemies)
		{
			scrCrumble3 crumble = ip.GetComponentInChildren<scrCrumble3>();
			if (crumble != null)
			{
				crumbles.Add(crumble);
			}
		}
		mummySpawnIP.m_chaseTargetPool = crumbles.ToArray();

		mummies.Add(mummySpawnIP);
	}

	void SpawnNewUnit() {
		
		if (enemies.Count < maxEnemies) {
			GameObject spawnInstance = null;
			GameObject container = null;
			
			// The stage picks the template array and the container, which is the first element of
			// stage1 or stage2.
			if (gameStage == 0) {
				spawnInstance = spawn1[ Random.Range(0, spawn1.Length) ];
				container = stage1[0];
			} else if (gameStage == 1) {
				spawnInstance = spawn2[ Random.Range(0, spawn2.Length) ];
				container = stage2[0];
			}
	
			GameObject newInstance = Instantiate(spawnInstance) as GameObject;
			newInstance.transform.parent = container.transform;
			newInstance.transform.position = spawnInstance.transform.position;
			newInstance.transform.forward = spawnInstance.transform.forward;
			Interaction_Patrol ip = newInstance.GetComponentInChildren<Interaction_Patrol>();
			ip.m_controlBase = this;

			// The unit gets the current multiplier before it grows: with the defaults, 1.0, 1.05,
			// 1.10 and so on, reaching the 2.0 cap after about 20 spawns. The multiplier grows
			// whether or not the unit has a steering component.
			SteeringAgentComponent steeringAgentComponent = ip.GetComponent<SteeringAgentComponent>();
			if (steeringAgentComponent != null)
			{
				steeringAgentComponent.m_maxSpeed = m_SpeedMultiplier;
			}
			
			m_SpeedMultiplier += m_SpeedMultiplierIncrease;
			m_SpeedMultiplier = Mathf.Min(m_SpeedMultiplier, m_MaxSpeed);

			enemies.Add(ip);
		}
	}

	void SpawnNewUnitDelayed(float delay)
	{
		StartCoroutine(_SpawnNewUnitDelayed(delay));
	}
	
	IEnumerator _SpawnNewUnitDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		// State is checked again after the wait, since the game may have ended or the level
		// stopped meanwhile.
		if (!sTK.b_gameOver && levelRunning)
		{
			SpawnNewUnit();
		}
	}
	
	public override int GetTimeBonus()
	{
		float gameTime = sTK.GetGameTimeF();
		
		// Each full 15 s past 120 s earns 1000, e.g. 150 s gives 2000, and tStar needs at least
		// 195 s. Unlike the pyramid level, there is no -99 case.
		int timeDiff = 1000 * (int)((gameTime - 120) / 15);

		tStar = timeDiff > 4000;
		
		if (timeDiff > 0)
			return timeDiff;
		
		return 0;
	}

	public override int GetAccuracyBonus()
	{
		scrTowerBehaviour tBehaviour = GetComponent<scrTowerBehaviour>();
		
		float accuracy = tBehaviour.GetAccuracy();
		
		// The tiers are the same: 0, 2500, 5000, or 10000 with the accuracy star at 0.5 or above.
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
		// Gives 1 to 3 stars; call it after both bonus methods, which set the flags.
		int starCount = 1;
		if (aStar)
			starCount++;
		if (tStar)
			starCount++;
		
		return starCount;
	}
}
