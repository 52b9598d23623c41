/*
 * Runs a level where the player must kill killCount enemy units. They start as copies of
 * pre-placed rushers, and extra runners spawn on a random timer. Start turns the units under
 * runnersRoot into hidden runner templates and builds rushers as fresh copies. DoStartControl, run
 * by Update after StartControl, pauses and registers the rushers. The first frame the time keeper
 * reports the start unpauses them. Each frame then checks the kill count for victory, spawns
 * runners, and also ends the level when both stage-one weapons have zero lives. UnitDied,
 * UnitRemoved and UnitChanged maintain the enemies list that caps live units.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_Egyptian_Mummies : scrLevelControlBase{
  public GameObject[] runners;
  public GameObject runnersRoot;
  
  public GameObject[] scarabBosses;
  
  public Interaction_Patrol[] rushers;
  
  public GameObject[] fires;
  
  public scrCrumble3 catapult_stage1;
  public scrCrumble3 crossbow_stage1;
  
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

  void Awake() {
    foreach (GameObject obj in fires) {
      obj.SetActiveRecursively(false);
    }
  }

  void Start () {
    // store the runner versions!
    Interaction_Patrol[] runnerUnits = runnersRoot.GetComponentsInChildren<Interaction_Patrol>();
		
    runners=new GameObject[runnerUnits.Length];
		int runnerIndex=0;
    foreach (Interaction_Patrol p in runnerUnits) {
			runners[runnerIndex++] = p.gameObject;
      // Templates are hidden so they are only cloned, never played directly.
      p.gameObject.SetActiveRecursively(false);
    }
     
     // Scarab bosses are hidden templates for SpawnScarabBoss.
     foreach (GameObject obj in scarabBosses) {
       obj.SetActiveRecursively(false);
     }
     
    // make rusher versions
    if ((rushers==null) || (rushers.Length==0)) {
      GameObject newRushers = Instantiate(runnersRoot) as GameObject;
      newRushers.transform.parent=runnersRoot.transform.parent;
      rushers = newRushers.GetComponentsInChildren<Interaction_Patrol>();
    } else {
      GameObject newRushersRoot = new GameObject("rushersRoot");
      newRushersRoot.transform.parent = runnersRoot.transform.parent;
      
      
      
      // Each assigned rusher is replaced in the array by a clone, so the scene originals are never
      // driven. The clones keep their world positions when parented.
      for (int i=0;i<rushers.Length;i++) {
        GameObject newRusher = Instantiate(rushers[i].gameObject) as GameObject;
        rushers[i]=newRusher.GetComponent<Interaction_Patrol>();
        rushers[i].transform.parent = newRushersRoot.transform;
      }
      // Moving the root after the clones are parented shifts every clone by the same offset.
      newRushersRoot.transform.position=runnersRoot.transform.position;
    }
    
    if (runners.Length>0) {
      timeTillSpawn=timeTillSpawnBase;
    } else {
      // -1 disables the spawn timer, since Update requires a positive value.
      timeTillSpawn=-1.0f;
    }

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
          // Once the kill target is met, hasFinished stops this branch from running again, so the
          // victory voice-over plays only once.
          hasFinished=(unitsKilled>=killCount);
          
          if (hasFinished) {
            voManager.PlayVoiceOver(VoiceOverRace.vor_Samurai,VoiceOverType.vot_Victory,1.0f,true);
          }
          else {
            if (timeTillSpawn>0 && timeTickSpawn>timeTillSpawn) {
              timeTickSpawn=0.0f;
              // The next interval is the base plus 0 to 4 seconds, so with the default of 5 it
              // falls between 5 and 9 seconds.
              timeTillSpawn=timeTillSpawnBase+Random.value*4.0f; 
              SpawnNewUnit();
            }
            timeTickSpawn+=sTK.f_deltaTime; 
            
            // Losing both stage-one weapons also finishes the level. The bonus methods then return
            // -99.
            if (catapult_stage1.lives==0 && crossbow_stage1.lives==0) {
              hasFinished=true;
            }
          }
        } else if (!gameStarted && sTK.b_gameStarted) {
          gameStarted=true;
         CommenceGame(); 
         MessageManager.Instance().Message("objectiveHeader",I18n.GetI18nStringFromTag("EGYPT_04_MUMMIES_SURROUNDING"));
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
  
  private void DoStartControl() {
    levelRunning=true;
    unitsKilled=0;
    
    foreach (GameObject obj in runners) {
      obj.SetActiveRecursively(false);
    }
   
    foreach(Interaction_Patrol p in rushers) {
      // Rushers stay paused until CommenceGame unpauses them when the game starts.
      p.PausePatrol(true);
      p.m_controlBase=this;
      enemies.Add(p);
    }
    
	  sGS.RemoveLoadingScreen();
  }
  
  public override void EndControl() {
    levelRunning=false;
  }
  
  public override bool isFinished() {
    return hasFinished;
  }
  
  public override void UnitDied(Interaction_Patrol unit) {
    // Deaths are ignored before the start, after finishing, or after game over, so late deaths do
    // not raise the count.
    if ((!gameStarted) || (hasFinished) || (sTK.b_gameOver)) {
      return;
    }
    
    if (unit.gameObject.tag=="enemyUnit") {
      unitsKilled++;
      
      // With killCount 15, every kill from 6 upward is announced, because it is greater than 5.
      // Below that only the fifth is announced. With killCount 30, kills 5, 10, 15 and 20 are
      // announced, then every kill from 21 on.
      if (unitsKilled>killCount-10) {
        MessageManager.Instance().Message("objectiveHeader",I18n.GetI18nStringFromTag("KILLED") + " " + unitsKilled + "/" + killCount + " " + I18n.GetI18nStringFromTag("MUMMIES_LOWERCASE") + ".");
      } else if (unitsKilled<killCount && (unitsKilled%5)==0) {
        MessageManager.Instance().Message("objectiveHeader",I18n.GetI18nStringFromTag("KILLED") + " " + unitsKilled + "/" + killCount + " " + I18n.GetI18nStringFromTag("MUMMIES_LOWERCASE") + ".");
      }
    }
    // All reported units leave the list, which frees a slot under maxEnemies. The body is
    // destroyed three seconds later.
    enemies.Remove(unit);
    unit.CancelNavigation();
    Destroy(unit.gameObject,3.0f);
  }
  
  public void UnitRemoved(Interaction_Patrol unit) {
    // Clearing the back-reference keeps this unit's later death from reaching UnitDied. It is
    // dropped without counting as a kill.
    unit.m_controlBase=null;
    enemies.Remove(unit);
    unit.CancelNavigation();
    Destroy(unit.gameObject,2.0f);
  }
  public void UnitChanged(Interaction_Patrol unit) {
    // List.Add does not check for duplicates, so a unit already in the list would be counted twice
    // toward maxEnemies.
    enemies.Add(unit);
  }
  
  private void SpawnNewUnit() {
    // With killCount 15 and 12 rushers, at most 3 runners ever spawn. No runner spawns while
    // maxEnemies units are alive.
    if ((enemies.Count<maxEnemies) && (spawnCount<killCount- rushers.Length)) {
      spawnCount++;
      
      // Rerolls until the index differs from the previous template, unless only one template
      // exists.
      int i=Mathf.FloorToInt(Random.value*(runners.Length-0.01f));
      // Never repeats the previous template, unless there is only one.
      while (i==lastSpawnIndex && runners.Length>1) {
        i=Mathf.FloorToInt(Random.value*(runners.Length-0.01f));
      }
      lastSpawnIndex=i;
    
      GameObject newRunner = Instantiate(runners[i]) as GameObject;
      newRunner.transform.parent=runners[i].transform.parent;
      newRunner.transform.position = runners[i].transform.position + new Vector3(Random.value*2.0f,0,Random.value*2.0f);
      Interaction_Patrol newUnit=newRunner.GetComponentInChildren<Interaction_Patrol>();
      newUnit.m_controlBase=this;
      enemies.Add(newUnit);
    }
  }
  
  private void SpawnScarabBoss() {
      // Unlike SpawnNewUnit, this ignores both caps, but it still uses up one of the runner spawns
      // through spawnCount.
      spawnCount++;
      
      int i=Mathf.FloorToInt(Random.value*(scarabBosses.Length-0.01f));
    
      GameObject newBoss = Instantiate(scarabBosses[i]) as GameObject;
      newBoss.transform.parent=scarabBosses[i].transform.parent;
      newBoss.transform.position = scarabBosses[i].transform.position + new Vector3(Random.value*2.0f,0,Random.value*2.0f);
      Interaction_Patrol newUnit=newBoss.GetComponentInChildren<Interaction_Patrol>();
      newUnit.m_controlBase=this;
      enemies.Add(newUnit);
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
    // -99 marks the failure case where both stage-one weapons have been destroyed.
    if ((catapult_stage1.lives==0)&&(crossbow_stage1.lives==0)) {
      return -99;
    }
    float timeTaken=sTK.GetGameTimeF();
    // For 165 seconds, (165-120)/15 = 3, which gives 3000 and no time star. The result never goes
    // below 0.
    int timeBonus=(int)(1000.0f*(int)((timeTaken-120.0f)/(15.0f)));
    tStar=(timeBonus>4000);
    
    return (timeBonus>0) ? timeBonus : 0;
  }

  public override int GetAccuracyBonus() {
    if ((catapult_stage1.lives==0)&&(crossbow_stage1.lives==0)) {
      return -99;
    }
    scrTowerBehaviour towerB=GetComponent<scrTowerBehaviour>();
    float acc=towerB.GetAccuracy();
    // Tiers: below 0.15 gives 0, below 0.35 gives 2500, below 0.5 gives 5000, and 0.5 or above
    // gives 10000 and sets the accuracy star.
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
    // The star flags are only set by the two bonus methods, so this should be called after them.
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
