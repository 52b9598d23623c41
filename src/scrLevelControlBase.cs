/*
 * Holds the flags and the time keeper and setup references that level controllers share, plus
 * virtual hooks for unit deaths, start and end, and scoring.
 */
using UnityEngine;

public class scrLevelControlBase : MonoBehaviour 
{
	protected bool levelRunning = false;
	protected bool gameStarted = false;
	
	protected scrTimeKeeper sTK;
	protected scrGameSetup sGS;
	
	virtual public void UnitDied(Interaction_Patrol unit)
	{
	
		
	}
	
	virtual public void BoatDied(scrBoatWakeFake unit)
	{
		
		
	}
	
	virtual public void StartControl()
	{
		
		
	}
	
	virtual public void StartAsyncControl()
	{
		
		
	}
	
	virtual public void EndControl()
	{
		
	}
	
	virtual public bool isFinished()
	{
		return false;
	}
	
	/// <summary>
	/// The three scoring getters return -1 unless a subclass overrides them.
	/// </summary>
	virtual public int GetTimeBonus()
	{
		return -1;
	}
	
	virtual public int GetAccuracyBonus()
	{
		return -1;
	}
	
	virtual public int GetStarCount()
	{
		return -1;
	}	
	
}
