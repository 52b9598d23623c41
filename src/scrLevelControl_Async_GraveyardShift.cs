/*
 * Runs a level whose enemies come from preplaced pools. StartControl only raises a flag, and the
 * next Update does the setup, which fills the pool itself only when the async manager is inactive.
 * StartAsyncControl deactivates every rusher and special, then re-enables killCount random rushers
 * and two random specials. UnitDied tallies tagged kills, and the scoring getters set the star
 * flags that GetStarCount reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_Async_GraveyardShift : scrLevelControlBase 
{
	protected scrVoiceOverManager voManager;
	
	public GameObject[] 		runners;
	public GameObject 			runnersRoot;
	public Interaction_Patrol[] rushers;
	public scrCrumble3[]		specials;
	public GameObject 			specialsRoot;	
	
	public GameObject[] fires;

	public Water water;

	/// <summary>
	/// Counts runner clones made by SpawnNewUnit, which is capped at killCount minus the number of
	/// pooled rushers.
	/// </summary>
	protected int spawnCount = 0;
	protected int unitsKilled;
	public int killCount = 15;
	public int maxEnemies = 15;
	
	public float timeTillSpawnBase = 5;
	protected float timeTillSpawn;
	protected float timeTickSpawn;

	protected List<Interaction_Patrol> enemies;

	protected bool initialise = false;
	protected bool hasFinished = false;	
	/// <summary>
	/// Set only by GetTimeBonus and GetAccuracyBonus; GetStarCount reads them, so both bonuses must
	/// be computed first.
	/// </summary>
	private bool tStar = false;
	private bool aStar = false;
	
	public scrAudioMute sfxZombies;	
	
	public bool cannotWin = false;
	
	private int lastSpawnIndex = -1;
	
	void Awake()
	{
		foreach(GameObject fire in fires)
			fire.SetActiveRecursively(false);
	}
	
	void Start () 
	{
		// The true argument includes inactive children, so pooled units that start switched off
		// are still found.
		rushers = runnersRoot.GetComponentsInChildren<Interaction_Patrol>(true);
		specials = specialsRoot.GetComponentsInChildren<scrCrumble3>(true);	
		timeTillSpawn = timeTillSpawnBase;
		gameStarted = false;
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;		
		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
		enemies = new List<Interaction_Patrol>();
	}
	
	void Update()
	{		
		if(initialise)
		{
			initialise = false;
			DoStartControl();			
		}
		else if(levelRunning)
		{
			if(gameStarted && !hasFinished)
			{
				// The sound index is 0 to 2 from FloorToInt(value*2.99) and is played after a
				// random delay under 1 second; the next gap is the base plus up to 4 seconds, e.g.
				// 5 to 9 with the default base.
				if(timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn)
				{
					sfxZombies.PlaySFXDelayed(Mathf.FloorToInt(Random.value*2.99f), Random.value);
					timeTickSpawn = 0;
					timeTillSpawn = timeTillSpawnBase + Random.value*4f;
				}
				timeTickSpawn += sTK.f_deltaTime;
			}
		}
	}
	
	private void CommenceGame()
	{
		foreach(Interaction_Patrol p in rushers)
			p.PausePatrol(false);	
	}
	
	public override void StartControl()
	{		
		// Setup is deferred to the next Update, which runs DoStartControl once and clears the
		// flag.
		initialise = true;		
	}
	
	private void DoStartControl()
	{
		Debug.Log("doing start control");
		levelRunning = true;
		unitsKilled = 0;
		foreach(GameObject runner in runners)
			runner.SetActiveRecursively(false);
		foreach(Interaction_Patrol p in rushers)
		{
			// Each rusher gets this controller as its m_controlBase and is tracked in enemies.
			p.m_controlBase = this;
			enemies.Add(p);
		}
		// Offsets each rusher's idle1 clip by up to 3 seconds, so the pooled units do not animate
		// in step.
		foreach(Interaction_Patrol p in rushers)
			if(p.GetComponentInChildren<Animation>() != null)
			p.GetComponentInChildren<Animation>()["idle1"].time = Random.value * 3;					
		if(!scrGameLevelAsyncManager.IsAsyncActive())
			StartAsyncControl();
		
		sGS.RemoveLoadingScreen();		
	}
	
	public override void StartAsyncControl()
	{
		Debug.Log("doing start async control");
		if(rushers.Length == 0)
			rushers = runnersRoot.GetComponentsInChildren<Interaction_Patrol>();
		foreach(Interaction_Patrol p in rushers)	
		{
			p.GetComponent<scrCrumble3>().lives = 0;
			p.gameObject.SetActiveRecursively(false);
		}
		for(int i=0; i<killCount;)
		{
			// Scaling by Length-0.01 keeps the index in range even when Random.value is 1: with 10
			// rushers, 1*9.99 floors to 9. The loop counts only picks whose lives are still 0, so
			// it ends after killCount distinct rushers and needs at least that many.
			int index = Mathf.FloorToInt(Random.value*(rushers.Length-0.01f));
			scrCrumble3 crumble = rushers[index].gameObject.GetComponent<scrCrumble3>();
			if(crumble.lives == 0)
			{
				crumble.gameObject.SetActiveRecursively(true);
				crumble.GetComponentInChildren<Animation>()["idle1"].time = Random.value * 3;
				crumble.lives = 1;
				++i;
			}			
		}
		if(specials.Length == 0)
			specials = specialsRoot.GetComponentsInChildren<scrCrumble3>();		
		foreach(scrCrumble3 special in specials)	
		{
			special.lives = 0;
			special.gameObject.SetActiveRecursively(false);
		}
		// Picks two distinct specials the same way, so specials must hold at least two entries.
		for(int i=0; i<2;)
		{
			int index = Mathf.FloorToInt(Random.value*(specials.Length-0.01f));
			scrCrumble3 special = specials[index];
			if(special.lives == 0)
			{
				special.gameObject.SetActiveRecursively(true);
				special.lives = 1;
				++i;
			}			
		}		
	}
	
	public override void EndControl()
	{
		levelRunning = false;
	}
	
	public override bool isFinished()
	{
		return hasFinished;
	}
	
	public override void UnitDied(Interaction_Patrol unit)
	{
		// Deaths after game over, before the start or after the finish are ignored entirely.
		if(sTK.b_gameOver || !gameStarted || hasFinished)
			return;
		
		if(unit.gameObject.tag == "enemyUnit")
			++unitsKilled;

		// The unit leaves the tracked list even when its tag doesn't count as a kill.
		enemies.Remove(unit);
		unit.CancelNavigation();
	}
	
	void SpawnNewUnit()
	{
		// E.g. killCount 15 with 10 pooled rushers allows at most 5 clones, and only while fewer
		// than maxEnemies are tracked.
		if(enemies.Count < maxEnemies && spawnCount < killCount - rushers.Length)
		{
			++spawnCount;
			int index = Mathf.FloorToInt(Random.value*(runners.Length-0.01f));
			// Rerolls to avoid repeating the last spawn point, unless there is only one runner.
			while(index == lastSpawnIndex && runners.Length > 1)
				index = Mathf.FloorToInt(Random.value*(runners.Length-0.01f));
			lastSpawnIndex = index;
			GameObject newRunner = Instantiate(runners[index]) as GameObject;
			newRunner.transform.parent = runners[index].transform.parent;
			// Jitters the clone up to 2 units in x and z from its template, so clones from the
			// same point do not overlap exactly.
			newRunner.transform.position = runners[index].transform.position + new Vector3(Random.value*2, 0 , Random.value*2);
			Interaction_Patrol newUnit = newRunner.GetComponentInChildren<Interaction_Patrol>();
			newUnit.m_controlBase = this;
			enemies.Add(newUnit);
		}
	}
	
	void SpawnNewUnitDelayed(float delay)
	{
		StartCoroutine(this._SpawnNewUnitDelayed(delay));
	}
	
	IEnumerator _SpawnNewUnitDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		// The state is checked again after the wait, because the game may have ended meanwhile.
		if(!sTK.b_gameOver && levelRunning)
			SpawnNewUnit() ;
	}

	
	public override int GetTimeBonus()
	{
		float time = sTK.GetGameTimeF();
		// The integer cast truncates the quotient before the 1000 multiplier: 200 s gives
		// (80/15)=5, so 5000 and a time star; 180 s gives 4000 and no star; 100 s truncates -1.33
		// to -1 and returns 0.
		int timeBonus = (int)( (time - (15*8))/15 ) * (1000);
		tStar = timeBonus>4000;
		if(timeBonus>0)
			return timeBonus; 
		return 0;
	}
	
	public override int GetAccuracyBonus()
	{
		scrTowerBehaviour tower = GetComponent<scrTowerBehaviour>();
		// E.g. accuracy 0.2 earns 2500 and 0.4 earns 5000; only 0.5 or more earns 10000 and the
		// accuracy star.
		float accuracy = tower.GetAccuracy();
		if(accuracy<0.15f)
			return 0;
		if(accuracy<0.35f)
			return 2500;
		if(accuracy<0.5f)
			return 5000;
		aStar = true;
		return 10000;
	}
	
	public override int GetStarCount()
	{
		// One star is always awarded, so the result is 1 to 3.
		int starCount = 1;
		if(aStar)
			++starCount;
		if(tStar)
			++starCount;
		return starCount;
	}	
}
