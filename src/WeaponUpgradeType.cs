/*
 * Lists three weapon upgrade kinds, valued 0 to 2 in declaration order.
 */
using UnityEngine;

public enum WeaponUpgradeType
{
	wut_Model,
	wut_Refire,
	wut_Health
}
