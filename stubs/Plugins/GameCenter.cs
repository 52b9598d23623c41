// Stand-in for the Prime31 Game Center plug-ins: one signed-in local player, scores and achievements printed,
// and turn-based matches kept in memory, answered through the managers' events as the plug-in does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameCenterPlayer
{
	public string playerId, alias;
}

public static class GameCenterBinding
{
	internal static readonly GameCenterPlayer local = new GameCenterPlayer { playerId = "G:1", alias = "Player" };
	static bool authenticated = true;

	/// <summary>
	/// Availability is a fixed true here, whatever the device.
	/// </summary>
	public static bool isGameCenterAvailable() { return true; }
	public static bool isPlayerAuthenticated() { return authenticated; }
	/// <summary>
	/// Sign-in succeeds at once and without any view here, unlike Game Center, where authentication
	/// is asynchronous and can fail.
	/// </summary>
	public static void authenticateLocalPlayer() { authenticated = true; }
	public static string playerAlias() { return local.alias; }
	public static string playerIdentifier() { return local.playerId; }
	/// <summary>
	/// Scores are only logged here; nothing reaches a leaderboard, unlike Game Center.
	/// </summary>
	public static void reportScore(long score, string leaderboardId) { Debug.Log("Game Center score " + score + " on " + leaderboardId); }
	public static void reportAchievement(string achievementId, float percentComplete)
	{
		Debug.Log("Game Center achievement " + achievementId + " " + percentComplete + "%");
	}

	/// <summary>Raises playerDataLoaded with the players found among the ids (only the local player is known).</summary>
	public static void loadPlayerData(string[] playerIds)
	{
		GameCenterManager.Raise(playerIds.Contains(local.playerId) ? new List<GameCenterPlayer> { local } : new List<GameCenterPlayer>());
	}
}

public static class GameCenterManager
{
	public static event Action<List<GameCenterPlayer>> playerDataLoaded;
	internal static void Raise(List<GameCenterPlayer> players) { if (playerDataLoaded != null) playerDataLoaded(players); }
}

public enum GKTurnBasedMatchStatus { Unknown, Open, Ended }
/// <summary>
/// Matching = 3 keeps GameKit's numbering, while GameKit's Invited and Declined values are left
/// out.
/// </summary>
public enum GKTurnBasedParticipantStatus { Unknown, Matching = 3, Active, Done }
public enum GKTurnBasedMatchOutcome { None, Quit, Won, Lost, Tied }

public class GKTurnBasedParticipant
{
	public string playerId = "";
	public GKTurnBasedParticipantStatus status;
	public GKTurnBasedMatchOutcome matchOutcome;
}

public class GKTurnBasedMatch
{
	public string matchId, message;
	public byte[] matchData = new byte[0];
	public GKTurnBasedMatchStatus status = GKTurnBasedMatchStatus.Open;
	public List<GKTurnBasedParticipant> participants = new List<GKTurnBasedParticipant>();
	public GKTurnBasedParticipant currentParticipant;
}

/// <summary>Events of the turn-based plug-in; each carries what the binding's call produced.</summary>
public static class GameCenterTurnBasedManager
{
	public static event Action<GKTurnBasedMatch> newMatchCreated, latestMatchEvent;
	public static event Action<byte[]> matchDataLoaded;
	public static event Action<List<GKTurnBasedMatch>> loadMatchesDidFinishEvent;

	internal static void Created(GKTurnBasedMatch m) { if (newMatchCreated != null) newMatchCreated(m); }
	internal static void Turn(GKTurnBasedMatch m) { if (latestMatchEvent != null) latestMatchEvent(m); }
	internal static void Data(byte[] b) { if (matchDataLoaded != null) matchDataLoaded(b); }
	internal static void Matches(List<GKTurnBasedMatch> l) { if (loadMatchesDidFinishEvent != null) loadMatchesDidFinishEvent(l); }
}

/// <summary>The local player's matches, in memory; calls act on the current match.</summary>
public static class GameCenterTurnBasedBinding
{
	static readonly List<GKTurnBasedMatch> matches = new List<GKTurnBasedMatch>();
	static GKTurnBasedMatch current;
	static int made;

	/// <summary>Starts a match with the local player to move and open slots up to maxPlayers; it becomes current.</summary>
	public static void findMatch(int minPlayers, int maxPlayers, bool showExistingMatches)
	{
		// The match is made at once without GameKit's matchmaker view, and showExistingMatches is
		// ignored.
		current = new GKTurnBasedMatch { matchId = "match-" + ++made };
		for (int i = 0; i < Math.Max(minPlayers, maxPlayers); i++)
			current.participants.Add(i == 0
				? new GKTurnBasedParticipant { playerId = GameCenterBinding.local.playerId, status = GKTurnBasedParticipantStatus.Active }
				: new GKTurnBasedParticipant { status = GKTurnBasedParticipantStatus.Matching });
		current.currentParticipant = current.participants[0];
		matches.Add(current);
		GameCenterTurnBasedManager.Created(current);
	}
	/// <summary>
	/// Loads only the matches made in this run, held in memory, rather than the player's matches
	/// from the server.
	/// </summary>
	public static void loadMatches() { GameCenterTurnBasedManager.Matches(new List<GKTurnBasedMatch>(matches)); }
	public static void changeCurrentMatch(string matchId) { current = matches.Find(m => m.matchId == matchId); }
	public static void loadMatchData()
	{
		if (current == null) { Debug.LogError("GameCenterTurnBased: no current match to load"); return; }
		GameCenterTurnBasedManager.Data(current.matchData);
	}
	public static void removeCurrentMatch() { matches.Remove(current); current = null; }
	public static void setMatchMessage(string message) { if (Has()) current.message = message; }
	public static void setMatchOutcomeForParticipant(GKTurnBasedMatchOutcome outcome, string playerId)
	{
		if (Has()) foreach (GKTurnBasedParticipant p in current.participants) if (p.playerId == playerId) p.matchOutcome = outcome;
	}

	/// <summary>Stores the data and passes the turn; a turn that comes to the local player raises latestMatchEvent.</summary>
	public static void endTurnWithNextParticipant(string playerId, byte[] data)
	{
		if (!Has()) return;
		current.matchData = data;
		current.currentParticipant = current.participants.Find(p => p.playerId == (playerId ?? ""));
		if (current.currentParticipant != null && current.currentParticipant.playerId == GameCenterBinding.local.playerId)
			GameCenterTurnBasedManager.Turn(current);
	}
	public static void endMatchInTurnWithMatchData(byte[] data)
	{
		if (!Has()) return;
		current.matchData = data;
		current.status = GKTurnBasedMatchStatus.Ended;
		current.currentParticipant = null;
		foreach (GKTurnBasedParticipant p in current.participants) if (p.status != GKTurnBasedParticipantStatus.Matching) p.status = GKTurnBasedParticipantStatus.Done;
	}
	public static void participantQuitOutOfTurnWithOutcome(GKTurnBasedMatchOutcome outcome)
	{
		if (!Has()) return;
		GKTurnBasedParticipant me = current.participants.Find(p => p.playerId == GameCenterBinding.local.playerId);
		me.status = GKTurnBasedParticipantStatus.Done;
		me.matchOutcome = outcome;
	}

	static bool Has()
	{
		if (current == null) Debug.LogError("GameCenterTurnBased: no current match");
		return current != null;
	}
}
