/*
 * Runs a level that defends cows. Start turns the patrols under runnersRoot into hidden spawn
 * templates, clones the whole root as the opening wave, and collects the cows. After StartControl
 * and the time keeper's start flag, Update spawns units from the templates on a random timer and
 * checks two end states: killCount enemy deaths win with a victory voice-over, while every cow at
 * zero lives sets failed. UnitDied counts kills, UnitRemoved takes a cow out, and the scoring
 * methods return -99 once failed is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_THD_HighNoon
: scrLevelControlBase
{
  public GameObject[]	runners;
  public GameObject   	runnersRoot;
  public GameObject 	cowsRoot;
  public Interaction_Patrol[]     cows;

  public Interaction_Patrol[]	rushers;
  public GameObject[]		fires;
  public Water   water;
  public int killCount = 15;
  public int maxEnemies = 15;
  public bool  cannotWin = false;

  protected int spawnCount = 0;
  public float timeTillSpawnBase = 5f;


  public scrCrumble3 catapult_stage1,
  crossbow_stage1;

  protected int unitsKilled = 0;

  protected float timeTillSpawn = 0f;
  protected float timeTickSpawn = 0f;
  /// <summary>
  /// Index of the previous spawner, so the next spawn can pick a different one.
  /// </summary>
  int lastSpawnIndex=-1;

  protected List< Interaction_Patrol > enemies = null;

  protected bool initialise = false;
  protected bool hasFinished = false;

  protected scrVoiceOverManager voManager;
  public scrAudioMute sfxLevelSpecific;
  public int idxCow;
  public int idxUFO;
  protected bool failed = false;


  private void Awake() {
 	  foreach (GameObject fire in fires)
    {
	    fire.SetActiveRecursively(false);
    }
  }

  void Start () {
    // The templates are gathered from the root's patrols and hidden before the root is cloned.
    Interaction_Patrol[] childPatrols = runnersRoot.GetComponentsInChildren<Interaction_Patrol>();
    runners = new GameObject[childPatrols.Length];
    int i=0;
    foreach(Interaction_Patrol p in childPatrols) {
      runners[i++] = p.gameObject;
      p.gameObject.SetActiveRecursively(false);
    }

    GameObject rushers_gobj = Instantiate(runnersRoot) as GameObject;
    rushers_gobj.transform.parent = runnersRoot.transform.parent;
    rushers = rushers_gobj.GetComponentsInChildren<Interaction_Patrol>();

    // Passing true includes inactive cows, so cows already hidden are still checked.
    cows = cowsRoot.GetComponentsInChildren<Interaction_Patrol>(true);



    if (runners.Length > 0)
    {
      timeTillSpawn = timeTillSpawnBase;
    }
    else
    {
      timeTillSpawn = -1f;
    }

    gameStarted = false;

    sTK = FindObjectOfType( typeof( scrTimeKeeper ) ) as scrTimeKeeper;
    sGS = FindObjectOfType( typeof( scrGameSetup ) ) as scrGameSetup;

    voManager = FindObjectOfType(typeof(scrVoiceOverManager )) as scrVoiceOverManager;

    enemies = new List< Interaction_Patrol >();

    hasFinished = false;
  }	

  void Update () {
    if(initialise)
    {
      initialise = false;
      DoStartControl();
    }
    else if( levelRunning )
    {
      if( gameStarted && !hasFinished)
      {
      
        // Kills are compared here rather than in UnitDied, so the win is noticed on the next
        // frame.
        hasFinished = (unitsKilled >= killCount);
        if(hasFinished)
        {
          voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_Victory, 1f, true);
        }
        else{
      
          if( timeTillSpawn > 0f
          && timeTickSpawn > timeTillSpawn )
          {
            timeTickSpawn = 0;
            // The interval is 5 to 9 seconds with the default base.
            timeTillSpawn = timeTillSpawnBase + Random.value * 4f;
      
            SpawnNewUnit();
          }

          timeTickSpawn += sTK.f_deltaTime;


          // Any cow with lives left keeps the level going; with no cows, or all of them at zero,
          // the level finishes as failed.
          if(!hasFinished)
          {
            hasFinished = true;
            foreach(Interaction_Patrol cow in cows)
            {
              if(cow.GetComponent<scrCrumble3>().lives > 0)
              {
                hasFinished = false;
              }
            }
            if(hasFinished)
            {
              failed = true;
            }
          }
        }
      
      }
      else if(!gameStarted && sTK.b_gameStarted)
      {
        gameStarted = true;
        CommenceGame();

        MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag( "ARE_THOSE_UFOS" ) );
      }
    }
  }


  void CommenceGame()
  {
    foreach( Interaction_Patrol unit in rushers )
    {
      unit.PausePatrol( false );
    }
  }

  
  public override void StartControl () {
    this.initialise = true;
  }
	
  private void DoStartControl() {
    levelRunning = true;
    unitsKilled = 0;

    foreach( GameObject go in runners )
    {
      go.SetActiveRecursively( false );
    }
    
    foreach( Interaction_Patrol unit in rushers )
    {
      unit.PausePatrol(true);
      unit.m_controlBase = this;
      this.enemies.Add( unit );		
    }
    
    sGS.RemoveLoadingScreen();
  }
  
  public override void EndControl() {
    // "idle" state
    // prevents collisions being tested etc
    
    levelRunning = false;
  }
  
  public override bool isFinished() {
    return hasFinished;
  }
  
  public override void UnitDied( Interaction_Patrol unit ) {
    
    if(sTK.b_gameOver)
    {
      return;
    }

    if (!gameStarted || hasFinished)
    {
      return;
    }

    if( unit.gameObject.tag == "enemyUnit")
    {
      unitsKilled++;

      if( unitsKilled < killCount )
      {
        // The message shows only while kills are below killCount; reaching it is handled in
        // Update.
        MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag( "KILLED" )+" " + unitsKilled + "/" + killCount + " "+I18n.StringFromTag( "UFOS" )+".");
      }	
    }

    enemies.Remove( unit );	
    unit.CancelNavigation();
    Destroy( unit.gameObject, 3f);
    
  }	
  public void UnitRemoved( Interaction_Patrol unit ) {
    // Zeroing the cow's lives is what the check in Update reads, and clearing m_controlBase
    // detaches the cow from this controller.
    sfxLevelSpecific.PlaySFX(idxCow);

    scrTowerBehaviour tb = GetComponent<scrTowerBehaviour>();
    tb.lastKilledObjective = unit.GetComponent<scrCrumble3>();
    unit.m_controlBase = null;
    unit.CancelNavigation();
    unit.GetComponent<scrCrumble3>().lives = 0;
    unit.gameObject.SetActiveRecursively(false);
    
  }	
  
  public void UnitChanged( Interaction_Patrol unit ) {
    enemies.Add( unit );
  }
  private void SpawnNewUnit(){
  
    // Rushers count toward kills, so spawns stop at killCount minus their number; 15 kills with 3
    // rushers allows 12 spawns.
    if( enemies.Count < maxEnemies && spawnCount < killCount-rushers.Length)
    {

      spawnCount++;
      int spawnerIdx1 = Mathf.FloorToInt( Random.value * (runners.Length - 0.01f) );
      // Rerolls until the index differs from the last spawn, unless there is a single spawner.
      while(spawnerIdx1==lastSpawnIndex && runners.Length > 1) {
        spawnerIdx1 = Mathf.FloorToInt( Random.value * (runners.Length - 0.01f) );
      }

      lastSpawnIndex=spawnerIdx1;
      GameObject currEnemy = Instantiate( runners[ spawnerIdx1 ] ) as GameObject;
      currEnemy.transform.parent = runners[ spawnerIdx1 ].transform.parent;
      // A random offset of 0 to 2 units on x and z keeps clones from stacking on the template.
      currEnemy.transform.position = runners[ spawnerIdx1 ].transform.position  + new Vector3( Random.value * 2, 0f, Random.value * 2);
      Interaction_Patrol newPatrol = currEnemy.GetComponentInChildren<Interaction_Patrol>();
      newPatrol.m_controlBase = this;

      enemies.Add( newPatrol );

    }
  }
  
  private void SpawnNewUnitDelayed( float delay ) {
    StartCoroutine( _SpawnNewUnitDelayed( delay ) );
  }
  private IEnumerator _SpawnNewUnitDelayed( float delay ) {
    yield return new WaitForSeconds( delay );
    if(!sTK.b_gameOver && levelRunning)
    { 
      SpawnNewUnit();
    }
  }
  
  bool tStar = false;
  bool aStar = false;
  
  public override int GetTimeBonus(){
    // A failed level scores -99.
    if(failed)
    {
      return -99;
    }

    float time = sTK.GetGameTimeF();
    // The bonus is 1000 per full 15 seconds past 120, truncated; 150 seconds gives 2000, and
    // anything under 135 gives 0.
    int retVal = 1000 * (int)( ( time - 120f ) / 15f);
    // The time star needs more than 4000, which means at least 195 seconds.
    tStar = retVal > (1000*4);
    if( retVal > 0 )
    {
      return retVal;
    }
    return 0;
  }
  
  public override int GetAccuracyBonus(){
    if(failed)
    {
      return -99;
    }

    scrTowerBehaviour towerBehaviour = this.GetComponent<scrTowerBehaviour>();
    
    float accuracy = towerBehaviour.GetAccuracy();
    
    // Accuracy tiers: under 0.15 gives 0, under 0.35 gives 2500, under 0.5 gives 5000, and
    // otherwise 10000 and the accuracy star.
    if( accuracy < 0.15f)
    {
      return 0;
    }
    
    if( accuracy < 0.35f )
    {
      return 2500;
    }
    
    if( accuracy < 0.5f )
    {
      return 5000;
    }

    aStar = true;

    return 10000;
  }

  public override int GetStarCount() {
    // The flags come from GetTimeBonus and GetAccuracyBonus, so those must be called first.
    int retVal = 1;

    if( aStar )
    {
      retVal++;
    }
    if( tStar )
    {
      retVal++;
    }
    return retVal;
  }
  
}
