/*
 * Lists three weapon kinds, valued 0 to 2 in declaration order.
 */
using UnityEngine;

public enum WeaponType
{
	wpn_Catapult,
	wpn_Crossbow,
	wpn_Trebuchet
}
