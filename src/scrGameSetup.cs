/*
 * Runs the path from menu to level and back. The menu handlers pick a level from a scroll list,
 * from saved level data or from an online match. They copy the race toggle states into it, show
 * the loading screen and start it. Once the level is up, StartLevel pages through the level's
 * description texts and then starts the clock and camera. When the level ends, DoScores fills the
 * results panel, stores high score, stars and coins, and picks the victory sequence that EndLevel
 * plays during a five second slow motion. currGame is the state that ties these steps together.
 */
using UnityEngine;
using System.Collections;

public class scrGameSetup : MonoBehaviour
{
	public UIScrollList campaignList;
	public UIScrollList levelListSingle; // not assigned, but set in campaign select
	public UIScrollList levelListMulti;
	public UIScrollList levelListAsync;
	/// <summary>
	/// One toggle per player slot; each toggle's StateName is copied, in the same order, into
	/// gameData.raceSelections whenever a game is started.
	/// </summary>
	public UIStateToggleBtn[] raceToggles;
	public UIPanelManager panelManager;
	public UIPanel mainMenu;
	public UIPanel playerMenu;
	public UIPanel playerMenuIpad;
	public UIPanel realmMenu;
	public UIPanelManager levelDescripManager;
	public UIPanel levelDescripPanel;
	public SpriteText levelDescripLabel;
	public SpriteText levelTitleLabel;
	public SpriteText levelButton;
	public UIPanel scoreSingle;
	public UIPanel scoreDouble;
	public UIPanel scoreQuad;
	public scrProjectileInventory inventorySingle;
	public scrProjectileInventory inventoryDoubleLeft;
	public scrProjectileInventory inventoryDoubleRight;
	public GameObject powerUpDisplaysAsync;
	public GameObject powerUpDisplaysSingle;
	public GameObject powerUpDisplaysDoubleLeft;
	public GameObject powerUpDisplaysDoubleRight;
	/// <summary>
	/// Indexed by player count: 0 for one player, 1 for two, 2 for four. DoScores copies one of
	/// them into victorySequence, and EndLevel triggers it.
	/// </summary>
	public scrPanelControlSequencer[] victorySequences;
	/// <summary>
	/// Assigned only in DoScores, so DoScores has to run before EndLevel or EndLevel has no
	/// sequence to trigger.
	/// </summary>
	protected scrPanelControlSequencer victorySequence;
	public scrPanelControlSequencer goldWeaponSequence;
	protected scrOrbitCameraController cameraIntro;
	
	// loading screen
	public GameObject loadingScreen;
	
	// game manager (controls script loading)
	protected scrGameManager gameManager;
	protected scrTimeKeeper sTK;
	/// <summary>
	/// Set by EndLevel and cleared when the slow motion ends or the player moves on, replays or
	/// leaves.
	/// </summary>
	protected bool inSloMo; // true if slo mo requested
	
	protected scrGameLevelAsyncManager gameManagerAsync;
	protected scrGameLevelData currGame;
	/// <summary>
	/// Index of the next description page to show for currGame; 0 means no page has been shown yet.
	/// StartLevel resets it before the first call to NextLevelDescription.
	/// </summary>
	protected int currDescriptionIndex;
	protected scrCampaignData currCampaign;
	protected scrGameLevelAsyncData currAsyncGame;
	
	// store the iOS versions of the iOS5 controls
	public GameObject[] ios5buttons;
	public scrPopupDialog messageBox;
	public string gameBundleId = "com.garretix.siegecraft";
	/// <summary>
	/// When false, the game runs at 1.25x speed; see Start for the matching physics step.
	/// </summary>
	private bool normalSpeedGame = false;
	/// <summary>
	/// Decides in TurnBasedStart whether an iPhone searches for an online match or shows the iOS 5
	/// message.
	/// </summary>
	protected bool ios5AsyncActive = true;
	
	/// <summary>
	/// True while the catapult popup from ShowLevel2Popup is up; Update and EndLevel use it to
	/// close the popup once.
	/// </summary>
	private bool dialogShowing;
	/// <summary>
	/// Where the dialog stood before ShowLevel2Popup moved it, so FinishShowingLevel2Popup can put
	/// it back.
	/// </summary>
	private Vector3 popupStartPosition = Vector3.zero;
	
	void Start()
	{
		// Looks up the scene-wide managers once. The async manager is read from the same object as
		// the time keeper, so both components have to live together.
		gameManager = FindObjectOfType(typeof(scrGameManager)) as scrGameManager;
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		cameraIntro = FindObjectOfType(typeof(scrOrbitCameraController)) as scrOrbitCameraController;
		gameManagerAsync = sTK.GetComponent<scrGameLevelAsyncManager>();
		
		// fixedDeltaTime is divided by the time scale so that physics keeps stepping about 30
		// times per real second: 0.03333 / 1.25 = 0.026664. The same pair of values is reset in
		// DoNextGame, LevelDone, ReplayLevel and DelayedSloMo.
		if(normalSpeedGame)
		{
			Time.timeScale = 1.0f;
			Time.fixedDeltaTime = 0.03333f;
		}
		else
		{
			Time.timeScale = 1.25f;
			Time.fixedDeltaTime = 0.026664f;
		}
		
	}
	
	void Update()
	{
		// Polls each frame while the catapult popup is up; the popup closes as soon as the player
		// opens the projectile inventory, which is what its text asks them to do.
		if(dialogShowing)
		{
			if(scrProjectileInventory.inventoryActive)
			{
				FinishShowingLevel2Popup();
			}
		}
	}
		
	/// <summary>
	/// iPhones that are not first or second generation iPads get playerMenu; iPads and every other
	/// platform get the iPad layout. RealmReturn uses the same test.
	/// </summary>
	public void PressPlay()
	{
		// add Pocketchange reward
		if(Util.IsTHDLite || Util.IsStandardLite)
		{
			PocketChangeAndroid.DisplayReward();
		}
		
		if (iPhoneSettings.generation != iPhoneGeneration.iPad2Gen &&
			iPhoneSettings.generation != iPhoneGeneration.iPad1Gen && 
			Application.platform == RuntimePlatform.IPhonePlayer)
		{
			panelManager.BringIn(playerMenu);
		}
		else
		{
			panelManager.BringIn(playerMenuIpad);
		}
	}
	
	public void RealmReturn()
	{
		if (iPhoneSettings.generation != iPhoneGeneration.iPad2Gen &&
			iPhoneSettings.generation != iPhoneGeneration.iPad1Gen && 
			Application.platform == RuntimePlatform.IPhonePlayer)
		{
			panelManager.BringIn(playerMenu);
		}
		else
		{
			panelManager.BringIn(playerMenuIpad);
		}
	}
	
	public void CelebrateGoldWeaponAchieved()
	{
		goldWeaponSequence.TriggerSequence();
	}


	public void NextLevelDescription()
	{
		// Each call shows one description page and advances currDescriptionIndex. Once all pages
		// are shown, the next call starts the game. Example with two tags: call 1 shows tag 0 with
		// a NEXT button, call 2 shows tag 1 with START, and call 3 dismisses the panel and starts.
		if (currDescriptionIndex < currGame.gameData.descriptionTags.Length)
		{
			// The description panel is only brought in before the first page. Later calls just
			// change its texts.
			if (currDescriptionIndex == 0)
			{
				levelDescripManager.BringIn(levelDescripPanel);
			}

            string language = I18n.GetSelectedLanguage.m_Locale;
            // Korean and Japanese text gets its own character and line spacing. The values are set
            // on the shared labels and are not reset for other languages.
            if (language == "ko" || language == "ja")
            {
                levelDescripLabel.CharacterSpacing = 1f;
                levelTitleLabel.CharacterSpacing = 1f;
                levelDescripLabel.SetLineSpacing(1.1f);
                levelTitleLabel.SetLineSpacing(1.1f);
            }

			levelDescripLabel.Text = I18n.StringFromTag(currGame.gameData.descriptionTags[currDescriptionIndex]);
			levelTitleLabel.Text = I18n.StringFromTag(currGame.gameData.levelNameTag);
			currDescriptionIndex ++;

			// The index has already been advanced, so this tests whether another page remains and
			// labels the button to match.
			if(currDescriptionIndex < currGame.gameData.descriptionTags.Length)
			{
				levelButton.Text = I18n.StringFromTag("NEXT_LOWERCASE");
			}
			else
			{
				levelButton.Text = I18n.StringFromTag("START");
			}
		}
		else
		{
			// A nonzero index means pages were shown and the panel has to be dismissed. A level
			// with no description tags reaches the else branch on the first call, so it starts at
			// once and never shows the catapult popup.
			if(currDescriptionIndex != 0)
			{
				levelDescripManager.Dismiss();
				sTK.StartGame();
				cameraIntro.GameStart(currGame.gameData.versus);
				// In an online match, the begun flag is set and the camera is switched to this
				// device's player index.
				if(scrGameLevelAsyncManager.IsAsyncActive())
				{
					scrGameLevelAsyncManager.SetGameBegun();
					cameraIntro.ChangeGameCamera(gameManagerAsync.myPlayerIndex);
				}
				// The popup is tied to one scene and layout pair; any other level starts without
				// it.
				bool showCatapultPopup = (currGame.gameData.sceneToLoad == "scSiegecraft_Everglen" && currGame.gameData.levelToEnable == "Layout Tute Catapult");
				if(showCatapultPopup)
				{
					ShowLevel2Popup();
				}
				
			}
			else
			{
				sTK.StartGame();
				cameraIntro.GameStart(currGame.gameData.versus);
				if(scrGameLevelAsyncManager.IsAsyncActive())
				{
					scrGameLevelAsyncManager.SetGameBegun();
					cameraIntro.ChangeGameCamera(gameManagerAsync.myPlayerIndex);
				}
			}	
			
		}
	}
	
	public void ShowLevel2Popup()
	{
		Debug.Log("Now showing the popup for level 2!");
		
		// The original position has to be saved before the dialog is moved, because
		// FinishShowingLevel2Popup restores from it.
		popupStartPosition = gameManager.dialog.gameObject.transform.position;
		gameManager.dialog.gameObject.transform.position = new Vector3(-1.9f, -28.7f, -19f);
		
		dialogShowing = true;
		// The buttons are hidden, so the dialog cannot be closed from its own controls; Update
		// closes it when the inventory opens.
		gameManager.dialog.ShowDialog(I18n.GetI18nStringFromTag("CATAPULT_AMMUNITION"), I18n.GetI18nStringFromTag("CLICK_BOTTOM_LEFT_AMMO"), true);	
		gameManager.dialog.HideAllButtons();
		gameManager.dialog.ActivateHalfBlocker();
	}
	
	/// <summary>
	/// Called from Update or EndLevel and only while dialogShowing is true; it restores the
	/// dialog's saved position, turns the dialog off and clears the flag.
	/// </summary>
	private void FinishShowingLevel2Popup()
	{
		Debug.Log("Just closed the popup for level 2 - starting the game!");
		
		gameManager.dialog.gameObject.transform.position = popupStartPosition;
		gameManager.dialog.dialog.SetActiveRecursively(false);
		
		dialogShowing = false;
	}
	
	/// <summary>
	/// The arrays are indexed by player. Bonus values act as switches: 0 or more is used as given,
	/// -99 forces a zero bonus and also withholds that star, and any other negative value has the
	/// bonus worked out from accuracy or time. Only the one-player branch saves anything.
	/// </summary>
	public void DoScores(int players, string[] names, int[] scores, float[] accuracies, int[] aBonuses, int[] tBonuses, int[] starCounts, GameLevelData gameData)
	{
		// The prefs key is built from the scene and layout names, so every stored value for a level
		// is found again in later runs; renaming either loses its high scores and stars.
		string levelPrefsKey = gameData.sceneToLoad + "." + gameData.levelToEnable;
		// Only the slot 0 high score is read, and only the one-player branch updates it.
		int highScore = PlayerPrefs.GetInt(levelPrefsKey + ".highscore0", 0);
		if (players == 1)
		{
			// The panel is activated while its child labels are found and filled, then switched
			// off again at the end of this branch.
			scoreSingle.gameObject.SetActiveRecursively(true);
			Transform scoreHolder = scoreSingle.transform;
			
			
			UIButton nextBtn = scoreHolder.Find("btnNext").gameObject.GetComponent<UIButton>();
			if (nextBtn != null)
			{
				// The Next button is hidden when the level has no following level, matching
				// DoNextGame, which falls back to LevelDone in that case.
				nextBtn.Hide((currGame.nextLevel == null));
			}
			

			victorySequence = victorySequences[0];
			SpriteText playerScore = scoreHolder.Find("player/player 1 score").gameObject.GetComponent<SpriteText>();
			SpriteText playerAccuracy = scoreHolder.Find("player/player 1 accuracy").gameObject.GetComponent<SpriteText>();
			SpriteText playerAccuracyBonus = scoreHolder.Find("player/player 1 accuracy bonus").gameObject.GetComponent<SpriteText>();
			SpriteText playerTime = scoreHolder.Find("player/player 1 time").gameObject.GetComponent<SpriteText>();
			SpriteText playerTimeBonus = scoreHolder.Find("player/player 1 time bonus").gameObject.GetComponent<SpriteText>();
			SpriteText playerTotal = scoreHolder.Find("player/player 1 total").gameObject.GetComponent<SpriteText>();
			SpriteText playerHS = scoreHolder.Find("player/player 1 highscore").gameObject.GetComponent<SpriteText>();
			SpriteText playerAssist = scoreHolder.Find("Headings/aimassist").gameObject.GetComponent<SpriteText>();
			SpriteText playerAssistMultiplier = scoreHolder.Find("player/player 1 aim multiplier").gameObject.GetComponent<SpriteText>();
			SpriteText coinAmount = scoreHolder.Find("player/player 1 coin amount").gameObject.GetComponent<SpriteText>();
			playerScore.Text = FormatScore(scores[0]);
			// Accuracy arrives as a fraction, so 0.823 is shown as 82.3%.
			playerAccuracy.Text = string.Format("{0:0.0}%", accuracies[0] * 100);
			int accBonus = 0;
			if (aBonuses[0] > -1)
			{
				accBonus = aBonuses[0];
			}
			else if (aBonuses[0] == -99)
			{
				accBonus = 0;
			}
			else
			{
				// Example: accuracy 0.8 is not below 0.9, so GetAccuracyBonus returns 2500.
				accBonus = GetAccuracyBonus(accuracies[0]);
			}
			playerAccuracyBonus.Text = FormatScore(accBonus);
			// The time comes from the time keeper's game clock, not from the scores array.
			playerTime.Text = sTK.FormatTime(sTK.GetGameTimeF());
			int timeBonus = 0;
			if (tBonuses[0] > -1)
			{
				timeBonus = tBonuses[0];
			}
			else if (tBonuses[0] == -99)
			{
				timeBonus = 0;
			}
			else
			{
				timeBonus = GetTimeBonus(sTK.GetGameTimeF(), gameData.timeGoal);
			}
			playerTimeBonus.Text = FormatScore(timeBonus);
			// A missing key counts as aim assist on. With assist off, the total is tripled: 10000
			// + 2500 + 5000 = 17500 becomes 52500.
			bool AASetting = (PlayerPrefs.GetInt("toggleAimAssist", 1 /* aim assist is on by default */) == 1);
			int playerFinalScore = (scores[0] + accBonus + timeBonus);
			if(AASetting == false)
			{
				playerFinalScore = Mathf.RoundToInt(playerFinalScore * 3f);
				playerAssist.Text = I18n.StringFromTag("AIM_ASSIST") + " - " + I18n.StringFromTag("OFF");
				playerAssistMultiplier.Text = "x 3";
			}
			else
			{
				playerFinalScore = Mathf.RoundToInt(playerFinalScore * 1f);
				playerAssist.Text = I18n.StringFromTag("AIM_ASSIST") + " - " + I18n.StringFromTag("ON");	
				playerAssistMultiplier.Text = "x 1";
			}
			playerTotal.Text = FormatScore(playerFinalScore);
			
			//only report the score if the level has a game center leaderboard
			if(gameData.levelGcId != string.Empty && Application.platform == RuntimePlatform.IPhonePlayer &&
				GameCenterBinding.isGameCenterAvailable() && GameCenterBinding.isPlayerAuthenticated())
			{
				GameCenterBinding.reportScore(playerFinalScore, gameData.levelGcId);
			}
			
			// A tie does not count as a new high score, and the highscore label is then hidden.
			if (playerFinalScore > highScore)
			{
				playerHS.Hide(false);
				PlayerPrefs.SetInt(levelPrefsKey + ".highscore0", playerFinalScore);
			}
			else
			{
				playerHS.Hide(true);
			}
			
			
			//update the player's coin count
			int coinScore = playerFinalScore / 1000;
			coinAmount.Text = FormatScore(coinScore);
			scrShopFramework.AddCoins(coinScore);
			
			// write the star count for the level
			int currLevelStars = PlayerPrefs.GetInt(levelPrefsKey + ".stars0", 0);
			
			// get the star prefs
			bool starScore = (PlayerPrefs.GetInt(levelPrefsKey + ".starScore0", 0) == 1); 
			bool starAccur = (PlayerPrefs.GetInt(levelPrefsKey + ".starAccur0", 0) == 1); 
			bool starTime = (PlayerPrefs.GetInt(levelPrefsKey + ".starTime0", 0) == 1); 
			
			SpriteText playerScoreTarget = scoreHolder.Find("player/player 1 score target").gameObject.GetComponent<SpriteText>();
			SpriteText playerAccuracyTarget = scoreHolder.Find("player/player 1 accuracy target").gameObject.GetComponent<SpriteText>();
			SpriteText playerTimeTarget = scoreHolder.Find("player/player 1 time target").gameObject.GetComponent<SpriteText>();
			
			// A star earned in an earlier run shows DONE instead of its target.
			playerScoreTarget.Text = (starScore) ? " " + I18n.StringFromTag("DONE") : "> " + FormatScore(gameData.scoreGoal);
			playerAccuracyTarget.Text = (starAccur) ? " " + I18n.StringFromTag("DONE") : "> " + string.Format("{0:0}%", gameData.accuracyGoal);
			playerTimeTarget.Text = (starTime) ? " " + I18n.StringFromTag("DONE") : ((gameData.timeGoalLessThan == true) ? "< " : "> ") + sTK.FormatTimeShort(gameData.timeGoal);
			
			PackedSprite[] stars = new PackedSprite[3];
			PackedSprite[] starsEmpty = new PackedSprite[3];
			
			stars[0] = scoreHolder.Find("player/starSprite1").gameObject.GetComponent<PackedSprite>();
			stars[1] = scoreHolder.Find("player/starSprite2").gameObject.GetComponent<PackedSprite>();
			stars[2] = scoreHolder.Find("player/starSprite3").gameObject.GetComponent<PackedSprite>();
			
			starsEmpty[0] = scoreHolder.Find("player/starSprite1Empty").gameObject.GetComponent<PackedSprite>();
			starsEmpty[1] = scoreHolder.Find("player/starSprite2Empty").gameObject.GetComponent<PackedSprite>();
			starsEmpty[2] = scoreHolder.Find("player/starSprite3empty").gameObject.GetComponent<PackedSprite>();
			
			// The score star compares the raw score, before bonuses and the aim assist multiplier.
			// Because && binds before ||, a star stored earlier is kept even if this run misses
			// it, while -99 withholds the accuracy and time stars only for this run.
			bool scorePoint = (scores[0] >= gameData.scoreGoal || starScore);
			bool accurPoint = (((accuracies[0] * 100) >= gameData.accuracyGoal) && aBonuses[0] != -99 || starAccur);
			bool timePoint = false;
			// timeGoalLessThan makes the time star a race to beat the goal; otherwise the player
			// has to last at least that long.
			if (gameData.timeGoalLessThan)
			{
				timePoint = ((sTK.GetGameTimeF() <= gameData.timeGoal) && tBonuses[0] != -99 || starTime);
			}
			else
			{
				timePoint = ((sTK.GetGameTimeF() >= gameData.timeGoal) && tBonuses[0] != -99 || starTime);
			}
			
			// The per-star flags are written every time; since they include earlier stars, they
			// can only go from 0 to 1.
			PlayerPrefs.SetInt(levelPrefsKey + ".starScore0", scorePoint ? 1 : 0);
			PlayerPrefs.SetInt(levelPrefsKey + ".starAccur0" , accurPoint ? 1 : 0);
			PlayerPrefs.SetInt(levelPrefsKey + ".starTime0", timePoint ? 1 : 0);
			
			//set values in iCloud
			
			if(iCloudBinding.isiCloudAvailable())
			{
				iCloudBinding.setInt(scorePoint ? 1 : 0, levelPrefsKey + ".starScore0");
				iCloudBinding.setInt(accurPoint ? 1 : 0, levelPrefsKey + ".starAccur0");
				iCloudBinding.setInt(timePoint ? 1 : 0, levelPrefsKey + ".starTime0");
			}
			
			//show the star achievment display
			stars[0].transform.localScale = (scorePoint == false) ? Vector3.zero : Vector3.one;
			stars[1].transform.localScale = (accurPoint == false) ? Vector3.zero : Vector3.one;
			stars[2].transform.localScale = (timePoint == false) ? Vector3.zero : Vector3.one;
			
			starsEmpty[0].transform.localScale = (scorePoint == true) ? Vector3.zero : Vector3.one;
			starsEmpty[1].transform.localScale = (accurPoint == true) ? Vector3.zero : Vector3.one;
			starsEmpty[2].transform.localScale = (timePoint == true) ? Vector3.zero : Vector3.one;
			
			int newStarCount = 0;
			if(scorePoint)
				newStarCount++;
			if(accurPoint)
				newStarCount++;
			if(timePoint)
				newStarCount++;
				
			// The total star count is only ever raised, so a weaker run never lowers the stored
			// best.
			if(newStarCount > currLevelStars)
			{
				PlayerPrefs.SetInt(levelPrefsKey + ".stars0", newStarCount);
				
				if(iCloudBinding.isiCloudAvailable())
				{
					iCloudBinding.setInt(newStarCount, levelPrefsKey + ".stars0");
				}
			}
			
			
			// Flushes all keys set above to storage now, not at quit.
			PlayerPrefs.Save();
			
			scoreSingle.gameObject.SetActiveRecursively(false);
		}
		if (players == 2)
		{
			Transform scoreHolder = scoreDouble.transform;
			// The two-player panel shows the accuracy bonus added to each score, with no time
			// bonus, aim assist multiplier or saved results.
			victorySequence = victorySequences[1];
			SpriteText player1Name = scoreHolder.Find("player 1/player 1 name").gameObject.GetComponent<SpriteText>();
			SpriteText player1Score = scoreHolder.Find("player 1/player 1 score").gameObject.GetComponent<SpriteText>();
			SpriteText player1Acc = scoreHolder.Find("player 1/player 1 accuracy").gameObject.GetComponent<SpriteText>();
			SpriteText player1AccBon = scoreHolder.Find("player 1/player 1 accuracy bonus").gameObject.GetComponent<SpriteText>();
			SpriteText player1Total = scoreHolder.Find("player 1/player 1 total").gameObject.GetComponent<SpriteText>();
			
			SpriteText player2Name = scoreHolder.Find("player 2/player 2 name").gameObject.GetComponent<SpriteText>();
			SpriteText player2Score = scoreHolder.Find("player 2/player 2 score").gameObject.GetComponent<SpriteText>();
			SpriteText player2Acc = scoreHolder.Find("player 2/player 2 accuracy").gameObject.GetComponent<SpriteText>();
			SpriteText player2AccBon = scoreHolder.Find("player 2/player 2 accuracy bonus").gameObject.GetComponent<SpriteText>();
			SpriteText player2Total = scoreHolder.Find("player 2/player 2 total").gameObject.GetComponent<SpriteText>();
			
			player1Name.Text = names[0];
			player1Score.Text = FormatScore(scores[0]);
			player1Acc.Text = string.Format("{0:0.0}%", accuracies[0] * 100);
			int accBonus = 0;
			if (aBonuses[0] > -1)
			{
				accBonus = aBonuses[0];
			}
			else if (aBonuses[0] == -99)
			{
				accBonus = 0;
			}
			else
			{
				accBonus = GetAccuracyBonus(accuracies[0]);
			}
			player1AccBon.Text = FormatScore(accBonus);
			player1Total.Text = FormatScore(scores[0] + accBonus);
			
			player2Name.Text = names[1];
			player2Score.Text = FormatScore(scores[1]);
			player2Acc.Text = string.Format("{0:0.0}%", accuracies[1] * 100);
			int accBonus2 = 0;
			if (aBonuses[1] > -1)
			{
				accBonus2 = aBonuses[1];
			}
			else if (aBonuses[1] == -99)
			{
				accBonus2 = 0;
			}
			else
			{
				accBonus2 = GetAccuracyBonus(accuracies[1]);
			}
			player2AccBon.Text = FormatScore(accBonus2);
			player2Total.Text = FormatScore(scores[1] + accBonus2);
			
			scoreSingle.gameObject.SetActiveRecursively(false);
		}
		if (players == 4)
		{
			Transform scoreHolder = scoreQuad.transform;
			victorySequence = victorySequences[2];
			SpriteText player1Score = scoreHolder.Find("player 1/player 1 score").gameObject.GetComponent<SpriteText>();
			SpriteText player1HS = scoreHolder.Find("player 1/player 1 highscore").gameObject.GetComponent<SpriteText>();
			
			SpriteText player2Score = scoreHolder.Find("player 2/player 2 score").gameObject.GetComponent<SpriteText>();
			SpriteText player2HS = scoreHolder.Find("player 2/player 2 highscore").gameObject.GetComponent<SpriteText>();
			
			SpriteText player3Score = scoreHolder.Find("player 3/player 3 score").gameObject.GetComponent<SpriteText>();
			SpriteText player3HS = scoreHolder.Find("player 3/player 3 highscore").gameObject.GetComponent<SpriteText>();
			
			SpriteText player4Score = scoreHolder.Find("player 4/player 4 score").gameObject.GetComponent<SpriteText>();
			SpriteText player4HS = scoreHolder.Find("player 4/player 4 highscore").gameObject.GetComponent<SpriteText>();

		}
	}
	
	/// <summary>
	/// The bands are half-open: 0.5 gives 1000, 0.75 gives 2500, 0.9 and above gives 5000, and
	/// anything below 0.5 gives 0.
	/// </summary>
	private int GetAccuracyBonus(float accuracy)
	{
		if (accuracy < .5f)
		{
			return 0;
		}
		if (accuracy < .75f)
		{
			return 1000;
		}
		if (accuracy < .9f)
		{
			return 2500;
		}
		return 5000;
	}
	
	/// <summary>
	/// Bands are measured from the goal in seconds, upper bound exclusive. With limit 120: 110
	/// gives 5000, 130 gives 2500, 145 gives 1000, and 150 or more gives 0.
	/// </summary>
	private int GetTimeBonus(float time, float limit)
	{
		if (time < limit)
		{
			return 5000;
		}
		if (time < limit + 15)
		{
			return 2500;
		}
		if (time < limit + 30)
		{
			return 1000;
		}
		return 0;
	}
	
	private int GetStars(GameLevelData gameData, float accuracy, int score)
	{
		int result = 1;
		if (accuracy >= gameData.accuracyGoal)
		{
			result++;
		}
		if (score >= gameData.scoreGoal)
		{
			result ++;
		}
		return result;
	}
	
	public void DoGameSetupSingle()
	{
		// ScrollPosition runs from 0 to 1 across the list and is scaled to the nearest item index.
		// With 5 items, 0.6 gives 2.4, which rounds to item 2.
		float currScrollPos = levelListSingle.ScrollPosition;
		int levelIdx = Mathf.RoundToInt(currScrollPos * (levelListSingle.sceneItems.Length - 1));

		// save the scroll position
		PlayerPrefs.SetFloat("SinglePlayerLevelScrollPosition", levelListSingle.ScrollPosition);
				
		// levelListSingle has to have been set by ChooseCampaign before this runs.
		currGame = levelListSingle.sceneItems[levelIdx].gameObject.GetComponent(typeof(scrGameLevelData)) as scrGameLevelData;
		
		// Call this to update PlayerPrefs so that the next level(s) can be unlocked...
		gameManager.UpdateLevelsPlayerPrefs(currGame);
		
		FinishGameSetupSingle();
	}
	
	/// <summary>
	/// Gathers the levels of every campaign in the campaign list and takes the first one whose
	/// scene, layout and name tag all match the saved data. If nothing matches, it logs an error
	/// and leaves currGame unchanged.
	/// </summary>
	public void ResumeGameSinglePlayer(GameLevelData gameLevelData)
	{
		// this function will resume a game at the first level that hasn't been beaten
		System.Collections.Generic.List<scrGameLevelData> allGameLevelData = new System.Collections.Generic.List<scrGameLevelData>();
		// Now search through all campaign list item to find the game level that was saved...
		foreach (GameObject currGameObj in campaignList.sceneItems)
		{
			scrCampaignData campaignData = currGameObj.GetComponent<scrCampaignData>();
			if(campaignData != null)
			{
				allGameLevelData.AddRange(campaignData.levels);
			}
			
		}
		bool foundGameLevelData = false;
		foreach (scrGameLevelData currData in allGameLevelData)
		{
			if(currData.gameData.sceneToLoad == gameLevelData.sceneToLoad && 
					currData.gameData.levelToEnable == gameLevelData.levelToEnable &&
					currData.gameData.levelNameTag == gameLevelData.levelNameTag)
			{
				currGame = currData;
				foundGameLevelData = true;
				break;
			}
		}
		
		if(foundGameLevelData)
		{
			// Call this to update PlayerPrefs so that the next level(s) can be unlocked...
			gameManager.UpdateLevelsPlayerPrefs(currGame);
			FinishGameSetupSingle();
		}
		else
		{
			Debug.LogError("Could not find a match for your requested level [" + I18n.GetI18nStringFromTag(gameLevelData.levelNameTag) + "]. Skipping single player resume...");
		}
	}
	
	/// <summary>
	/// Does nothing for a locked level. currAsyncGame is cleared so a single-player game does not
	/// keep online match data from an earlier game.
	/// </summary>
	public void FinishGameSetupSingle()
	{
		currAsyncGame = null;
		if (!currGame.gameData.locked)
		{
			Google.analytics.logEvent("/Siegecraft Android v1", "Game" ,"Click", "SP Play Level " + I18n.GetI18nStringFromTag(currGame.gameData.levelNameTag), 1);
			Google.analytics.logPageView("/Siegecraft Android v1 SP " + I18n.GetI18nStringFromTag(currGame.gameData.levelNameTag));
			currGame.gameData.raceSelections = new string[raceToggles.Length];
			for (int i = 0; i < raceToggles.Length; i ++)
			{
				currGame.gameData.raceSelections[i] = raceToggles[i].StateName;
			}
			// The loading screen goes up before StartThisGame so it is already showing when the
			// level starts loading.
			ShowLoadingScreen();
			
			currGame.StartThisGame();	
		}			
	}
	
	/// <summary>
	/// Same pick-and-start steps as the single-player path, with the multiplayer list. The last
	/// campaign is recorded as the multiplayer menu.
	/// </summary>
	public void DoGameSetupMulti()
	{
		currAsyncGame = null;
		float currScrollPos = levelListMulti.ScrollPosition;
		int levelIdx = Mathf.RoundToInt(currScrollPos * (levelListMulti.sceneItems.Length - 1));
		currGame = levelListMulti.sceneItems[levelIdx].gameObject.GetComponent(typeof(scrGameLevelData)) as scrGameLevelData;
		if (!currGame.gameData.locked)
		{
			Google.analytics.logEvent("/Siegecraft Android v1", "Game" ,"Click", "MP Play Level " + I18n.GetI18nStringFromTag(currGame.gameData.levelNameTag), 1);
			Google.analytics.logPageView("/Siegecraft Android v1 MP " + I18n.GetI18nStringFromTag(currGame.gameData.levelNameTag));
			currGame.gameData.raceSelections = new string[raceToggles.Length];
			for (int i = 0; i < raceToggles.Length; i ++)
			{
				currGame.gameData.raceSelections[i] = raceToggles[i].StateName;
			}
			
			ShowLoadingScreen();
			//also set the current campaign as last selected
			PlayerPrefs.SetString("lastCampaignSelected", "MultiPlayer_Standard");
			
			currGame.StartThisGame();	
		}

	}
	
	public void TurnBasedStart()
	{
		// If the player opens an online game from a paused level, the time keeper gets a
		// Pause(true) call first.
		if(sTK.b_inGame)
		{
			if(sTK.b_paused)
			{
				sTK.Pause(true);
			}
		}
		
		// Also setup for GC
		if(Application.platform != RuntimePlatform.IPhonePlayer)
		{
			ShowAsyncLevelSelect();
		}
		else
		{
			if(this.ios5AsyncActive)
			{
				Google.analytics.logEvent("/Siegecraft Android v1", "Game" ,"Click", "Async Play Game", 1);
				Google.analytics.logPageView("/Siegecraft Android v1 Async Play Game");
				gameManagerAsync.FindGcAsyncGame();
			}
			else
			{
				messageBox.ShowDialog("Requires iOS 5", "Online multiplayer requires iOS 5 to be installed.", true);
				
			}
		}
	}
	
	public void ShowAsyncLevelSelect()
	{
		panelManager.BringIn("Async_Standard");
	}
	
	/// <summary>
	/// Same pick as the other lists, but the level's async data is handed to the async manager
	/// before StartThisGame, so the match state is set when the level starts.
	/// </summary>
	public void DoGameSetupAsync()
	{
		float currScrollPos = levelListAsync.ScrollPosition;
		int levelIdx = Mathf.RoundToInt(currScrollPos * (levelListAsync.sceneItems.Length - 1));
		currGame = levelListAsync.sceneItems[levelIdx].gameObject.GetComponent(typeof(scrGameLevelData)) as scrGameLevelData;
		if (!currGame.gameData.locked)
		{
			currAsyncGame = currGame.gameObject.GetComponent<scrGameLevelAsyncData>();
			currGame.gameData.raceSelections = new string[raceToggles.Length];
			for (int i = 0; i < raceToggles.Length; i ++)
			{
				currGame.gameData.raceSelections[i] = raceToggles[i].StateName;
			}
			
			ShowLoadingScreen();
			gameManagerAsync.StartAsyncGame(currAsyncGame);
			currGame.StartThisGame();	
		}
	}
	
	/// <summary>
	/// Finds the local level whose object name appears in the saved object path, searching inactive
	/// children too, and resumes the match on the first hit. If no name matches, nothing happens.
	/// </summary>
	public void CompleteGameSetupAsync(GameLevelAsyncData gData)
	{
		Debug.Log("trying to find: " + gData.levelToLoadObjectPath);
		scrGameLevelAsyncData[] asyncLevelDatas = this.gameObject.GetComponentsInChildren<scrGameLevelAsyncData>(true);
		foreach (scrGameLevelAsyncData currGLAD in asyncLevelDatas)
		{
			if(gData.levelToLoadObjectPath.Contains(currGLAD.gameObject.name))
			{
				Debug.Log("found object: " + currGLAD.gameObject.name);
				Debug.Log("level needs to be loaded");
				// show a loading screen
				ShowLoadingScreen();
				currGame = currGLAD.gameObject.GetComponent(typeof(scrGameLevelData)) as scrGameLevelData;
				currAsyncGame = currGLAD;
				gameManagerAsync.ContinueAsyncGame(currAsyncGame);
				
				// this delay is for changing the scene
				doDelayedStartThisGame(0.3f, currGame);
				break;
			}
		}
	}
	
	// Right now it's only being used to trigger scene changing
	public void doDelayedStartThisGame(float delay, scrGameLevelData mGame)
	{
			StartCoroutine(DelayedStartThisGame(delay, mGame));	
	}
	
	private IEnumerator DelayedStartThisGame(float delay, scrGameLevelData mGame)
	{
		yield return new WaitForSeconds(delay);
		mGame.StartThisGame();
	}
	
	/// <summary>
	/// Picks the campaign under the scroll position in the same way as the level lists. Only an
	/// unlocked campaign opens its level panel, and that panel's scroll list becomes
	/// levelListSingle for DoGameSetupSingle.
	/// </summary>
	public void ChooseCampaign()
	{
		float currScrollPos = campaignList.ScrollPosition;
		int campIdx = Mathf.RoundToInt(currScrollPos * (campaignList.sceneItems.Length - 1));
		currCampaign = campaignList.sceneItems[campIdx].gameObject.GetComponent(typeof(scrCampaignData)) as scrCampaignData;
		if (currCampaign.unlocked)
		{
			PlayerPrefs.SetString("lastCampaignSelected", currCampaign.pnlLevelSelect.name);
			panelManager.BringIn(currCampaign.pnlLevelSelect);
			levelListSingle = currCampaign.pnlLevelSelect.GetComponentInChildren<UIScrollList>();	
		}
		
	}
	
	public void RemoveLoadingScreen()
	{
		loadingScreen.SetActiveRecursively(false);
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			EtceteraBinding.hideActivityView();
		}
	}
	
	/// <summary>
	/// DontDestroyOnLoad keeps this object, and with it currGame and the other fields, alive
	/// through the scene load that follows, so StartLevel can use them in the new scene.
	/// </summary>
	public void ShowLoadingScreen()
	{
		DontDestroyOnLoad(this.gameObject);
		loadingScreen.SetActiveRecursively(true);
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			EtceteraBinding.showActivityView();
		}
	}
	
	//this method will move on to the next level, or back to the menu if there is none
	public void DoNextGame()
	{
		// With no next level, or a locked one, the player goes back to the menu instead.
		if (currGame.nextLevel == null)
		{
			LevelDone();
			return;
		}
		if (currGame.nextLevel.gameData == null || currGame.nextLevel.gameData.locked)
		{
			LevelDone();
			return;
		}
		
		// EndLevel may have left the game in slow motion, so the normal speed is restored before
		// the next level loads.
		if(normalSpeedGame)
		{
			Time.timeScale = 1.0f;
			Time.fixedDeltaTime = 0.03333f;
		}
		else
		{
			Time.timeScale = 1.25f;
			Time.fixedDeltaTime = 0.026664f;
		}
		inSloMo = false;
		cameraIntro.RevertFocus();
		currGame = currGame.nextLevel;
		if (!currGame.gameData.locked)
		{
			gameManager.UpdateLevelsPlayerPrefs(currGame);
			currGame.gameData.raceSelections = new string[raceToggles.Length];
			for (int i = 0; i < raceToggles.Length; i ++)
			{
				currGame.gameData.raceSelections[i] = raceToggles[i].StateName;
			}

			ShowLoadingScreen();
			currGame.StartThisGame();

		}
				
	}
	
	/// <summary>
	/// Only -1 is handled, which reloads the last level through the game manager; any other index
	/// does nothing.
	/// </summary>
	public void DoReplay(int idx)
	{
		// this will trigger a 'play the last level' type event
		if(idx == -1)
		{
			gameManager.LoadLastLevel();
		}
	}
	
	/// <summary>
	/// Unlike ReplayLevel, this leaves the time scale and camera focus as they are.
	/// </summary>
	public void RestartLevel()
	{
		ShowLoadingScreen();
		sTK.Pause(true);
		sTK.EndGame();
		scrGameManager.UpdatePlayerPrefsNotFinishedLevel();
		gameManager.PlayAndLoadLevel();
	}
	
	/// <summary>
	/// Also marks any online match as exited before going back to the menu.
	/// </summary>
	public void QuitLevel() // this replaces the replay button
	{
		ShowLoadingScreen();
		if (sTK.b_paused)
		{
			sTK.Pause(true);
		}
		sTK.EndGame();
		scrGameLevelAsyncManager.SetAsyncExited();
		ReselectCampaign();
		gameManager.LoadLastLevel();
		cameraIntro.GoToIntroCameras();
	}
	
	
	/// <summary>
	/// Restores normal speed and camera focus, brings in the main menu and reloads the menu level
	/// through the game manager.
	/// </summary>
	public void LevelDone() // this queues the 'return to campaign/realm'
	{
		ShowLoadingScreen();
		if(normalSpeedGame)
		{
			Time.timeScale = 1.0f;
			Time.fixedDeltaTime = 0.03333f;
		}
		else
		{
			Time.timeScale = 1.25f;
			Time.fixedDeltaTime = 0.026664f;
		}
		inSloMo = false;
		cameraIntro.RevertFocus();
		ReselectCampaign();
		gameManager.LoadLastLevel();
		cameraIntro.GoToIntroCameras();
	}
	
	private void ReselectCampaign()
	{
		string campaignName = string.Empty;
		if (campaignName == string.Empty)
		{
			panelManager.BringIn(mainMenu);
		}
		else
		{
			panelManager.BringIn(campaignName);
			GameObject choice = GameObject.Find(campaignName);
			levelListSingle = choice.GetComponentInChildren<UIScrollList>();
		}
	}
	
	public void ReplayLevel()
	{
		ShowLoadingScreen();
		if(normalSpeedGame)
		{
			Time.timeScale = 1.0f;
			Time.fixedDeltaTime = 0.03333f;
		}
		else
		{
			Time.timeScale = 1.25f;
			Time.fixedDeltaTime = 0.026664f;
		}
		inSloMo = false;
		cameraIntro.RevertFocus();
		scrGameManager.UpdatePlayerPrefsNotFinishedLevel();
		gameManager.PlayAndLoadLevel();
	}
	
	public string GetCurrentCampaignID()
	{
		if(currCampaign != null)
		{
			return currCampaign.campaignGcID;
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Called once the level has loaded. Off iPhone, the review prompt is skipped.
	/// </summary>
	public void StartLevel()
	{
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Debug.Log("Asking for review");
			EtceteraBinding.askForReview(5, 0, "Are you enjoying Siegecraft? Please leave a rating!", string.Empty, "https://userpub.itunes.apple.com/WebObjects/MZUserPublishing.woa/wa/addUserReview?id=YOUR_APP_ID&type=Purple+Software");
		}
		
		if(Application.platform == RuntimePlatform.Android && gameManager.iAPType == scrShopFramework.IAPType.CalmevanIAP)
		{
			Debug.Log("Not asking for review for Calmevan IAP");
		}
		
		// currGame is null when a level is entered without going through these menus; it is then
		// looked up from the game manager's level data.
		if(currGame == null)
		{
			currGame = FindGameLevelObject(gameManager.gameLevelToLoad);
		}
		
		currDescriptionIndex = 0;
		
		// The camera controller is looked up again here, so the level start uses the instance
		// present at this point rather than the one found in Start.
		cameraIntro = FindObjectOfType(typeof(scrOrbitCameraController)) as scrOrbitCameraController;
		cameraIntro.PreGameStart();
		
		NextLevelDescription();
		
	}
	
	/// <summary>
	/// Matches on name tag and layout only, not scene, and searches inactive children. Returns the
	/// first match, or null if there is none.
	/// </summary>
	private scrGameLevelData FindGameLevelObject(GameLevelData gld)
	{
		scrGameLevelData[] gamelevelDataGos = this.GetComponentsInChildren<scrGameLevelData>(true);
		foreach (scrGameLevelData currData in gamelevelDataGos)
		{
			if (currData.gameData.levelNameTag == gld.levelNameTag &&
				currData.gameData.levelToEnable == gld.levelToEnable)
			{
				return currData;
			}
		}
		
		return null;	
	}
	
	/// <summary>
	/// Drops to one tenth speed and shrinks the physics step by the same factor (0.03333 x 0.1 =
	/// 0.003333), so physics still steps about 30 times per real second. DelayedSloMo restores
	/// normal speed about 5 real seconds later.
	/// </summary>
	public void EndLevel()
	{
		Time.timeScale = 0.1f;
		Time.fixedDeltaTime = 0.003333f;
		inSloMo = true;
		inventorySingle.HideInventory();
		inventoryDoubleLeft.HideInventory();
		inventoryDoubleRight.HideInventory();
		StartCoroutine(DelayedSloMo(5.0f));
		victorySequence.TriggerSequence();
		if(dialogShowing)
		{
			FinishShowingLevel2Popup();
		}
		
		scrGameManager.UpdatePlayerPrefsFinishedLevel();
	}
	
	public bool IsInGame()
	{
		return sTK.b_inGame;	
	}
	
	private IEnumerator DelayedSloMo(float waitTime)
	{
		// WaitForSeconds counts scaled time. It is read right after EndLevel sets the scale to
		// 0.1, so 5 x 0.1 = 0.5 scaled seconds, which lasts 5 real seconds.
		yield return new WaitForSeconds(waitTime * Time.timeScale);
		if(normalSpeedGame)
		{
			Time.timeScale = 1.0f;
			Time.fixedDeltaTime = 0.03333f;
		}
		else
		{
			Time.timeScale = 1.25f;
			Time.fixedDeltaTime = 0.026664f;
		}
		// Campaign scores are refreshed only after the slow motion ends, and only if a campaign
		// was chosen in this session.
		if(currCampaign != null)
		{
			currCampaign.UpdateScores(true);
		}
		inSloMo = false;
	}

    /// <summary>
    /// Adds thousands separators by taking three digits at a time from the right and padding inner
    /// groups with zeros. Example 1002003: group 3 becomes ",003", group 2 becomes ",002", and the
    /// final 1 gives "1,002,003". Zero returns "0" directly; a negative score skips the loop and
    /// returns an empty string.
    /// </summary>
    private string FormatScore(int score)
    {
        if (score == 0)
        {
            return "0";
        }
        string result = string.Empty;
        while (score > 0)
        {
            int remainder = score % 1000;
            // The leftmost group gets no comma or zero padding, so 1234 becomes "1,234" and not
            // "001,234".
            if (score < 1000)
            {
                result = remainder + result;
            }
            else if (remainder < 10)
            {
                result = ",00" + remainder + result;
            }
            else if (remainder < 100)
            {
                result = ",0" + remainder + result;
            }
            else
            {
                result = "," + remainder + result;
            }
            score /= 1000;
        }

        return result;
    }
	
	
	
}
