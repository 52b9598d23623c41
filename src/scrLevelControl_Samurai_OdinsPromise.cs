/*
 * Runs one level. It waits for the start signal from StartControl, then unpauses the pre-placed
 * friendly rushers, and Update clones hidden runner templates from up to three groups on a timer.
 * Units report back through UnitDied, UnitRemoved and UnitChanged, which update the shared enemies
 * list and the kill and survivor counters that Update and the scoring methods read. The level ends
 * when the catapult and crossbow are both destroyed, no friendly rushers remain, killCount enemies
 * die, or a unit reports reaching its target. Lightning and weather effects run only when the
 * graphics device is detected, or forced, as a Tegra 3.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_Samurai_OdinsPromise
: scrLevelControlBase
{
public GameObject[] runners;
public GameObject[] runnersb, runnersc;	
public GameObject   runnersRoot;
public Interaction_Patrol[] rushers;
public GameObject[] fires;
public Water   water;
/// <summary>
/// Kills needed to finish; it also caps how many spawns SpawnNewUnit starts and gates both score
/// bonuses.
/// </summary>
public int killCount = 15;
/// <summary>
/// Cap on tracked units before SpawnNewUnit stops adding; Start triples it on Tegra devices.
/// </summary>
public int maxEnemies = 15;

public bool  cannotWin = false;

protected int spawnCount = 0;

public float timeTillSpawnBase = 5f;

public scrCrumble3  bridge_1, bridge_2;

public SphereCollider    bridge1process;

public scrCrumble3 catapult_stage1,
                   crossbow_stage1;

protected int unitsKilled = 0,
              myUnitsLeft = 0;

protected float timeTillSpawn = 0f;
/// <summary>
/// Seconds accumulated since the last spawn; Update spawns once this exceeds timeTillSpawn.
/// </summary>
protected float timeTickSpawn = 0f;

/// <summary>
/// Every unit this controller tracks, friendly rushers included; its Count is what maxEnemies
/// limits.
/// </summary>
protected List< Interaction_Patrol > enemies = null;

/// <summary>
/// Set by StartControl and consumed on the next Update, so DoStartControl runs inside the frame
/// loop.
/// </summary>
protected bool initialise = false;

protected bool hasFinished = false;

protected scrVoiceOverManager voManager;

// water weather
public GameObject      weatherParticles;
public GameObject[]    lightning;
/// <summary>
/// Counts down to the next strike while positive; values from -5 down to -10 cover the time a
/// strike stays visible.
/// </summary>
protected float    lightningSpawnTicker = 0;
protected bool     isTegra  = false;
protected bool     isTegra3 = false;


private void InitLightning() {
  // set up stuff for lightning
  string deviceName = SystemInfo.graphicsDeviceName;
  
  isTegra = deviceName.ToLower().Contains("tegra");

        int tegraVersion = -1;

  // potential test overrides
  if (PlayerPrefs.GetInt("tegraOverride", 0) == 1) { isTegra = true; }
  if (PlayerPrefs.GetInt("nonTegraOverride", 0) == 1) { isTegra = false; }
  if (PlayerPrefs.GetInt("overrideNonTegra", 0) == 1) { isTegra = false; tegraVersion = 0; }
  if (PlayerPrefs.GetInt("overrideTegra2", 0) == 1) { isTegra = true; tegraVersion = 2; }
  if (PlayerPrefs.GetInt("overrideTegra3", 0) == 1) { isTegra = true; tegraVersion = 3; }

  // The device-name check runs after the overrides, so when isTegra is set, a name containing 2 or
  // 3 replaces any version an override chose.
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

  isTegra3 = isTegra && tegraVersion >= 3;

  if (isTegra3 && lightning.Length > 0)
  {
    if (weatherParticles != null)
    {
      weatherParticles.SetActiveRecursively(true);
    }
    
    foreach (GameObject light in lightning)
    {
      light.SetActiveRecursively(false);
    }
    // The first strike comes after a random 0 to 60 seconds.
    lightningSpawnTicker = 0f + UnityEngine.Random.value * 60f;
  }
  else
  {
    if (weatherParticles != null)
    {
      weatherParticles.SetActiveRecursively(false);
      // On other devices the weather particles are removed outright rather than just hidden.
      Destroy(weatherParticles);
    }
    lightningSpawnTicker = 0f;
  }
}

private void UpdateLightning() {
  if (isTegra3 && lightning.Length > 0)
  {
    lightningSpawnTicker -= sTK.f_deltaTime;
    // The lower bound stops a second strike once the ticker has been set to -5.
    if (lightningSpawnTicker < 0f && lightningSpawnTicker > -5f)
    {
      // Scaling by 0.9999 keeps the index below Length even when Random.value returns 1; with 4
      // bolts, 1.0 gives 3.9996, floored to 3.
      int lightningIdx = Mathf.FloorToInt(UnityEngine.Random.value * lightning.Length * 0.9999f);
      lightning[lightningIdx].SetActiveRecursively(true);
      
      lightningSpawnTicker = -5f;
    }
    // Reached five seconds after the strike; all bolts are hidden and a new wait of up to 60
    // seconds begins.
    if (lightningSpawnTicker < -10f)
    {
      foreach (GameObject light in lightning)
      {
        light.SetActiveRecursively(false);
      }
      
      lightningSpawnTicker = 0f + UnityEngine.Random.value * 60f;
    }
  }
}

private void Awake() {
  foreach (GameObject fire in fires)
  {
    fire.SetActiveRecursively(false);
  }
}

private void Start () {
  if (runners.Length > 0)
  {
    timeTillSpawn = timeTillSpawnBase;
  }
  else
  {
    // A negative interval disables spawning, since Update requires timeTillSpawn above zero.
    timeTillSpawn = -1f;
  }
  
  // myUnitsLeft counts down the living friendly rushers. When it reaches zero the level
  // finishes.
  myUnitsLeft = rushers.Length;

  // Starting the tick one second below the interval brings the first spawn quickly: with a base of
  // 5 the tick starts at 4, so a spawn fires about a second after the game starts.
  timeTickSpawn = timeTillSpawn - 1f;
  gameStarted = false;

  sTK = FindObjectOfType( typeof( scrTimeKeeper ) ) as scrTimeKeeper;
  sGS = FindObjectOfType( typeof( scrGameSetup ) ) as scrGameSetup;

  voManager = FindObjectOfType(typeof(scrVoiceOverManager )) as scrVoiceOverManager;
  
  enemies = new List< Interaction_Patrol >();
  
  InitLightning();
  if(isTegra){
    // Any Tegra device gets three times the cap, so 15 becomes 45.
    maxEnemies *=3;
  }
}	
  
private void Update() {
  if(initialise)
  {
    initialise = false;
    DoStartControl();
  }
  else if( levelRunning )
  {
    if( gameStarted )
    {
      
      if( timeTillSpawn > 0f
      && timeTickSpawn > timeTillSpawn )
      {
        timeTickSpawn = 0;
        // The next interval falls between the base and the base plus 3 seconds, so 5 to 8 with the
        // default.
        timeTillSpawn = timeTillSpawnBase + UnityEngine.Random.value * 3f;
      
        SpawnNewUnit();
      }
      timeTickSpawn += sTK.f_deltaTime;


      // Runs once, because clearing bridge1process after the sweep keeps later frames from
      // repeating it.
      if (bridge_1.lives <= 0 && bridge1process != null) {
        ProcessUnitsOnBridge();
        bridge1process = null;
      }


      // condition 1: catapult and crossbow dead ok
      // condition 2: all enemies killed
      if (catapult_stage1.lives == 0 && crossbow_stage1.lives == 0 || myUnitsLeft <= 0)
      {
        // Because && binds tighter than ||, this finishes when both catapult and crossbow have
        // zero lives, or when no friendly rushers are left.
        hasFinished = true;
      }
      UpdateLightning();
      
    }
    else if(sTK.b_gameStarted)
    {
      gameStarted = true;
      CommenceGame();

      MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag( "PROTECT_THE_KNIGHTS" ) );
    }
  }
}

void ProcessUnitsOnBridge() {
  // The mask limits hits to colliders on layer 18.
  Collider[] inRange = Physics.OverlapSphere(bridge1process.gameObject.transform.position + bridge1process.center, bridge1process.radius, 1 << 18);
  if (inRange.Length == 0) {
    return;
  }
  foreach (Collider collider in inRange) {
    scrCrumble3 unit = collider.GetComponent<scrCrumble3>();
    if (unit != null) {
      // Every crumble component in the sphere takes a 10000 hit, credited to this object's tower
      // behaviour.
      unit.doCollision(10000f, gameObject.GetComponent<scrTowerBehaviour>(), null, PowerUpType.pu_Red);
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
	
/// <summary>
/// Hides every runner template so only clones appear, then pauses the rushers and registers them;
/// they stay paused until CommenceGame.
/// </summary>
private void DoStartControl() {
  levelRunning = true;
  unitsKilled = 0;

  foreach( GameObject go in runners )
  {
    go.SetActiveRecursively( false );
  }
  foreach( GameObject go in runnersb )
  {
    go.SetActiveRecursively( false );
  }
  foreach( GameObject go in runnersc )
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

  // Deaths before the start or after the finish change no counters and leave the unit in place.
  if (!gameStarted || hasFinished) {
    return;
  }
  
  if( unit.gameObject.tag == "enemyUnit")
  {
    unitsKilled++;

    if( unitsKilled < killCount )
    {
      MessageManager.Instance().Message( "objectiveHeader", I18n.StringFromTag( "KILLED" )+" " + unitsKilled + "/" + killCount + " "+I18n.StringFromTag( "UNITS" )+".");
    }
    else 
    {
      // Reaching killCount ends the level; the progress message shows only for kills below it.
      hasFinished = true;      
    }
  }
  else if(unit.gameObject.tag =="friendlyUnit")
  {
    myUnitsLeft--;
  }
  
  enemies.Remove( unit );	
  unit.CancelNavigation();
  // The unit is already out of the list with its navigation cancelled; only the destroy waits
  // three seconds.
  Destroy( unit.gameObject, 3f);
}

public void UnitRemoved( Interaction_Patrol unit ) {
  // "unit has successfully destroyed the target"
  
  scrTowerBehaviour tb = GetComponent<scrTowerBehaviour>();
  // The unit that reached its target is recorded as the tower's last objective, and the level ends
  // at once.
  tb.lastKilledObjective = unit.GetComponent<scrCrumble3>();
  hasFinished = true;

}

public void UnitChanged( Interaction_Patrol unit ) {
  enemies.Add( unit );
}
private void SpawnNewUnit(){
  // The limits are checked once per call, then each live group adds one unit, so a single call may
  // add up to three.
  if( enemies.Count < maxEnemies && spawnCount < killCount)
  {
    if( bridge_1.lives > 0 )
    {
      spawnCount++;
      // Subtracting 0.01 keeps the index inside the array when Random.value is 1; with 3
      // templates, 1.0 gives 2.99, floored to 2.
      int spawnerIdx1 = Mathf.FloorToInt( UnityEngine.Random.value * (runners.Length - 0.01f) );
      GameObject currEnemy = Instantiate( runners[ spawnerIdx1 ] ) as GameObject;
      currEnemy.transform.parent = runners[ spawnerIdx1 ].transform.parent;
      currEnemy.transform.position = runners[ spawnerIdx1 ].transform.position;
		  Interaction_Patrol newPatrol = currEnemy.GetComponentInChildren<Interaction_Patrol>();
		  newPatrol.m_controlBase = this;

		  enemies.Add( newPatrol );
    }
    
    if( bridge_2.lives > 0)
    {
      // process bridge 2
      spawnCount++;
      int spawnerIdx2 = Mathf.FloorToInt( UnityEngine.Random.value * (runnersb.Length - 0.01f) );
      GameObject currEnemy = Instantiate( runnersb[ spawnerIdx2 ] ) as GameObject;
      currEnemy.transform.parent = runnersb[ spawnerIdx2 ].transform.parent;
      currEnemy.transform.position = runnersb[ spawnerIdx2 ].transform.position;
      Interaction_Patrol newPatrol = currEnemy.GetComponentInChildren<Interaction_Patrol>();
      newPatrol.m_controlBase = this;
      
      enemies.Add( newPatrol );
    }
    
    // process world spawner
   spawnCount++;
      // The third group spawns on every call that passes the limits, whatever the bridges' state.
      int spawnerIdx3 = Mathf.FloorToInt( UnityEngine.Random.value * (runnersc.Length - 0.01f) );
      GameObject currEnemy3 = Instantiate( runnersc[ spawnerIdx3 ] ) as GameObject;
      currEnemy3.transform.parent = runnersc[ spawnerIdx3 ].transform.parent;
      currEnemy3.transform.position = runnersc[ spawnerIdx3 ].transform.position;
      Interaction_Patrol newPatrol3 = currEnemy3.GetComponentInChildren<Interaction_Patrol>();
      newPatrol3.m_controlBase = this;
      enemies.Add( newPatrol3 );
  }
}
private void SpawnNewUnitDelayed( float delay ) {
  StartCoroutine( _SpawnNewUnitDelayed( delay ) );
}
private IEnumerator _SpawnNewUnitDelayed( float delay ) {

  yield return new WaitForSeconds( delay );
  
  // After the wait, a spawn happens only if the game is not over and the level is still running.
  if(!sTK.b_gameOver)
  { 
    if(levelRunning)
    {
      SpawnNewUnit();
    }
  }
}

bool tStar = false;
bool aStar = false;
  
public override int GetTimeBonus(){
  if (unitsKilled < killCount) {
    return -99;
  }
  
  float time = sTK.GetGameTimeF();
  // The bonus is 1000 per full 15 seconds past 120, truncated toward zero; 195 seconds gives 5000,
  // while 100 seconds gives -1000, which is returned as 0.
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
  if (unitsKilled < killCount) {
    return -99;
  }

  scrTowerBehaviour towerBehaviour = this.GetComponent<scrTowerBehaviour>();
  
  float accuracy = towerBehaviour.GetAccuracy();
  
  // Accuracy tiers: below 0.15 gives 0, below 0.35 gives 2500, below 0.5 gives 5000, and 0.5 or
  // more gives 10000 and the accuracy star.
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
  // One base star plus one per flag; only the bonus methods set the flags, so they must run first.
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
