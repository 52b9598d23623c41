/*
 * Runs a level where copies of a knight prefab spawn on two timers. The level finishes when all
 * three Mirage objects are destroyed, or when ally deaths reach any of three limits. Update
 * performs the deferred start and detects the game start from the time keeper. From then on, each
 * frame it drives the spawn timers and checks the end conditions, posting a localized message.
 * Deaths arrive through UnitDied, counted in unitsKilled, and UnitDiedToMirage, counted
 * separately. Both remove the knight from wanderingKnights, and EndControl makes every knight
 * still in that list cheer. The bonus methods return -99 when both the trebuchet and the crossbow
 * have zero lives or a death limit was reached.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class scrLevelControl_Egyptian_Mirage : scrLevelControlBase{
  public GameObject[] runners;
  
  public bool cannotWin=false;
  
  public GameObject knightPrefab;
  
  protected int maxEnemies=15;
  
  public int numKnightsToSpawn=12;
  
  public float spawnFrequency=5.0f;
  
  public int maxAlliesKilled=5;
  
  public int maxAlliesKilledInMirage=5;
  
  public int maxTotalAlliesDeaths=8;
  
  protected int unitsKilled;
  protected float timeTillSpawn;
  protected float timeTickSpawn;
  protected float gameSpeedMod;
  
  /// <summary>
  /// Knights spawned by this controller and still alive. They are added in SpawnNewUnit, removed on
  /// either kind of death, and cheered in EndControl.
  /// </summary>
  protected List<Interaction_MirageWander> wanderingKnights;
  
  // new missions control
  public Interaction_Patrol[] guards;
  protected bool gateAlive;
  
  public scrTriggerCaptureItem crown;
  protected bool getCrown;
  protected bool hadCrown;
  protected bool firstTimeCrown;
  
  public scrObjectiveArrow arrTents;
  public scrObjectiveArrow arrGate;
  public scrObjectiveArrow arrCrown;
  public scrObjectiveArrow arrReturn;
  public GameObject goReturnZone;
  public ObstacleGridComponent pathGrid;
  
  public Mirage m_Mirage1;
  public Mirage m_Mirage2;
  public Mirage m_Mirage3;
  
  protected Interaction_Patrol getCrownUnit;
  
  public scrCrumble3 trebuchet;
  public scrCrumble3 crossbow;
  
  protected bool initialise=false;
  protected bool hasFinished=false;
  
  protected scrVoiceOverManager voManager;

  protected scrTowerBehaviour tower;

  private float spawnTimer;
  private int  numKnightsSpawned;

  /// <summary>
  /// Deaths reported through UnitDiedToMirage. It is tracked apart from unitsKilled, so each has
  /// its own limit as well as a combined one.
  /// </summary>
  protected int numAlliesKilledInMirage;

  bool tStar=false;
  bool aStar=false;

  void Start () {
    // A value of -1 disables the first spawn timer, because Update requires timeTillSpawn to be
    // greater than 0.
    if (runners.Length>0) {
      timeTillSpawn=10.0f;
    } else {
      timeTillSpawn=-1.0f;
    }

    gameStarted=false;
    sTK=FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		sGS =FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
    voManager=FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;
    
    // Guards start inactive.
    foreach (Interaction_Patrol p in guards) {
      p.SetActive(false);
    }
    
    gateAlive=true;
    getCrown=false;
    hadCrown=false;
    firstTimeCrown=true;

    wanderingKnights=new List<Interaction_MirageWander>();

    gameSpeedMod=1.0f;

    tower=GetComponent<scrTowerBehaviour>();
  }
  
  void Update() {
    if (initialise) {
      initialise=false;
      DoStartControl();
    } else {
      if (levelRunning) {
        if (gameStarted) {
          // Reset every frame and then re-evaluated below, so the finish state and its messages
          // are recomputed on each running frame.
          hasFinished=false;

          // Each spawn shortens the next interval by 0.1 seconds: 10, then 9.9, then 9.8, and so
          // on. After 100 spawns the interval reaches zero and this timer stops. These spawns are
          // not capped by numKnightsToSpawn.
          if (timeTillSpawn>0 && timeTickSpawn>timeTillSpawn) {
            timeTickSpawn=0.0f;
            timeTillSpawn-=0.1f;

            SpawnNewUnit();

            gameSpeedMod+=0.01f;
          }
          timeTickSpawn+=sTK.f_deltaTime;

          // spawn another knight when appropriate
          spawnTimer+=sTK.f_deltaTime;
          // The second timer spawns every spawnFrequency seconds only while numKnightsSpawned is
          // below numKnightsToSpawn. That count also includes knights from the other timer and
          // from CommenceGame.
          if (spawnTimer>spawnFrequency) {
            spawnTimer=0.0f;
            if (numKnightsSpawned<numKnightsToSpawn) {
              SpawnNewUnit();
            }
          }
          
          // check for completion
          if (m_Mirage1.Destroyed && m_Mirage2.Destroyed && m_Mirage3.Destroyed) {
            hasFinished=true;
            MessageManager.Instance().Message("objectiveHeader",I18n.GetI18nStringFromTag("EGYPT_01_MIRAGES_DESTROYED"));
          }
          // With the defaults of 5, 5 and 8, four knights killed plus four lost to mirages reaches
          // the combined limit even though neither count alone reaches 5. In that case the third
          // message is chosen.
          if ((unitsKilled>=maxAlliesKilled) || 
                     (numAlliesKilledInMirage>=maxAlliesKilledInMirage) ||
                     ((unitsKilled+numAlliesKilledInMirage)>=maxTotalAlliesDeaths)) {
            hasFinished=true;
            if (unitsKilled>=maxAlliesKilled) {
              MessageManager.Instance().Message("objectiveHeader",I18n.GetI18nStringFromTag("EGYPT_01_KILLED_TOO_MANY_KNIGHTS"));
            } else if (numAlliesKilledInMirage>=maxAlliesKilledInMirage) {
              MessageManager.Instance().Message("objectiveHeader",I18n.GetI18nStringFromTag("EGYPT_01_LOST_TOO_MANY_TO_MIRAGES"));
            } else {
              MessageManager.Instance().Message("objectiveHeader",I18n.GetI18nStringFromTag("EGYPT_01_TOO_MANY_KNIGHTS_DIED"));
            }
          }
        } else if (sTK.b_gameStarted) {
          gameStarted=true;
          CommenceGame();
          
          MessageManager.Instance().Message("objectiveHeader",I18n.GetI18nStringFromTag("EGYPT_01_DESTROY_ALL_MIRAGE_POOLS"));
          MessageManager.Instance().Message("objectiveHeader",I18n.GetI18nStringFromTag("EGYPT_01_BEFORE_YOU_LOSE_KNIGHTS"));
        }
      }
    }
  }

  private void CommenceGame() {
    // Spawns one knight now and a second after one second. Both count toward numKnightsToSpawn.
    SpawnNewUnit();
    SpawnNewUnitDelayed(1.0f);
  }
  
  public override void StartControl() {
    initialise=true;
  }
  
  private void DoStartControl() {
    levelRunning=true;
    unitsKilled=0;
    
    // Runner objects are hidden when control starts.
    foreach (GameObject obj in runners) {
      obj.SetActiveRecursively(false);
    }
    
	  sGS.RemoveLoadingScreen();
  }
  
  public override void EndControl() {
    Debug.LogWarning("End control called. wandering knights size: "+wanderingKnights.Count);
    foreach (Interaction_MirageWander unit in wanderingKnights) {
      unit.Cheer();
    }
    
    levelRunning=false;
  }
  
  public override bool isFinished() {
    // cannotWin overrides every end condition.
    if (cannotWin) {
      return false;
    }
    return hasFinished;
  }
  
  /// <summary>
  /// Unlike UnitDied, this has no game-over or game-started guard, so it counts at any time.
  /// </summary>
  public void UnitDiedToMirage(Interaction_MirageWander unit) {
    numAlliesKilledInMirage++;
    Debug.LogWarning("Unit just died to the mirage! Total mirage deaths = "+numAlliesKilledInMirage);
    wanderingKnights.Remove(unit);
  }
  
  public override void UnitDied(Interaction_Patrol unit) {
    // Every reported unit counts, with no tag check. Its body is destroyed five seconds later.
    if ((sTK.b_gameOver) || (!gameStarted)) {
      return;
    }
    unitsKilled++;
    Debug.LogWarning("Unit just died! Total killed = "+unitsKilled,unit.gameObject);
    wanderingKnights.Remove(unit.GetComponent<Interaction_MirageWander>());
    unit.CancelNavigation();
    Destroy(unit.gameObject,5.0f);
  }
  
  private void SpawnNewUnit() {
    // Instantiate without a position keeps the prefab's own position and rotation, so every knight
    // appears at the same spot.
    GameObject newKnight=(GameObject)Instantiate(knightPrefab);
    newKnight.SetActiveRecursively(true);
    numKnightsSpawned++;
    wanderingKnights.Add(newKnight.GetComponent<Interaction_MirageWander>());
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
    // -99 marks a failed level, checked in the same order as the loss conditions in Update.
    if ((trebuchet.lives==0)&&(crossbow.lives==0)) {
      return -99;
    }
    
    if ((unitsKilled>=maxAlliesKilled) ||
        (numAlliesKilledInMirage>=maxAlliesKilledInMirage) ||
        ((unitsKilled+numAlliesKilledInMirage)>=maxTotalAlliesDeaths)) {
      return -99;
    }
    
    float timeTaken=sTK.GetGameTimeF();
    // Same truncating formula as elsewhere. For 180 seconds, (180-120)/15 = 4, giving 4000. That
    // is not above 4000, so no time star is awarded.
    int timeBonus=(int)(1000.0f*(int)((timeTaken-120.0f)/(15.0f)));
    tStar=(timeBonus>4000);
    
    return (timeBonus>0) ? timeBonus : 0;
	}

  public override int GetAccuracyBonus() {
    if ((trebuchet.lives==0)&&(crossbow.lives==0)) {
      return -99;
    }
    
    if ((unitsKilled>=maxAlliesKilled) ||
        (numAlliesKilledInMirage>=maxAlliesKilledInMirage) ||
        ((unitsKilled+numAlliesKilledInMirage)>=maxTotalAlliesDeaths)) {
      return -99;
    }
    
    scrTowerBehaviour towerB=GetComponent<scrTowerBehaviour>();
    float acc=towerB.GetAccuracy();
    
    if (acc<0.15f) {
      return 0;
    } else if (acc<0.35f) {
      return 2500;
    } else if (acc<0.50f) {
      return 5000;
    } else {
      aStar=true;
      return 10000;
    }
  }
	
	public override int GetStarCount() {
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
