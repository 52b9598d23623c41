/*
 * Surface sound kinds, numbered 0 rock, 1 wood, 2 explosive.
 */
using UnityEngine;

public enum SurfaceSoundType
{
	ss_Rock,
	ss_Wood,
	ss_Explosive
}
