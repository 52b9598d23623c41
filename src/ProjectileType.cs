/*
 * Projectile kinds; after pjt_Fireball = 1 the members count on to 9.
 */
using UnityEngine;

public enum ProjectileType
{
	pjt_Standard = 0,
	pjt_Fireball = 1,
	pjt_Iceshard,
	pjt_Ogrehead,
	pjt_PumpkinHead,
	pjt_ThorsHammer,
	pjt_Barrel,
	pjt_Cow,
	pjt_HappyBomb,
	pjt_ThornyBush
}
