/*
 * Shows a weapon's level for one upgrade type as on/off pips and sells the next level for coins.
 * The level is read once from PlayerPrefs under "weapons.<weaponType>.<upgradeType>" and then
 * cached. Init redraws the pips, description and cost whenever the component is enabled or
 * upgraded. UpgradeWeapon spends through scrShopFramework.UseCoins, logs the upgrade, then stores
 * and saves the new level.
 */
using UnityEngine;

public class scrShopWeaponUpgrade : MonoBehaviour
{
	public WeaponType weaponType;
	public WeaponUpgradeType upgradeType;
	
	public int[] coinCost;
	
	public string[] upgradeDescriptionTags;
	
	public PackedSprite[] sptOn;
	public PackedSprite[] sptOff;
	
	public SpriteText lblDescription;
	public SpriteText labelCoinCost;
	
	
	protected scrShopFramework shopFramework;
	
	/// <summary>
	/// -1 means not yet loaded; the stored value is read once and then cached.
	/// </summary>
	private int currentUpgradeLevel = -1;
	
	// Use this for initialization
	private void Start ()
	{
		shopFramework = (scrShopFramework)FindObjectOfType(typeof(scrShopFramework));
	}
	
	private void OnEnable()
	{
		Init();
	}
	
	private void Init()
	{
		if( currentUpgradeLevel < 0 )
		{
			currentUpgradeLevel = PlayerPrefs.GetInt(
				"weapons." + weaponType.ToString() + "." + upgradeType.ToString(),
				0
				);
		}
		
		for( int i = 0; i < sptOn.Length; i++ )
		{
			// Pips below the level show as on and the rest as off. At level 2 with 4 pips, pips
			// 0–1 are on and 2–3 are off. sptOff needs at least as many entries as sptOn.
			sptOn[i].transform.localScale = i < currentUpgradeLevel ? Vector3.one : Vector3.zero;
			sptOff[i].transform.localScale = i >= currentUpgradeLevel ? Vector3.one : Vector3.zero;
		}
		
		lblDescription.Text = I18n.StringFromTag( upgradeDescriptionTags[currentUpgradeLevel] );
		
		labelCoinCost.Text = scrScoreKeeper.FormatScore( coinCost[currentUpgradeLevel] );
	}
	
	private void UpgradeWeapon()
	{
		if( currentUpgradeLevel < 0 )
		{
			currentUpgradeLevel = PlayerPrefs.GetInt(
				"weapons." + weaponType.ToString() + "." + upgradeType.ToString(),
				0
				);
		}
		
		// Stops at the last coinCost index, so that entry is shown as a price but never charged.
		if( currentUpgradeLevel >= coinCost.Length - 1 )
			return;
		
		if( shopFramework.UseCoins( coinCost[currentUpgradeLevel] ) )
		{
			currentUpgradeLevel++;
			
            Google.analytics.logEvent( "/Siegecraft Android v1", "Shop", "Click", "Upgrade " + weaponType.ToString() + " - " + upgradeType.ToString(), currentUpgradeLevel );
			PlayerPrefs.SetInt(
				"weapons." + weaponType.ToString() + "." + upgradeType.ToString(),
				currentUpgradeLevel
				);
			
			if ( iCloudBinding.isiCloudAvailable() ) {
				iCloudBinding.setInt( currentUpgradeLevel, "weapons." + weaponType.ToString() + "." + upgradeType.ToString() );
			}
			
			PlayerPrefs.Save();
			
			Init();
		}
	}
}
