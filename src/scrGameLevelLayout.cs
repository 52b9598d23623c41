/*
 * Runs one level layout inside a loaded scene. Activate, called by scrGameManager, enables shared
 * objects, instantiates modules under this transform and hands the cameras to the orbit camera
 * controller. It also initializes each team tower with its index and finds the scrGameSetup that
 * CalcFinalScore uses. While the layout is alive, Update polls the towers for a finish, then stops
 * units and controls and tells the time keeper the game is over. scrGameManager then calls
 * CalcFinalScore, which passes the results of the towers that can win to scrGameSetup.
 */
using UnityEngine;

public class scrGameLevelLayout : MonoBehaviour {

    public scrTowerBehaviour[] teams;
    
    public GameObject[] common;

    public GameObject[] modules;
    
    public Camera[] cameras;

    public Transform[] pauseTargets;

    public Material skyBoxMaterial;

    protected scrGameSetup sGS;

    protected scrTimeKeeper sTK;

    protected bool isAlive = false;
    
    protected Interaction_Patrol[] units;


    // Use this for initialization
	void Start () {
        sTK = (scrTimeKeeper)FindObjectOfType(typeof(scrTimeKeeper));
        if (skyBoxMaterial!=null)
        {
            RenderSettings.skybox = skyBoxMaterial;
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Finish checks are skipped before game time starts, after this layout has ended the game,
        // and while the async manager is active.
        if (isAlive && sTK.GetGameTime() > 0 && !scrGameLevelAsyncManager.IsAsyncActive())
        {
            foreach (scrTowerBehaviour teamTower in teams)
            {
                if (teamTower.CheckForFinish())
                {
                    // When a tower reports a finish, every patrol unit under this layout dances
                    // and every tower's control is ended. isAlive is then cleared so later frames
                    // stop checking.
                    units = gameObject.GetComponentsInChildren<Interaction_Patrol>();
                    foreach (Interaction_Patrol unit in units)
                    {
                        unit.Dance(-1f);
                    }
                    foreach (scrTowerBehaviour tb in teams)
                    {
                        if (tb.control != null)
                        {
                            tb.control.EndControl();
                        }
                    }

                    isAlive = false;
                    sTK.EndGame();
                }
            }
        }
    }

    public void CalcFinalScore(GameLevelData gameData)
    {
        string[] finalPlayerName = new string[teams.Length];
        int[] finalPlayerScore = new int[teams.Length];
        float[] finalPlayerAccuracy = new float[teams.Length];
        int[] finalPlayerAccBonus = new int[teams.Length];
        int[] finalPlayerTimeBonus = new int[teams.Length];
        int[] finalPlayerStarCount = new int[teams.Length];


        int i = 0;
        // Results are packed into the front of the arrays. With three towers where the middle one
        // cannot win, indices 0 and 1 hold the first and third tower and i is 2. Slots from i on
        // stay null or zero, and i is passed on as the count.
        foreach (scrTowerBehaviour teamTower in teams)
        {
            if (!teamTower.cannotWin)
            {
                finalPlayerName[i] = teamTower.playerNameColour + I18n.StringFromTag(teamTower.playerNameTag);
                finalPlayerScore[i] = teamTower.GetScore();
                finalPlayerAccuracy[i] = teamTower.GetAccuracy();
                finalPlayerAccBonus[i] = teamTower.GetAccBonus();
                finalPlayerTimeBonus[i] = teamTower.GetTimeBonus();
                finalPlayerStarCount[i] = teamTower.GetStarCount();
                i++;
            }
        }

        // sGS is only assigned in Activate, so Activate must have run before this.
        sGS.DoScores(i, finalPlayerName, finalPlayerScore, finalPlayerAccuracy, finalPlayerAccBonus, finalPlayerTimeBonus, finalPlayerStarCount, gameData);
    }

    public void DoEndGame()
    {
    }

    public void Activate(GameLevelData gld)
    {
        foreach (GameObject gObj in common)
        {
            gObj.SetActiveRecursively(true);
        }

        // Each call adds a new instance of every module as a child of this layout.
        foreach (GameObject mObj in modules)
        {
            GameObject instMObj = (GameObject)Instantiate(mObj);
            instMObj.transform.parent = transform;
            instMObj.SetActiveRecursively(true);
        }

        scrOrbitCameraController sOCC = (scrOrbitCameraController)FindObjectOfType(typeof(scrOrbitCameraController));
        sOCC.SetGameCameras(cameras, pauseTargets);

        // Towers are first switched off recursively. The loop below then re-enables each tower's
        // own object before Init, which receives the tower's index in teams.
        foreach (scrTowerBehaviour teamTower in teams)
        {
            teamTower.gameObject.SetActiveRecursively(false);
        }

        // A missing or empty layout choice is replaced with -1 for each team. It is written into
        // gld itself, so the caller's GameLevelData keeps it.
        if (gld.chosenRandomLayouts == null || gld.chosenRandomLayouts.Length ==0)
        {
            gld.chosenRandomLayouts = new int[teams.Length];
            for (int gltl = 0; gltl < teams.Length; gltl++)
            {
                gld.chosenRandomLayouts[gltl] = -1;
            }
        }

        int towerCount = 0;
        bool getLoadingScreenDown = false;
        foreach (scrTowerBehaviour teamTower in teams)
        {
            teamTower.gameObject.active = true;
            teamTower.Init(gld, towerCount);
            // The loading screen is removed here only when no tower has a control; otherwise this
            // method leaves it in place.
            if (teamTower.control != null)
            {
                getLoadingScreenDown = true;
            }

            if (scrGameLevelAsyncManager.IsAsyncActive())
            {
                teamTower.asyncManager = sTK.gameObject.GetComponent<scrGameLevelAsyncManager>();
            }

            towerCount++;
        }

        isAlive = true;

        sGS = (scrGameSetup)FindObjectOfType(typeof(scrGameSetup));

        // The flag is read per campaign ID. Swappers on inactive children are included.
        if (PlayerPrefs.GetInt(sGS.GetCurrentCampaignID() + ".goldweapons", 0) == 1)
        {
            scrGoldWeaponMaterialSwapper[] goldSwappers = gameObject.GetComponentsInChildren<scrGoldWeaponMaterialSwapper>(true);
            foreach (scrGoldWeaponMaterialSwapper gws in goldSwappers)
            {
                gws.Swap();
            }
        }

        if (!getLoadingScreenDown)
        {
            sGS.RemoveLoadingScreen();
        }
    }

    public void Deactivate()
    {
        isAlive = false;
        foreach (scrTowerBehaviour teamTower in teams)
        {
            teamTower.gameObject.SetActiveRecursively(false);
        }
    }
}
