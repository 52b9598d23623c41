/*
 * Runs an endless siege level through two phases. Once the time keeper reports the game has
 * started, it clones runner units at a shrinking interval, each one slightly faster than the last,
 * and watches the gate's health bar. When the bar reaches zero it switches to a crown phase: it
 * tracks whether the crown is captured, sends other enemies wandering, picks the nearest unit in a
 * layer mask as the new carrier when the crown is dropped, and reports finished while the crown is
 * returned. StartControl only sets a flag, so the setup in DoStartControl runs on the next Update.
 * GetStarCount reads flags that GetTimeBonus and GetAccuracyBonus set, so those must be called
 * first.
 */
using System.Collections.Generic;
using UnityEngine;

public class scrLevelControl_Endless_DefenderOfTheCrown : scrLevelControlBase
{
    // Scene Based
    public GameObject[] runners;
    /// <summary>
    /// When true, isFinished reports false even after the crown is returned.
    /// </summary>
    public bool cannotWin;
    protected int unitsKilled;

    public GameObject[] goGateDoors;
    public UIProgressBar pbGateHealth;
    public Interaction_Patrol[] guards;
    public scrTriggerCaptureItem crown;
    public scrObjectiveArrow arrTents;
    public scrObjectiveArrow arrGate;
    public scrObjectiveArrow arrCrown;
    public scrObjectiveArrow arrReturn;
    public GameObject goReturnZone;

    // Current Statuses
    protected float timeTillSpawn;
    /// <summary>
    /// Seconds counted since the last timed spawn, compared in Update against timeTillSpawn, which
    /// is the current interval and is negative when there are no runners.
    /// </summary>
    protected float timeTickSpawn;
    /// <summary>
    /// Multiplier on each new runner's maximum speed. It grows by 0.01 per successful timed spawn,
    /// so after 50 spawns runners move at 1.5 times their template speed.
    /// </summary>
    protected float gameSpeedMod;
    /// <summary>
    /// Runners spawned by this control. UnitDied removes them, and SpawnNewUnit counts them against
    /// the cap.
    /// </summary>
    protected List<Interaction_Patrol> enemies;
    /// <summary>
    /// Start triples this cap to 60 on flagged devices.
    /// </summary>
    protected int maxEnemies = 20;

    /// <summary>
    /// Stays true until the gate bar first reads zero, so the gate-down sequence runs once.
    /// </summary>
    protected bool gateAlive;
    protected bool getCrown;
    /// <summary>
    /// Cleared each time a new carrier is sent toward a dropped crown, so the next capture reruns
    /// the wander and slow-down pass over enemies. UnitDied sets it when the carrier dies.
    /// </summary>
    protected bool hadCrown;
    protected bool firstTimeCrown;
    /// <summary>
    /// The enemy holding the crown or heading for it. When the crown is returned, its crumble
    /// component is handed to the tower.
    /// </summary>
    protected Interaction_Patrol getCrownUnit;

    protected bool initialise;
    protected bool hasFinished;

    protected scrVoiceOverManager voManager;
    protected scrOrbitCameraController camManager;

    /// <summary>
    /// Set as side effects of GetTimeBonus and GetAccuracyBonus, and read by GetStarCount.
    /// </summary>
    private bool tStar;
    private bool aStar;

    // Use this for initialization
    void Start()
    {
        if (runners.Length > 0)
        {
            // The first timed spawn comes after 7 seconds. A value of -1 keeps the timed-spawn
            // condition in Update false.
            timeTillSpawn = 7;
        }
        else
        {
            timeTillSpawn = -1;
        }

        gameSpeedMod = 1;

        gameStarted = false;
        sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
        sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
        voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
        camManager = FindObjectOfType(typeof(scrOrbitCameraController)) as scrOrbitCameraController;

        // Guards stay inactive until CommenceGame turns them on.
        foreach (Interaction_Patrol guard in guards)
        {
            guard.SetActive(false);
        }
        
        gateAlive = true;
        getCrown = false;
        hadCrown = false;
        firstTimeCrown = true;
        enemies = new List<Interaction_Patrol>();

        // The enemy cap is tripled when the lowercased graphics device name contains the checked
        // substring. The two PlayerPrefs keys force this on or off; the second check wins when
        // both are 1.
        string deviceName = SystemInfo.graphicsDeviceName;
        bool tegra = deviceName.ToLower().Contains("tegra");

        if (PlayerPrefs.GetInt("tegraOverride", 0) == 1)
            tegra = true;
        if (PlayerPrefs.GetInt("nonTegraOverride", 0) == 1)
            tegra = false;

        if (tegra)
        {
            maxEnemies *= 3;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The first Update after StartControl only does setup, and the level logic begins on the
        // following frame.
        if (initialise)
        {
            initialise = false;
            DoStartControl();
        }
        else if(levelRunning)
        {
            if (gameStarted)
            {
                // Cleared on every running frame before the crown checks, so it is true only on
                // frames where crown.isReturned holds.
                hasFinished = false;

                // The interval starts at 7 seconds and drops by 0.1 per tick while above 0.2,
                // reaching about 0.2 after roughly 68 ticks. It shrinks even when SpawnNewUnit
                // refuses because of the cap.
                if (timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn)
                {
                    timeTickSpawn = 0;

                    if (timeTillSpawn > 0.2f)
                    {
                        timeTillSpawn -= 0.1f;
                    }

                    if(SpawnNewUnit(gameSpeedMod))
                    {
                        gameSpeedMod += 0.01f;
                    }
                }

                // Time is added after the check and comes from the time keeper's delta, so a spawn
                // fires on the first frame the total exceeds the interval.
                timeTickSpawn += sTK.f_deltaTime;

                // Guards that report inactive are stopped and destroyed. The null check skips
                // entries already destroyed on earlier frames, which Unity compares equal to null.
                foreach (Interaction_Patrol guard in guards)
                {
                    if (guard != null && !guard.isActive())
                    {
                        guard.CancelNavigation();
                        Destroy(guard.gameObject);
                    }
                }

                // The exact comparison means the sequence needs the bar at precisely zero.
                // Clearing gateAlive keeps it from repeating.
                if(gateAlive && pbGateHealth.Value == 0.0f) // Once the gate is dead
                {
                    gateAlive = false;
                    MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("SAVE_THE_CROWN_PART1"));
                    MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("SAVE_THE_CROWN_PART2"));
                    pbGateHealth.Hide(true);
                    getCrown = true;
                    arrGate.Deactivate();
                    arrTents.Deactivate();
                    voManager.PlayVoiceOver(VoiceOverRace.vor_Viking, VoiceOverType.vot_Taunt, 1.0f, true);
                    camManager.ChangeGameCameraDelayed(1, 2.0f);
                }

                if(getCrown)
                {
                    // Runs on every frame the crown is held. The first capture swaps the objective
                    // arrows and enables the return zone.
                    if(crown.isCaptured) // Reset Once you have the crown
                    {
                        if(firstTimeCrown)
                        {
                            arrCrown.Deactivate();
                            arrReturn.Activate();
                            goReturnZone.active = true;
                            MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("CROWN_TAKEN_PART1"));
                            MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("CROWN_TAKEN_PART2"));
                            firstTimeCrown = false;
                            voManager.PlayVoiceOver(VoiceOverRace.vor_Viking, VoiceOverType.vot_Victory, 1.0f, true);
                        }

                        // On each new capture, every non-carrier enemy wanders and the carrier's
                        // speed is cut to 75 percent. The cut compounds if the same unit
                        // recaptures, for example 4 becomes 3 and then 2.25.
                        if(!hadCrown)
                        {
                            foreach(Interaction_Patrol enemy in enemies) // Get all patrols and get them to wander around
                            {
                                if (!enemy.hasItem)
                                {
                                    enemy.FreeWander();
                                }
                                else
                                {
                                    getCrownUnit = enemy;
                                    SteeringAgentComponent carrierAgent = enemy.GetComponent<SteeringAgentComponent>();
                                    carrierAgent.m_maxSpeed = carrierAgent.m_maxSpeed * 0.75f;
                                }
                            }
                        }

                        hadCrown = true;

                        // The finishing steps repeat every frame while the crown stays returned.
                        if (crown.isReturned)
                        {
                            goReturnZone.active = false;
                            hasFinished = true;

                            scrTowerBehaviour tower = GetComponent<scrTowerBehaviour>();
                            tower.lastKilledObjective = getCrownUnit.GetComponent<scrCrumble3>();

                            arrReturn.Deactivate();
                            getCrownUnit.PausePatrol(true);
                            voManager.PlayVoiceOver(VoiceOverRace.vor_Viking, VoiceOverType.vot_Taunt, 0f, true);
                        }
                    }
                    else if(hadCrown)
                    {
                        // Get Closest
                        Collider[] colliders = Physics.OverlapSphere(crown.transform.position, 6.0f, 262144);

                        // The search covers the layer mask within 6 units of the crown first and
                        // widens to 30 only when nothing is that close.
                        if(colliders.Length == 0)
                        {
                            colliders = Physics.OverlapSphere(crown.transform.position, 30.0f, 262144);
                        }

                        // Starting at 30 squared (900) means only colliders strictly within 30
                        // units can win. For example, one at distance 5 (squared 25) beats one at
                        // 6 (squared 36).
                        float dist = 30.0f * 30.0f;
                        float sqrDist;
                        Collider closest = null;

                        foreach(Collider col in colliders)
                        {
                            sqrDist = (col.transform.position - crown.transform.position).sqrMagnitude;
                            if(sqrDist < dist)
                            {
                                dist = sqrDist;
                                closest = col;
                            }
                        }

                        // If no collider is found, hadCrown stays true and the search repeats on
                        // the next frame.
                        if(closest != null)
                        {
                            hadCrown = false;
                            Interaction_Patrol newCarrier = closest.GetComponent<Interaction_Patrol>();
                            newCarrier.MoveToGameObject(crown.gameObject);
                            getCrownUnit = newCarrier;
                        }
                    }
                }
            }
            else if(sTK.b_gameStarted)
            {
                gameStarted = true;
                CommenceGame();
                MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("GET_INSIDE_GATES"));
            }
        }
    }

    /// <summary>
    /// Spawns four base-speed runners at 0, 2, 4 and 6 seconds, then activates the guards.
    /// </summary>
    private void CommenceGame()
    {
        SpawnNewUnit(1);
        SpawnNewUnitDelayed(2f, 1);
        SpawnNewUnitDelayed(4f, 1);
        SpawnNewUnitDelayed(6f, 1);


        foreach (Interaction_Patrol guard in guards)
        {
            guard.SetActive(true);
        }
    }

    public override void StartControl()
    {
        initialise = true;
    }

    /// <summary>
    /// The runner templates are deactivated so that only their clones act, while they remain the
    /// sources for Instantiate.
    /// </summary>
    private void DoStartControl()
    {
        levelRunning = true;
        unitsKilled = 0;

        arrReturn.Deactivate();
        goReturnZone.active = false;

        foreach (GameObject r in runners)
        {
            r.SetActiveRecursively(false);
        }

        sGS.RemoveLoadingScreen();
    }

    public override void EndControl()
    {
        levelRunning = false;
    }

    public override bool isFinished()
    {
        if(cannotWin)
        {
            return false;
        }

        return hasFinished;
    }
    
    /// <summary>
    /// Ignored before the start or after game over. A dying carrier sets hadCrown, which starts the
    /// carrier search once the crown is no longer captured. The unit is destroyed after 5 seconds.
    /// </summary>
    public override void UnitDied(Interaction_Patrol unit)
    {
        if (sTK.b_gameOver || !gameStarted) // If the game is over then shouldn't be able to do this 
            return;

        if(getCrownUnit == unit)
        {
            hadCrown = true;
        }

        unitsKilled++;
        enemies.Remove(unit);
        unit.CancelNavigation();
        Destroy(unit.gameObject, 5);
    }

    private bool SpawnNewUnit(float speedModifier)
    {
        // Returns false when the level is finished, the cap is reached or there are no runners.
        // Update then neither bumps the speed factor nor spawns.
        if(!hasFinished && enemies.Count < maxEnemies && runners.Length > 0)
        {
            // Random.value can be 1.0, so the range is scaled by Length - 0.01 to keep the index
            // below Length. For example, with 3 runners, 1.0 * 2.99 floors to 2.
            int index = Mathf.FloorToInt(Random.value * (runners.Length - 0.01f));
            GameObject newRunner = Instantiate(runners[index]) as GameObject;
            newRunner.transform.parent = runners[index].transform.parent;
            Interaction_Patrol newUnit = newRunner.GetComponentInChildren<Interaction_Patrol>();
            SteeringAgentComponent agent = newUnit.GetComponent<SteeringAgentComponent>();
            agent.m_maxSpeed = agent.m_maxSpeed * speedModifier;
            newUnit.m_controlBase = this;
            // Units spawned after the crown is captured begin wandering immediately.
            if(crown.isCaptured)
            {
                newUnit.FreeWander();
            }
            enemies.Add(newUnit);
            return true;
        }
        return false;
    }

    private void SpawnNewUnitDelayed(float delay, float speedModifier)
    {
        StartCoroutine(_SpawnNewUnitDelayed(delay, speedModifier));
    }

    /// <summary>
    /// After the wait, the game-over state and levelRunning are checked again, so a spawn queued
    /// before the level ends is dropped.
    /// </summary>
    private IEnumerator<WaitForSeconds> _SpawnNewUnitDelayed(float delay, float speedModifier)
    {
        yield return new WaitForSeconds(delay);
        
        if (!sTK.b_gameOver && levelRunning)
        {
            SpawnNewUnit(speedModifier);
        }
    }

    /// <summary>
    /// Awards 1000 per full 15 seconds beyond 120, with the cast truncating toward zero. 200 s
    /// gives 80/15 = 5.33, which becomes 5, so 5000 and a star. 100 s gives -1000, which is clamped
    /// to 0. The star needs at least 195 s.
    /// </summary>
    public override int GetTimeBonus()
    {
        float gameTime = sTK.GetGameTimeF();
        int score = 1000 * (int)((gameTime - 120) / 15);
        tStar = score > 4000;
        return score > 0 ? score : 0;
    }

    /// <summary>
    /// The tiers are below 0.15 for 0, below 0.35 for 2500, and below 0.5 for 5000. Anything higher
    /// gives 10000 and sets the star, so 0.4 earns 5000.
    /// </summary>
    public override int GetAccuracyBonus()
    {
        scrTowerBehaviour tower = GetComponent<scrTowerBehaviour>();
        float accuracy = tower.GetAccuracy();

        if(accuracy < 0.15f)
            return 0;
        else if (accuracy < 0.35f)
            return 2500;
        else if (accuracy < 0.5f)
            return 5000;

        aStar = true;
        return 10000;
    }

    /// <summary>
    /// Yields 1 to 3 stars.
    /// </summary>
    public override int GetStarCount()
    {
        int retVal = 1;
        retVal += aStar ? 1 : 0;
        retVal += tStar ? 1 : 0;
        return retVal;
    }
}
