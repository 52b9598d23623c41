/*
 * Runs a three-stage siege. Destroying the drawbridge control tower opens the bridge and releases
 * the battering ram. Destroying the gate opens the keep, where waves spawn from spawn1 and spawn3
 * until UnitRemoved marks the objective completed. Each stage change in Update goes through
 * gameStageChangeDelay: entry actions run, the delay counts down on the time keeper's delta, then
 * stage, camera and stage objects switch. Two witches are cloned from spawn2 at setup and
 * respawned after death until maxWitchesSpawned is reached. StartControl only sets a flag, so
 * setup happens on the following Update, and the bonus methods must run before GetStarCount.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Level control for scenario 'Odins Treasure' (Viking tutorial).
/// </summary>
public class scrLevelControl_Viking_OdinsTreasure: scrLevelControlBase
{
	/// <summary>
	/// Wave interval for stage 2. Start sets it to 6 seconds, or to -1 when runners is empty, which
	/// keeps the wave check from ever firing even though waves draw from spawn1 and spawn3.
	/// </summary>
	protected float timeTillSpawn = 5;
	protected float timeTickSpawn = 0;
	/// <summary>
	/// Start triples this on a Tegra-class GPU, from 15 to 45.
	/// </summary>
	protected int maxEnemies = 15;
	/// <summary>
	/// Limit on witch clones over the whole level, including the two made at setup, so at most 13
	/// respawns.
	/// </summary>
	protected int maxWitchesSpawned = 15;
	protected float gameSpeedMod = 1;
	public bool cannotWin;
	public Water water;

	/// <summary>
	/// 0 is the control tower, 1 the gate, 2 the keep, and 3 comes after completion.
	/// </summary>
	protected int gameStage = 0;
	/// <summary>
	/// Zero means no transition is pending; a positive value is the seconds left before the stage
	/// switches.
	/// </summary>
	protected float gameStageChangeDelay = 0.0f;

	protected int unitsKilled = 0;

    public GameObject[] stage1;
	public GameObject[] stage2;
	public GameObject[] stage3;
	
	/// <summary>
	/// spawn1 and spawn3 supply stage-2 waves; spawn2 holds one witch template per witch slot.
	/// </summary>
	public GameObject[] spawn1;
	public GameObject[] spawn2;
	public GameObject[] spawn3;

    // Stage 1 Gate.
	public scrCrumble3 drawBridgeControlTower;
	public Animation drawBridgeAnim;
	public scrObjectiveArrow arrControlTower;

	/// <summary>
	/// Released when the drawbridge opens; if its health reaches zero while the gate stands, the
	/// level is reported finished.
	/// </summary>
	public Interaction_Patrol batteringRam;
	public scrCrumble3 batteringRamHealth;

    // Stage 2
    public GameObject[] goGateDoors;
    /// <summary>
    /// Gate whose destruction leads to the keep stage.
    /// </summary>
    public scrCrumble3 gateHealth;

    /// <summary>
    /// Witch slots; SpawnNewWitch replaces each entry with its clone, so after setup these refer to
    /// the clones, not the scene originals.
    /// </summary>
    public Interaction_Patrol[] witches;
    public scrCrumble3 barracks;
    /// <summary>
    /// Only its length and activation are used here: it gates the wave timer, and its objects are
    /// deactivated at setup.
    /// </summary>
    public GameObject[] runners;

    // Stage 3
	public scrObjectiveArrow arrBarracks;

	// Initial Flags.
	protected List<Interaction_Patrol> enemies;
	protected bool initialise = false;
	protected bool hasFinished = false;
	protected scrVoiceOverManager voManager;
	protected scrOrbitCameraController camManager;
    
    /// <summary>
    /// Set by UnitRemoved; it drives the final stage and unlocks the bonus methods.
    /// </summary>
    protected bool completed = false;
	/// <summary>
	/// Witch clones made so far, counting the initial two.
	/// </summary>
	protected int witchesSpawned = 0;

	// Start is called just once
	void Start()
	{
        // Set initial spawn timer.
        if (runners.Length > 0)
		{
			timeTillSpawn = 6;
		}
		else
		{
			timeTillSpawn = -1;
		}

		gameSpeedMod = 1;
		gameStarted = false;

		// Get the time keeper.
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;

		// Get the game setup script.
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;

		// Get the vocie over manager.
		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;

		// Get the camera manager.
		camManager = FindObjectOfType(typeof(scrOrbitCameraController)) as scrOrbitCameraController;

		// These are the scene originals; DoStartControl then replaces the slots with clones, and
		// CommenceGame activates whatever the slots hold at that point.
		foreach (Interaction_Patrol witch in witches)
		{
			witch.SetActive(false);
		}

		// Init the enemy list.
		enemies = new List<Interaction_Patrol>();

		// Limit amount of zombies on Desire HD.
		string deviceName = SystemInfo.graphicsDeviceName;
		// A GPU name containing "tegra" in any case marks the device Tegra-class; nonTegraOverride
		// is checked after tegraOverride, so it wins when both are 1.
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
			// "2" is tested before "3", so a name containing both digits yields 2.
			if (deviceName.Contains("2") == true)
			{
				tegraGen = 2;
			}
			else if (deviceName.Contains("3") == true)
			{
				tegraGen = 3;
			}
		}

		bool GL_NvidiaTegra3 = (IsTegra == true && (IsTegra == true && tegraGen >= 3)) ? true : false;

		// If acceptable GPU is present, increase carrying capacity of enemies.
		if (IsTegra == true)
		{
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
            // Setup is deferred to the frame after StartControl.
            initialise = false;
            DoStartControl();
        }
		else if (levelRunning == true)
		{
			// GamePlay Logic
			if (gameStarted == true)
			{		
				// Cleared at the start of every gameplay frame, so it is true only in a frame
				// where a branch below sets it; the battering-ram branch sets it again each frame
				// the ram stays at zero lives.
				hasFinished = false;
				if (gameStage == 0)
				{
					if (drawBridgeControlTower.lives == 0)
					{
						// A zero delay with the tower down means the stage has just been won; the
						// entry actions run here and the delay becomes 3, so the countdown branch
						// takes over on later frames.
						if (gameStageChangeDelay == 0)
						{
							drawBridgeAnim.Play("open");
							gameStageChangeDelay = 3;
							MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("COVER_BATTERING_RAM"));

							batteringRam.PausePatrol(false);
							arrControlTower.Deactivate();
						}
						else if (gameStageChangeDelay > 0)
						{
							// The last step usually lands below zero, e.g. 0.02 minus 0.033 gives
							// -0.013, which the next branch catches on the following frame.
							gameStageChangeDelay -= sTK.f_deltaTime;
						}
						else if (gameStageChangeDelay < 0.1f)
						{
							voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Taunt, 1.0f, true);
							gameStageChangeDelay = 0;
							// The delay returns to zero so the next stage's transition starts
							// fresh.
							gameStage = 1;
							camManager.ChangeGameCamera(1);

							// Remove the prev step spawn meters.
							foreach (GameObject stageObject in stage1)
							{
								stageObject.SetActiveRecursively(false);
							}

							// Enable the next level spawn meters.
							foreach (GameObject stageObject in stage2)
							{
								stageObject.SetActiveRecursively(true);
							}
						}
					}
				}
				else if (gameStage == 1)
				{
					// The gate is checked first, so once it is down the battering ram's state no
					// longer matters in this stage.
					if (gateHealth.lives == 0)
					{
						if (gameStageChangeDelay == 0)
						{
							gameStageChangeDelay = 3;
							MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("GATES_ARE_DESTROYED"));
							MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("TAKE_OVER_THE_KEEP"));

							voManager.PlayVoiceOver(VoiceOverRace.vor_Viking, VoiceOverType.vot_Taunt, 1.0f, true);

							camManager.ChangeGameCameraDelayed(1, 2);
						}
						else if (gameStageChangeDelay > 0)
						{
							gameStageChangeDelay -= sTK.f_deltaTime;
						}
						else if (gameStageChangeDelay < 0.1f)
						{
							voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Taunt, 1.0f, true);
							gameStageChangeDelay = 0;
							gameStage = 2;
							camManager.ChangeGameCamera(2);

							// Enable the final step spawn meters.
							foreach (GameObject stageObject in stage3)
							{
								stageObject.SetActiveRecursively(true);
							}
						}
					}
					else if (batteringRamHealth.lives == 0)
                    {
						// Losing the ram while the gate stands reports the level finished, unless
						// cannotWin makes isFinished return false.
						hasFinished = true;
                    }
                }
                else if (gameStage == 2)
				{
					if (completed == true)
					{
						if (gameStageChangeDelay == 0)
						{
							// A one-second pause before the level is marked finished.
							gameStageChangeDelay = 1;
						}
						else if (gameStageChangeDelay > 0)
						{
							gameStageChangeDelay -= sTK.f_deltaTime;
						}
						else if (gameStageChangeDelay < 0.1f)
						{
							gameStageChangeDelay = 0;
							gameStage = 3;
							hasFinished = true;
						}
					}                   
					else
					{
						// This interval is never re-randomised, so each wave follows the last
						// after just over 6 seconds and spawns at most one unit from each of
						// spawn1 and spawn3.
						if ((timeTillSpawn > 0.0f) &&
							(timeTickSpawn > timeTillSpawn))
						{
							timeTickSpawn = 0.0f;
							SpawnNewUnit(spawn1);
							SpawnNewUnit(spawn3);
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
					MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("DESTROY_THE_CONTROL_TOWER"));
				}
            }		
        }
    }

	private void CommenceGame()
	{
		foreach (Interaction_Patrol witch in witches)
		{
			witch.SetActive(true);
		}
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

		// Set the initial objective.
		arrControlTower.Activate();

        // Final-stage objects stay hidden until the gate falls; stage2 objects are left as placed.
        foreach (GameObject stageObject in stage3)
		{
			stageObject.SetActiveRecursively(false);
		}

		// Holds the ram still until the drawbridge opens.
		batteringRam.PausePatrol(true);

        // Templates are deactivated so that only their clones take part.
        foreach (GameObject spawnTemplate in spawn1)
        {
			spawnTemplate.SetActiveRecursively(false);
        }
        foreach (GameObject spawnTemplate in spawn2)
        {
			spawnTemplate.SetActiveRecursively(false);
        }

		// Clear prefabs.
		foreach (GameObject runnerPrefab in runners)
		{
			runnerPrefab.SetActiveRecursively(false);
		}

		// Clones the two initial witches into slots 0 and 1, so spawn2 and witches each need at
		// least two entries.
		SpawnNewWitch(0);
		SpawnNewWitch(1);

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
		// cannotWin overrides every finish condition.
		if (cannotWin == true)
			return (false);

		// Determine finish criteria.
        return hasFinished;
    }

    /// <summary>
    /// A Unit has died.
    /// </summary>
    public override void UnitDied(Interaction_Patrol unit)
    {
        // Reports before the game starts or after game over are ignored, which leaves the unit in
        // enemies.
        if (sTK.b_gameOver ||
			(gameStarted == false))
			return;

		int index = 0;
		// The dead unit is matched against each witch slot; a match schedules a clone of the same
		// spawn2 template 11 to 15 seconds later.
		if (witchesSpawned < maxWitchesSpawned)
		{
			foreach (Interaction_Patrol witch in witches)
			{
				if (witch == unit)
				{
					SpawnNewWitchDelayed(11.0f + (UnityEngine.Random.value*4), index);
				}

				index++;
			}
		}

        // Every reported death counts here, whatever its tag.
        unitsKilled++;

        enemies.Remove(unit);
        unit.CancelNavigation();
        Destroy(unit.gameObject, 2);
    }

    public void UnitRemoved(Interaction_Patrol unit)
    {
		// Records the removed unit's scrCrumble3 on the scrTowerBehaviour sharing this object,
		// then ends the keep stage; the unit is not destroyed or removed from enemies here.
		scrTowerBehaviour tower = GetComponent<scrTowerBehaviour>();
		tower.lastKilledObjective = unit.GetComponent<scrCrumble3>();

		completed = true;
    }

    /// <summary>
    /// Spawns a new unit.
    /// </summary>
    private bool SpawnNewUnit(GameObject[] spawn)
    {
		// Only spawn if there aren't too many enemies currently.
		if ((hasFinished == false) &&
			(enemies.Count < maxEnemies))
		{
	        // Random.value * (Length - 0.01) floors into 0..Length-1; with 3 templates the top
	        // index is floor(2.99) = 2.
	        int spawnIndex = Mathf.FloorToInt(UnityEngine.Random.value * (spawn.Length-0.01f));

	        // No position is passed, so the clone keeps the template's placement and takes its
	        // parent.
	        GameObject newEnemy = Instantiate(spawn[spawnIndex]) as GameObject;
	        newEnemy.transform.parent = spawn[spawnIndex].transform.parent;
			Interaction_Patrol enemyScript = newEnemy.GetComponentInChildren<Interaction_Patrol>();

			SteeringAgentComponent sac = enemyScript.GetComponent<SteeringAgentComponent>();
			enemyScript.m_controlBase = this;
			enemies.Add(enemyScript);

            // Returns true when a unit was spawned, false when hasFinished or the cap blocked it;
            // the calls in Update ignore the result.
            return (true);
        }

        return (false);
    }

	private void SpawnNewWitch(int index)
	{
        // Witch spawns skip the maxEnemies check but still enter enemies, so they count against
        // the cap for wave spawns.
        GameObject newEnemy = Instantiate(spawn2[index]) as GameObject;
        newEnemy.transform.parent = spawn2[index].transform.parent;
        Interaction_Patrol enemyScript = newEnemy.GetComponentInChildren<Interaction_Patrol>();

        enemyScript.m_controlBase = this;
		witches[index] = enemyScript;
		enemies.Add(enemyScript);

		witchesSpawned++;
    }
	
	private void SpawnNewWitchDelayed(float delay, int index)
	{
		StartCoroutine(_SpawnNewWitchDelayed(delay, index));
	}

    private IEnumerator _SpawnNewWitchDelayed(float delay, int index)
    {
        yield return new WaitForSeconds(delay);

        // The cap is checked again after the wait because several respawns can be pending at once.
        if (sTK.b_gameOver == false &&
            levelRunning == true &&
            witchesSpawned < maxWitchesSpawned)
        {
            SpawnNewWitch(index);
        }
    }

    /// <summary>
    /// Determines the time bonus for performance rating.
    /// </summary>
    public override int GetTimeBonus()
    {
		// Returns -99 when the keep was never completed, e.g. after the ram is lost.
		if (completed == false)
		{
			return -99;
		}

		float secondsTaken = sTK.GetGameTimeF();
		// Example: 185 seconds gives (185 - 120) / 15 = 4.33, truncated to 4, so 4000 points but
		// no time star, which needs more than 4000.
		int modifier = 1000 * (int)((secondsTaken-120)/15);
		tStar = modifier > 4000;
		return (modifier > 0) ? modifier : 0;
    }

    /// <summary>
    /// Determines the accuracy bonus for performance rating.
    /// </summary>
    public override int GetAccuracyBonus()
    {
		if (completed == false)
		{
			return -99;
		}

		// Below 0.15 accuracy scores 0, below 0.35 scores 2500, below 0.5 scores 5000, and 0.5 or
		// more scores 10000 and earns the accuracy star.
		scrTowerBehaviour tower = GetComponent<scrTowerBehaviour>();
		float accuracy = tower.GetAccuracy();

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
		// One star is always given, and each flag set by the bonus methods adds one, for three at
		// most.
		int starCount = 1;
        if (aStar == true)
            starCount++;
        if (tStar == true)
            starCount++;

        return (starCount);
    }
}
