/*
 * Shows its sprite only when the team matches and the reported power-up or projectile type equals
 * its own, and returns whether it is now shown.
 */
using UnityEngine;

public class scrPowerUpDisplay : MonoBehaviour {

	public PowerUpType									myType;
	public int											myTeam;
	
	public ProjectileType								myProjectileType;
	
	public SpriteText 									lblAmmo; 
	
	private PackedSprite mySprite;
	
	// Use this for initialization
	private void Start () {
		mySprite 						= GetComponent<PackedSprite>();
		// Only the display for the standard projectile starts visible.
		mySprite.Hide(myProjectileType != ProjectileType.pjt_Standard);		
	}
	
	public bool SetPowerUp(PowerUpType pow, int team) {
		if(team == myTeam && mySprite != null) {
			mySprite.Hide(pow != myType);
			return (pow == myType);		
		}
		return false;
	}
	
	public bool SetProjectile(ProjectileType type, int team) {
		// Fetches the sprite when this is called before Start, applying the same initial
		// visibility.
		if(mySprite == null) {
			mySprite 						= GetComponent<PackedSprite>();
			mySprite.Hide(myProjectileType != ProjectileType.pjt_Standard);
		}	
		
		if(team == myTeam && mySprite != null) {
			mySprite.Hide(type != myProjectileType);
			return (type == myProjectileType);		
		}
		return false;
	}
}
