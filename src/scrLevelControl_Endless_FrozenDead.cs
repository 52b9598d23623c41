/*
 * Defines per-wave spawn settings and an endless wave level. Runner, witch and troll templates are
 * hidden at start and cloned near their template positions until the current wave's spawn count is
 * reached. A wave ends once that count is reached and no tracked enemies remain. Waves then
 * advance, wrapping to the first with one speed point added per full cycle. The level finishes
 * when the kill count is reached or both stage-one defences have zero lives. StartControl defers
 * setup to the next Update, and the star flags are set only by the bonus methods.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// waveSpawnCount regular runners make up one wave. The two special counts become spacings for
/// witches and trolls. Each gap between spawns is waveSpawnInterval plus a random share of
/// waveSpawnRandom, and waveMoveSpeed sets runner speed.
/// </summary>
[System.Serializable]
public class EndlessWaveData
{
    public int waveSpawnCount;
    public int waveSpawnSpecial1;
    public int waveSpawnSpecial2;
    public float waveSpawnInterval;
    public float waveSpawnRandom;

    public float waveMoveSpeed;
}

public class scrLevelControl_Endless_FrozenDead : scrLevelControlBase
{
    // Scene Based Info
    public GameObject[] runners;
    /// <summary>
    /// Start rebuilds runners from every Interaction_Patrol object under this root.
    /// </summary>
    public GameObject runnersRoot;
    public GameObject[] witches;
    public GameObject[] trolls;
    /// <summary>
    /// Unpaused in CommenceGame.
    /// </summary>
    public Interaction_Patrol[] rushers;
    /// <summary>
    /// Hidden in Awake.
    /// </summary>
    public GameObject[] fires;
    public Water water;
    public bool cannotWin;
    protected int spawnCount;

    /// <summary>
    /// The level finishes when unitsKilled reaches this value.
    /// </summary>
    public int killCount = 15;
    public int maxEnemies = 15;

    /// <summary>
    /// The level also finishes once both of these report zero lives.
    /// </summary>
    public scrCrumble3 catapult_stage1;
    public scrCrumble3 crossbow_stage1;

    protected int unitsKilled;

    // Current Status
    protected float timeTillSpawn;
    protected float timeTickSpawn;
    /// <summary>
    /// Gap before the first spawn. Later gaps come from the wave data.
    /// </summary>
    public float timeTillSpawnBase = 5f;

    protected List<Interaction_Patrol> enemies;
    
    protected bool initialise;
    protected bool hasFinished;

    /// <summary>
    /// Stops the same runner template from being chosen twice in a row when more than one exists.
    /// </summary>
    private int lastSpawnIndex = -1;

    protected scrVoiceOverManager voManager;
    public scrAudioMute sfxZombies;

    protected int currWaveIndex;
    protected int currWaveSpawns;
    /// <summary>
    /// Spacing for witch spawns, computed as waveSpawnCount / waveSpawnSpecial1 with integer
    /// division, where 0 means none. For example, 10 spawns with 3 witches gives 3, so witches
    /// follow spawns 3, 6 and 9.
    /// </summary>
    protected int currWaveWitchSpan;
    protected int currWaveTrollSpan;
    /// <summary>
    /// Counts full passes through waves and is added to unit speed.
    /// </summary>
    protected int currWaveRedo;
    public EndlessWaveData[] waves;

    private bool tStar;
    private bool aStar;

    void Awake()
    {
        foreach (GameObject fire in fires)
        {
            fire.SetActiveRecursively(false);
        }
    }

    // Use this for initialization
    void Start()
    { 
        // Each template is deactivated so that only clones act.
        Interaction_Patrol[] runnerPatrols = runnersRoot.GetComponentsInChildren<Interaction_Patrol>();
        runners = new GameObject[runnerPatrols.Length];
        int runnerIndex = 0;
        foreach(Interaction_Patrol p in runnerPatrols)
        {
            runners[runnerIndex++] = p.gameObject;
            p.gameObject.SetActiveRecursively(false);
        }

        foreach (GameObject witch in witches)
        {
            witch.SetActiveRecursively(false);
        }

        foreach (GameObject troll in trolls)
        {
            troll.SetActiveRecursively(false);
        }

        if (runners.Length > 0)
        {
            timeTillSpawn = timeTillSpawnBase;
        }
        else
        {
            timeTillSpawn = -1;
        }

        gameStarted = false;
        sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
        sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
        voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
        enemies = new List<Interaction_Patrol>();
        currWaveRedo = 0;
        currWaveIndex = 0;
        currWaveSpawns = 0;
        // The waves array must hold at least one entry.
        currWaveWitchSpan = waves[0].waveSpawnSpecial1 > 0 ? waves[0].waveSpawnCount / waves[0].waveSpawnSpecial1 : 0;
        currWaveTrollSpan = waves[0].waveSpawnSpecial2 > 0 ? waves[0].waveSpawnCount / waves[0].waveSpawnSpecial2 : 0;

        // The cap is tripled for flagged device names. The second PlayerPrefs key wins when both
        // are set.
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
        if (initialise)
        {
            initialise = false;
            DoStartControl();
        }
        else if(levelRunning)
        {
            // Once finished, this branch stops running and hasFinished is never cleared.
            if (gameStarted && !hasFinished)
            {
                hasFinished = unitsKilled >= killCount;

                if (hasFinished)
                {
                    voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Victory, 1.0f, true);
                }
                else
                {
                    // Once the count is reached, spawning and the tick both stop until enemies is
                    // empty. That list also holds witches, trolls and units added by UnitChanged.
                    if (currWaveSpawns == waves[currWaveIndex].waveSpawnCount)
                    {
                        if (enemies.Count == 0)
                        {
                            MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("WAVE") + " " + (currWaveIndex + 1) + " " + I18n.StringFromTag("COMPLETE"));
                            currWaveSpawns = 0;
                            currWaveIndex++;
                            // Past the last wave, play wraps to the first and the cycle count
                            // rises.
                            if (currWaveIndex >= waves.Length)
                            {
                                currWaveIndex = 0;
                                currWaveRedo++;
                            }
                            currWaveWitchSpan = waves[currWaveIndex].waveSpawnSpecial1 > 0 ? waves[currWaveIndex].waveSpawnCount / waves[currWaveIndex].waveSpawnSpecial1 : 0;
                            currWaveTrollSpan = waves[currWaveIndex].waveSpawnSpecial2 > 0 ? waves[currWaveIndex].waveSpawnCount / waves[currWaveIndex].waveSpawnSpecial2 : 0;
                        }
                    }
                    else
                    {
                        // The next gap is the interval plus Random.value times waveSpawnRandom;
                        // for example, 2 and 1 give between 2 and 3 seconds. The sound index is 0
                        // to 2.
                        if (timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn)
                        {
                            sfxZombies.PlaySFXDelayed(Mathf.FloorToInt(Random.value * 2.99f), Random.value);
                            timeTickSpawn = 0;
                            timeTillSpawn = waves[currWaveIndex].waveSpawnInterval +
                                Random.value * waves[currWaveIndex].waveSpawnRandom;
                            SpawnNewUnit();
                            currWaveSpawns++;

                            // Specials spawn right after the regular spawn whose count is a
                            // multiple of the span.
                            if (currWaveWitchSpan > 0 && currWaveSpawns % currWaveWitchSpan == 0)
                            {
                                SpawnWitch();
                            }

                            if (currWaveTrollSpan > 0 && currWaveSpawns % currWaveTrollSpan == 0)
                            {
                                SpawnTroll();
                            }
                        }

                        timeTickSpawn += sTK.f_deltaTime;
                    }

                    if(catapult_stage1.lives == 0 && crossbow_stage1.lives == 0)
                    {
                        hasFinished = true;
                    }
                }
            }
            else if(!gameStarted && sTK.b_gameStarted)
            {
                gameStarted = true;
                CommenceGame();
                MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("ONLY_BEGINNING"));
            }
        }
    }

    private void CommenceGame()
    {
        foreach (Interaction_Patrol rush in rushers)
            rush.PausePatrol(false);
    }

    public override void StartControl()
    {
        initialise = true;
    }

    /// <summary>
    /// The runners were already hidden in Start, and they are hidden again here.
    /// </summary>
    private void DoStartControl()
    {
        levelRunning = true;
        unitsKilled = 0;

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
        return hasFinished;
    }
    
    /// <summary>
    /// Ignored after the level finishes. The unit is destroyed after 3 seconds.
    /// </summary>
    public override void UnitDied(Interaction_Patrol unit)
    {
        if (sTK.b_gameOver || !gameStarted || hasFinished) // If the game is over then shouldn't be able to do this 
            return;

        unitsKilled++;
        enemies.Remove(unit);
        unit.CancelNavigation();
        Destroy(unit.gameObject, 3.0f);
    }

    /// <summary>
    /// Clears the unit's link to this control, drops it from tracking without counting a kill, and
    /// destroys it after 2 seconds.
    /// </summary>
    public void UnitRemoved(Interaction_Patrol unit)
    {
        unit.m_controlBase = null;

        enemies.Remove(unit);
        unit.CancelNavigation();
        Destroy(unit.gameObject, 2.0f);
    }

    /// <summary>
    /// The unit is added without counting toward currWaveSpawns.
    /// </summary>
    public void UnitChanged(Interaction_Patrol unit)
    {
        enemies.Add(unit);
    }

    /// <summary>
    /// The index is rerolled until it differs from the last pick. Speed is waveMoveSpeed plus the
    /// cycle count, so 3 after two cycles gives 5.
    /// </summary>
    private void SpawnNewUnit()
    {
        spawnCount++;

        int index = Mathf.FloorToInt(Random.value * (runners.Length - 0.01f));
        while(runners.Length > 1 && index == lastSpawnIndex)
            index = Mathf.FloorToInt(Random.value * (runners.Length - 0.01f));

        lastSpawnIndex = index;
        GameObject newRunner = Instantiate(runners[index]) as GameObject;
        newRunner.transform.parent = runners[index].transform.parent;
        newRunner.transform.position = runners[index].transform.position + new Vector3(Random.value * 2, 0, Random.value * 2);
        Interaction_Patrol newUnit = newRunner.GetComponentInChildren<Interaction_Patrol>();
        newUnit.m_controlBase = this;
        SteeringAgentComponent agent = newUnit.GetComponent<SteeringAgentComponent>();
        agent.m_maxSpeed = waves[currWaveIndex].waveMoveSpeed + currWaveRedo;
        enemies.Add(newUnit);
    }

    /// <summary>
    /// Witches move at twice the wave speed plus cycles, so 3 after one cycle gives 7.
    /// </summary>
    private void SpawnWitch()
    {
        spawnCount++;

        int index = Mathf.FloorToInt(Random.value * (witches.Length - 0.01f));
        GameObject newWitch = Instantiate(witches[index]) as GameObject;
        newWitch.transform.parent = witches[index].transform.parent;
        newWitch.transform.position = witches[index].transform.position + new Vector3(Random.value * 2, 0, Random.value * 2);
        Interaction_Patrol newUnit = newWitch.GetComponentInChildren<Interaction_Patrol>();
        newUnit.m_controlBase = this;
        SteeringAgentComponent agent = newUnit.GetComponent<SteeringAgentComponent>();
        agent.m_maxSpeed = waves[currWaveIndex].waveMoveSpeed * 2 + currWaveRedo;
        enemies.Add(newUnit);
    }

    /// <summary>
    /// Trolls keep their template speed.
    /// </summary>
    private void SpawnTroll()
    {
        spawnCount++;
        
        int index = Mathf.FloorToInt(Random.value * (trolls.Length - 0.01f));
        GameObject newTroll = Instantiate(trolls[index]) as GameObject;
        newTroll.transform.parent = trolls[index].transform.parent;
        newTroll.transform.position = trolls[index].transform.position + new Vector3(Random.value * 2, 0, Random.value * 2);
        Interaction_Patrol newUnit = newTroll.GetComponentInChildren<Interaction_Patrol>();
        newUnit.m_controlBase = this;
        enemies.Add(newUnit);
    }

    private void SpawnNewUnitDelayed(float delay)
    {
        StartCoroutine(_SpawnNewUnitDelayed(delay));
    }

    /// <summary>
    /// After the wait, the game-over state and levelRunning are checked again before spawning.
    /// </summary>
    private IEnumerator<WaitForSeconds> _SpawnNewUnitDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (!sTK.b_gameOver && levelRunning)
        {
            SpawnNewUnit();
        }
    }

    /// <summary>
    /// Awards 1000 per full 15 seconds beyond 120, clamped at 0. For example, 200 s gives 5000, and
    /// the star needs more than 4000.
    /// </summary>
    public override int GetTimeBonus()
    {
        float gameTime = sTK.GetGameTimeF();
        int score = 1000 * (int)((gameTime - 120) / 15);
        tStar = score > 4000;
        return score > 0 ? score : 0;
    }

    /// <summary>
    /// At 0.5 or above this returns 10000 and sets the star, and 0.2 earns 2500.
    /// </summary>
    public override int GetAccuracyBonus()
    {
        scrTowerBehaviour tower = GetComponent<scrTowerBehaviour>();
        float accuracy = tower.GetAccuracy();

        if (accuracy < 0.15f)
            return 0;
        else if (accuracy < 0.35f)
            return 2500;
        else if (accuracy < 0.5f)
            return 5000;

        aStar = true;
        return 10000;
    }

    /// <summary>
    /// Adds one star each for the accuracy and time flags to the base of 1.
    /// </summary>
    public override int GetStarCount()
    {
        int retVal = 1;
        retVal += aStar ? 1 : 0;
        retVal += tStar ? 1 : 0;
        return retVal;
    }
}
