/*
 * Runs a kill-count level. Once the time keeper reports that play has begun, it releases a set of
 * pre-placed rushers. It then keeps spawning random copies of runner templates until unitsKilled
 * reaches killCount or both catapult_stage1 and crossbow_stage1 have lost all lives. StartControl
 * only raises a flag: the next Update does the real setup in DoStartControl, and Start must
 * already have built the runners and rushers arrays. Deaths and removals reported through UnitDied
 * and UnitRemoved keep the enemies list current, and that list caps live units at maxEnemies. The
 * bonus methods set the star flags that GetStarCount reads, so they must run first.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Level control for scenario 'Frozen Dead' (Viking tutorial).
/// </summary>
public class scrLevelControl_Viking_FrozenDead: scrLevelControlBase
{	
	public GameObject[] runners;
	public GameObject runnersRoot;
	/// <summary>
	/// Kills needed to finish; together with the number of rushers it also bounds how many units
	/// SpawnNewUnit may create.
	/// </summary>
	public int killCount = 15;
	/// <summary>
	/// Cap on entries in enemies; Start triples it on a Tegra-class GPU, so the default 15 becomes
	/// 45.
	/// </summary>
	public int maxEnemies = 15;
	/// <summary>
	/// Minimum seconds between spawns; each actual interval is this plus a random 0 to 4 seconds.
	/// </summary>
	public float timeTillSpawnBase = 5;
    public Interaction_Patrol[] rushers;
    public GameObject[] fires;
	public Water water;
	public bool cannotWin;

    /// <summary>
    /// Units created so far by SpawnNewUnit; rushers are not counted here.
    /// </summary>
    protected int spawnCount = 0;

    public scrCrumble3 catapult_stage1;
    public scrCrumble3 crossbow_stage1;

    protected int unitsKilled = 0;
	/// <summary>
	/// Current interval before the next spawn; -1 when there are no runner templates, which keeps
	/// the spawn check in Update from ever firing.
	/// </summary>
	protected float timeTillSpawn = 5;
	/// <summary>
	/// Seconds accumulated since the last spawn, advanced by the time keeper's delta.
	/// </summary>
	protected float timeTickSpawn = 0;

	/// <summary>
	/// Units counted against maxEnemies: rushers, spawned runners and any unit passed to
	/// UnitChanged.
	/// </summary>
	protected List<Interaction_Patrol> enemies;
	/// <summary>
	/// Set by StartControl and cleared by the next Update, which then calls DoStartControl.
	/// </summary>
	protected bool initialise = false;
	protected bool hasFinished = false;
	protected scrVoiceOverManager voManager;

	public scrAudioMute sfxZombies;

    // Performance.
    private bool tStar = false;
    /// <summary>
    /// This flag and tStar above are set only by GetAccuracyBonus and GetTimeBonus; nothing in this
    /// class clears them again.
    /// </summary>
    private bool aStar = false;

	/// <summary>
	/// Index of the previous template used, so SpawnNewUnit avoids the same pick twice in a row; -1
	/// allows any first pick.
	/// </summary>
	private int lastSpawnIndex = -1;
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
        // Clone spawn.
        Interaction_Patrol[] patrols = runnersRoot.GetComponentsInChildren<Interaction_Patrol>();
        // Each Interaction_Patrol under runnersRoot becomes a runner template, stored in the same
        // order and deactivated so the templates themselves never take part.
        runners = new GameObject[patrols.Length];
        int i = 0;
        foreach (Interaction_Patrol patrol in patrols)
        {
            runners[i++] = patrol.gameObject;
            patrol.gameObject.SetActiveRecursively(false);
        }
        // The clone is made after the templates are deactivated and is placed under the same
        // parent; its Interaction_Patrol components become the rushers.
        GameObject runnersRootClone = Instantiate(runnersRoot) as GameObject;
        runnersRootClone.transform.parent = runnersRoot.transform.parent;
        rushers = runnersRootClone.GetComponentsInChildren<Interaction_Patrol>();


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

		// Init the enemy list.
		enemies = new List<Interaction_Patrol>();

		// Limit amount of zombies on Desire HD.
		string deviceName = SystemInfo.graphicsDeviceName;
		// A device counts as Tegra-class when its GPU name contains "tegra" in any case; two
		// PlayerPrefs flags can force either answer, and nonTegraOverride is checked second, so it
		// wins when both are 1.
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
            initialise = false;
            // Setup runs here rather than inside StartControl, one frame after it is requested.
            DoStartControl();
        }
		else if (levelRunning == true)
		{
			// GamePlay Logic
			if ((gameStarted == true) && (hasFinished == false))
			{
				// This block runs only while hasFinished is false, so the victory voice-over below
				// plays once.
				hasFinished = (unitsKilled >= killCount) ? true : false;
				if (hasFinished == true)
				{						
					voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Victory, 1.0f, true);

                }
                else
                {

                    // Example: with timeTillSpawnBase 5, the first spawn comes once more than 5
                    // seconds have accumulated; after that each interval is 5 plus Random.value *
                    // 4, so between 5 and 9 seconds.
                    if ((timeTillSpawn > 0.0f) &&
                        (timeTickSpawn > timeTillSpawn))
                    {
						// Picks sound index 0, 1 or 2: Random.value is at most 1, so the product
						// tops out at 2.99 and floors to 2.
						sfxZombies.PlaySFXDelayed(Mathf.FloorToInt(UnityEngine.Random.value * (3 - 0.01f)), UnityEngine.Random.value);
						
                        timeTickSpawn = 0.0f;
						timeTillSpawn = timeTillSpawnBase + (UnityEngine.Random.value * 4);

                        SpawnNewUnit();
                    }

                    timeTickSpawn += sTK.f_deltaTime;
                    
					// Both structures reaching zero lives also ends the level; the bonus methods
					// return -99 in this same case.
					if ((catapult_stage1.lives == 0) &&
						(crossbow_stage1.lives == 0))
					{
						hasFinished = true;
					}
                }
			}
			else if (sTK.b_gameStarted == true)
			{
				// Player has started playing.
				gameStarted = true;

				// Releases the rushers that DoStartControl paused.
				CommenceGame();
				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("THEYRE_EVERYWHERE"));
            }		
        }
    }

	private void CommenceGame()
	{
        foreach (Interaction_Patrol rusher in rushers)
        {
            rusher.PausePatrol(false);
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

        // Clear prefabs.
        foreach (GameObject runnerPrefab in runners)
        {
            runnerPrefab.SetActiveRecursively(false);
        }

        // Rushers start paused, get this controller as m_controlBase and are entered in enemies,
        // so they count toward maxEnemies from the start.
        foreach (Interaction_Patrol rusher in rushers)
        {
            rusher.PausePatrol(true);
            rusher.m_controlBase = this;
            enemies.Add(rusher);
        }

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
        // Reports that arrive before the game starts, after game over or after the level has
        // finished are ignored, so such units are neither removed from enemies nor destroyed here.
        if (sTK.b_gameOver ||
			(gameStarted == false) ||
			(hasFinished == true))
			return;

		// Count dead.
		if (unit.gameObject.tag == "enemyUnit")
		{
	        // Only units tagged "enemyUnit" count toward killCount.
	        unitsKilled++;
	
			// With killCount 15, the progress message shows on every kill from 6 to 15; below that
			// it shows only on multiples of 5, here just at 5.
			if (unitsKilled > (killCount - 10))
				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("KILLED") + " " + unitsKilled + "/" + killCount + " " + I18n.StringFromTag("ZOMBIES_LOWERCASE") + ".");
			else if ((unitsKilled < killCount) && ((unitsKilled % 5) == 0))
				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("KILLED") + " " + unitsKilled + "/" + killCount + " " + I18n.StringFromTag("ZOMBIES_LOWERCASE") + ".");
		}

        // The unit leaves the cap count at once, while its object is destroyed three seconds
        // later.
        enemies.Remove(unit);
        unit.CancelNavigation();
        Destroy(unit.gameObject, 3);
    }

    /// <summary>
    /// Drops a unit without counting it as a kill: it is detached from this controller, removed
    /// from enemies and destroyed after two seconds.
    /// </summary>
    public void UnitRemoved(Interaction_Patrol unit)
    {
        unit.m_controlBase = null;

        enemies.Remove(unit);
        unit.CancelNavigation();
        Destroy(unit.gameObject, 2);
    }

    /// <summary>
    /// Registers a unit against the cap; List.Add does not check for an existing entry.
    /// </summary>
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
		if ((enemies.Count < maxEnemies) &&
            (spawnCount < (killCount - rushers.Length)))
		{
            // The limit above is killCount minus the number of rushers: with 15 and 5 rushers, 10
            // spawns are allowed, so spawned units plus rushers never exceed killCount.
            spawnCount++;

            // Random.value lies in 0..1, so scaling by Length - 0.01 keeps the floor within
            // 0..Length-1; with 4 templates the largest result is floor(3.99) = 3. The loop below
            // rerolls a repeat only when there is more than one template.
            int spawnIndex = Mathf.FloorToInt(UnityEngine.Random.value * (runners.Length - 0.01f));
			while ((spawnIndex == lastSpawnIndex) && (runners.Length > 1)) spawnIndex = Mathf.FloorToInt(UnityEngine.Random.value * (runners.Length - 0.01f));
			lastSpawnIndex = spawnIndex;

            // The copy takes the template's parent and position, plus a random offset of 0 to 2
            // units on x and z.
            GameObject newEnemy = Instantiate(runners[spawnIndex]) as GameObject;
            newEnemy.transform.parent = runners[spawnIndex].transform.parent;
			newEnemy.transform.position = runners[spawnIndex].transform.position + new Vector3(UnityEngine.Random.value * 2, 0, UnityEngine.Random.value * 2);

            Interaction_Patrol enemyScript = newEnemy.GetComponentInChildren<Interaction_Patrol>();
			enemyScript.m_controlBase = this;
			enemies.Add(enemyScript);
		}
    }

	private void SpawnNewUnitDelayed(float delay)
	{
		StartCoroutine(_SpawnNewUnitDelayed(delay));
	}

    /// <summary>
    /// Game over and levelRunning are checked again after the wait, since either may change while
    /// the spawn is pending.
    /// </summary>
    private IEnumerator _SpawnNewUnitDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (sTK.b_gameOver == false &&
            levelRunning == true)
        {
            SpawnNewUnit();
        }
    }

    public override int GetTimeBonus()
    {
		if ((catapult_stage1.lives == 0) &&
			(crossbow_stage1.lives == 0))
		{
			return -99;
		}

		// Example: 200 seconds gives (200 - 120) / 15 = 5.33, truncated to 5, so 5000 points and
		// the time star; 100 seconds gives -1.33, truncated to -1, so -1000, which is returned as
		// 0.
		float secondsTaken = sTK.GetGameTimeF();
		int modifier = 1000 * (int)((secondsTaken - 120) / 15);
		tStar = modifier > 4000;
		return (modifier > 0) ? modifier : 0;
    }

    public override int GetAccuracyBonus()
    {
		if ((catapult_stage1.lives == 0) &&
			(crossbow_stage1.lives == 0))
		{
			return -99;
		}

		// Accuracy comes from the scrTowerBehaviour on this object: below 0.15 scores 0, below
		// 0.35 scores 2500, below 0.5 scores 5000, and 0.5 or more scores 10000 and earns the
		// accuracy star.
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
