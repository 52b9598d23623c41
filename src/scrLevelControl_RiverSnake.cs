/*
 * Runs a river level where boat templates are cloned on a timer until ten boats are sunk.
 * StartControl sets a flag that the next Update turns into setup, and spawning begins only once
 * the time keeper reports the game started. Boats report through BoatDied, which counts a kill
 * only when the boat has no lives left. BoatDied always removes the boat from the enemies list,
 * which caps live boats at 15.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class scrLevelControl_RiverSnake: scrLevelControlBase 
{
	// Data
	protected int killCount = 10; // How many units to kill to win
	
	// Props
	public GameObject[] crews;
	
	public GameObject[] boats;
	public GameObject[] fires;
	public Water water;
	public bool cannotWin;
	
	
	
	// Internal
	protected int unitsKilled;
	public scrObjectiveArrow arrTents;
	public GameObject riverPath;
	
	// Timers
	protected float timeTillSpawn;
	protected float timeTickSpawn;
	
	/// <summary>
	/// Live boats; SpawnNewUnit compares their count with a fixed cap of 15.
	/// </summary>
	protected List<scrBoatWakeFake> enemies;
	protected bool initialise;
	protected bool hasFinished;
	protected scrVoiceOverManager voManager;
	
	
	// WINNING
	private bool tStar;
	private bool aStar;
	
	
	
	// Misc
	void Awake()
	{				
		foreach (var fire in fires)
			fire.SetActiveRecursively(false);		
	}

	// Use this for initialization
	void Start () {
	
		// The first auto spawn comes after 14 s and later ones every 13–15 s. A value of -1
		// disables auto spawning when there are no templates.
		if (boats.Length > 0)
			timeTillSpawn = 14;
		else // no boats? don't spawn anything.
			timeTillSpawn = -1;
		
		gameStarted = false;
		
		sTK = FindObjectOfType( typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS = FindObjectOfType( typeof(scrGameSetup)) as scrGameSetup;
		voManager = FindObjectOfType( typeof(scrVoiceOverManager)) as scrVoiceOverManager;

		enemies = new List<scrBoatWakeFake>();

		
		// On iOS, iPad 2 and unknown generations keep the fires and other generations drop them,
		// with the iPhone 3G getting SimpleWater. Every other platform enables all fires.
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			if ( iPhoneSettings.generation == iPhoneGeneration.iPad2Gen || iPhoneSettings.generation == iPhoneGeneration.Unknown )
			{
				foreach (var fire in fires)
					fire.SetActiveRecursively(true);
			}
			else
			{
				if ( iPhoneSettings.generation != iPhoneGeneration.iPhone3G )
					water.m_WaterMode = Water.WaterMode.Simple;
				else	
					water.m_WaterMode = Water.WaterMode.SimpleWater;
				foreach (var fire in fires)
					fire.SetActiveRecursively(false);
			}
		}
		else
		{
			foreach (var fire in fires)
				fire.SetActiveRecursively(true);		
		}
	}

	
	// Update is called once per frame
	void Update () {
		
		if ( initialise)
		{
			initialise = false;;
			DoStartControl();
		}
		else if ( levelRunning)
		{			
            if (gameStarted)
			{
				// hasFinished is cleared on each running frame and set again only by isFinished.
				hasFinished = false;
				
				// Auto spawns
				if ( timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn)
				{
					timeTickSpawn = 0;
					timeTillSpawn = 13 + UnityEngine.Random.value*2;
					SpawnNewUnit();
				}
				
				timeTickSpawn += sTK.f_deltaTime;
            }
			else if ( sTK.b_gameStarted ) 
			{
				gameStarted = true;
				CommenceGame();
				MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("TAKE_OUT_BOATS"));
			}
        }
	}
	
	
	private void CommenceGame()
	{
		SpawnNewUnit();
	}
	
	
	public override void StartControl()
	{
		initialise = true;
	}
	
	private void DoStartControl()
	{
		levelRunning = true;
		
		unitsKilled = 0;
		
		foreach (var crew in crews)
			crew.SetActiveRecursively(false);	

		// Crew and boat templates are hidden so that only clones take part.
		foreach (var boat in boats)
			boat.SetActiveRecursively(false);	
		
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


	public override void BoatDied(scrBoatWakeFake unit)
	{	
		if ( sTK.b_gameOver || !gameStarted)
			return;


		// Reports arriving after EndControl are ignored.
		if ( levelRunning)
		{			
			// A boat reported with lives remaining is still removed and destroyed after 3 s but is
			// not counted. No message is shown on the tenth kill.
			if (unit.health.lives == 0)
			{
				unitsKilled++;
				if (unitsKilled < killCount )
					MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("KILLED") + " " + unitsKilled + "/" + killCount + " " + I18n.StringFromTag("BOATS") + ".");
			}
			

			enemies.Remove(unit);
			Destroy(unit.gameObject, 3);
		}
	}



	private void SpawnNewUnit()
	{
		// Spawning stops at 15 live boats, or whenever hasFinished is set.
		if (!hasFinished && enemies.Count < 15)
		{
			// Subtracting 0.01 keeps the index below boats.Length even when Random.value is
			// exactly 1.
			int spawnIndex = Mathf.FloorToInt(UnityEngine.Random.value * (boats.Length-0.01f));
			
			GameObject newGo = Instantiate(boats[spawnIndex]) as GameObject;
			newGo.transform.parent = boats[spawnIndex].transform.parent;
			
			scrBoatWakeFake newBoat = newGo.GetComponentInChildren<scrBoatWakeFake>();			
			newBoat.m_controlBase = this;
			enemies.Add(newBoat);
		}
	}	
	
	
	private void SpawnNewUnitDelayed(float delay)
	{
		StartCoroutine(_SpawnNewUnitDelayed(delay));
	}
	
   	IEnumerator _SpawnNewUnitDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);	
		// Rechecked after the wait so that a queued boat does not appear after game over or once
		// the level stops.
		if ( !sTK.b_gameOver && levelRunning)
		{
			SpawnNewUnit();	
		}
	}
	
	
	// WINNING
	public override int GetTimeBonus()
	{
		float flSecs = sTK.GetGameTimeF();
		
		// The bonus is 1000 for each full 15 s beyond 120 s, so 150 s gives 2000. The star needs
		// at least 195 s.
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
		
		// Below 0.15 gives 0, below 0.35 gives 2500, below 0.5 gives 5000, and otherwise 10000 and
		// the accuracy star.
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
		// The star count is 1 plus one per flag, and the flags are set only by the bonus methods.
		int cnt = 1;
		
		if ( aStar )
			cnt++;
		if ( tStar )
			cnt++;
		
		return cnt;
	}
}
