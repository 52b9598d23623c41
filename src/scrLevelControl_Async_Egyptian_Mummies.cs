/*
 * Runs a level in which a random subset of pre-placed patrol units and two special crumble objects
 * are switched on, while a zombie sound plays on a random timer. StartControl only raises a flag,
 * and the next Update runs DoStartControl. That method registers the rushers with this controller,
 * staggers their idle animations, and calls StartAsyncControl unless the async manager is active.
 * UnitDied counts kills of units tagged enemyUnit. The bonus methods set the star flags that
 * GetStarCount reads, so stars are only right after both bonuses have been computed.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_Async_Egyptian_Mummies : scrLevelControlBase{
  public GameObject[] runners;
  public GameObject runnersRoot;
  public Interaction_Patrol[] rushers;
  
	public scrCrumble3[] specials;
	public GameObject specialsRoot;
	
  public GameObject[] fires;
  
  public Water water;
  
  public bool cannotWin=false;
  
  public int killCount=15;
  public int maxEnemies=15;
  
  public float timeTillSpawnBase=5.0f;
  
  protected int spawnCount=0;
  protected int unitsKilled;
  protected float timeTillSpawn;
  protected float timeTickSpawn;
  
  protected List<Interaction_Patrol> enemies;
  
  protected bool initialise=false;
  protected bool hasFinished=false;
  
  protected scrVoiceOverManager voManager;

  public scrAudioMute sfxZombies;

  bool tStar=false;
  bool aStar=false;

  private int lastSpawnIndex=-1;
  
  /// <summary>
  /// Awake runs before any Start, so the fires are hidden before the first frame.
  /// </summary>
  void Awake() {
    foreach (GameObject obj in fires) {
      obj.SetActiveRecursively(false);
    }
  }

  void Start () {
    // Passing true includes inactive children, so rushers that are already disabled are still
    // collected.
    rushers=runnersRoot.GetComponentsInChildren<Interaction_Patrol>(true);
    specials=specialsRoot.GetComponentsInChildren<scrCrumble3>(true);
    
    timeTillSpawn=timeTillSpawnBase;

    gameStarted=false;
    sTK=FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS =FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
    voManager=FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
    enemies=new List<Interaction_Patrol>();
  }
  
  void Update() {
    if (initialise) {
      initialise=false;
      DoStartControl();
    } else {
      if (levelRunning) {
        if (gameStarted && (!hasFinished)) {
            // A non-positive timeTillSpawn turns the timer off. After each sound the next interval
            // is the base plus 0 to 4 seconds, so with the default of 5 it falls between 5 and 9
            // seconds.
            if (timeTillSpawn>0 && timeTickSpawn>timeTillSpawn) {
              // The clip index floors a value from 0 to 2.99, so it is 0, 1 or 2. The delay is
              // between 0 and 1.
              sfxZombies.PlaySFXDelayed((Mathf.FloorToInt(Random.value*2.99f)),Random.value);
              timeTickSpawn=0.0f;
              timeTillSpawn=timeTillSpawnBase+Random.value*4.0f; 
            }
            timeTickSpawn+=sTK.f_deltaTime; 
        }
      }
    }
  }
  
  private void CommenceGame() {
    // patrol
    foreach (Interaction_Patrol p in rushers) {
      p.PausePatrol(false);
    }
  }
  
  public override void StartControl() {
    initialise=true;
  }
  
  /// <summary>
  /// Runs one frame after StartControl, from Update.
  /// </summary>
  private void DoStartControl() {
    Debug.Log("doing start control");
    // begin the async stuff to do the control
    levelRunning=true;
    unitsKilled=0;
    
    foreach (GameObject obj in runners) {
      obj.SetActiveRecursively(false);
    }
   
    // Gives every rusher a back-reference, so its death reports reach UnitDied here and it is
    // counted in the enemies list.
    foreach(Interaction_Patrol p in rushers) {
      p.m_controlBase=this;
      enemies.Add(p);
    }

    foreach (Interaction_Patrol p in rushers) {
      if (p.GetComponentInChildren<Animation>()!=null) {
        // Sets a random start time of 0 to 3 seconds so the units do not idle in lockstep.
        p.GetComponentInChildren<Animation>()["idle1"].time=Random.value*3.0f;
      }
    }

    if (!scrGameLevelAsyncManager.IsAsyncActive()) {   
      StartAsyncControl();
    }
    
	  sGS.RemoveLoadingScreen();
  }
  
  public override void StartAsyncControl() {
    Debug.Log("doing start async control");
    // This refetch omits the inactive flag, so it only finds active children.
    if (rushers.Length==0) {
      rushers=runnersRoot.GetComponentsInChildren<Interaction_Patrol>();
    }
    // Zero lives marks a rusher as not yet chosen, and the selection loop below relies on that.
    foreach (Interaction_Patrol p in rushers) {
      p.GetComponent<scrCrumble3>().lives=0;
      p.gameObject.SetActiveRecursively(false);
    }
    int setCount=0;
    
    // Picks random rushers until killCount distinct ones are enabled. It only ends if there are at
    // least killCount rushers.
    while(setCount<killCount) {
      // Scaling by Length-0.01 keeps the index in range. With 20 rushers the largest value is
      // 19.99, which floors to 19.
      int i=Mathf.FloorToInt(Random.value*(rushers.Length-0.01f));
      scrCrumble3 crumble=rushers[i].gameObject.GetComponent<scrCrumble3>();
      if (crumble.lives==0) {
        crumble.gameObject.SetActiveRecursively(true);
        crumble.GetComponentInChildren<Animation>()["idle1"].time=Random.value*3.0f;
        crumble.lives=1;
        setCount++;
      }
    }
    
		if(specials.Length==0) {
			specials = specialsRoot.GetComponentsInChildren<scrCrumble3>();
		}
		foreach (scrCrumble3 p in specials) {
      p.lives=0;
      p.gameObject.SetActiveRecursively(false);
    }
    setCount=0;
    
    // Enables exactly two distinct specials, so at least two must exist.
    while(setCount < 2) {
      int i=Mathf.FloorToInt(Random.value*((float)specials.Length-0.01f));
      if (specials[i].lives==0) {
        specials[i].gameObject.SetActiveRecursively(true);
        specials[i].lives=1;
        setCount++;
      }
    }
  
    
  }

  public override void EndControl() {
    levelRunning=false;
  }
  
  public override bool isFinished() {
    return hasFinished;
  }
  
  public override void UnitDied(Interaction_Patrol unit) {
    // Deaths are ignored after game over, before the game starts, or once the level is finished.
    if ((sTK.b_gameOver) || (!gameStarted) || (hasFinished)) {
      return;
    }
    
    if (unit.gameObject.tag=="enemyUnit") {
      unitsKilled++;
    }
    // Every reported unit leaves the enemies list, but only enemyUnit-tagged ones count as kills.
    enemies.Remove(unit);
    unit.CancelNavigation();
  }
  
  private void SpawnNewUnit() {
    // Caps live enemies at maxEnemies and total spawns at killCount minus the rusher count. With
    // killCount 15 and 10 rushers, at most 5 runners spawn.
    if ((enemies.Count<maxEnemies) && (spawnCount<killCount- rushers.Length)) {
      spawnCount++;
      
      int i=Mathf.FloorToInt(Random.value*(runners.Length-0.01f));
      // Never repeats the previous template, unless there is only one runner.
      while (i==lastSpawnIndex && runners.Length > 1) {
        i=Mathf.FloorToInt(Random.value*(runners.Length-0.01f));
      }
      lastSpawnIndex=i;
    
      GameObject newRunner = Instantiate(runners[i]) as GameObject;
      // The clone shares its template's parent and is offset 0 to 2 units on x and z.
      newRunner.transform.parent=runners[i].transform.parent;
      newRunner.transform.position = runners[i].transform.position + new Vector3(Random.value*2.0f,0,Random.value*2.0f);
      Interaction_Patrol newUnit=newRunner.GetComponentInChildren<Interaction_Patrol>();
      newUnit.m_controlBase=this;
      enemies.Add(newUnit);
    }
  }

  private void SpawnNewUnitDelayed(float delay) {
    StartCoroutine(_SpawnNewUnitDelayed(delay));
  }
  
  private IEnumerator _SpawnNewUnitDelayed(float delay) {
    yield return new WaitForSeconds(delay);
    
    if (!sTK.b_gameOver) {
      if (levelRunning) {
        SpawnNewUnit();
      }
    }
  }
  
  public override int GetTimeBonus() {
    float timeTaken=sTK.GetGameTimeF();
    // The inner cast truncates toward zero. For 200 seconds, (200-120)/15 = 5.33, which becomes 5
    // and then 5000, so tStar is set. For 100 seconds the result is -1000, which is returned as 0.
    int timeBonus=(int)(1000.0f*(int)((timeTaken-120.0f)/(15.0f)));
    tStar=(timeBonus>4000);
    
    return (timeBonus>0) ? timeBonus : 0;
  }

  public override int GetAccuracyBonus() {
    scrTowerBehaviour towerB=GetComponent<scrTowerBehaviour>();
    float acc=towerB.GetAccuracy();
    // Tiers: below 0.15 gives 0, below 0.35 gives 2500, below 0.5 gives 5000, and 0.5 or above
    // gives 10000 plus the accuracy star.
    if (acc<0.15f) {
      return 0;
    } else if (acc<0.35f) {
      return 2500;
    } else if (acc<0.5f) {
      return 5000;
    } else {
      aStar=true;
      return 10000;
    }
  }
	
	public override int GetStarCount() {
    // Gives one base star plus one each for accuracy and time, so 1 to 3 in total.
    int res=1;
    if (aStar) {
      res++;
    }
    if (tStar) {
      res++;
    }
    return res;
	}
}
