/*
 * Runs a level with exactly one live runner at a time, cloned from a random template, until
 * killCount runners are killed. Update polls the current runner each frame. When its crumble
 * component reaches zero lives, the kill is counted and the runner is detached but left in the
 * scene. When its patrol goes inactive, the runner is destroyed without being counted. Either way
 * a replacement spawns after up to 2 seconds, and weather and lightning follow the same device
 * check as the other river levels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class scrLevelControl_Runners: scrLevelControlBase 
{
	// Data
	public int killCount = 5; // How many units to kill to win
	/// <summary>
	/// I18n tag used for the unit name in the progress message.
	/// </summary>
	public string runnerTag = "RUNNERS";
	
	// Props
	public GameObject[] runners;

	
	// Internal
	protected GameObject currRunnerGo;
	/// <summary>
	/// References to the live runner. All three are cleared together when it is detached or
	/// destroyed.
	/// </summary>
	protected scrCrumble3 currRunnerCrumble;
	protected Interaction_Patrol currRunnerInteraction;
	
	protected int runnersKilled;
	protected bool initialise;
	
	// Weather
	public GameObject weatherParticles;
	public GameObject[] lightning;
	protected float lightningSpawnTicker;
	protected bool isTegra;
	protected bool isTegra3;
	
	
	
	// Weather
	private void InitLightning()
	{
		string str = SystemInfo.graphicsDeviceName;
		isTegra = str.ToLower().Contains("tegra");
		
		int tegraLevel = -1;
		if (PlayerPrefs.GetInt("tegraOverride", 0) == 1)
			isTegra = true;
		if (PlayerPrefs.GetInt("nonTegraOverride", 0) == 1)
			isTegra = false;
		
		if (isTegra)
		{
			if (str.Contains("2"))
				tegraLevel = 2;
			else if (str.Contains("3"))
				tegraLevel = 3;
		}	
		
		// Later override keys win, so overrideTegra3 beats overrideTegra2, which beats
		// overrideNonTegra.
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
		}
		else
		{
			if (weatherParticles != null)
			{
				weatherParticles.SetActiveRecursively(false);
				Destroy(weatherParticles);
			}
		}
		
		// Lightning
		if ( isTegra3 && lightning.Length > 0 )
		{
			foreach (var bolt in lightning)
				bolt.SetActiveRecursively(false);
			lightningSpawnTicker = 0 + UnityEngine.Random.value * 60;
		}
		else
			lightningSpawnTicker = 0;		
	}
		
	private void UpdateLightning()
	{
		if ( isTegra3  &&  lightning.Length > 0 )
		{
			lightningSpawnTicker -= sTK.f_deltaTime;
			// A random bolt shows for 5 s once the countdown passes zero, then everything hides
			// until a new 0–60 s wait ends.
			if ( lightningSpawnTicker < 0 &&  lightningSpawnTicker > -5 )
			{
				// Spawn it				
				int index = Mathf.FloorToInt(UnityEngine.Random.value * lightning.Length * 0.9999f);
				lightning[index].SetActiveRecursively(true);
				// Put us on stand by for 5 seconds
				lightningSpawnTicker = -5;		
			}
			
			if (lightningSpawnTicker < -10 )
			{
				foreach (var bolt in lightning)
					bolt.SetActiveRecursively(false);
				lightningSpawnTicker = 0 + UnityEngine.Random.value * 60;
			}
		}
	}
	
	
	// Misc
	void Start () {
		
		sTK = FindObjectOfType( typeof(scrTimeKeeper) ) as scrTimeKeeper;
		sGS = FindObjectOfType( typeof(scrGameSetup) ) as scrGameSetup;
		
		InitLightning();
	}

	// Update is called once per frame
	void Update () {
		
		if (initialise)
		{
			initialise = false;
			DoStartControl();
		}
        else if (levelRunning)
        {
			// The kill check runs first. Detaching nulls currRunnerInteraction, so the inactive
			// check below cannot also fire in the same frame.
			if (currRunnerCrumble != null && currRunnerCrumble.lives == 0)
			{
				runnersKilled ++;
				// The message is skipped only when the count equals killCount exactly; with 5, the
				// messages show 1/5 to 4/5.
				if (runnersKilled != killCount )
					MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("KILLED") + " " + runnersKilled + "/" + killCount + " " + I18n.StringFromTag(runnerTag) + ".");
				
				DetachRunner();
				StartCoroutine(SpawnNewRunnerDelayed(Random.value*2));
			}
		
			if ( currRunnerInteraction != null && !currRunnerInteraction.isActive()  ) 
			{				
				// A runner whose patrol went inactive is destroyed and not counted, unlike a
				// killed one, which is left in the scene.
				DestroyRunner();
				StartCoroutine(SpawnNewRunnerDelayed(Random.value*2));
			}
			
			
			UpdateLightning();
        }
	}
	
	
	public override void StartControl()
	{
		initialise = true;
	}
	
	private void DoStartControl()
	{
		levelRunning = true;
		
		runnersKilled = 0;
		
		foreach (var runner in runners)
			runner.SetActiveRecursively(false);	

		// The first runner spawns during setup, without waiting for a game-start signal.
		SpawnNewRunner();
		
		sGS.RemoveLoadingScreen();
	}
	
	public override void EndControl()
	{
		levelRunning = false;
	}	
	
	
	public override bool isFinished()
	{
		return runnersKilled >= killCount;
	}

	
	
	private void DestroyRunner()
	{
		currRunnerInteraction.CancelNavigation();
		currRunnerInteraction = null;
		currRunnerCrumble = null;
		Destroy(currRunnerGo);
	}

	/// <summary>
	/// Only drops the references; the GameObject stays in the scene.
	/// </summary>
	private void DetachRunner()
	{
		currRunnerInteraction.CancelNavigation();
		currRunnerInteraction = null;
		currRunnerCrumble = null;
		currRunnerGo = null;
	}


	private void SpawnNewRunner()
	{
		// Subtracting 0.01 keeps the index in range when Random.value is 1. There is no
		// empty-array check.
		int spawnIndex = Mathf.FloorToInt(UnityEngine.Random.value * (runners.Length-0.01f));
		
		currRunnerGo = Instantiate(runners[spawnIndex]) as GameObject;
		currRunnerGo.transform.parent = runners[spawnIndex].transform.parent;
		currRunnerInteraction = currRunnerGo.GetComponentInChildren<Interaction_Patrol>();
		currRunnerCrumble = currRunnerGo.GetComponentInChildren<scrCrumble3>();
	}


   	IEnumerator SpawnNewRunnerDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);	
		// Rechecked after the 0–2 s wait so that no runner appears after game over or EndControl.
		if (!sTK.b_gameOver && levelRunning)
		{
			SpawnNewRunner();	
		}
	}
}
