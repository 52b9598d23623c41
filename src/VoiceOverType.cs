using UnityEngine;

public enum VoiceOverType
{
	// order of the clips in each VoiceOverData
	vot_Victory,
	vot_Taunt,
	vot_ShotHit,
	vot_ShotMissed,
	vot_MyUnitDamaged,
	vot_PowerUpFire,
	vot_PowerUpIce,
	vot_EasterEgg
}
