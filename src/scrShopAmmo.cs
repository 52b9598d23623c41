/*
 * One shop entry that sells addCount units of a projectile type for coinCost coins. Labels show
 * the pack size and price at Start, and the stored stock on enable or on Redraw. BuyAmmo asks the
 * shop framework to spend the coins. Only if that succeeds does it log an analytics event and add
 * the units to the player-prefs count for the type.
 */
using UnityEngine;

public class scrShopAmmo : MonoBehaviour {
	public ProjectileType								type;
	public int											addCount;
	public int											coinCost;
	
	public SpriteText									labelStockpile;
	public SpriteText									labelAddCount;
	public SpriteText									labelCoinCost;
	
	protected scrShopFramework							shopFramework;
	
	// Use this for initialization
	private void Start() {
		labelAddCount.Text						= addCount + " " + I18n.StringFromTag("FOR");
		labelCoinCost.Text						= scrScoreKeeper.FormatScore(coinCost);
		
		shopFramework							= FindObjectOfType(typeof(scrShopFramework)) as scrShopFramework;
	}
	
	private void OnEnable() {
		int currentAmmo							= PlayerPrefs.GetInt(type.ToString(), 0);
		labelStockpile.Text						= "" + currentAmmo;
	}	

	public void Redraw() {
		int currentAmmo							= PlayerPrefs.GetInt(type.ToString(), 0);
		labelStockpile.Text						= "" + currentAmmo;
	}		
	
	private void BuyAmmo() {
		// Entries with addCount of zero or less do nothing.
		if(addCount > 0) {
			if(shopFramework.UseCoins(coinCost)) {
				Google.analytics.logEvent("/Siegecraft Android v1", "Shop", "Click", "Purchase " + type.ToString(), addCount);
				// For example, 7 stored plus a pack of 10 saves and shows 17.
				int currentAmmo					= PlayerPrefs.GetInt(type.ToString(), 0) + addCount;
				PlayerPrefs.SetInt(type.ToString(), currentAmmo);
				labelStockpile.Text				= "" + currentAmmo;
			}
		} else {
			
		}
	}
}
