/*
 * Holds five serializable wave settings: two integer counts and three float timing or speed
 * values.
 */
using UnityEngine;
using System;

[Serializable]
public class EgyptianEndlessWaveData
{
	public int waveSpawnCount;
	public int waveSpawnScarabBoss;
	public float waveSpawnInterval;
	public float waveSpawnRandom;
	public float waveMoveSpeed;
}
