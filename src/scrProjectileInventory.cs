/*
 * Holds projectile ammo as slots whose index equals the ProjectileType value they represent.
 * Stored counts live in player prefs under the type's name; Init and ShowInventory copy them into
 * the slots, and each slot's count setter updates its button, icon and label. Choosing a button
 * that has ammo passes that type and count to the tower and hides the panel. GetProjectileScript
 * builds a slot's projectile from Resources.
 */
using UnityEngine;
using System;

/// <summary>
/// Setting count refreshes this slot's UI. Hidden slots vanish entirely at zero, while the others
/// grey out.
/// </summary>
[System.Serializable]
public class InventorySlot{
	public ProjectileType					type;
	public UIButton							button;
	public GameObject						projectile;
	public GameObject						resourcesProjectilePrefab;
	public PackedSprite						icon;
	public SpriteText						countText;
	public bool 							hidden;
	
	private int								m_count;
	
	/// <summary>
	/// Only saveable slots are loaded from player prefs and seeded in the demo scenes.
	/// </summary>
	public bool								saveable;
	
	public GameObject GetProjectileInstance() {
		// Loads from the Projectiles resources folder by the assigned prefab's name instead of
		// using the reference directly, then applies per-type values through ProjectileLoadHelper.
		GameObject prefab 					= Resources.Load("Projectiles/" + resourcesProjectilePrefab.name, typeof(GameObject)) as GameObject;
		GameObject projectile 				= UnityEngine.Object.Instantiate(prefab) as GameObject;		
		
		scrProjectile projectileScript		= projectile.GetComponent<scrProjectile>();
		if(projectileScript != null) {
			ProjectileLoadHelper.LoadValues(projectileScript, type);
		}

		return projectile;
	}
				
	public int count {
		get {
			return m_count;	
		} set {
			m_count							= value;
			
			// At zero or below, hidden slots hide their label, button and icon, and visible slots
			// show "-", disable the button and halve its alpha. Above zero, everything is shown
			// and enabled at full alpha.
			if(value <= 0) {
				if(hidden) {
					countText.Hide(true);
					button.Hide(true);
					icon.Hide(true);	
				} else {
					countText.Text 			= "-";
					button.controlIsEnabled	= false;
					button.SetColor(new Color(1, 1, 1, 0.5f));
				}
			} else {
				if(hidden) {
					countText.Hide(false);
					button.Hide(false);
					icon.Hide(false);						
				}
				
				countText.Text 				= value.ToString();
				button.controlIsEnabled		= true;
				button.SetColor(new Color(1, 1, 1, 1));
			}
		}
	}	
}

public class scrProjectileInventory : MonoBehaviour {
	/// <summary>
	/// Static, so it reflects whichever inventory was last shown or hidden.
	/// </summary>
	public static bool 							inventoryActive 	= false;
	
	public InventorySlot[]						projectiles;
	
	public scrPanelControl						inventoryShow;
	public scrPanelControl						inventoryHide;
	
	public scrTowerBehaviour					tower;
	
	protected scrTimeKeeper						sTK;
	
	private bool								hidden;
	
	private void Start () {
		sTK 									= FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		
		// In the two demo pre-menu scenes, fixed upgrade levels are written for both weapons,
		// every slot is zeroed, and each saveable type is stored as 3 before Init reads them back.
		if(Application.loadedLevelName == "scPreMainMenu-Demo" || Application.loadedLevelName == "scPreMainMenu_DemoTHD") {
			PlayerPrefs.SetInt("weapons." + WeaponType.wpn_Catapult.ToString() + "." + WeaponUpgradeType.wut_Refire, 3);
			PlayerPrefs.SetInt("weapons." + WeaponType.wpn_Catapult.ToString() + "." + WeaponUpgradeType.wut_Health, 3);			
			PlayerPrefs.SetInt("weapons." + WeaponType.wpn_Catapult.ToString() + "." + WeaponUpgradeType.wut_Model, 0);			

			PlayerPrefs.SetInt("weapons." + WeaponType.wpn_Crossbow.ToString() + "." + WeaponUpgradeType.wut_Refire, 3);
			PlayerPrefs.SetInt("weapons." + WeaponType.wpn_Crossbow.ToString() + "." + WeaponUpgradeType.wut_Health, 3);			
			PlayerPrefs.SetInt("weapons." + WeaponType.wpn_Crossbow.ToString() + "." + WeaponUpgradeType.wut_Model, 1);			
			
			// Only slot indices 0 to 11 are considered; the length check skips indices past the
			// array.
			for(int i = 0; i < 12; i++) {
				if(i < projectiles.Length) {
					projectiles[i].count 		= 0;
					if(projectiles[i].saveable) {
						PlayerPrefs.SetInt(((ProjectileType)i).ToString(), 3);
					}
				}
			}
		}
		
		// Init must run before HideInventory so the counts are loaded and the buttons are wired
		// before the panel is hidden.
		Init();
		
		CheckForSpecialDate();
		
		hidden									= true;
		HideInventory();
	}
	
	private void OnEnable() {
		CheckForSpecialDate();
	}
	
	/// <summary>
	/// On certain calendar days this sets a one-time flag in player prefs, and the pumpkin-head day
	/// also sets that ammo to 100. Each flag is checked first, so a day's effect applies once per
	/// device.
	/// </summary>
	private void CheckForSpecialDate() {
		DateTime now 							= DateTime.Now;
		
		// valentines
		if(now.Month == 2 && now.Day == 14 && PlayerPrefs.GetInt("Valentines.12", 0) == 0) {
			PlayerPrefs.SetInt("Valentines.12", 1);
		}
		if(now.Month == 7 && now.Day == 4 && PlayerPrefs.GetInt("4thJuly.12", 0) == 0) {
			PlayerPrefs.SetInt("4thJuly.12", 1);
		}
		if(now.Month == 3 && now.Day == 17 && PlayerPrefs.GetInt("StPats.12", 0) == 0) {
			PlayerPrefs.SetInt("StPats.12", 1);
		}
		if(now.Month == 10 && now.Day == 31 && PlayerPrefs.GetInt("Halloween.2011", 0) == 0) {
			PlayerPrefs.SetInt("Halloween.2011", 1);
			PlayerPrefs.SetInt(ProjectileType.pjt_PumpkinHead.ToString(), 100);
		}		
		if(now.Month == 11 && now.Day == 24 && PlayerPrefs.GetInt("Thanksgiving.11", 0) == 0) {
			PlayerPrefs.SetInt("Thanksgiving.11", 1);
		}		
		if(now.Month == 12 && now.Day == 25 && PlayerPrefs.GetInt("Xmas.11", 0) == 0) {
			PlayerPrefs.SetInt("Xmas.11", 1);
		}		
	}
	
	private void Init() {
		for(int i = 0; i < 12; i++) {
			if(i < projectiles.Length) {
				if(projectiles[i].saveable) {
					// The cast relies on slot i matching ProjectileType value i.
					ProjectileType projType		= (ProjectileType) i;
					projectiles[i].count 		= PlayerPrefs.GetInt(projType.ToString(), 0);
				}
				projectiles[i].button.SetValueChangedDelegate(new EZValueChangedDelegate(ChooseInventoryDelegate));
			}
		}
	}
	
	public void ShowInventory() {
		// Does nothing while paused; otherwise counts are reloaded from player prefs, so purchases
		// made in the shop show up.
		if(sTK.b_paused) {
			return;	
		}
		
		// re-update inventory
		for(int i = 0; i < 12; i++) {
			if(i < projectiles.Length && projectiles[i].saveable) {
				ProjectileType projType		= (ProjectileType) i;				
				projectiles[i].count 		= PlayerPrefs.GetInt(projType.ToString(), 0);
			}			
		}
		
		inventoryShow.DoPanelControl();
		hidden 									= false;
		
		inventoryActive							= true;
	}
	
	public void HideInventory() {
		inventoryHide.DoPanelControl();
		hidden 									= true;
		
		inventoryActive							= false;
	}
	
	public void ToggleInventory() {
		if(hidden) {
			ShowInventory();		
		} else {
			HideInventory();
		}
	}
	
	public scrProjectile GetProjectileScript(ProjectileType pt) {
		// Indexes slots by the enum value, so pt must be below projectiles.Length.
		GameObject		instance				= projectiles[(int)pt].GetProjectileInstance();
		if(instance != null) {
			return instance.GetComponent<scrProjectile>();
		}
		return null;
	}

	/// <summary>
	/// Finds the slot whose button fired. Empty slots are ignored and the panel stays open.
	/// </summary>
	private void ChooseInventoryDelegate(IUIObject obj) {
		for(int i = 0; i < 12; i++) {
			if(i < projectiles.Length && projectiles[i].button.gameObject == obj.gameObject) {
				if(projectiles[i].count > 0) {
					tower.SetProjectile((ProjectileType) i, projectiles[i].count);
					HideInventory();
					return;
				}
			}
		}
	}
}
