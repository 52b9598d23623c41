/*
 * Runs a two-player turn-based match over Game Center by listening to the turn-based binding's
 * events, decoding the shared match data into a GameLevelAsyncData and rebuilding the scene's
 * destructible targets from it. The local player's shot is recorded as an AsyncTurnState; when the
 * projectile goes inactive, the turn is serialized and sent back with either the next turn or the
 * end of the match. The static flags are shared state that other scripts read through the static
 * queries at the end of the file, and every entry point resets them together. Start or continue a
 * match first, then call SetupAsyncGameLayout; PlayerLaunchedShot and Update then drive each turn.
 * Replays fire through the same launch path with _asyncReplayActive set. Dialog answers arrive
 * through handlers added to dialog.ButtonPressed, and each handler removes itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class scrGameLevelAsyncManager : MonoBehaviour
{
	/// <summary>
	/// Static, so all instances share one set of flags. StartAsyncGame, ContinueAsyncGame and the
	/// in-place branch of matchDataLoaded each assign every flag except _asyncWaitingForMatchData
	/// together.
	/// </summary>
	protected static bool _asyncActive = false;
	protected static bool _asyncInputActive = false;
	protected static bool _asyncReplayActive = false;
	protected static bool _asyncShotInProgress = false;
	protected static bool _asyncGameOver = false;
	protected static bool _asyncGameInProgress = false;
	protected static bool _asyncWaitingForMatchData = false;
	protected static bool _asyncGameResigned = false;

	protected scrGameLevelLayout currLevel;
	protected scrGameLevelAsyncData currAsyncLevel;
	/// <summary>
	/// Holds the last serialized match data. matchDataLoaded fills it from what was received and
	/// EncodeMove fills it after a local shot; matchDataStringAsBytes sends whatever it holds.
	/// </summary>
	protected string currMatchDataString = string.Empty;
	protected string gamecenterAlias;
	public string myPlayerId;

	/// <summary>
	/// Either 0 or 1: the local player's slot in the gameData arrays and in currLevel.teams.
	/// </summary>
	public int myPlayerIndex;

	public scrTowerBehaviour myTower;

	public UIButton replayToggle;
	public UnityEngine.GameObject replayButton;
	public UnityEngine.GameObject replayAllButton;
	public UnityEngine.GameObject matchesButton;
	public SpriteText replayState;

	protected bool replayShowing = false;

	public SpriteText lblPlayerName_1;
	public SpriteText lblPlayerName_2;
	public SpriteText lblPlayerScore_1;
	public SpriteText lblPlayerScore_2;

	public PackedSprite[] sptPlayerTurnsOff;
	public PackedSprite[] sptPlayerTurnsOn;
	public PackedSprite sptPlayerGo_1;
	public PackedSprite sptPlayerGo_2;
	public PackedSprite sptPlayerWinner_1;
	public PackedSprite sptPlayerWinner_2;
	public PackedSprite sptPlayerDraw;
	public PackedSprite sptPlayerBackground_1;
	public PackedSprite sptPlayerBackground_2;
	public SpriteText lblWinText;
	public SpriteText lblCoinAmount;
	public scrPopupDialog dialog;
	public scrPopupDialog winDialog;
	public scrAudioMute fanfare;

	/// <summary>
	/// These mirror currMatch and its participants 0 and 1. They are set when a match is adopted
	/// and overwritten from gameData in SetupAsyncGameLayout.
	/// </summary>
	protected string currMatchId;
	protected string currPlayerId1;
	protected string currPlayerId2;
	protected GKTurnBasedMatch currMatch;
	protected scrGameSetup sGS;
	protected scrProjectile projectile;

	/// <summary>
	/// Turn being recorded for the local shot. PlayerLaunchedShot creates it, PointsReceived adds
	/// points to it, and Update encodes it once the projectile is gone.
	/// </summary>
	protected AsyncTurnState currTurnState;

	/// <summary>
	/// Index into gameData.gameTurns of the turn whose shot is being replayed.
	/// </summary>
	protected int replayIndex;
	protected GameLevelAsyncData gameData;

	/// <summary>
	/// Set when an update arrives for the match already on screen, so matchDataLoaded refreshes the
	/// current scene instead of handing off to scrGameSetup. It is cleared after the layout is
	/// redone or when the prompt is declined.
	/// </summary>
	protected bool continueGameWithoutLoad = false;
	protected scrTimeKeeper sTK;
	/// <summary>
	/// While true, no new prompt is opened. This keeps a second handler from being added to
	/// dialog.ButtonPressed before the first answer arrives.
	/// </summary>
	protected bool waitingForAnswer = false;

	/// <summary>
	/// The match named in the open prompt. A Yes keeps it for the load that follows; any other
	/// answer clears it.
	/// </summary>
	protected GKTurnBasedMatch matchWaitingForAnswer;

	void Start()
	{

		// Searches the whole scene for the setup component. The time keeper must sit on this same
		// object.
		sGS = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
		sTK = gameObject.GetComponent<scrTimeKeeper>();
		projectile = null;
		currTurnState = null;
		replayShowing = false;
	}

	void OnEnable()
	{
		// OnDisable removes the same five handlers, so a disabled manager receives no Game Center
		// callbacks.
		GameCenterTurnBasedManager.latestMatchEvent += latestMatchEvent; GameCenterTurnBasedManager.loadMatchesDidFinishEvent += loadMatchesDidFinishEvent;
		GameCenterTurnBasedManager.newMatchCreated += newMatchCreated; GameCenterTurnBasedManager.matchDataLoaded += matchDataLoaded; GameCenterManager.playerDataLoaded += playerDataLoaded;
	}
	void OnDisable()
	{
		GameCenterTurnBasedManager.latestMatchEvent -= latestMatchEvent; GameCenterTurnBasedManager.loadMatchesDidFinishEvent -= loadMatchesDidFinishEvent;
		GameCenterTurnBasedManager.newMatchCreated -= newMatchCreated; GameCenterTurnBasedManager.matchDataLoaded -= matchDataLoaded; GameCenterManager.playerDataLoaded -= playerDataLoaded;
	}

	/// <summary>
	/// Only prompts when running on the iPhone player. During an async match it offers to switch to
	/// another match or to take the turn in the current one. Outside any game it offers to load the
	/// match; inside a non-async game the event is dropped.
	/// </summary>
	void latestMatchEvent(GKTurnBasedMatch match)
	{
		// Ignores events while an answer is pending, so handlers cannot stack on the dialog.
		if (waitingForAnswer) return;

		if (IsAsyncActive())
		{
			// The event concerns a different match, so a Yes reloads the match list and switches
			// to it.
			if (match.matchId != currMatchId)
			{
				if (Application.platform == RuntimePlatform.IPhonePlayer)
				{

					waitingForAnswer = true;
					matchWaitingForAnswer = match;
					dialog.ButtonPressed += LoadDifferentLevelButtonPressedDelegate;

					if (match.message != null)
					{
						dialog.ShowDialog(match.message, "Take your turn?", false);
					}
					else
					{
						dialog.ShowDialog("Opponent took their shot", "Take your turn?", false);
					}
				}
			}
			else
			{
				// hmm...same match we are at the moment
				if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					// Same match, so the flag tells matchDataLoaded to update the scene in place
					// instead of loading the level again.
					continueGameWithoutLoad = true;
					waitingForAnswer = true;
					matchWaitingForAnswer = match;
					dialog.ButtonPressed += LoadSameLevelButtonPressedDelegate;
					if (match.message != null)
					{
						dialog.ShowDialog(match.message, "Take your turn?", false);
					}
					else
					{
						dialog.ShowDialog("Opponent took their shot", "Take your turn?", false);
					}
				}
			}
		}
		else
		{
			if (!sGS.IsInGame())
			{
				if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					waitingForAnswer = true;
					matchWaitingForAnswer = match;
					dialog.ButtonPressed += LoadDifferentLevelButtonPressedDelegate;

					if (match.message != null)
					{
						dialog.ShowDialog(match.message, "Take your turn?", false);
					}
					else
					{
						dialog.ShowDialog("Opponent took their shot", "Take your turn?", false);
					}
				}
			}
		}
	}


	/// <summary>
	/// Any answer other than "Yes" counts as No. On Yes the match list is requested, and
	/// matchWaitingForAnswer stays set so that loadMatchesDidFinishEvent adopts that match.
	/// </summary>
	public void LoadDifferentLevelButtonPressedDelegate(string text)
	{
		if (text == "Yes")
		{
			GameCenterTurnBasedBinding.loadMatches();
		}
		else
		{
			matchWaitingForAnswer = null;
		}

		dialog.ButtonPressed -= LoadDifferentLevelButtonPressedDelegate;
		waitingForAnswer = false;
	}

	public void LoadSameLevelButtonPressedDelegate(string text)
	{
		if (text == "Yes")
		{
			// Adopts the pending match directly and requests its data. continueGameWithoutLoad
			// stays true, so matchDataLoaded takes the in-place branch.
			currMatch = matchWaitingForAnswer;
			currMatchId = currMatch.matchId;
			currPlayerId1 = currMatch.participants[0].playerId;
			currPlayerId2 = currMatch.participants[1].playerId;

			GameCenterTurnBasedBinding.loadMatchData();
			// when the match data is loaded, we load the asyncmanager.cs
			// that component then checks the currentPlayerId - and therefore should know the direction to load based on that
			// we might pause it
			if (sTK.b_paused)
			{
				sTK.Pause(true);
			}
		}
		else
		{
			// A refusal also drops the in-place flag set when the prompt opened.
			matchWaitingForAnswer = null;
			continueGameWithoutLoad = false;
		}

		dialog.ButtonPressed -= LoadSameLevelButtonPressedDelegate;
		waitingForAnswer = false;
	}


	/// <summary>
	/// Works from matchWaitingForAnswer and does not read the list. Making the match current lets
	/// the data load that follows be about it.
	/// </summary>
	void loadMatchesDidFinishEvent(List<GKTurnBasedMatch> list)
	{
		// Only a match the player chose in the prompt is loaded from the list.
		if (matchWaitingForAnswer == null) return;

		// stored which match is currently being loaded!
		currMatch = matchWaitingForAnswer;
		Debug.Log("loaded match: " + matchWaitingForAnswer.matchId + ", now we will fetch the match data");
		currMatchId = currMatch.matchId;
		currPlayerId1 = currMatch.participants[0].playerId;
		currPlayerId2 = currMatch.participants[1].playerId;
		// load match data is for the current match - therefor, need to select the match to make the current one
		GameCenterTurnBasedBinding.changeCurrentMatch(matchWaitingForAnswer.matchId);
		// Cleared so that later list loads, such as the one in GetAllAsyncGames, do not switch
		// matches again.
		matchWaitingForAnswer = null;
	}


	/// <summary>
	/// Adopts a match found through findMatch and fetches its data. A new match has empty data,
	/// which sends matchDataLoaded to the level select.
	/// </summary>
	void newMatchCreated(GKTurnBasedMatch match)
	{
		currMatch = match;
		currMatchId = match.matchId;
		currPlayerId1 = match.participants[0].playerId;
		currPlayerId2 = match.participants[1].playerId;
		GameCenterTurnBasedBinding.loadMatchData();
	}

	/// <summary>
	/// Decodes the bytes as UTF-8. Empty data means a fresh match and opens the async level select.
	/// Otherwise the data is decoded and the match either refreshes the current scene or goes to
	/// sGS.CompleteGameSetupAsync.
	/// </summary>
	void matchDataLoaded(byte[] bytes)
	{
		currMatchDataString = System.Text.Encoding.UTF8.GetString(bytes);
		if (currMatchDataString != string.Empty)
		{
			try
			{
				Debug.Log("trying to continue a match: " + currMatchDataString);
				if (continueGameWithoutLoad)
				{
					// the targets would be destroyed, as we are not doing a full reset - so keep hold reference and reset them
					GameLevelAsyncData newData = new GameLevelAsyncData();
					newData.Deserialize(currMatchDataString);
					// Deserialized targets carry only data, so scene objects and crumble
					// components are copied over by index from the old gameData. The new data must
					// list targets in the same order with at least as many entries.
					for (int i = 0; i < gameData.targets.Length; i++)
					{
						newData.targets[i].gameObject = gameData.targets[i].gameObject;
						newData.targets[i].crumble = gameData.targets[i].crumble;
					}
					gameData = newData;
				}
				else
				{
					gameData = new GameLevelAsyncData();
					DecodeMove(currMatchDataString);
				}

				// if no new player has joined the game, then we are the player
				if (currMatch.currentParticipant != null)
				{
					// Works out whose turn it is by matching the current participant's id against
					// the stored ids. For example, a match on currPlayerId2 gives index 1. If
					// neither id matches, the deserialized value is kept.
					if (currPlayerId1 == currMatch.currentParticipant.playerId)
					{
						gameData.currPlayerIndex = 0;
					}
					else if (currPlayerId2 == currMatch.currentParticipant.playerId)
					{
						gameData.currPlayerIndex = 1;
					}
					else
					{
						Debug.Log("No idea whose turn it is");
					}

				}
				else
				{
					gameData.currPlayerIndex = 1;
				}
				Debug.Log("player index: " + gameData.currPlayerIndex + ", current turn: " + gameData.currTurn);

				if (continueGameWithoutLoad)
				{
					Debug.Log("no need to load the level game");

					// _asyncGameInProgress is set true here because the match is already running
					// on screen. StartAsyncGame and ContinueAsyncGame leave it false until
					// SetGameBegun is called.
					_asyncActive = true;
					_asyncInputActive = false;
					_asyncReplayActive = false;
					_asyncShotInProgress = false;
					_asyncGameOver = false;
					_asyncGameInProgress = true;
					_asyncGameResigned = false;

					// Called while continueGameWithoutLoad is still true, so target lookup is
					// skipped and the last shot is replayed. The flag is cleared only afterwards.
					SetupAsyncGameLayout(currLevel);
					continueGameWithoutLoad = false;
				}
				else
				{
					sGS.CompleteGameSetupAsync(gameData);
				}
			}
			catch (System.Exception e)
			{
				// Only a failure to read the data means it is corrupted; other errors are passed on.
				if (!(e is System.FormatException || e is System.IndexOutOfRangeException || e is System.OverflowException)) throw;
				// Removes the unreadable match from Game Center and leaves async mode.
				dialog.ShowDialog("Error", "Match data is corrupted, deleting match.", true);
				GameCenterTurnBasedBinding.removeCurrentMatch();
				_asyncActive = false;
			}
		}
		else
		{
			sGS.ShowAsyncLevelSelect();
		}
	}

	/// <summary>
	/// UTF-8 bytes of currMatchDataString, the payload for ending a turn, ending a match or
	/// resigning.
	/// </summary>
	byte[] matchDataStringAsBytes()
	{
		Debug.Log("size in bytes: " + System.Text.Encoding.UTF8.GetBytes(currMatchDataString).Length);
		return System.Text.Encoding.UTF8.GetBytes(currMatchDataString);
	}

	public string EncodeMove(AsyncTurnState turn)
	{
		//	EVERY NEW FIELD MUST BE ADDED IN THE ASYNCTURNSTATE
		int idx = 0;
		// Snapshots each target's remaining lives in gameData.targets order. SetupAsyncGameLayout
		// and PlayBackLastTurns read these arrays by the same index.
		turn.lives = new int[gameData.targets.Length];
		foreach (AsyncDestructibleObject target in gameData.targets)
		{
			turn.lives[idx++] = target.crumble.lives;
		}

		gameData.playerScores[gameData.currPlayerIndex] += turn.playerScore;
		gameData.gameTurns.Add(turn);
		// Serializes before the player index flips, so the payload still names the shooter as
		// current. On receipt, matchDataLoaded reassigns the index from the current participant.
		string retVal = gameData.Serialize();

		// Alternates between the two slots: for example, (1 + 1) % 2 = 0.
		gameData.currPlayerIndex = (gameData.currPlayerIndex + 1) % 2;

		return retVal;
	}


	public bool DecodeMove(string turn)
	{
		// Overwrites gameData in place from the serialized string. The result is always false.
		gameData.Deserialize(turn);

		return false;
	}

	void Update()
	{
		// An inactive projectile marks the end of a shot; both live shots and replays finish here.
		if (projectile != null && !projectile.gameObject.active)
		{
			_asyncShotInProgress = false;
			projectile = null;

			if (!_asyncReplayActive)
			{

				// Encoding adds the turn's score into playerScores before UpdateGui redraws, so
				// labels and the winner check see the final totals.
				currMatchDataString = EncodeMove(currTurnState);
				UpdateGui();

				//	we want no endless game mechanic, and only want the match to exist for a fixed number of turns
				if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					// currTurn starts at 1 and rises once per shot, so with maxTurns 10 this
					// becomes true after the tenth shot across both players (currTurn 11).
					if (gameData.currTurn > currAsyncLevel.maxTurns)
					{
						// Equal scores leave both flags false, which reports a tie to both
						// participants.
						bool p0Wins = gameData.playerScores[0] > gameData.playerScores[1];
						bool p1Wins = gameData.playerScores[1] > gameData.playerScores[0];

						if (!p0Wins && !p1Wins)
						{
							// draw
							GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Tied, currMatch.participants[0].playerId);
							GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Tied, currMatch.participants[1].playerId);

							GameCenterTurnBasedBinding.setMatchMessage("Match was a draw.");
						}
						else
						{
							if (p0Wins)
							{
								GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Won, currMatch.participants[0].playerId);
								GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Lost, currMatch.participants[1].playerId);

								GameCenterTurnBasedBinding.setMatchMessage(gameData.playerNames[0] + " beat " + gameData.playerNames[1]);
							}
							else
							{
								GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Lost, currMatch.participants[0].playerId);
								GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Won, currMatch.participants[1].playerId);
								GameCenterTurnBasedBinding.setMatchMessage(gameData.playerNames[1] + " beat " + gameData.playerNames[0]);
							}
						}
						GameCenterTurnBasedBinding.endMatchInTurnWithMatchData(matchDataStringAsBytes());
					}
					else
					{
						// work out the next player id from the current ids and player
						string nextPlayerId = (myPlayerId == currPlayerId1) ? currPlayerId2 : currPlayerId1;

						// cannot set outcomes during turn
						// before turning the turn, set the message, so the opponent has something to see ...
						if (currTurnState.playerScore == 0) GameCenterTurnBasedBinding.setMatchMessage(gamecenterAlias + " missed.");
						else GameCenterTurnBasedBinding.setMatchMessage(gamecenterAlias + " scored " + currTurnState.playerScore + " points.");

						GameCenterTurnBasedBinding.endTurnWithNextParticipant(nextPlayerId, matchDataStringAsBytes());
					}
				}
			}
			else
			{
				ProgressReplay();
			}
		}
		// While async mode is active, this re-requests authentication if it has lapsed and, every
		// frame, sets the replay buttons and status text to match the flags.
		if (IsAsyncActive())
		{
			if (!GameCenterBinding.isPlayerAuthenticated())
			{
				GameCenterBinding.authenticateLocalPlayer();
			}

			if (_asyncReplayActive)
			{
				replayButton.SetActiveRecursively(false);
				replayAllButton.SetActiveRecursively(false);
				replayState.Text = "Replaying...";
			}
			else
			{
				if (_asyncGameInProgress && !_asyncShotInProgress)
				{
					if (!_asyncShotInProgress)
					{
						replayButton.SetActiveRecursively(replayShowing);
						replayAllButton.SetActiveRecursively(replayShowing);

						// Shows the waiting text only when the local player is not the one to move
						// and the match is not over.
						if (myPlayerIndex != gameData.currPlayerIndex && !_asyncGameOver)
						{
							replayState.Text = "Waiting for opponent...";
						}
						else
						{
							replayState.Text = string.Empty;
						}
					}
					else
					{
						replayButton.SetActiveRecursively(false);
						replayAllButton.SetActiveRecursively(false);
						replayState.Text = string.Empty;

						if (_asyncGameOver)
						{
							replayState.Text = "Game Over";
						}
					}
				}
				else
				{
					replayButton.SetActiveRecursively(false);
					replayAllButton.SetActiveRecursively(false);
					replayState.Text = string.Empty;

					if (_asyncGameOver)
					{
						replayState.Text = "Game Over";
					}
				}
			}
		}
	}

	/// <summary>
	/// Flips replayShowing, which Update uses to show or hide the replay buttons. The toggle is
	/// drawn fully opaque when they are shown and at half alpha when they are hidden.
	/// </summary>
	public void ToggleReplayButtons()
	{

		replayShowing = !replayShowing;
		Color theColor = replayToggle.color;
		if (replayShowing)
		{
			theColor.a = 1.0f;
		}
		else
		{
			theColor.a = 0.5f;
		}
		replayToggle.SetColor(theColor);
	}


	public void FindGcAsyncGame()
	{
		// Requests a match of exactly two players; the result arrives through newMatchCreated.
		GameCenterTurnBasedBinding.findMatch(2, 2, true);
	}


	// load all matches from gamecenter

	public void GetAllAsyncGames()
	{
		// loadMatchesDidFinishEvent only acts on the resulting list if a prompt answer left
		// matchWaitingForAnswer set.
		GameCenterTurnBasedBinding.loadMatches();
		GameCenterTurnBasedBinding.changeCurrentMatch(string.Empty);

		_asyncWaitingForMatchData = true;
	}

	// this should be in context of a SELECTED match, so lets pass that in and then lets start an async game
	// two functions: start game, continue game

	public bool StartAsyncGame(scrGameLevelAsyncData levelData)
	{
		Debug.Log("StartAsyncGame entered");
		// Without Game Center and an authenticated player this returns false and changes nothing.
		if (GameCenterBinding.isGameCenterAvailable() && GameCenterBinding.isPlayerAuthenticated())
		{
			gamecenterAlias = GameCenterBinding.playerAlias();
			myPlayerId = GameCenterBinding.playerIdentifier();
			currAsyncLevel = levelData;

			// New data starts at turn 0 with player 0 to move. Slot 0 gets the local alias, and
			// slot 1 keeps a placeholder name until playerDataLoaded supplies the opponent's
			// alias.
			gameData = new GameLevelAsyncData();
			gameData.currTurn = 0;
			gameData.currPlayerIndex = 0;

			if (currMatch != null)
			{
				gameData.matchId = currMatch.matchId;
				gameData.levelToLoadObjectPath = levelData.gameObject.name;
				gameData.playerIds[0] = currMatch.participants[0].playerId;
				gameData.playerNames[0] = GameCenterBinding.playerAlias();
				gameData.playerNames[1] = "player 2";
				gameData.playerIds[1] = string.Empty;

				// opponent?
				if (currMatch.participants[1].status != GKTurnBasedParticipantStatus.Matching && currMatch.participants[1].status != GKTurnBasedParticipantStatus.Unknown)
				{
					gameData.playerIds[1] = currMatch.participants[1].playerId;
					if (gameData.playerIds[1] != string.Empty) GameCenterBinding.loadPlayerData(new string[] { gameData.playerIds[1] });
				}

				gameData.playerScores[0] = 0;
				gameData.playerScores[1] = 0;
			}


			Google.analytics.logEvent("/Siegecraft Android v1", "Game", "Play", "Async First Turn " + currAsyncLevel.sceneToLoad, 1);
			Google.analytics.logPageView("/Siegecraft Android v1 Async First Turn " + currAsyncLevel.sceneToLoad);

			Debug.Log(gameData);
			_asyncActive = true;
			_asyncInputActive = false;
			_asyncReplayActive = false;
			_asyncShotInProgress = false;
			_asyncGameOver = false;
			_asyncGameInProgress = false;
			_asyncGameResigned = false;
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Only a one-player result is taken as the opponent, in line with the single id requested in
	/// StartAsyncGame.
	/// </summary>
	void playerDataLoaded(List<GameCenterPlayer> players)
	{
		if (players.Count == 1)
		{
			gameData.playerNames[1] = players[0].alias;
		}
	}


	/// <summary>
	/// Expects gameData and currMatch to be set already by the match-data path. It only refreshes
	/// the player ids from the participants and resets the flags.
	/// </summary>
	public bool ContinueAsyncGame(scrGameLevelAsyncData levelData )
	{
		if (GameCenterBinding.isGameCenterAvailable() && GameCenterBinding.isPlayerAuthenticated())
		{
			currAsyncLevel = levelData;
			Google.analytics.logEvent("/Siegecraft Android v1", "Game", "Play", "Async Return to Game " + currAsyncLevel.sceneToLoad, 1);
			Google.analytics.logPageView("/Siegecraft Android v1 Async Return to Game " + currAsyncLevel.sceneToLoad);
			

			gamecenterAlias = GameCenterBinding.playerAlias();
			myPlayerId = GameCenterBinding.playerIdentifier();
			gameData.playerIds [0] = currMatch.participants [0].playerId;
			gameData.playerIds [1] = currMatch.participants [1].playerId;

			_asyncActive = true;
			_asyncInputActive = false;
			_asyncReplayActive = false;
			_asyncShotInProgress = false;
			_asyncGameOver = false;
			_asyncGameInProgress = false;
			_asyncGameResigned = false;
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Builds the path by walking up the parents and prefixing each name. For example, "Wall" under
	/// "Castle" at the root gives "/Castle/Wall".
	/// </summary>
	public string GetGameObjectPath(GameObject obj)
	{
		string path = "/" + obj.name;
		while (obj.transform.parent != null)
		{
			obj = obj.transform.parent.gameObject;
			path = "/" + obj.name + path;
		}
		return path;
	}

	/// <summary>
	/// The name passed in is replaced by the stored name of whichever participant has status Done.
	/// If neither is Done, the passed name is kept.
	/// </summary>
	void PlayerResignedShowPopUp(string name)
	{
		if (currMatch.participants[0].status == GKTurnBasedParticipantStatus.Done)
		{
			name = gameData.playerNames[0];
		}
		else if (currMatch.participants[1].status == GKTurnBasedParticipantStatus.Done)
		{
			name = gameData.playerNames[1];
		}

		// Outcomes are set and the match ended right away; the popup only tells of it.
		resignedPopUpDone(name);

		dialog.ShowDialog(name + " resigned", "Opponent Gave Up", true);
	}

	/// <summary>
	/// The participant with status Done gets Quit and the other gets Won; the match is then ended
	/// with the current data. Removing a handler that was never added has no effect in C#, so a
	/// direct call is harmless.
	/// </summary>
	public void resignedPopUpDone(string text)
	{
		if (currMatch.participants[0].status == GKTurnBasedParticipantStatus.Done)
		{
			GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Quit, currMatch.participants[0].playerId);
			GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Won, currMatch.participants[1].playerId);
		}
		else if (currMatch.participants[1].status == GKTurnBasedParticipantStatus.Done)
		{
			GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Won, currMatch.participants[0].playerId);
			GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Quit, currMatch.participants[1].playerId);
		}

		GameCenterTurnBasedBinding.setMatchMessage(text + " resigned from the match.");
		GameCenterTurnBasedBinding.endMatchInTurnWithMatchData(matchDataStringAsBytes());
		dialog.ButtonPressed -= resignedPopUpDone;
	}


	/// <summary>
	/// Fits the loaded scene to gameData. A match with at least one recorded shot restores targets
	/// and whose turn it is; a first turn captures the targets instead. It then applies weapon
	/// upgrades, sets input and resignation state, and redraws the GUI.
	/// </summary>
	public void SetupAsyncGameLayout(scrGameLevelLayout levelLayout )
	{
		currLevel = levelLayout;
		// are we continuing a game?
		if (gameData.currTurn > 1)
		{		
			int idx = 0;
			foreach (AsyncDestructibleObject layoutTarget in gameData.targets)
			{
				// On the in-place path, matchDataLoaded has already copied the objects and
				// components over.
				if (!continueGameWithoutLoad)
				{
					layoutTarget.gameObject = GameObject.Find(layoutTarget.name);

					if (layoutTarget.gameObject == null)
					{
						Debug.Log("Error: cant find gameobject: " + layoutTarget.name);
					}
					layoutTarget.crumble = layoutTarget.gameObject.GetComponentInChildren<scrCrumble3>();


					if (layoutTarget.crumble == null)
					{
						// check child
						layoutTarget.crumble = layoutTarget.gameObject.GetComponentInChildren<scrCrumble3>();
					}

					if (layoutTarget.crumble == null)
					{
						Debug.Log("Error: no crumble found for async target: " + layoutTarget.name);
					}
				}

				// Restores the rounded position and facing stored when the targets were first
				// captured.
				layoutTarget.gameObject.transform.position = PrepareForAsync(layoutTarget.position);
				layoutTarget.gameObject.transform.forward = PrepareForAsync(layoutTarget.rotation);

				// Takes lives from the most recent turn: currTurn 4 means three shots, so
				// gameTurns[2]. gameTurns must hold at least currTurn - 1 entries.
				layoutTarget.crumble.lives = gameData.gameTurns[gameData.currTurn - 2].lives[idx++];
				if (layoutTarget.crumble.lives <= 0)
				{
					layoutTarget.gameObject.SetActiveRecursively(false);
				}

			}

			// If neither stored id matches the local id, the previous index is kept.
			if (currPlayerId1 == myPlayerId) myPlayerIndex = 0;
			if (currPlayerId2 == myPlayerId) myPlayerIndex = 1;
			gameData.playerNames[myPlayerIndex] = gamecenterAlias;

			if (currMatch.currentParticipant != null)
			{
				if (gameData.playerIds[gameData.currPlayerIndex] != currMatch.currentParticipant.playerId)
				{
					Debug.Log("out of sync, wrong players turn");
				}
			}
		}
		else
		{
			// add each destructible in the scene to the async BD
			GameObject[] asyncTargets = GameObject.FindGameObjectsWithTag("asyncTarget");


			// if this is the first turn and the player has control - EG. arching then play the 1 second start game thingy :D

			if (currLevel.teams[0].control != null)
			{
				currLevel.teams[0].control.StartAsyncControl();

					
			}

			if (asyncTargets.Length > 0)
			{
				gameData.targets = new AsyncDestructibleObject[asyncTargets.Length];
				for (int i = 0; i < asyncTargets.Length; i++)
				{
					// this is the named thingy 
					AsyncDestructibleObject target = new AsyncDestructibleObject();
					gameData.targets[i] = target;
					target.gameObject = asyncTargets[i].gameObject;
					target.name = target.gameObject.name;
					target.crumble = target.gameObject.GetComponent<scrCrumble3>();
					if (target.crumble == null)
					{
						// check child
						target.crumble = target.gameObject.GetComponentInChildren<scrCrumble3>();
					}


					if (target.crumble == null)
					{
						Debug.Log("Error: no crumble found for async target: " + target.name);
					}
					// Rounds position and facing to two decimals and writes them back, so the
					// scene starts from exactly the values stored and later restored.
					target.position = PrepareForAsync(target.gameObject.transform.position);
					target.gameObject.transform.position = target.position;
					target.rotation = PrepareForAsync(target.gameObject.transform.forward);
					target.gameObject.transform.forward = target.rotation;
					// Initial lives are kept for replays that start from the first turn.
					target.lives = target.crumble.lives;
				}
			}

			// First-turn state: turn 1, player 0 to move, and the local player takes slot 0.
			gameData.currTurn = 1;
			gameData.currPlayerIndex = 0;
			currPlayerId1 = myPlayerId;
			myPlayerIndex = 0;
		}


		// Fills only the local player's upgrade slots from PlayerPrefs, and only while the first
		// slot still holds -99. Upgrades already stored for either player are kept.
		if (myPlayerIndex == 0 && gameData.weaponUpgradesPlayer1[0] == -99)
		{
			gameData.weaponUpgradesPlayer1[0] = PlayerPrefs.GetInt("weapons." + WeaponType.wpn_Crossbow + "." + WeaponUpgradeType.wut_Model, 0);
			gameData.weaponUpgradesPlayer1[1] = PlayerPrefs.GetInt("weapons." + WeaponType.wpn_Catapult + "." + WeaponUpgradeType.wut_Model, 0);
		}
		else if (myPlayerIndex == 1 && gameData.weaponUpgradesPlayer2[0] == -99)
		{
			gameData.weaponUpgradesPlayer2[0] = PlayerPrefs.GetInt("weapons." + WeaponType.wpn_Crossbow + "." + WeaponUpgradeType.wut_Model, 0);
			gameData.weaponUpgradesPlayer2[1] = PlayerPrefs.GetInt("weapons." + WeaponType.wpn_Catapult + "." + WeaponUpgradeType.wut_Model, 0);
		}

		Debug.Log("team 0");
		// Each team's weapons take that team's stored upgrades, but only when its first slot is
		// not -99.
		if (gameData.weaponUpgradesPlayer1[0] != -99)
		{
			scrCatapultBehaviour[] towerWeapons = currLevel.teams[0].gameObject.GetComponentsInChildren<scrCatapultBehaviour>();
			foreach (scrCatapultBehaviour weapon in towerWeapons)
			{
				Debug.Log(weapon.gameObject.name);
				weapon.OverrideWeaponModelUpgrade(WeaponType.wpn_Crossbow, gameData.weaponUpgradesPlayer1[0]);
				weapon.OverrideWeaponModelUpgrade(WeaponType.wpn_Catapult, gameData.weaponUpgradesPlayer1[1]);
			}
		}
		Debug.Log("team 1");
		if (gameData.weaponUpgradesPlayer2[0] != -99)
		{
			scrCatapultBehaviour[] towerWeapons = currLevel.teams[1].gameObject.GetComponentsInChildren<scrCatapultBehaviour>();
			foreach (scrCatapultBehaviour weapon in towerWeapons)
			{
				Debug.Log(weapon.gameObject.name);
				weapon.OverrideWeaponModelUpgrade(WeaponType.wpn_Crossbow, gameData.weaponUpgradesPlayer2[0]);
				weapon.OverrideWeaponModelUpgrade(WeaponType.wpn_Catapult, gameData.weaponUpgradesPlayer2[1]);
			}
		}

		// Overwrites the match and player ids with those stored in gameData.
		currMatchId = gameData.matchId;
		currPlayerId1 = gameData.playerIds[0];
		currPlayerId2 = gameData.playerIds[1];

		// always me
		myTower = currLevel.teams[myPlayerIndex];
		myTower.projInventory.tower = myTower;

		scrPowerUpDisplay[] powerDisp = sGS.powerUpDisplaysAsync.GetComponentsInChildren<scrPowerUpDisplay>(true);
		foreach (scrPowerUpDisplay disp in powerDisp)
		{
			disp.myTeam = myPlayerIndex;
		}

		if(currMatch != null )
		{
			// Input is allowed only on the local player's turn, and only if the match has not
			// ended.
			_asyncInputActive = (gameData.currPlayerIndex == myPlayerIndex) && (currMatch.status != GKTurnBasedMatchStatus.Ended);
		}
		else
		{
			_asyncInputActive = gameData.currPlayerIndex == myPlayerIndex;
		}

		_asyncReplayActive = false;
		_asyncShotInProgress = false;
		_asyncGameOver = false;


		// hide dialogs
		replayShowing = false;
		// Zero scale hides the winner, draw and win text.
		sptPlayerWinner_1.transform.localScale = Vector3.zero;
		sptPlayerWinner_2.transform.localScale = Vector3.zero;
		sptPlayerDraw.transform.localScale = Vector3.zero;
		lblWinText.transform.localScale = Vector3.zero;

		// test for resigning
		if (currMatch != null)
		{
			// An open two-player match with a participant marked Done counts as a resignation. The
			// popup sets the outcomes and ends the match at once.
			if (currMatch.status == GKTurnBasedMatchStatus.Open && currMatch.participants.Count == 2)
			{
				if (currMatch.participants[0].status == GKTurnBasedParticipantStatus.Done || currMatch.participants[1].status == GKTurnBasedParticipantStatus.Done)
				{
					PlayerResignedShowPopUp(string.Empty);
					_asyncInputActive = false;
					_asyncGameOver = true;
					_asyncGameResigned = true;
				}
			}

			if (currMatch.status == GKTurnBasedMatchStatus.Ended)
			{
				_asyncInputActive = false;
				_asyncGameOver = true;

				// An ended match whose turns did not run out was resigned. The player whose turn
				// it was counts as the one who resigned: odd turns belong to slot 0 and even turns
				// to slot 1. For example, slot 0 at turn 3 gives 3 % 2 == 1, so the message is
				// "You resigned".
				if (gameData.currTurn <= currAsyncLevel.maxTurns)
				{
					_asyncGameResigned = true;
					if (gameData.currTurn % 2 == 1 - myPlayerIndex)
					{
						dialog.ShowDialog("You resigned", "You Gave Up", true);
					}
					else
					{
						dialog.ShowDialog(gameData.playerNames[(myPlayerIndex + 1) % 2] + " resigned", "Opponent Gave Up", true);
					}
				}
			}
		}

		replayButton.SetActiveRecursively(false);
		replayAllButton.SetActiveRecursively(false);
		replayState.Text = string.Empty;

		Debug.Log("current turn: " + gameData.currTurn);
		UpdateScore();
		UpdateGui();
		UpdateTurnIndicator();

		// The toggle starts dimmed, matching replayShowing being false.
		Color color = replayToggle.color;
		color.a = 0.5f;
		replayToggle.SetColor(color);



		sTK.PreSetMenus();



		// An in-place update replays the opponent's last shot right away. Each toggle flips
		// replayShowing.
		if (continueGameWithoutLoad)
		{
			ReplayLastShot();
			ToggleReplayButtons();
		}
	}

	void UpdateScore()
	{
		// Both labels first show the stored scores.
		lblPlayerScore_1.Text = scrScoreKeeper.FormatScore(gameData.playerScores[0]);
		lblPlayerScore_2.Text = scrScoreKeeper.FormatScore(gameData.playerScores[1]);

		if (myPlayerIndex == 0)
		{
			// the currTurnState data needs to be updated on last turn
			if (currTurnState != null && currTurnState.turn == (gameData.currTurn - 1) && myPlayerIndex == gameData.currPlayerIndex)
			{
				lblPlayerScore_1.Text = scrScoreKeeper.FormatScore(gameData.playerScores[0] + currTurnState.playerScore);
			}

			iTween.PunchScale(lblPlayerScore_1.gameObject, new Vector3(1.5f, 1.5f, 1.5f), 1f);
		}
		else
		{
			// the currTurnState data needs to be updated on last turn
			if (currTurnState != null && currTurnState.turn == (gameData.currTurn - 1) && myPlayerIndex == gameData.currPlayerIndex)
			{
				lblPlayerScore_2.Text = scrScoreKeeper.FormatScore(gameData.playerScores[1] + currTurnState.playerScore);
			}

			iTween.PunchScale(lblPlayerScore_2.gameObject, new Vector3(1.5f, 1.5f, 1.5f), 1f);
		}
	}

	void UpdateTurnIndicator()
	{
		// Slots below currTurn - 1 show the used marker and the rest show the remaining marker;
		// slots at or beyond maxTurns show neither. For example, currTurn 4 and maxTurns 10 give
		// slots 0–2 used and 3–9 remaining.
		for (int i = 0; i < sptPlayerTurnsOn.Length; i++)
		{
			if (i >= (gameData.currTurn - 1) || i >= currAsyncLevel.maxTurns)
			{
				sptPlayerTurnsOff[i].transform.localScale = Vector3.zero;
			}
			else
			{
				sptPlayerTurnsOff[i].transform.localScale = Vector3.one;
			}

			if (i < (gameData.currTurn - 1) || i >= currAsyncLevel.maxTurns)
			{
				sptPlayerTurnsOn[i].transform.localScale = Vector3.zero;
			}
			else
			{
				sptPlayerTurnsOn[i].transform.localScale = Vector3.one;
			}
		}
	}

	void UpdateGui()
	{
		// The local slot is labelled "Me" and the other slot shows the stored name.
		if (myPlayerIndex == 0)
		{
			lblPlayerName_1.Text = "Me";
			lblPlayerName_2.Text = gameData.playerNames[1];
		}
		else
		{
			lblPlayerName_1.Text = gameData.playerNames[0];
			lblPlayerName_2.Text = "Me";
		}

		// Once turns have run out this ends the game, so the block below takes its game-over
		// branch.
		if (gameData.currTurn > currAsyncLevel.maxTurns)
		{
			ShowWinner();
		}

		if (!_asyncGameOver)
		{
			// The player to move gets a larger, opaque label, a punch animation and their team
			// colour; the other player is shrunk and greyed.
			if (gameData.currPlayerIndex == 0)
			{				
				lblPlayerName_1.transform.localScale = Vector3.one * 1.15f;
				lblPlayerName_2.transform.localScale = Vector3.one * 0.75f;

				lblPlayerName_1.SetColor(new Color(lblPlayerName_1.color.r, lblPlayerName_1.color.g, lblPlayerName_1.color.b, 1.0f));
				lblPlayerName_2.SetColor(new Color(lblPlayerName_2.color.r, lblPlayerName_2.color.g, lblPlayerName_2.color.b, 0.6f));

				iTween.PunchScale(lblPlayerName_1.gameObject, new Vector3(1.5f, 1.5f, 1.5f), 1f);

				sptPlayerBackground_2.SetColor(new Color(0.5f, 0.5f, 0.5f, 0.6f));
				sptPlayerBackground_1.SetColor(currLevel.teams[0].teamColourActive);
			}
			else
			{
				lblPlayerName_1.transform.localScale = Vector3.one * 0.75f;
				lblPlayerName_2.transform.localScale = Vector3.one * 1.15f;

				lblPlayerName_1.SetColor(new Color(lblPlayerName_1.color.r, lblPlayerName_1.color.g, lblPlayerName_1.color.b, 0.6f));
				lblPlayerName_2.SetColor(new Color(lblPlayerName_2.color.r, lblPlayerName_2.color.g, lblPlayerName_2.color.b, 1.0f));

				iTween.PunchScale(lblPlayerName_2.gameObject, new Vector3(1.5f, 1.5f, 1.5f), 1f);

				sptPlayerBackground_1.SetColor(new Color(0.5f, 0.5f, 0.5f, 0.6f));
				sptPlayerBackground_2.SetColor(currLevel.teams[1].teamColourActive);
			}
		}
		else
		{
			// A resigned match greys both players; a finished match shows both team colours.
			if (_asyncGameResigned)
			{
				sptPlayerBackground_1.SetColor(new Color(0.5f, 0.5f, 0.5f, 0.6f));
				sptPlayerBackground_2.SetColor(new Color(0.5f, 0.5f, 0.5f, 0.6f));
			}
			else
			{
				sptPlayerBackground_1.SetColor(currLevel.teams[0].teamColourActive);
				sptPlayerBackground_2.SetColor(currLevel.teams[1].teamColourActive);
			}
		}



	}

	public void ResignAsyncGame()
	{
		// The answer arrives in AskResignGame, which removes itself first.
		dialog.ButtonPressed += AskResignGame;
		dialog.ShowDialog("Resign", "Do you really want to forfeit the match?", false);
	}

	public void AskResignGame(string text)
	{
		dialog.ButtonPressed -= AskResignGame;

		if (text == "Yes")
		{
			// When it is not the local turn, the out-of-turn quit is used. On the local turn,
			// outcomes are set for both players and the match is ended with the current data.
			if (currMatch.currentParticipant == null || currMatch.currentParticipant.playerId != myPlayerId)
			{
				// Out of turn method
				GameCenterTurnBasedBinding.participantQuitOutOfTurnWithOutcome(GKTurnBasedMatchOutcome.Quit);
			}
			else
			{
				GameCenterTurnBasedBinding.setMatchMessage(gamecenterAlias + " resigned from the match.");
				GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Quit, myPlayerId);
				if (myPlayerIndex == 0)
				{
					GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Won, currMatch.participants[1].playerId);
				}
				else
				{
					GameCenterTurnBasedBinding.setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome.Won, currMatch.participants[0].playerId);
				}
				GameCenterTurnBasedBinding.endMatchInTurnWithMatchData(matchDataStringAsBytes());
			}
			// Local state is set to over and the level is left whichever path was taken.
			_asyncGameResigned = true;
			_asyncGameInProgress = false;
			_asyncGameOver = true;
			_asyncActive = false;

			sTK.PreSetMenus();
			sGS.QuitLevel();
		}
	}

	public void ReplayLastShot()
	{
		// Ignored while a replay or a live shot is running.
		if (!_asyncReplayActive && !_asyncShotInProgress)
		{
			ToggleReplayButtons();
			// hide the ground splatters
			scrGroundSplatter[] splatters = FindObjectsOfType(typeof(scrGroundSplatter)) as scrGroundSplatter[];
			foreach (scrGroundSplatter splatter in splatters)
			{
				splatter.gameObject.SetActiveRecursively(false);
			}
			// Replays only the most recent turn.
			PlayBackLastTurns(1);
		}
	}

	public void ReplayAllShots()
	{
		if (!_asyncReplayActive && !_asyncShotInProgress)
		{
			ToggleReplayButtons();

			scrGroundSplatter[] splatters = FindObjectsOfType(typeof(scrGroundSplatter)) as scrGroundSplatter[];
			foreach (scrGroundSplatter splatter in splatters)
			{
				splatter.gameObject.SetActiveRecursively(false);
			}
			// The count is capped to the number of recorded turns, so this replays every turn.
			PlayBackLastTurns(9999);
		}
	}

	public void PlayBackLastTurns(int numberOfTurns)
	{


		// No turns means nothing to replay.
		GameLevelAsyncData asyncData = gameData;
		if (asyncData.gameTurns.Count == 0) return;
		if (numberOfTurns > asyncData.gameTurns.Count) numberOfTurns = asyncData.gameTurns.Count;

		if (currAsyncLevel != null && _asyncActive)
		{
			_asyncReplayActive = true;
			_asyncInputActive = false;
			replayButton.SetActiveRecursively(false);
			replayAllButton.SetActiveRecursively(false);
			// Starts from the first turn to replay. For example, 5 turns with a request of 1 gives
			// replayIndex 4, with lives taken from gameTurns[3].
			replayIndex = asyncData.gameTurns.Count - numberOfTurns;

			AsyncTurnState turnState;
			if (replayIndex > 0) turnState = asyncData.gameTurns[replayIndex - 1];
			else turnState = asyncData.gameTurns[0];

			int i = 0;
			foreach (AsyncDestructibleObject target in asyncData.targets)
			{
				// Each target is reset to its stored position and facing, with physics stopped, so
				// the shot replays against the same layout.
				target.gameObject.transform.position = target.position;

				if (target.gameObject.rigidbody != null)
				{
					target.gameObject.rigidbody.velocity = Vector3.zero;
					target.gameObject.rigidbody.angularVelocity = Vector3.zero;
					target.gameObject.rigidbody.Sleep();
				}
				target.gameObject.transform.forward = target.rotation;

				// Lives come from the snapshot after the previous turn, or from the initial lives
				// when the replay starts at turn 0.
				if (replayIndex > 0)
				{
					target.crumble.lives = turnState.lives[i++];
				}
				else
				{
					target.crumble.lives = target.lives;
				}

				// Targets with no lives left are switched off for the replay.
				target.gameObject.SetActiveRecursively((target.crumble.lives > 0));
			}


			// start visual replay
			DoReplayLaunch(asyncData.gameTurns[replayIndex]);
		}
	}

	/// <summary>
	/// Called from Update when a replayed projectile finishes. More turns continue through
	/// PlayBackLastTurns with the remaining count, which works out the same index again. For
	/// example, with 5 turns, replayIndex 2 becomes 3, the remaining count is 2, and 5 - 2 = 3.
	/// </summary>
	public void ProgressReplay()
	{
		_asyncReplayActive = false;
		replayButton.SetActiveRecursively(true);
		replayAllButton.SetActiveRecursively(true);

		// still more to go?
		if (replayIndex < gameData.gameTurns.Count - 1)
		{
			replayIndex++;
			int remain = gameData.gameTurns.Count - replayIndex;
			PlayBackLastTurns(remain);
		}
		else
		{
			// After the last turn, if it is the local player's move and the match is not over,
			// input is held back until the "Your turn" dialog is dismissed.
			_asyncInputActive = (gameData.currPlayerIndex == myPlayerIndex) && !_asyncGameOver;
			if (_asyncInputActive)
			{
				_asyncInputActive = false;
				dialog.ButtonPressed += ReplayDone;
				dialog.ShowDialog("Your turn", "Take your shot!", true);
			}
		}
	}

	void ReplayDone(string text)
	{
		// Any button press enables input and removes this handler.
		_asyncInputActive = true;
		dialog.ButtonPressed -= ReplayDone;
	}

	public void DebugNextTurn()
	{
		// quick test for game mechanic
		myPlayerIndex = gameData.currPlayerIndex;
		if (myPlayerIndex == 0)
		{
			myPlayerId = currPlayerId1;
		}
		else
		{
			myPlayerId = currPlayerId2;
		}
		myTower = currLevel.teams[myPlayerIndex];
		scrCatapultBehaviour[] towerWeapons = myTower.GetComponentsInChildren<scrCatapultBehaviour>();
		foreach (scrCatapultBehaviour weapon in towerWeapons)
		{
			weapon.MakeWeaponReady();
		}
		_asyncInputActive = true;
		_asyncReplayActive = false;

		scrOrbitCameraController cam = FindObjectOfType(typeof(scrOrbitCameraController)) as scrOrbitCameraController;
		cam.ChangeGameCamera(myPlayerIndex);
	}

	void DoReplayLaunch(AsyncTurnState turnState)
	{
		StartCoroutine(_DoReplayLaunch(turnState));
	}

	IEnumerator _DoReplayLaunch(AsyncTurnState turnState)
	{
		// Waits 1.5 s, then finds the weapon by its recorded name, restores its aim, and fires
		// with the recorded strength and projectile type.
		yield return new WaitForSeconds(1.5f);
		GameObject weaponObj = GameObject.Find(turnState.weaponNameUsed);
		scrCatapultBehaviour weapon = weaponObj.GetComponent<scrCatapultBehaviour>();

		weaponObj.transform.forward = turnState.weaponForward;
		weapon.DoAsyncShot(turnState.weaponStrength, (ProjectileType)turnState.projectileType);
	}

	public void PlayerLaunchedShot(scrProjectile proj, float strength , Transform weaponTransform, string weaponName)
	{

		// Input stops at launch. Update clears the shot flag once the projectile goes inactive.
		_asyncInputActive = false;
		_asyncShotInProgress = true;

		// During a replay no turn is recorded, and currTurn is not raised.
		if (!_asyncReplayActive)
		{
			AsyncTurnState turnTaken = new AsyncTurnState();
			turnTaken.playerIndex = myPlayerIndex;
			// Records the turn number before it is raised. UpdateScore relies on this to tell that
			// the shot in flight belongs to this turn.
			turnTaken.turn = gameData.currTurn;

			turnTaken.weaponForward = weaponTransform.forward;

			turnTaken.weaponStrength = strength;
			turnTaken.weaponNameUsed = weaponName;
			turnTaken.playerScore = 0;
			turnTaken.projectileType = (int)myTower.activeProjectile;

			currTurnState = turnTaken;
			gameData.currTurn++;
			UpdateTurnIndicator();
		}

		// Stored in both cases so that Update can detect the end of the shot.
		projectile = proj;
	}

	public void PointsReceived(scrTowerBehaviour tower, int points)
	{
		// check if this is the tower
		if (!_asyncReplayActive && currTurnState != null && (myTower == tower))
		{
			currTurnState.playerScore += points;
			UpdateScore();
		}
	}


	/// <summary>
	/// Ends the game and shows the winner or draw from the final scores. Coins are 75 for a tie,
	/// 100 for a win and 50 for a loss, granted only while PlayerPrefs key "async.&lt;matchId&gt;"
	/// is 0; the key is then set to 1. The dialog shows the amount even when no coins are added.
	/// </summary>
	void ShowWinner()
	{
		_asyncInputActive = false;
		_asyncGameOver = true;

		sptPlayerGo_1.transform.localScale = Vector3.zero;
		sptPlayerGo_2.transform.localScale = Vector3.zero;

		bool p0Wins = gameData.playerScores[0] > gameData.playerScores[1];
		bool p1Wins = gameData.playerScores[1] > gameData.playerScores[0];
		sptPlayerWinner_1.transform.localScale = p0Wins ? Vector3.one : Vector3.zero;
		sptPlayerWinner_2.transform.localScale = p1Wins ? Vector3.one : Vector3.zero;
		sptPlayerDraw.transform.localScale = (!p0Wins && !p1Wins) ? Vector3.one : Vector3.zero;

		string opponentPlayerName;
		if (myPlayerIndex == 0)
		{
			opponentPlayerName = gameData.playerNames[1];
		}
		else
		{
			opponentPlayerName = gameData.playerNames[0];
		}

		// coins
		Debug.Log("async." + currMatch.matchId + " : " + PlayerPrefs.GetInt("async." + currMatch.matchId, 0));

		if (!p0Wins && !p1Wins)
		{
			winDialog.sptBody.Text = "You tied the match with " + opponentPlayerName;
			winDialog.sptTitle.Text = "You received 75";
			if (PlayerPrefs.GetInt("async." + currMatch.matchId, 0) == 0)
			{
				scrShopFramework.AddCoins(75);
				PlayerPrefs.SetInt("async." + currMatch.matchId, 1);
			}
		}
		else if ((p0Wins && myPlayerIndex == 0) || (p1Wins && myPlayerIndex == 1))
		{
			winDialog.sptBody.Text = "You won the match and beat " + opponentPlayerName;
			winDialog.sptTitle.Text = "You received 100";
			if (PlayerPrefs.GetInt("async." + currMatch.matchId, 0) == 0)
			{
				scrShopFramework.AddCoins(100);
				PlayerPrefs.SetInt("async." + currMatch.matchId, 1);
			}
		}
		else
		{
			winDialog.sptBody.Text = opponentPlayerName + " beat you. Better luck next time.";
			winDialog.sptTitle.Text = "You received 50";

			if (PlayerPrefs.GetInt("async." + currMatch.matchId, 0) == 0)
			{
				scrShopFramework.AddCoins(50);
				PlayerPrefs.SetInt("async." + currMatch.matchId, 1);
			}
		}

		winDialog.ShowDialog(winDialog.sptTitle.Text, winDialog.sptBody.Text, true);
		replayState.Text = "Game Over";
		fanfare.PlaySFX(0);
	}

	public void RemoveCurrentMatchFromGC()
	{
		// Does nothing while another prompt is awaiting an answer.
		if (waitingForAnswer) return;

		waitingForAnswer = true;
		dialog.ButtonPressed += removeMatchDelegate;
		dialog.ShowDialog("Remove current match", "Do you want to remove the current match from Game Center?", false);
	}

	public void removeMatchDelegate(string text)
	{
		// The handler removes itself and frees the prompt before acting. Only "Yes" removes the
		// match and leaves the level.
		dialog.ButtonPressed -= removeMatchDelegate;
		waitingForAnswer = false;

		if (text == "Yes")
		{
			GameCenterTurnBasedBinding.removeCurrentMatch();
			_asyncActive = false;

			sTK.PreSetMenus();
			sGS.QuitLevel();
		}
	}

	public static void SetCurrentMatch()
	{
	}

	public static void SetGameBegun()
	{
		// StartAsyncGame and ContinueAsyncGame leave this false until it is called.
		_asyncGameInProgress = true;
	}

	public static void SetAsyncExited()
	{
		_asyncActive = false;
	}

	public static bool IsAsyncActive()
	{
		return _asyncActive;
	}

	public static bool IsAsyncInputInactive()
	{
		// this condition is only run when an async level is loaded
		return _asyncActive && !_asyncInputActive;
	}

	public static bool IsAsyncMatchInProgress()
	{
		// True only while async mode is on and the match has begun without being finished or
		// resigned.
		return _asyncActive && _asyncGameInProgress && !_asyncGameOver && !_asyncGameResigned;
	}

	public static bool IsShotInProgress()
	{
		// A replayed projectile does not count as a shot in progress.
		return _asyncActive && _asyncShotInProgress && !_asyncReplayActive;
	}

	/// <summary>
	/// Prepares for asynchronous.
	/// </summary>
	/// <returns>The for async.</returns>
	/// <param name="input">Input.</param>
	public static float PrepareForAsync(float input)
	{
		// Rounds to two decimals: 1.23456 becomes 123.456, then 123, then 1.23.
		return Mathf.RoundToInt(input * 100.0f) / 100.0f;
	}

	public static Vector3 PrepareForAsync(Vector3 input)
	{
		// Rounds each component separately in the same way.
		return new Vector3(PrepareForAsync(input.x), PrepareForAsync(input.y), PrepareForAsync(input.z));
	}
}
