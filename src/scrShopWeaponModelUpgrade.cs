/*
 * Shows one weapon's model-upgrade level and lets the player buy the next level with coins. The
 * level is read once from PlayerPrefs under "weapons.<weaponType>.wut_Model" and then cached. Init
 * draws the model image, name, description and cost for that level on every enable and after each
 * purchase. UpgradeWeapon charges through scrShopFramework.UseCoins before storing the new level.
 */
using UnityEngine;

public class scrShopWeaponModelUpgrade : MonoBehaviour
{
	public WeaponType weaponType;
	private WeaponUpgradeType upgradeType = WeaponUpgradeType.wut_Model;
	
	public int[] coinCost;
	
	public string[] upgradeNameTags;
	public string[] upgradeDescriptionTags;
	
	public PackedSprite[] modelImages;
	
	public SpriteText lblDescription;
	public SpriteText labelCoinCost;
	public SpriteText labelName;
	public PackedSprite coinImage;
	
	
	protected scrShopFramework shopFramework;
	
	/// <summary>
	/// -1 means not yet loaded. Init and UpgradeWeapon load the level on first use and reuse it
	/// afterwards.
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
		
		for( int i = 0; i < modelImages.Length; i++ )
		{
			// Only the image for the current level is shown; every other image is scaled to zero.
			modelImages[i].transform.localScale = i == currentUpgradeLevel ? Vector3.one : Vector3.zero;
		}
		
		lblDescription.Text = I18n.StringFromTag( upgradeDescriptionTags[currentUpgradeLevel] );
		
		// A cost of zero or less clears the cost text and hides the coin icon.
		if ( coinCost[currentUpgradeLevel] > 0 ) {
			labelCoinCost.Text = scrScoreKeeper.FormatScore( coinCost[currentUpgradeLevel] );
		}
		else {
			labelCoinCost.Text = string.Empty;
			coinImage.transform.localScale = Vector3.zero;
		}
		
		if( I18n.GetSelectedLanguage.m_Locale == "ko" )
			labelName.SetLineSpacing( 1.1f );
		labelName.Text = I18n.StringFromTag( upgradeNameTags[currentUpgradeLevel] );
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
		
		// The last coinCost entry is never charged. With 4 entries, levels 0–2 can upgrade and
		// level 3 stops here.
		if( currentUpgradeLevel >= coinCost.Length - 1 )
			return;
		
		// A failed spend leaves the level unchanged. shopFramework is found in Start, so this
		// relies on Start having run.
		if( shopFramework.UseCoins( coinCost[currentUpgradeLevel] ) )
		{
			currentUpgradeLevel++;
			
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
