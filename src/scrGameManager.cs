/*
 * Drives start-up and level loading. Start sets up purchases, cloud sync and an optional start-up
 * movie. Update then waits for a short delay, the Android asset load and an optional timed screen
 * before LoadLastLevel replays the last played or default level in the background. Loading runs as
 * a chain of steps: LoadNewLevel loads blankScene, _LoadNewLevel loads the target scene, and
 * ContinueLoadNewLevel activates the named layout, each step waiting two Update ticks. In a real
 * game, Update waits for the time keeper's game-over flag to score and end the level. PlayerPrefs
 * keep the last played level, a load-in-progress marker and single-player resume data.
 */
using UnityEngine;
using System.Collections;

public class scrGameManager : MonoBehaviour {
    
    /// <summary>
    /// Keys for single-player resume: the serialized current and next level data, plus a 1/0 flag
    /// for whether the current level was finished.
    /// </summary>
    public const string PLAYER_PREFS_CURRENT_LEVEL_DATA = "currentLevelData";
    public const string PLAYER_PREFS_NEXT_LEVEL_DATA = "nextLevelData";
    public const string PLAYER_PREFS_FINISHED_CURRENT_LEVEL = "finishedCurrentLevel";

    /// <summary>
    /// Set only when the target scene is loaded, not blankScene, so OnLevelWasLoaded marks a
    /// finished load for that scene alone.
    /// </summary>
    private bool m_IsLoadingLevelForMenu = false;

    public bool overrideNonTegra = false;
    public bool overrideTegra2 = false;
    public bool overrideTegra3 = false;

    public GameLevelData gameLevelToLoad;
    public GameLevelData defaultGameLevelToLoad;
    /// <summary>
    /// Holds the level offered in the continue dialog until the player answers.
    /// </summary>
    private GameLevelData singlePlayerGameLevelToResume;
    
    protected scrTimeKeeper sTK;
    protected scrGameSetup sGS;
    protected scrGameLevelAsyncManager sGLAM;

    protected scrGameLevelLayout currLevelLayout;
    protected GameObject currLevelLayoutGo;

    protected bool initialized = false;

    protected bool inReplay = false;
    protected bool inGame = false;

    protected bool waitForLevelLoad = false;
    protected bool waitForBlankLevel = false;

    /// <summary>
    /// Shared by both wait phases in Update; each load step resets it to 2.
    /// </summary>
    protected int waitTicks = 2;
    
    protected scrParticleEffectManager[] peManagers;

    public string levelToLoad;

    protected bool iPad = true;

    protected float stime;

    public scrPopupDialog dialog;

    private float m_TheAppsScreenTimeCounted = 0.0f;
    public float m_TheAppsScreenDuration = 0.0f;

    public GameObject theAppsScreen;

    public GameObject blockingScreen;

	public scrShopFramework.IAPType iAPType = scrShopFramework.IAPType.FreeVersion;

    public string m_SinglePlayerCampaignPanelName = "CampaignSelectMenu";
    public UIPanelManager m_SinglePlayerPanelManager = null;

    public GameObject m_AndroidLoadReturner = null;

    private bool m_StartedAndroidObbDownload = false;
    private bool m_AndroidObbReady = false;

	public GameObject GetCurrentLevelRoot()
	{
		return currLevelLayoutGo;
	}

	public scrGameLevelLayout GetCurrentLevelLayout()
	{
		return currLevelLayout;
	}
	
	public bool IsInReplay()
	{
		return inReplay;
	}

    void Awake()
    {
        // Kept hidden until ActivateLoadReturnerAfter switches it on, after the asset load has
        // started.
        if (m_AndroidLoadReturner != null)
        {
            m_AndroidLoadReturner.SetActiveRecursively(false);
        }
    }

    // Use this for initialization
    void Start () {

		// The chosen store type is copied to the shop framework, and only the matching store is
		// initialized.
		scrShopFramework.m_IAPType = iAPType;
		if (iAPType == scrShopFramework.IAPType.IncrossIAP)
        {
			IncrossIAPAndroid.init();
		}
        else if (iAPType == scrShopFramework.IAPType.AmazonIAP)
        {
            Debug.Log("### Initialising AmazonIAP purchases...");
            AmazonIAP.initiateItemDataRequest(scrShopFramework.coinPackIapAmazon);
        }
        
        // Start time for the 0.15 s delay that Update waits out before initializing.
        stime = Time.time;

        sTK = (scrTimeKeeper)FindObjectOfType(typeof(scrTimeKeeper));
        sGS = (scrGameSetup)FindObjectOfType(typeof(scrGameSetup));
        sGLAM = sTK.GetComponent<scrGameLevelAsyncManager>();

        currLevelLayout = null;
        currLevelLayoutGo = null;

        peManagers = (scrParticleEffectManager[])FindObjectsOfType(typeof(scrParticleEffectManager));

        iPad = true;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (iCloudBinding.isiCloudAvailable())
            {
                iCloudBinding.setString(SystemInfo.deviceName, "lastPlayedDevice");

                Debug.Log("Unity: synchronizing iCloud");

                iCloudBinding.synchronize();
            }
        }

        // Detect Tegra and play video
        string devName = SystemInfo.graphicsDeviceName;
        // The device-name check ignores case. The movie is tried only on Android and only when
        // overrideNonTegra is off, and any exception from the player is swallowed.
        bool tegra = devName.ToLower().Contains("tegra");
        try
        {
            if(Application.platform == RuntimePlatform.Android && tegra && !overrideNonTegra)
            {
				EtceteraAndroid.playMovie("nvidia-splash.mp4", 0, false, EtceteraAndroid.ScalingMode.Fill, true);
            }
        }
        catch
        {
            // silently fail - no player available
        }
            
            // The three override flags are saved as 1 or 0 on every start.
            PlayerPrefs.SetInt("overrideNonTegra", (overrideNonTegra ? 1 : 0));
            PlayerPrefs.SetInt("overrideTegra2", (overrideTegra2 ? 1 : 0));
            PlayerPrefs.SetInt("overrideTegra3", (overrideTegra3 ? 1 : 0));
        
    }

    private void AndroidAssetsLoaded(bool success)
    {
        // The success argument is ignored, so initialization goes on after the callback whether or
        // not the load succeeded.
        m_AndroidObbReady = true;
    }

    // Update is called once per frame
    void Update()
    {
        
        if(!iPad)
        {
            return;
        }

        if (!initialized)
        {
            if (Time.time < stime + 0.15f)
            {
                return;
            }

            // The asset load and the returner coroutine are started once. Update then returns
            // every frame until AndroidAssetsLoaded has been called.
            if (!m_StartedAndroidObbDownload)
            {
                m_StartedAndroidObbDownload = true;
                jalvibexAssetBundleManager.m_Instance.LoadAndroidAssets(AndroidAssetsLoaded);

                StartCoroutine(ActivateLoadReturnerAfter(1.0f));
            }

            if (!m_AndroidObbReady)
            {
                return;
            }

			if( iAPType == scrShopFramework.IAPType.IncrossIAP)
			{            
	            if (theAppsScreen!=null && !theAppsScreen.active)
	            { 
	                theAppsScreen.SetActiveRecursively(true);
	            }

	            // The screen stays up, returning each frame, while the elapsed time is under
	            // m_TheAppsScreenDuration. With a duration of 0, the first frame's delta already
	            // reaches it and the screen is hidden at once.
	            if (theAppsScreen!=null && m_TheAppsScreenTimeCounted <= m_TheAppsScreenDuration)
	            {
	                m_TheAppsScreenTimeCounted += Time.deltaTime;
	                if (m_TheAppsScreenTimeCounted >= m_TheAppsScreenDuration)
	                {
	                    theAppsScreen.SetActiveRecursively(false);
	                }
	                else
	                {
	                    return;
	                }
	            }
	        }

            Debug.Log("GameManager Init in Update");
            // Set before LoadLastLevel so this start-up block runs only once.
            initialized = true;

            if (blockingScreen != null)
            {
                blockingScreen.SetActiveRecursively(true);
            }

            LoadLastLevel();
        }

        // Only one phase runs per frame, and the game-over check waits until no load is pending.
        // waitTicks 2 drops to 1, then to 0, and the third Update that sees the flag runs the next
        // step, leaving the count at -1.
        if (waitForBlankLevel)
        {
            if (waitTicks <= 0)
            {
                waitForBlankLevel = false;
                _LoadNewLevel();
            }
            waitTicks--;
        }
        else if (waitForLevelLoad)
        {
            if (waitTicks <= 0)
            {
                waitForLevelLoad = false;
                ContinueLoadNewLevel();
            }
            waitTicks--;
        }
        else if (inGame && sTK.b_gameOver)
        {
            // inGame is cleared afterward, so scoring and EndLevel happen once per game.
            currLevelLayout.CalcFinalScore(gameLevelToLoad);

            sGS.EndLevel();
            inGame = false;
        }
	}

    private void OnLevelWasLoaded(int level)
    {
        // Reaching here marks the target scene as loaded. LoadLastLevel reads this marker on the
        // next launch to detect a load that never completed.
        if (m_IsLoadingLevelForMenu)
        {
            Debug.LogWarning("### Just finished loading the level! SEtting playerprefs flag now. Level = [" + level + "], [" + Application.loadedLevelName + "].");
            PlayerPrefs.SetInt("lastLevelFinishedLoading", 1);
            m_IsLoadingLevelForMenu = false;
        }
    }

    public void LoadNewLevel()
    {
        // The target scene is not loaded directly: blankScene is loaded first, and _LoadNewLevel
        // runs after the tick wait.
        Application.LoadLevel("blankScene");

        waitForBlankLevel = true;
        waitTicks = 2;
    }

    private void _LoadNewLevel()
    {
        m_IsLoadingLevelForMenu = true;
        Debug.LogWarning("Just set IsLoadingLevelForMenu to true. Level to be loaded = [" + gameLevelToLoad.sceneToLoad + "].");

        // The started marker is written with finished set to 0 before the load. If the app stops
        // before OnLevelWasLoaded sets it to 1, LoadLastLevel falls back to the default level next
        // time.
        PlayerPrefs.SetString("lastLevelStartedToLoad", gameLevelToLoad.sceneToLoad);
        PlayerPrefs.SetInt("lastLevelFinishedLoading", 0);
        Debug.Log("Loading new level: " + gameLevelToLoad.sceneToLoad);

        // References found in an earlier scene may have been destroyed by the scene loads, so they
        // are looked up again when null.
        if (sGS == null || sTK == null)
        {
            sGS = (scrGameSetup)FindObjectOfType(typeof(scrGameSetup));
            sTK = (scrTimeKeeper)FindObjectOfType(typeof(scrTimeKeeper));
        }

        peManagers = (scrParticleEffectManager[])FindObjectsOfType(typeof(scrParticleEffectManager));
        foreach (scrParticleEffectManager peManager in peManagers)
        {
            peManager.DeactivateAll();
        }

        scrGroundSplatter[] groundSplatter = (scrGroundSplatter[])FindObjectsOfType(typeof(scrGroundSplatter));
        foreach (scrGroundSplatter gSplatter in groundSplatter)
        {
            Destroy(gSplatter.gameObject);
        }

        // Cleared so nothing uses the old scene's layout until ContinueLoadNewLevel finds the new
        // one.
        currLevelLayoutGo = null;
        currLevelLayout = null;

        Application.LoadLevel(gameLevelToLoad.sceneToLoad);

        waitForLevelLoad = true;
        waitTicks = 2;
    }

    private void ContinueLoadNewLevel()
    {
        sGS = (scrGameSetup)FindObjectOfType(typeof(scrGameSetup));
        sTK = (scrTimeKeeper)FindObjectOfType(typeof(scrTimeKeeper));

        // GameObject.Find matches only active objects by name. If none matches, currLevelLayout
        // stays null and no layout is activated.
        currLevelLayoutGo = GameObject.Find(gameLevelToLoad.levelToEnable);
        if (currLevelLayoutGo != null)
        {
            currLevelLayout = (scrGameLevelLayout)currLevelLayoutGo.GetComponent(typeof(scrGameLevelLayout));
            currLevelLayout.Activate(gameLevelToLoad);
        }

        // check gore
        scrGoreSwapper[] goreSwappers = (scrGoreSwapper[])FindObjectsOfType(typeof(scrGoreSwapper));
        foreach (scrGoreSwapper gSwapper in goreSwappers)
        {
            gSwapper.TestGore();
        }

        sTK.Restart();  

        // set up time-keeper for loaded layout
        if (inGame && !inReplay)
        {
            if (scrGameLevelAsyncManager.IsAsyncActive())
            {
                sGLAM.SetupAsyncGameLayout(currLevelLayout);
            }

            sTK.PreStartGame();
            sGS.StartLevel();
        }
    }

    /// <summary>
    /// Restarts the loaded layout without reloading the scene. Effects are deactivated and splatter
    /// destroyed as in _LoadNewLevel, then the layout is reactivated with the same GameLevelData
    /// and the time keeper is started directly. currLevelLayout must already be set.
    /// </summary>
    public void ResetCurrentLevel()
    {
        peManagers = (scrParticleEffectManager[])FindObjectsOfType(typeof(scrParticleEffectManager));
        foreach (scrParticleEffectManager peManager in peManagers)
        {
            peManager.DeactivateAll();
        }

        scrGroundSplatter[] groundSplatter = (scrGroundSplatter[])FindObjectsOfType(typeof(scrGroundSplatter));
        foreach (scrGroundSplatter gSplatter in groundSplatter)
        {
            Destroy(gSplatter.gameObject);
        }

        currLevelLayout.Activate(gameLevelToLoad);

        // check gore
        scrGoreSwapper[] goreSwappers = (scrGoreSwapper[])FindObjectsOfType(typeof(scrGoreSwapper));
        foreach (scrGoreSwapper gSwapper in goreSwappers)
        {
            gSwapper.TestGore();
        }

        sTK.Restart();

        if (scrGameLevelAsyncManager.IsAsyncActive())
        {
            sGLAM.SetupAsyncGameLayout(currLevelLayout);
        }
        
        sTK.PreStartGame();
        sTK.StartGame();
    }

	public void LoadLastLevel()
	{
        // A load that was started but never marked finished clears the saved level, so the default
        // level loads instead.
        if (PlayerPrefs.GetString("lastLevelStartedToLoad", string.Empty) != string.Empty
            && PlayerPrefs.GetInt("lastLevelFinishedLoading", 0) == 0)
        {
            Debug.LogWarning("Failed to load the last level [" + PlayerPrefs.GetString("lastLevelStartedToLoad") + "]! Loading default level instead...");
            PlayerPrefs.SetString("lastPlayedGameLevel", string.Empty);
        }
        
        Debug.Log("Load last level");

        string lastGameLevelString = PlayerPrefs.GetString("lastPlayedGameLevel", string.Empty);

        int gameVersionInt = PlayerPrefs.GetInt("gameVersion", 0);

        // A missing saved level, or a stored version other than 200, resets the saved level,
        // stores version 200 and uses defaultGameLevelToLoad.
        if (lastGameLevelString == string.Empty || gameVersionInt != 200)
        {
            PlayerPrefs.SetString("lastPlayedGameLevel", string.Empty);
            PlayerPrefs.SetInt("gameVersion", 200);

            gameLevelToLoad = defaultGameLevelToLoad;

            inReplay = true;
            inGame = false;

            LoadNewLevel();
        }
        else
        {
            // Deserialize overwrites only the saved fields of gameLevelToLoad in place; its other
            // fields keep their current values. Both branches load as a replay, so
            // ContinueLoadNewLevel skips starting a game and Update skips scoring.
            gameLevelToLoad.Deserialize(lastGameLevelString);

            inReplay = true;
            inGame = false;

            LoadNewLevel();
        }
    }

	public void PlayAndLoadLevel()
	{
	    inReplay = false;
		inGame = true;
		
		LoadNewLevel();
		
		// LoadNewLevel only schedules the loads, so this saves the level string before the layout
		// is activated. Serialize needs both arrays in gameLevelToLoad to be non-null at this
		// point.
		string serialStr = gameLevelToLoad.Serialize();
		PlayerPrefs.SetString("lastPlayedGameLevel", serialStr);

	}

    public void UpdateLevelsPlayerPrefs(scrGameLevelData gameLevelData)
    {
        // Both the current and the next level are serialized. When there is no next level, its key
        // is deleted so PlaySinglePlayer sees none. The finished flag is reset to 0 at the end.
        string logText = "Updating levels player prefs. Current level = [" + gameLevelData.gameData.Serialize() + "]. ";

        if (gameLevelData.nextLevel != null && gameLevelData.nextLevel.gameData != null)
        {
            logText = logText + "Next level = [" + gameLevelData.nextLevel.gameData.Serialize() + "].";
        }
        else
        {
            logText = logText + "There is no next level - last level.";
        }
        Debug.Log(logText);

        PlayerPrefs.SetString(PLAYER_PREFS_CURRENT_LEVEL_DATA, gameLevelData.gameData.Serialize());
        if (gameLevelData.nextLevel != null && gameLevelData.nextLevel.gameData != null)
        {
            PlayerPrefs.SetString(PLAYER_PREFS_NEXT_LEVEL_DATA, gameLevelData.nextLevel.gameData.Serialize());
        }
        else
        {
            PlayerPrefs.DeleteKey(PLAYER_PREFS_NEXT_LEVEL_DATA);
        }
        UpdatePlayerPrefsNotFinishedLevel();
    }

    /// <summary>
    /// With this flag at 1, PlaySinglePlayer offers the saved next level instead of the current
    /// one.
    /// </summary>
    public static void UpdatePlayerPrefsFinishedLevel()
    {
        PlayerPrefs.SetInt(PLAYER_PREFS_FINISHED_CURRENT_LEVEL, 1);
    }

    public static void UpdatePlayerPrefsNotFinishedLevel()
    {
        PlayerPrefs.SetInt(PLAYER_PREFS_FINISHED_CURRENT_LEVEL, 0);
    }

    private void PlaySinglePlayer()
    {
        Debug.LogWarning("You just hit play single player!");

        GameLevelData currentGameLevelData = null;
        GameLevelData nextGameLevelData = null;
        // Missing keys leave the data null. Each present key is parsed into a fresh GameLevelData,
        // so fields that are not saved keep their constructor defaults.
        if (PlayerPrefs.HasKey(PLAYER_PREFS_CURRENT_LEVEL_DATA))
        {
            currentGameLevelData = new GameLevelData();
            currentGameLevelData.Deserialize(PlayerPrefs.GetString(PLAYER_PREFS_CURRENT_LEVEL_DATA));
        }
        if (PlayerPrefs.HasKey(PLAYER_PREFS_NEXT_LEVEL_DATA))
        {
            nextGameLevelData = new GameLevelData();
            nextGameLevelData.Deserialize(PlayerPrefs.GetString(PLAYER_PREFS_NEXT_LEVEL_DATA));
        }

        bool finishedCurrentLevel = (PlayerPrefs.GetInt(PLAYER_PREFS_FINISHED_CURRENT_LEVEL, 0) == 1);

        // A finished level with a saved next level, or an unfinished level with a saved current
        // level, offers that level in the continue dialog. In every other case the campaign menu
        // is shown.
        if (finishedCurrentLevel)
        {
            if (nextGameLevelData != null)
            {
                Debug.Log("Next level is not null - ask to load the level [" + I18n.GetI18nStringFromTag(nextGameLevelData.levelNameTag) + "].");

                singlePlayerGameLevelToResume = nextGameLevelData;

                dialog.ShowDialog(I18n.GetI18nStringFromTag("CONTINUE_GAME"), I18n.GetI18nStringFromTag("DO_YOU_WANT_TO_CONTINUE") + I18n.GetI18nStringFromTag(nextGameLevelData.levelNameTag) + "?", false);
                dialog.ButtonPressed += ContinueGameButtonPressed;
            }
            else
            {
                Debug.Log("Next level to load is null, probably finished the last level.");
                ShowSinglePlayerCampaignMenu();
            }
        }
        else
        {
            if (currentGameLevelData != null)
            {
                Debug.Log("Current level is not null - ask to load the level [" + I18n.GetI18nStringFromTag(currentGameLevelData.levelNameTag) + "].");

                singlePlayerGameLevelToResume = currentGameLevelData;

                dialog.ShowDialog(I18n.GetI18nStringFromTag("CONTINUE_GAME"), I18n.GetI18nStringFromTag("DO_YOU_WANT_TO_CONTINUE") + I18n.GetI18nStringFromTag(currentGameLevelData.levelNameTag) + "?", false);
                dialog.ButtonPressed += ContinueGameButtonPressed;
            }
            else
            {
                Debug.Log("Current level to load is null, probably never played the game before.");
                ShowSinglePlayerCampaignMenu();
            }
        }
    }

    private void ContinueGameButtonPressed(string buttonPressed)
    {
        // Each offer adds this handler again, so unsubscribing first makes it run once per dialog.
        dialog.ButtonPressed -= ContinueGameButtonPressed;

        if (buttonPressed == "Yes")
        {
            // "Yes" resumes the stored level through scrGameSetup, "No" opens the campaign menu,
            // and any other button only logs.
            gameLevelToLoad = singlePlayerGameLevelToResume;
            sGS.ResumeGameSinglePlayer(gameLevelToLoad);
        }
        else if (buttonPressed == "No")
        {
            ShowSinglePlayerCampaignMenu();
        }
        else
        {
            Debug.Log("Unknown button pressed - [" + buttonPressed + "].");
        }
    }

    private void ShowSinglePlayerCampaignMenu()
    {
        m_SinglePlayerPanelManager.BringIn(m_SinglePlayerCampaignPanelName);
    }

    private IEnumerator ActivateLoadReturnerAfter(float seconds)
    {
        // Waits a frame, then the given seconds, then another frame, before showing the returner
        // that Awake hid.
        yield return null;
        yield return new WaitForSeconds(seconds);
        yield return null;

        if (m_AndroidLoadReturner != null)
        {
            m_AndroidLoadReturner.SetActiveRecursively(true);
        }

        yield break;
    }
}
