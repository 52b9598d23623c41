/*
 * Runs the scarab boss level. Start finds the boss's crumble and patrol components and pauses its
 * patrol. StartControl only raises a flag, and the next Update runs DoStartControl to mark the
 * level running. Once the time keeper reports a start the boss patrol resumes. Update then clones
 * small scarabs beside the boss at random intervals until the boss crumble, or both m_Trebuchet
 * and m_Crossbow, run out of lives.
 */
using UnityEngine;
using System.Collections.Generic;

public class scrLevelControl_Egyptian_ScarabBoss : scrLevelControlBase
{
	public bool cannotWin = false;

	protected bool initialise;
	protected bool hasFinished;
	protected int unitsKilled;

	protected scrVoiceOverManager voManager;

	public scrCrumble3 m_Trebuchet;
	public scrCrumble3 m_Crossbow;

	public int killCount = 15;
	public int maxEnemies = 15;

	public float timeTillSpawnBase = 5.0f;
	protected float timeTillSpawn;
	protected float timeTickSpawn;

	public GameObject m_SmallScarabPrefab = null;
	public GameObject m_ScarabBoss = null;
	public Vector3 m_SmallScarabSpawnOffset = new Vector3(0.0f, 0.0f, 10.0f);

	private scrCrumble3 m_ScarabBossCrumble = null;
	private ScarabBossManager m_ScarabBossManager = null;
	private Interaction_Patrol m_ScarabIP = null;

	protected List<Interaction_Patrol> enemies;

	// Use this for initialization
	void Awake()
	{
		
	}
	
	void Start()
	{
		gameStarted = false;
		
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;

		// GetComponentInChildren also searches m_ScarabBoss itself. m_ScarabIP is used at once and
		// the crumble on every frame, so both must exist.
		m_ScarabBossCrumble = m_ScarabBoss.GetComponentInChildren<scrCrumble3>();
		m_ScarabBossManager = m_ScarabBoss.GetComponentInChildren<ScarabBossManager>();
		m_ScarabIP = m_ScarabBoss.GetComponentInChildren<Interaction_Patrol>();
		m_ScarabIP.PausePatrol(true);

		// Without a prefab timeTillSpawn stays 0, which fails the > 0 test in Update, so no small
		// scarabs spawn.
		if (m_SmallScarabPrefab != null)
		{
			timeTillSpawn = timeTillSpawnBase;
		}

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
				if (m_ScarabBossCrumble.lives <= 0)
					hasFinished = true;

				if (hasFinished)
				{
					voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Victory, 1.0f, true);
				}
				else
				{
					if (timeTillSpawn > 0.0f && timeTickSpawn > timeTillSpawn)
					{
						timeTickSpawn = 0.0f;
						// The new interval is base plus up to 4 s, e.g. 5 + 0.25 × 4 = 6 s.
						timeTillSpawn = timeTillSpawnBase + Random.value * 4.0f;
						SpawnNewUnit();
					}
					timeTickSpawn += sTK.f_deltaTime;
					
					if (m_Trebuchet.lives == 0 && m_Crossbow.lives == 0)
					{
						hasFinished = true;
					}
				}
			}
			else if (!gameStarted && sTK.b_gameStarted)
			{
				gameStarted = true;
				
				CommenceGame();
				
				MessageManager.Instance().Message("objectiveHeader", I18n.GetI18nStringFromTag("EGYPT_05_KILL_SCARAB"));
			}
		}
	}

	public override bool isFinished()
	{
		return hasFinished;
	}

	void CommenceGame()
	{
		m_ScarabIP.PausePatrol(false);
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
		
		sGS.RemoveLoadingScreen();
	}

	void SpawnNewUnit() {
		
		// Only maxEnemies limits spawning here. With the default offset, each clone appears 10
		// units along z from the boss's current position.
		if (enemies.Count < maxEnemies) {

			GameObject newInstance = Instantiate(m_SmallScarabPrefab) as GameObject;
			newInstance.transform.parent = m_SmallScarabPrefab.transform.parent;
			newInstance.transform.position = m_ScarabBoss.transform.position + m_SmallScarabSpawnOffset;
			Interaction_Patrol ip = newInstance.GetComponentInChildren<Interaction_Patrol>();
			ip.m_controlBase = this;
			enemies.Add(ip);
		}
	}

	public override void UnitDied(Interaction_Patrol unit)
	{
		// Ignored before the start, after the finish or at game over, which leaves the unit
		// listed.
		if (!gameStarted || hasFinished || sTK.b_gameOver)
			return;
		
		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject, 3.0f);
	}
}
