using UnityEngine;

public enum VoiceOverRace
{
	// order of scrVoiceOverManager.voices
	vor_Knight,
	vor_Samurai,
	vor_Viking
}
