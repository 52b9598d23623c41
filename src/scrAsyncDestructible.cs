using UnityEngine;

[System.Serializable]
public class AsyncDestructibleObject
{
	/// <summary>
	/// The saved state matches objects by exact name, so duplicates need suffixes.
	/// </summary>
	public string			name;						//this must match the gameobject name exactly and include indices for multi instances ie "a" and "a_1"
	public Vector3 			position;
	public Vector3 			rotation;
	public int				lives;
	
	public GameObject		gameObject;
	public scrCrumble3		crumble;


}

[System.Serializable]
public class AsyncTurnState
{
	public int				playerIndex;
	public int				turn;
	public int				playerScore;
	public string			weaponNameUsed;
	public Vector3			weaponForward;
	public float			weaponStrength;
	/// <summary>
	/// One entry per destructible, in the same order as the saved objects.
	/// </summary>
	public int[]			lives;
	public int				projectileType;
}
