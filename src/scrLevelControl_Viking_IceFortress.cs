using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Level control for scenario 'Ice Fortress' (Viking tutorial).
/// </summary>
public class scrLevelControl_Viking_IceFortress: scrLevelControlBase
{	
	/// <summary>
	/// Templates for the stage-2 waves. DoStartControl switches them off and SpawnNewUnit copies
	/// them.
	/// </summary>
	public GameObject[] runners;
	public int killCount = 15;
	public int maxEnemies = 15;
	public float timeTillSpawnBase = 5;
    public GameObject[] fires;
    public Interaction_Patrol[] rushers;
    public scrCrumble3[] witches;
	public Water water;
	public bool cannotWin;

    public scrCrumble3[] mageTowers;

    public scrCrumble3 wall1;
    public scrCrumble3 wall2;

	public GameObject[] stage1;
	public GameObject[] stage2;
	public GameObject[] stage3;

    public GameObject[] spawn1;
    public GameObject[] spawn2;
    public GameObject[] spawn3;

	public scrObjectiveArrow arrWall;

    /// <summary>
    /// The stages run 0 (mage towers), 1 (walls) and 2 (waves until UnitRemoved sets completed).
    /// </summary>
    protected int gameStage = 0;
    /// <summary>
    /// A value of 0 means the countdown has not started yet. A positive value is counting down, and
    /// reaching 0 or below advances the stage. Other code must put it back to 0 when it changes
    /// stage.
    /// </summary>
    protected float gameStageChangeDelay = 0.0f;

    protected int unitsKilled = 0;
	protected float timeTillSpawn = 5;
	protected float timeTickSpawn = 0;

	protected List<Interaction_Patrol> enemies;
	protected bool initialise = false;
	protected bool hasFinished = false;
	protected scrVoiceOverManager voManager;
	protected scrOrbitCameraController camManager;

	protected bool completed = false;

	// Start is called just once on load.
	void Awake()
	{
		// Hide all effects.
		foreach (GameObject fire in fires)
		{
			fire.SetActiveRecursively(false);
		}
    }

	// Start is called just once on init.
	void Start()
	{
        // Set initial spawn timer.
        if (runners.Length > 0)
		{
			timeTillSpawn = timeTillSpawnBase;
		}
		else
		{
			timeTillSpawn = -1;
		}

		gameStarted = false;

		// Get the time keeper.
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;

		// Get the game setup script.
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;

		// Get the vocie over manager.
		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;

		// Get the camera manager.
		camManager = FindObjectOfType(typeof(scrOrbitCameraController)) as scrOrbitCameraController;

		// Init the enemy list.
		enemies = new List<Interaction_Patrol>();

		// Limit amount of zombies on Desire HD.
		string deviceName = SystemInfo.graphicsDeviceName;
		bool IsTegra = deviceName.ToLower().Contains("tegra");
		int tegraGen = -1;

		if (PlayerPrefs.GetInt("tegraOverride", 0) == 1)
		{
			IsTegra = true;
		}
		if (PlayerPrefs.GetInt("nonTegraOverride", 0) == 1)
		{
			IsTegra = false;
		}

		if (IsTegra == true)
		{
			if (deviceName.Contains("2") == true)
			{
				tegraGen = 2;
			}
			else if (deviceName.Contains("3") == true)
			{
				tegraGen = 3;
			}
		}

        // These overrides run after detection, and the last one set wins, with overrideTegra3
        // above the others.
        if (PlayerPrefs.GetInt("overrideNonTegra", 0) == 1)
        {
            IsTegra = false;
            tegraGen = 0;
        }
        if (PlayerPrefs.GetInt("overrideTegra2", 0) == 1)
        {
            IsTegra = true;
            tegraGen = 2;
        }
        if (PlayerPrefs.GetInt("overrideTegra3", 0) == 1)
        {
            IsTegra = true;
            tegraGen = 3;
        }

		bool GL_NvidiaTegra3 = (IsTegra == true && (IsTegra == true && tegraGen >= 3)) ? true : false;

		// If acceptable GPU is present, increase carrying capacity of enemies.
		if (IsTegra == true)
		{
			// Default 15 becomes 45 on a Tegra device or when an override is set.
			maxEnemies *= 3;
		}
	}

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    void Update()
    {
        // Start the control.
		if (initialise == true)
		{
            initialise = false;
            DoStartControl();
        }
		else if (levelRunning == true)
		{
			// GamePlay Logic
			if (gameStarted == true)
			{
				if (gameStage == 0)
				{
					// On stage 0, wait until every mage tower has been destroyed.
					int takeoverCount = 0;
					foreach (scrCrumble3 tower in mageTowers)
					{
						if (tower.lives <= 0)
						{
							takeoverCount++;
						}
					}

					// An empty mageTowers array meets this at once, so stage 0 ends right away.
					if (takeoverCount == mageTowers.Length)
					{
						if (gameStageChangeDelay == 0)
						{
							// The first matching frame starts a 3-second pause and shows the
							// message once.
							gameStageChangeDelay = 3;
                            MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("HELP_ARMY_GET_INSIDE"));
						}
						else if (gameStageChangeDelay > 0)
						{
							gameStageChangeDelay -= sTK.f_deltaTime;
						}
						else if (gameStageChangeDelay < 0.1f)
						{

							// This is reached on the first frame the countdown is at or below
							// zero.
							voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Taunt, 1.0f, true);

							gameStageChangeDelay = 0;
							gameStage = 1;
                            camManager.ChangeGameCamera(1);

							// The stage-1 objects are swapped for stage-2 objects in the same
							// frame that the camera changes.
							foreach (GameObject stageObject in stage1)
							{
								stageObject.SetActiveRecursively(false);
							}
                            foreach (GameObject stageObject in stage2)
							{
								stageObject.SetActiveRecursively(true);
							}

							arrWall.Activate();
						}
					}

				}
				else if (gameStage == 1)
				{

                    if ((wall1.lives == 0) && (wall2.lives == 0))
                    {
						if (gameStageChangeDelay == 0)
						{
							// Rushers are released the moment both walls fall, before the 3-second
							// pause.
							foreach (Interaction_Patrol rusher in rushers)
							{
								rusher.PausePatrol(false);
							}

                            gameStageChangeDelay = 3;
                            MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("VICTORY_IS_OURS"));
							arrWall.Deactivate();
						}
						else if (gameStageChangeDelay > 0)
						{
							gameStageChangeDelay -= sTK.f_deltaTime;
						}
						else if (gameStageChangeDelay < 0.1f)
						{
							// Enable third stage.
							foreach (GameObject stageObject in stage3)
							{
								stageObject.SetActiveRecursively(true);
							}

							gameStageChangeDelay = 0;
							gameStage = 2;
                            camManager.ChangeGameCamera(2);
						}
                    }
                }
                else if (gameStage == 2)
				{
					if (completed == true)
					{
						if (gameStageChangeDelay == 0)
						{
							foreach (Interaction_Patrol rusher in rushers)
							{
								rusher.PausePatrol(false);
							}

                            gameStageChangeDelay = 4;
                            MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("VICTORY_IS_OURS"));

							voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Victory, 1.0f, true);
						}
						else if (gameStageChangeDelay > 0)
						{
							gameStageChangeDelay -= sTK.f_deltaTime;
						}
						else if (gameStageChangeDelay < 0.1f)
						{
							gameStageChangeDelay = 0;
							// The stage is set back to 1, but hasFinished is now true, so the
							// level reports finished.
							gameStage = 1;
							hasFinished = true;
						}
					}                   
					else
					{
						// Spawning in stage 2 only runs until completed is set by UnitRemoved.
						if ((timeTillSpawn > 0.0f) &&
							(timeTickSpawn > timeTillSpawn))
						{
							timeTickSpawn = 0.0f;
							// The next gap is 5 to 7 seconds with the default base.
							timeTillSpawn = timeTillSpawnBase + (UnityEngine.Random.value * 2);
							
							SpawnNewUnit();
						}
						
						timeTickSpawn += sTK.f_deltaTime;
					}
				}
			}
			else
			{
				if (sTK.b_gameStarted == true)
				{
					// Player has started playing.
					gameStarted = true;

					CommenceGame();
					MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("WEAKEN_WITCH_STRONGHOLD"));
				}
            }		
        }
    }

	private void CommenceGame()
	{
	}

    /// <summary>
    /// Called when the level should start.
    /// </summary>
    public override void StartControl()
    {
        // Done to run Start() for intialisation.
        initialise = true;
    }

    /// <summary>
    /// Called when the level should start.
    /// </summary>
    private void DoStartControl()
    {
        levelRunning = true;
		unitsKilled = 0;

        // Clear prefabs.
        foreach (GameObject runnerPrefab in runners)
        {
            runnerPrefab.SetActiveRecursively(false);
        }


		// Prime rushers.
		foreach (Interaction_Patrol rusher in rushers)
		{
			rusher.PausePatrol(true);
		}

		// The stage is reset here as well as in its initializer, so a restarted control begins at
		// the mage towers.
		gameStage = 0;
		
		// Remove stage 2.
		foreach (GameObject stageObject in stage2)
		{
			stageObject.SetActiveRecursively(false);
		}
		foreach (GameObject stageObject in stage3)
		{
			stageObject.SetActiveRecursively(false);
		}

        foreach (GameObject spawnTemplate in spawn1)
        {
            spawnTemplate.SetActiveRecursively(false);
        }
        foreach (GameObject spawnTemplate in spawn2)
        {
            spawnTemplate.SetActiveRecursively(false);
        }
        foreach (GameObject spawnTemplate in spawn3)
        {
            spawnTemplate.SetActiveRecursively(false);
        }
		arrWall.Deactivate();

        // Setup the start conditions for the game.
        sGS.RemoveLoadingScreen();
    }

    /// <summary>
    /// Called when the level end should start.
    /// </summary>
    public override void EndControl()
    {
        levelRunning = false;
    }

    /// <summary>
    /// Determines whether this instance is finished.
    /// </summary>
    /// <returns>
    /// <c>true</c> if this instance is finished; otherwise, <c>false</c>.
    /// </returns>
    public override bool isFinished()
    {
		// Determine finish criteria.
        return hasFinished;
    }

    /// <summary>
    /// A Unit has died.
    /// </summary>
    public override void UnitDied(Interaction_Patrol unit)
    {
        // Unlike the Frozen Dead level, deaths after hasFinished are still counted here.
        if (sTK.b_gameOver ||
			(gameStarted == false))
			return;

		if (unit.gameObject.tag == "enemyUnit")
		{
	        unitsKilled++;
		}

        enemies.Remove(unit);
        unit.CancelNavigation();
        Destroy(unit.gameObject, 3);
    }

    public void UnitRemoved(Interaction_Patrol unit)
    {
	   	// Any call ends the wave stage, whatever the unit is.
	   	completed = true;
    }

    public void UnitChanged(Interaction_Patrol unit)
    {
        enemies.Add(unit);
    }

    /// <summary>
    /// Spawns a new unit.
    /// </summary>
    private void SpawnNewUnit()
    {
		// Only spawn if there aren't too many enemies currently.
		if (enemies.Count < maxEnemies)
		{
			// Random.value can be 1.0. Scaling by Length - 0.01 keeps the index at Length - 1 or
			// below.
			int spawnIndex = Mathf.FloorToInt(UnityEngine.Random.value * (runners.Length - 0.01f));

            GameObject newEnemy;
            newEnemy = Instantiate(runners[spawnIndex]) as GameObject;
            newEnemy.transform.parent = runners[spawnIndex].transform.parent;
            newEnemy.transform.position = runners[spawnIndex].transform.position;
            // The spawn copies the template's position and facing exactly, with no random offset.
            newEnemy.transform.forward = runners[spawnIndex].transform.forward;

            Interaction_Patrol enemyScript = newEnemy.GetComponentInChildren<Interaction_Patrol>();
			enemyScript.m_controlBase = this;
			enemies.Add(enemyScript);
		}
    }

	private void SpawnNewUnitDelayed(float delay)
	{
		StartCoroutine(_SpawnNewUnitDelayed(delay));
	}

    private IEnumerator _SpawnNewUnitDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (sTK.b_gameOver == false &&
            levelRunning == true)
        {
            SpawnNewUnit();
        }
    }

    /// <summary>
    /// Determines the time bonus for performance rating.
    /// </summary>
    public override int GetTimeBonus()
    {
		float secondsTaken = sTK.GetGameTimeF();
		// For example, 180 s gives (180-120)/15 = 4, which is 4000. That does not reach the time
		// star, which needs more than 4000. 195 s gives 5000.
		int modifier = 1000 * (int)((secondsTaken-120)/15);
		// The star flag is set as a side effect, so GetStarCount depends on this having run.
		tStar = modifier > 4000;
		return (modifier > 0) ? modifier : 0;
    }

    /// <summary>
    /// Determines the accuracy bonus for performance rating.
    /// </summary>
    public override int GetAccuracyBonus()
    {
		scrTowerBehaviour tower = GetComponent<scrTowerBehaviour>();
		float accuracy = tower.GetAccuracy();

		// The bands are [0, 0.15) gives 0, [0.15, 0.35) gives 2500, [0.35, 0.5) gives 5000, and
		// 0.5 or more gives 10000 plus the accuracy star.
		if (accuracy < 0.15f)
		{
			return 0;
		}
		else if(accuracy < 0.35f)
		{
			return 2500;
		}
		else if (accuracy < 0.5f)
		{
			return 5000;
		}

        aStar = true;
		return 10000;
    }

    /// <summary>
    /// Determines the star count for performance rating.
    /// </summary>
    private bool tStar = false;
    private bool aStar = false;
    public override int GetStarCount()
    {
		// One star is always given, with one more each for the accuracy and time stars.
		int starCount = 1;
        if (aStar == true)
            starCount++;
        if (tStar == true)
            starCount++;

        return (starCount);
    }
}
