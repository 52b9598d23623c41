/*
 * Runs a boat level with the same flow as the non-endless controller. A deferred setup hides the
 * templates, two opening boats arrive three seconds apart once the time keeper starts the game,
 * and timed clones follow on an interval that drops by 0.1 s each time. Kills of tagged units
 * count toward killCount for isFinished, and the scoring getters set the star flags that
 * GetStarCount reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_Endless_CrescentMoonBay : scrLevelControlBase 
{
	public GameObject[] crews;	
	public GameObject[] boats;	

	public GameObject[] fires;

	public Water water;

	protected int unitsKilled;
	public int killCount = 15;
	
	public scrObjectiveArrow arrTents;
	public scrObjectiveArrow arrGate;
	public scrObjectiveArrow arrCrown;
	public scrObjectiveArrow arrReturn;
	public GameObject goReturnZone;
	
	protected float timeTillSpawn;
	protected float timeTickSpawn;

	protected List<Interaction_Patrol> enemies;
	
	protected bool gateAlive = false;
	
	protected bool getCrown = false;
	protected bool hadCrown = false;
	protected bool firstTimeCrown = false;
	protected Interaction_Patrol getCrownUnit;
	
	protected bool initialise = false;
	protected bool hasFinished = false;

	protected scrVoiceOverManager voManager;
	
	private bool tStar = false;
	private bool aStar = false;
	
	public bool cannotWin = false;

	void Awake()
	{
		foreach(GameObject fire in fires)
			fire.SetActiveRecursively(false);
	}
	
	void Start () 
	{
		// Without boat templates the interval is -1, so Update never spawns on a timer.
		if(boats.Length>0)
			timeTillSpawn = 15;
		else
			timeTillSpawn = -1;
		gameStarted = false;
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;		
		voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
		enemies = new List<Interaction_Patrol>();
		
		// Fires start off from Awake; only the device-generation branch here can switch them on.
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			if(iPhoneSettings.generation == iPhoneGeneration.iPad2Gen || 
			   iPhoneSettings.generation == iPhoneGeneration.Unknown) // fire for ipad 2 and unknown devices(simulator)
			{
				foreach(GameObject fire in fires)
					fire.SetActiveRecursively(true);
			}
			else
			{
				if(iPhoneSettings.generation == iPhoneGeneration.iPhone3G) //cheap water for iphone 3G
				{
					water.m_WaterMode = Water.WaterMode.Simple;
				}
				else //standard
				{
					water.m_WaterMode = Water.WaterMode.Reflective;
				}
				
				foreach(GameObject fire in fires)
					fire.SetActiveRecursively(false);
			}
		}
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
			if(gameStarted)
			{
				// Reset every running frame; only isFinished sets it again, so the finished guard
				// in SpawnNewUnit lasts until the next Update.
				hasFinished = false;
				if(timeTillSpawn > 0 && timeTickSpawn > timeTillSpawn)
				{
					timeTickSpawn = 0;
					// E.g. gaps of 15, 14.9, 14.8 s and so on; after about 150 spawns the interval
					// is no longer positive and timed spawning ends.
					timeTillSpawn -= 0.1f;
					SpawnNewUnit();
					
				}
				timeTickSpawn += sTK.f_deltaTime;
			}
			else if(sTK.b_gameStarted)
			{
				// Setting this first means the start branch runs once; later frames take the
				// spawning path.
				gameStarted = true;
				CommenceGame();
				MessageManager.Instance().Message("objectiveHeader",I18n.StringFromTag ("SMITE_THEE_SHIPS"));
			}
		}
	}
	
	private void CommenceGame()
	{
		//Two ships spawn in
		SpawnNewUnit();
		// The second opening boat waits 3 seconds in a coroutine.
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
		foreach(GameObject crew in crews)
			crew.SetActiveRecursively(false);
		foreach(GameObject boat in boats)
			boat.SetActiveRecursively(false);	
		
		sGS.RemoveLoadingScreen();		
	}
	
	public override void EndControl()
	{
		levelRunning = false;
	}
	
	public override bool isFinished()
	{
		// Recomputed on every call from the kill tally, so it turns true once killCount kills are
		// reached.
		hasFinished = unitsKilled >= killCount;		
		return hasFinished;
	}
	
	public override void UnitDied(Interaction_Patrol unit)
	{
		if(sTK.b_gameOver || !gameStarted)
			return;
		
		if(unit.gameObject.tag == "enemyUnit")
		{
			++unitsKilled;
			// No count is shown for the final kill; e.g. 14/15 is the last message when killCount
			// is 15.
			if(unitsKilled < killCount)
				MessageManager.Instance().Message("objectiveHeader",I18n.StringFromTag ("KILLED") + " "+unitsKilled + "/" + killCount+ " " + I18n.StringFromTag ("BOATS")+".");
		}

		// Any dying unit is dropped from tracking, whether or not its tag counted as a kill.
		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject,3);
	}
	
	public void UnitRemoved(Interaction_Patrol unit)
	{
		// Unlike UnitDied, this counts no kill and destroys the unit after 2 seconds instead of 3.
		unit.m_controlBase = null;
		enemies.Remove(unit);
		unit.CancelNavigation();
		Destroy(unit.gameObject,2);		
	}
	
	public void UnitChanged(Interaction_Patrol unit)
	{
		enemies.Add(unit);		
	}
	
	void SpawnNewUnit()
	{
		if(!hasFinished)
		{
			// The enemy cap is fixed at 15 here and doesn't use killCount.
			if(enemies.Count < 15 && boats.Length > 0)
			{
				// With 4 templates, Random.value of 1 gives 3.99, which floors to 3, so the last
				// index is still valid.
				int index = Mathf.FloorToInt(Random.value*(boats.Length-0.01f));
				GameObject newBoat = Instantiate(boats[index]) as GameObject;
				newBoat.transform.parent = boats[index].transform.parent;
				Interaction_Patrol newUnit = newBoat.GetComponentInChildren<Interaction_Patrol>();
				// The clone holds this controller as its m_controlBase and is added to enemies for
				// the cap.
				newUnit.m_controlBase = this;
				enemies.Add(newUnit);
			}
		}
	}
	
	void SpawnNewUnitDelayed(float delay)
	{
		StartCoroutine(this._SpawnNewUnitDelayed(delay));
	}
	
	IEnumerator _SpawnNewUnitDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		// The game-over and running state is checked again, since the wait may outlast the level.
		if(!sTK.b_gameOver && levelRunning)
			SpawnNewUnit() ;
	}

	
	public override int GetTimeBonus()
	{
		float time = sTK.GetGameTimeF();
		// E.g. 150 s gives (30/15)=2, so 2000; a bonus above 4000 needs a game time of at least
		// 195 s.
		int timeBonus = (int)( (time - (15*8))/15 ) * (1000);
		tStar = timeBonus>4000;
		if(timeBonus>0)
			return timeBonus; 
		return 0;
	}
	
	public override int GetAccuracyBonus()
	{
		// Reads this object's tower component, so a scrTowerBehaviour must sit on the same object.
		scrTowerBehaviour tower = GetComponent<scrTowerBehaviour>();
		float accuracy = tower.GetAccuracy();
		if(accuracy<0.15f)
			return 0;
		if(accuracy<0.35f)
			return 2500;
		if(accuracy<0.5f)
			return 5000;
		// Reaching here means accuracy is at least 0.5, which is the only case that sets the
		// accuracy star.
		aStar = true;
		return 10000;
	}
	
	public override int GetStarCount()
	{
		// One star is always awarded, with one more for each star flag set by the bonus getters.
		int starCount = 1;
		if(aStar)
			++starCount;
		if(tStar)
			++starCount;
		return starCount;
	}	
}
