/*
 * Runs a level whose enemies are already placed under levelRoot rather than spawned. The win
 * target is the number of those enemies tagged enemyUnit. UnitDied counts tagged deaths, and
 * Update latches hasFinished once the count reaches the target. Both bonus methods return -99
 * until every target is dead, and here the time bonus rewards finishing quickly.
 */
using UnityEngine;


public class scrLevelControl_SadViking_General: scrLevelControlBase 
{
	// Data
	public int killCount = 15; // How many units to kill to win
	public int maxEnemies = 15;
	
	// Props
	public scrCrumble3[] vikings;
	public GameObject levelRoot;
	
	public GameObject[] fires;
	public Water water;
	public bool cannotWin;
	
	
	
	// Internal
	protected bool initialise;
	protected bool hasFinished;
	protected int unitsKilled;
	protected scrVoiceOverManager voManager;
	
	
	private int lastSpawnIndex = -1;
	
	
	public scrAudioMute sfxZombies;
	
	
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
		// The inspector killCount is replaced by a count of the tagged scrCrumble3 objects under
		// levelRoot. If none are tagged it is 0, and the level finishes on the first frame after
		// the game starts.
		vikings = levelRoot.GetComponentsInChildren<scrCrumble3>();
		
		killCount = 0;
		foreach (var viking in vikings)
		{
			if (viking.gameObject.tag == "enemyUnit")
				killCount ++;	
		}
		
		gameStarted = false;		
		sTK = FindObjectOfType( typeof(scrTimeKeeper) ) as scrTimeKeeper;
		sGS = FindObjectOfType( typeof(scrGameSetup) ) as scrGameSetup;
		voManager = FindObjectOfType( typeof(scrVoiceOverManager) ) as scrVoiceOverManager;
		

		
		if (Application.platform==RuntimePlatform.IPhonePlayer) {
			// On iOS, a wider set of generations keeps the fires. For the rest, water is set only
			// if present, with the iPhone 3G getting SimpleWater.
			if ( iPhoneSettings.generation == iPhoneGeneration.iPad3Gen || iPhoneSettings.generation == iPhoneGeneration.iPhone4S || iPhoneSettings.generation == iPhoneGeneration.iPad2Gen || iPhoneSettings.generation == iPhoneGeneration.Unknown )
			{
				foreach (var fire in fires)
					fire.SetActiveRecursively(true);
			}
			else
			{
				
				if (water != null)
				{
					if ( iPhoneSettings.generation != iPhoneGeneration.iPhone3G )
						water.m_WaterMode = Water.WaterMode.Simple;
					else	
						water.m_WaterMode = Water.WaterMode.SimpleWater;
				}

				foreach (var fire in fires)
					fire.SetActiveRecursively(false);
			}
		}
	}

	
	// Update is called once per frame
	void Update () {
		
		if ( initialise)
		{
			initialise = false;
			DoStartControl();
		}
		else if ( levelRunning)
		{			
            // Once hasFinished is true it is no longer recomputed.
            if (gameStarted && !hasFinished)
			{
				hasFinished = unitsKilled >= killCount;
            }
			else if ( sTK.b_gameStarted ) 
			{
				gameStarted = true;
				CommenceGame();
			}
        }
	}
	
	
	private void CommenceGame()
	{
	}
	
	
	public override void StartControl()
	{
		initialise = true;
	}
	
	private void DoStartControl()
	{
		levelRunning = true;
		
		unitsKilled = 0;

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


	public override void UnitDied(Interaction_Patrol unit)
	{	
		// Deaths after the level finished are ignored, so the count never exceeds the target.
		if ( sTK.b_gameOver || !gameStarted || hasFinished)
			return;
		
		if (unit.gameObject.tag == "enemyUnit")
			unitsKilled ++;
		
		unit.CancelNavigation();
		Destroy(unit.gameObject, 3);
	}


	
	// WINNING
	public override int GetTimeBonus()
	{
		// -99 is returned in place of a bonus while any target is still alive.
		if ( unitsKilled < killCount )
			return -99;
		
		float flSecs = sTK.GetGameTimeF();
		
		// The bonus is reversed from the river levels: 45 s gives 75/15 = 5, which is 5000 and the
		// star. 46 s gives 4000 and no star, and anything past 120 s gives 0.
		int val = 1000 * (int)((120-flSecs) / 15);
		tStar = (val > 4000);
		if ( val > 0 )
			return val;
		return 0;
	}
	
	
	public override int GetAccuracyBonus()
	{
		if ( unitsKilled < killCount )
			return -99;
		
		scrTowerBehaviour scrTB = GetComponent<scrTowerBehaviour>();
		
		float flAcc = scrTB.GetAccuracy();
		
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
		// 1 plus one per flag; the flags are set only by the two bonus methods.
		int cnt = 1;
		
		if ( aStar )
			cnt++;
		if ( tStar )
			cnt++;
		
		return cnt;
	}
}
