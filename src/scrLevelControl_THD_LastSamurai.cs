/*
 * Runs a level that spawns enemies in pairs. Start builds hidden templates from spawn1root and
 * spawn2root, clones spawn2root as the opening rushers, and sets the enemy cap from Tegra
 * detection. After StartControl and the time keeper's start, Update unpauses the rushers and ends
 * the level when the bridge falls or both catapult and crossbow are destroyed; until then it
 * spawns one unit from each template group on a timer. UnitDied counts enemy kills and drops units
 * from the enemies list that the cap reads, while cannotWin keeps isFinished false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_THD_LastSamurai
: scrLevelControlBase
{
  public GameObject[] stage1;
  public GameObject[] stage2;
  public GameObject[] stage3;

  public GameObject spawn1root;
  public GameObject[] spawn1;

  public GameObject spawn2root;
  public GameObject[] spawn2;

  public GameObject[] spawn3;
  public Interaction_Patrol[] rushers;

  public bool  cannotWin = false;

  protected int unitsKilled = 0,
  unitsEscaped = 0;
  protected int gameStage = 0;
  protected float gameStageChangeDelay = 0f;

  public scrCrumble3 bridge,
  catapult_stage1,
  crossbow_stage1,
  support1,
  support2,
  boss,
  catapult_stage3,
  crossbow_stage3;

  protected int escapeCount = 20;
  
  protected float timeTillSpawn = 0f;
  protected float timeTickSpawn = 0f;

  protected List< Interaction_Patrol > enemies = null;

  protected bool initialise = false;

  protected bool hasFinished = false;

  protected scrVoiceOverManager voManager;
  protected scrOrbitCameraController camManager;
  protected scrTowerBehaviour tower;

  protected bool isTegra3 = false;
  protected int maxEnemies;

  

  void Start () {
    gameStarted = false;

    sTK = FindObjectOfType( typeof( scrTimeKeeper ) ) as scrTimeKeeper;
    sGS = FindObjectOfType( typeof( scrGameSetup ) ) as scrGameSetup;

    voManager = FindObjectOfType(typeof(scrVoiceOverManager )) as scrVoiceOverManager;
    camManager = FindObjectOfType( typeof ( scrOrbitCameraController ) ) as scrOrbitCameraController;

    enemies = new List< Interaction_Patrol >();

    tower = GetComponent<scrTowerBehaviour>();
    // This is only the initial value; Update resets the interval every frame.
    timeTillSpawn = 5f;
    unitsEscaped = 0;

    Interaction_Patrol[] childPatrols = spawn1root.GetComponentsInChildren<Interaction_Patrol>();
    spawn1 = new GameObject[childPatrols.Length];
    int i=0;
    foreach(Interaction_Patrol p in childPatrols) {
      spawn1[i++] = p.gameObject;
      p.gameObject.SetActiveRecursively(false);
    }

    childPatrols = spawn2root.GetComponentsInChildren<Interaction_Patrol>();
    spawn2 = new GameObject[childPatrols.Length];
    i=0;
    foreach(Interaction_Patrol p in childPatrols) {
      spawn2[i++] = p.gameObject;
      p.gameObject.SetActiveRecursively(false);
    }

    // The clone sits under the same parent, and its patrols become the opening rushers.
    GameObject rushers_gobj = Instantiate(spawn2root) as GameObject;
    rushers_gobj.transform.parent = spawn2root.transform.parent;
    rushers = rushers_gobj.GetComponentsInChildren<Interaction_Patrol>();

    string deviceName = SystemInfo.graphicsDeviceName;

    bool isTegra = deviceName.ToLower().Contains("tegra");

    int tegraVersion = -1;

    // potential test overrides
    if (PlayerPrefs.GetInt("tegraOverride", 0) == 1) { isTegra = true; }
    if (PlayerPrefs.GetInt("nonTegraOverride", 0) == 1) { isTegra = false; }

    // The name check comes before the version overrides here, so overrideNonTegra, overrideTegra2
    // and overrideTegra3 take precedence over the device name.
    if (isTegra)
    {
      if (deviceName.Contains("2"))
      {
        tegraVersion = 2;
      }
      else if (deviceName.Contains("3"))
      {
        tegraVersion = 3;
      }
    }

    if (PlayerPrefs.GetInt("overrideNonTegra", 0) == 1) { isTegra = false; tegraVersion = 0; }
    if (PlayerPrefs.GetInt("overrideTegra2", 0) == 1) { isTegra = true; tegraVersion = 2; }
    if (PlayerPrefs.GetInt("overrideTegra3", 0) == 1) { isTegra = true; tegraVersion = 3; }

    isTegra3 = isTegra && tegraVersion >= 3;

    // Tegra 3 raises the cap from 20 to 25.
    if(isTegra3)
    {
      maxEnemies = 25;
    }
    else
    {
      maxEnemies = 20;
    }

  }

  void Update () {
    if(initialise)
    {
      initialise = false;
      DoStartControl();
    }
    else if( levelRunning )
    {
      if( gameStarted)
      {
        // Recomputed every frame from the bridge, catapult and crossbow lives; the bridge falling
        // alone ends the level.
        hasFinished = bridge.lives == 0 || (catapult_stage1.lives == 0 && crossbow_stage1.lives == 0);

        if(!hasFinished)
        {
          
          // The interval is reset every frame, so a pair spawns each time the tick passes 6
          // seconds, first about 6 seconds after the start since the tick begins at 0.
          timeTillSpawn = 6f;
          if( timeTillSpawn > 0f
          && timeTickSpawn > timeTillSpawn )
          {
            timeTickSpawn = 0;
            timeTillSpawn -= 0.1f;
            SpawnNewUnit();
          }
          timeTickSpawn += sTK.f_deltaTime;
        }
        
      }
      else if(sTK.b_gameStarted)
      {
        gameStarted = true;
        CommenceGame();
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
    initialise = true;
  }
	
  private void DoStartControl() {
    levelRunning = true;
    



    foreach( Interaction_Patrol unit in rushers )
    {
      unit.PausePatrol(true);
      unit.m_controlBase = this;
      this.enemies.Add( unit );		
    }

    unitsKilled = 0;
    
    gameStage = 0;

    sGS.RemoveLoadingScreen();

  }
  
  public override void EndControl() {
    // "idle" state
    // prevents collisions being tested etc
    
    levelRunning = false;
  }
  
  public override bool isFinished() {
    // cannotWin forces false whatever state the objectives are in.
    if (cannotWin)
      return false;

    return hasFinished;
  }
  
  public override void UnitDied( Interaction_Patrol unit ) {
    
    if(sTK.b_gameOver)
    {
      return;
    }

    if (!gameStarted)
      return;

    // Only units tagged enemyUnit add to unitsKilled, but every reported unit is removed and
    // destroyed five seconds later.
    if( unit.gameObject.tag == "enemyUnit")
    {
      unitsKilled++;      
    }

  
    
    enemies.Remove( unit );	
    unit.CancelNavigation();
    Destroy( unit.gameObject, 5f);
    
  }	
  
  private void SpawnNewUnit(){

    
      // This also covers calls from the delayed coroutine, which does not check hasFinished
      // itself.
      if (hasFinished)
        return;

      // Checked once per call, after which the call adds two units, one from each group.
      if( enemies.Count < maxEnemies)
      {
        
          int spawnerIdx = Mathf.FloorToInt( Random.value * (spawn1.Length - 0.01f) );
          GameObject currEnemy = Instantiate( spawn1[ spawnerIdx ] ) as GameObject;
          currEnemy.transform.parent = spawn1[ spawnerIdx ].transform.parent;
          // The spawn1 clone copies the template's local position under the same parent.
          currEnemy.transform.localPosition = spawn1[ spawnerIdx ].transform.localPosition;
          Interaction_Patrol newPatrol = currEnemy.GetComponentInChildren<Interaction_Patrol>();
          newPatrol.m_controlBase = this;
          // Unpaused at once because the game is already running, unlike the rushers that
          // CommenceGame releases.
          newPatrol.PausePatrol( false );

          enemies.Add( newPatrol );
        

          spawnerIdx = Mathf.FloorToInt( Random.value * (spawn2.Length - 0.01f) );

          currEnemy = Instantiate( spawn2[ spawnerIdx ] ) as GameObject;
          currEnemy.transform.parent = spawn2[ spawnerIdx ].transform.parent;
          newPatrol = currEnemy.GetComponentInChildren<Interaction_Patrol>();
          newPatrol.m_controlBase = this;
          newPatrol.PausePatrol( false );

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
    // Scores -99 when both catapult and crossbow are destroyed.
    if(this.catapult_stage1.lives == 0 && this.crossbow_stage1.lives == 0)
    {
      return -99;
    }

    float time = sTK.GetGameTimeF();

    // The bonus is 1000 per full 15 seconds under 150, truncated; 90 seconds gives 4000, and
    // anything past 150 gives 0.
    int retVal = 1000 * (int)( ( 150f - time ) / 15f);
    tStar = retVal < 120;
    if( retVal > 0 )
    {
      return retVal;
    }
    return 0;
  }
  
  public override int GetAccuracyBonus(){
    if(this.catapult_stage1.lives == 0 && this.crossbow_stage1.lives == 0)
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
    // The flags are set only inside the two bonus methods, so they must run before this.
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
