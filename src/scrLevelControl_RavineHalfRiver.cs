/*
 * Runs a river level where runner templates are cloned into patrolling enemies on a timer, until
 * the player kills enough of them, with a delayed troll and weather that depends on the device.
 * StartControl only sets a flag, and the next Update does the setup. The controller then waits for
 * the time keeper to report the game started before it spawns two enemies and starts the
 * auto-spawn clock. Spawned units report back through UnitDied, UnitRemoved and UnitChanged, which
 * keep the enemies list that caps how many can be alive. InitLightning sets isTegra3, which Start
 * then uses to scale enemy numbers and to pick fire and water quality.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class scrLevelControl_RavineHalfRiver: scrLevelControlBase 
{
	// Data
	public int killCount = 15; // How many units to kill to win
	public int maxEnemies = 15;
	public float timeTillSpawnBase = 5; // Time till we spawn a new unit on our own
	
	// Props
	public GameObject[] runners;
	public GameObject[] fires;
	public Water water;
	public bool cannotWin;
	public GameObject troll;
	/// <summary>
	/// Seconds until the troll is switched on. Start sets it to 60–120, and it counts down only
	/// while the game is running.
	/// </summary>
	protected float trollSpawnTicker;
	
	
	// Internal
	protected int unitsKilled;
	protected float timeTillSpawn;
	protected float timeTickSpawn;
	/// <summary>
	/// Units currently alive that count toward maxEnemies. Units join on spawn or UnitChanged and
	/// leave on death or removal.
	/// </summary>
	protected List<Interaction_Patrol> enemies;
	protected bool initialise;
	protected bool hasFinished;
	protected scrVoiceOverManager voManager;
	
	// Weather
	public GameObject weatherParticles;
	public GameObject[] lightning;
	/// <summary>
	/// Lightning countdown: positive values wait, -5 to -10 means a bolt is showing, and below -10
	/// a new random wait begins.
	/// </summary>
	protected float lightningSpawnTicker;
	protected bool isTegra;
	protected bool isTegra3;
	
	// WINNING
	private bool tStar;
	/// <summary>
	/// Both star flags are set as side effects of GetTimeBonus and GetAccuracyBonus and read by
	/// GetStarCount, so the bonus methods must run first.
	/// </summary>
	private bool aStar;
	
	
	
	// Weather
	private void InitLightning()
	{
		// The GPU name is checked for "tegra" without regard to case, and PlayerPrefs flags can
		// override the result. Particles and lightning stay on only if the resolved level is 3 or
		// more.
		string str = SystemInfo.graphicsDeviceName;
		isTegra = str.ToLower().Contains("tegra");
		
		int tegraLevel = -1;
		if (PlayerPrefs.GetInt("tegraOverride", 0) == 1)
			isTegra = true;
		if (PlayerPrefs.GetInt("nonTegraOverride", 0) == 1)
			isTegra = false;
		
		if (isTegra)
		{
			// The "2" test runs first, so a name containing both digits resolves to level 2. A
			// tegra name with neither digit stays at -1.
			if (str.Contains("2"))
				tegraLevel = 2;
			else if (str.Contains("3"))
				tegraLevel = 3;
		}	
		
		// Later override keys win over earlier ones, so overrideTegra3 beats overrideTegra2, which
		// beats overrideNonTegra.
		if (PlayerPrefs.GetInt("overrideNonTegra", 0) == 1)
		{
			isTegra = false;
			tegraLevel = 0;
		}		
		if (PlayerPrefs.GetInt("overrideTegra2", 0) == 1)
		{
			isTegra = true;
			tegraLevel = 2;
		}
		if (PlayerPrefs.GetInt("overrideTegra3", 0) == 1)
		{
			isTegra = true;
			tegraLevel = 3;
		}
		
		isTegra3 = (isTegra && (isTegra && tegraLevel >= 3));

		// Weather
		if ( isTegra3 )
		{
			if (weatherParticles != null)
				weatherParticles.SetActiveRecursively(true);
			
			// Lightning
			if (lightning.Length > 0)
			{
				foreach (var bolt in lightning)
					bolt.SetActiveRecursively(false);
				lightningSpawnTicker = 0 + UnityEngine.Random.value * 60;
			}
			else
				lightningSpawnTicker = 0;
		}
		else
		{
			lightningSpawnTicker = 0;	
			if (weatherParticles != null)
			{
				weatherParticles.SetActiveRecursively(false);
				// Without full weather the particle object is destroyed, not just hidden.
				Destroy(weatherParticles);
			}
		}		
	}
		
	private void UpdateLightning()
	{
		if ( isTegra3  &&  lightning.Length > 0 )
		{
			lightningSpawnTicker -= sTK.f_deltaTime;
			// Once the countdown passes zero, one random bolt is shown and the ticker jumps to -5,
			// so this fires once per cycle. The 0.9999 factor keeps the index in range when
			// Random.value is 1: with 3 bolts, 2.9997 floors to 2.
			if ( lightningSpawnTicker < 0 &&  lightningSpawnTicker > -5 )
			{
				// Spawn it				
				int index = Mathf.FloorToInt(UnityEngine.Random.value * lightning.Length * 0.9999f);
				lightning[index].SetActiveRecursively(true);
				// Put us on stand by for 5 seconds
				lightningSpawnTicker = -5;		
			}
			
			// Five seconds after a bolt appears (ticker below -10), every bolt is hidden and a new
			// 0–60 second wait starts.
			if (lightningSpawnTicker < -10 )
			{
				foreach (var bolt in lightning)
					bolt.SetActiveRecursively(false);
				lightningSpawnTicker = 0 + UnityEngine.Random.value * 60;
			}
		}
	}
	
	
	
	// Misc
	void Awake()
	{				
		foreach (var fire in fires)
			fire.SetActiveRecursively(false);		
	}

	// Use this for initialization
	void Start () {
	
		// With no runner templates the interval is -1, which the auto-spawn check in Update treats
		// as disabled.
		if (runners.Length > 0)
			timeTillSpawn = timeTillSpawnBase;
		else // no runners? don't spawn anything.
			timeTillSpawn = -1;
		
		gameStarted = false;
		
		sTK = FindObjectOfType( typeof(scrTimeKeeper) ) as scrTimeKeeper;
		sGS = FindObjectOfType( typeof(scrGameSetup) ) as scrGameSetup;
		voManager = FindObjectOfType( typeof(scrVoiceOverManager) ) as scrVoiceOverManager;
		
		enemies = new List<Interaction_Patrol>();
		
		// Troll
		troll.SetActiveRecursively(false);
		trollSpawnTicker = 60 + UnityEngine.Random.value*60;
		
		// Initialise weather stuff
		InitLightning();
		
		// Misc - more enemies, spawning faster, on tegra3
		if (isTegra3)
		{
			// On full-weather devices the cap triples (15 becomes 45) and the first interval drops
			// to 30% (5 becomes 1.5 s). Later intervals are recomputed from timeTillSpawnBase and
			// are not scaled. A -1 interval stays negative.
			maxEnemies *= 3;	
			timeTillSpawn *= 0.3f;
		}
		
		if (Application.platform == RuntimePlatform.Android) {
			if ( isTegra3 )
			{
				foreach (var fire in fires)
					fire.SetActiveRecursively(true);
			}
			else
			{
				if (water != null)
					water.m_WaterMode = Water.WaterMode.Simple;
				foreach (var fire in fires)
					fire.SetActiveRecursively(false);
			}
		}
		
		if (Application.platform==RuntimePlatform.IPhonePlayer) {
			// On iOS, iPad 2 and unknown generations keep the fires. Other generations lose them,
			// with the iPhone 3G getting SimpleWater and the rest Simple.
			if ( iPhoneSettings.generation == iPhoneGeneration.iPad2Gen || iPhoneSettings.generation == iPhoneGeneration.Unknown )
			{
				foreach (var fire in fires)
					fire.SetActiveRecursively(true);
			}
			else
			{
				if ( iPhoneSettings.generation == iPhoneGeneration.iPhone3G )
					water.m_WaterMode = Water.WaterMode.SimpleWater;
				else
					water.m_WaterMode = Water.WaterMode.Simple;	
				
				foreach (var fire in fires)
					fire.SetActiveRecursively(false);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// StartControl only sets this flag, so setup always runs on the following frame.
		if ( initialise)
		{
			initialise = false;
			DoStartControl();
		}
		else if ( levelRunning)
		{			
            if (gameStarted)
			{
				hasFinished = false;
				
				// Auto spawns
				if ( timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn)
				{
					timeTickSpawn = 0;
					timeTillSpawn = timeTillSpawnBase + UnityEngine.Random.value * 4;
					SpawnNewUnit();
				}
				
				timeTickSpawn += sTK.f_deltaTime;
				
				// Troll
				if ( troll != null )
				{
					trollSpawnTicker -= sTK.f_deltaTime;
					if ( trollSpawnTicker < 0 )
					{
						// The troll is activated once and its reference dropped, so this block
						// never runs again.
						troll.SetActiveRecursively(true);
						troll = null;
					}
				}
				
				UpdateLightning();
            }
			else if ( sTK.b_gameStarted ) 
			{
				// Runs once, on the first frame the time keeper reports the start, to spawn the
				// opening pair and show the objective.
				gameStarted = true;
				CommenceGame();
				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("CRUSH_THE_VIKINGS"));
			}
        }
	}
	
	
	private void CommenceGame()
	{
		SpawnNewUnit();
		SpawnNewUnitDelayed(3);
	}
	
	
	public override void StartControl()
	{
		initialise = true;
	}
	
	private void DoStartControl()
	{
		levelRunning = true;
		
		unitsKilled = 0;
		
		foreach (var runner in runners)
			runner.SetActiveRecursively(false);
		
		sGS.RemoveLoadingScreen();
	}
	
	public override void EndControl()
	{
		levelRunning = false;
	}	
	
	
	public override bool isFinished()
	{
		hasFinished = unitsKilled >= killCount;
		return hasFinished;
	}	


	public override void UnitDied(Interaction_Patrol unit)
	{	
		// Deaths after game over or before the start are ignored entirely: they are neither
		// counted nor removed.
		if ( sTK.b_gameOver || !gameStarted)
			return;
		
		if (unit.gameObject.tag == "enemyUnit")
		{
			unitsKilled ++;
			// No progress message is shown on the final kill; with killCount 15 the messages run
			// 1/15 to 14/15.
			if (unitsKilled < killCount )
				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("KILLED") + " " + unitsKilled + "/" + killCount + " " + I18n.StringFromTag("UNITS") + ".");
		}
		
		// Units not tagged enemyUnit are still untracked and destroyed after 3 seconds, but they
		// do not add to the kill count.
		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject, 3);
	}


	public void UnitRemoved(Interaction_Patrol unit)
	{
		// Unlike UnitDied, this never counts a kill. It unlinks the unit from this controller and
		// destroys it after 2 seconds.
		unit.m_controlBase = null;
		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject, 2);
	}	


	public void UnitChanged(Interaction_Patrol unit)
	{
		enemies.Add(unit);
	}	


	private void SpawnNewUnit()
	{
		if (enemies.Count < maxEnemies && runners.Length > 0)
		{
			// Subtracting 0.01 keeps the index in range when Random.value is 1: with 4 templates,
			// 3.99 floors to 3.
			int spawnIndex = Mathf.FloorToInt(UnityEngine.Random.value * (runners.Length-0.01f));
			
			GameObject newGo = Instantiate(runners[spawnIndex]) as GameObject;
			newGo.transform.parent = runners[spawnIndex].transform.parent;
			
			Interaction_Patrol newPatrol = newGo.GetComponentInChildren<Interaction_Patrol>();
			newPatrol.m_controlBase = this;
			enemies.Add(newPatrol);
		}
	}	
	
	
	private void SpawnNewUnitDelayed(float delay)
	{
		StartCoroutine(_SpawnNewUnitDelayed(delay));
	}
	
   	IEnumerator _SpawnNewUnitDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);	
		// Game over and levelRunning are rechecked after the wait, so a spawn queued before the
		// level ended does not appear.
		if (!sTK.b_gameOver && levelRunning)
		{
			SpawnNewUnit();	
		}
	}

	
	
	// WINNING
	public override int GetTimeBonus()
	{
		float flSecs = sTK.GetGameTimeF();
		
		// The bonus grows with play time past 120 s in whole 15 s steps. For example, 200 s gives
		// 80/15 truncated to 5, which is 5000. The star needs more than 4000, so at least 195 s,
		// and under 120 s the bonus is 0.
		int val = 1000 * (int)((flSecs-120) / 15);
		tStar = (val > 4000);
		if ( val > 0 )
			return val;
		return 0;
	}
	
	
	public override int GetAccuracyBonus()
	{
		scrTowerBehaviour scrTB = GetComponent<scrTowerBehaviour>();
		
		float flAcc = scrTB.GetAccuracy();
		
		// Accuracy tiers: below 0.15 gives 0, below 0.35 gives 2500, below 0.5 gives 5000, and
		// anything higher gives 10000 plus the accuracy star.
		if ( flAcc < 0.15f )
			return 0;
		if ( flAcc < 0.35f )
			return 2500;
		if ( flAcc < 0.5f )
			return 5000;
		aStar = true;
		return 10000;
	}
	
	
	public override int GetStarCount()
	{	
		// One star is always given, and each bonus flag adds one, for at most three.
		int cnt = 1;
		
		if ( aStar )
			cnt++;
		if ( tStar )
			cnt++;
		
		return cnt;
	}
}
