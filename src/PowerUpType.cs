using UnityEngine;

public enum PowerUpType
{
	pu_None = 0,
	// 1 to 4 are the crystal colours
	pu_Red = 1
}
