/*
 * Holds one team's in-match state: score with a timed kill-streak bonus, ammo for the active
 * projectile mirrored into a projectile inventory and display, objectives found in the chosen
 * layout, and the level-finish test. Init must run first, since it supplies the inventory,
 * displays, labels, objective lists and voice-over manager that the other methods use. Callers
 * report hits through AddPoints, which returns the points credited with any streak bonus, and
 * Update later expires the streak.
 */
using UnityEngine;
using System.Collections.Generic;

public class scrTowerBehaviour : MonoBehaviour
{
    public string inGamePanelName;
    public string playerNameColour;
    public string playerNameTag;
    public UIProgressBar barHealth;

    protected scrScoreScroller sssScore;
    protected SpriteText lblAmmo, lblObjective, lblName, lblChainMulti;
    protected PackedSprite sptPowerUp;
    public int chainMultiplierPoints = 100;
    /// <summary>
    /// Update ends a streak once sTK.f_time passes lastHitTime by more than killStreakThresh
    /// seconds.
    /// </summary>
    protected float lastHitTime = -9999f;
    protected float killStreakThresh = 10f;

    protected int myScore;
    protected int comboMultiplier;
    protected int chainMultiplier;

    /// <summary>
    /// Weapon type of the last scoring hit, or -1 after a reset.
    /// </summary>
    protected int lastWeaponType;

    protected GameLevelData levelData;

    public GameObject common;
    public GameObject[] layouts;
    public GameObject[] modules;

    protected int teamIndex;
    protected int currLayout;

    // level win conditions
    protected scrCrumble3 tower;
    /// <summary>
    /// Filled by Init from the active layout; targets feed the destroy count in CheckForFinish.
    /// </summary>
    protected List<scrCrumble3> units;
    protected List<scrCrumble3> flags;
    protected List<scrCrumble3> targets;

    public scrLevelControlBase control;

    public bool cannotWin;
    public int scoreGoal;

    public int assassinate;
    public GameObject[] assassinateObjects;

    public scrCrumble3 lastKilledObjective;

    public scrSpriteTextFloater floater;

    protected int numWeaponsActive;

    protected scrCatapultBehaviour[] weapons;
    /// <summary>
    /// -1 means no weapon is selected; GatherWeapons resets to it, and the aim, power and shoot
    /// methods return at once.
    /// </summary>
    protected int selectedWeaponIndex;

    protected scrTimeKeeper sTK;

    public void GatherWeapons()
    {
        weapons = GetComponentsInChildren<scrCatapultBehaviour>();
        selectedWeaponIndex = -1;
    }

    /// <summary>
    /// Steps through the gathered weapons and wraps around: with three, the index runs -1, 0, 1, 2,
    /// 0. GatherWeapons must run first.
    /// </summary>
    public void SelectNextWeapon()
    {
        if (weapons.Length > 0)
        {
            selectedWeaponIndex++;
            if (selectedWeaponIndex >= weapons.Length)
            {
                selectedWeaponIndex = 0;
            }
        }
    }

    public void AimLeft()
    {
        if (selectedWeaponIndex < 0) return;
    }

    public void AimRight()
    {
        if (selectedWeaponIndex < 0) return;
    }

    public void IncreasePower()
    {
        if (selectedWeaponIndex < 0) return;
    }

    public void DecreasePower()
    {
        if (selectedWeaponIndex < 0) return;
    }

    public void ShootSelectedWeapon()
    {
        if (selectedWeaponIndex < 0) return;
    }

    // getters
    public GameLevelData GetGameLevelData()
    {
        return levelData;
    }

    private int m_ammo;

    /// <summary>
    /// Standard shot count, kept apart so the tower can fall back to it when a power-up projectile
    /// runs out.
    /// </summary>
    private int standardAmmo;

    private int shotsTaken;

    // setters
    public void SetAmmo(int value, WeaponType wt)
    {
        if (wt == WeaponType.wpn_Catapult)
        {
            m_ammo = value;
            if(activeProjectile == ProjectileType.pjt_Standard)
            {
                standardAmmo = value;
                projInventory.projectiles[0].count = standardAmmo;
                if (m_displayPowerUp != null)
                {
                    m_displayPowerUp.lblAmmo.Text = "" + value;
                }
            }
            else
            {
                // ok you used some power up membrane
                PlayerPrefs.SetInt(m_activeProjectile.ToString(), value);
                projInventory.projectiles[(int)m_activeProjectile].count = value;
                if (value > 0)
                {
                    if (m_displayPowerUp != null)

                    {
                        m_displayPowerUp.lblAmmo.Text = "" + value;
                    }
                }
                else
                {
                    // For example, firing the last fireball sets 0 here, and the label returns to
                    // the kept standardAmmo.
                    SetProjectile(ProjectileType.pjt_Standard, standardAmmo);
                }
            }
        }
        else
        {
            standardAmmo = value;
            projInventory.projectiles[0].count = standardAmmo;
            if (activeProjectile == ProjectileType.pjt_Standard)
            {
                m_ammo = value;
                if (m_displayPowerUp != null)
                {
                    m_displayPowerUp.lblAmmo.Text = "" + value;
                }
            }
        }
    }

    // getters
    public int GetAmmo(WeaponType wt)
    {
        // Catapults read the active projectile's ammo; other weapon types read the standard count.
        if (wt == WeaponType.wpn_Catapult)
        {
            return m_ammo;
        }
        return standardAmmo;
    }

    protected PowerUpType m_activePowerUp;

    public PowerUpType activePowerUp { get { return m_activePowerUp; } }

    protected int m_ammoPowerUp;
    /// <summary>
    /// A positive count shows as x followed by the number; zero or less hands off to SetPowerUp
    /// with pu_None.
    /// </summary>
    public int ammoPowerUp {
        get { return m_ammoPowerUp; }
        set { m_ammoPowerUp = value; 
            if(value > 0)
            {
                if (m_displayPowerUp != null)
                {
                    m_displayPowerUp.lblAmmo.Text = "x" + value;
                }
            }
            else
            {
                SetPowerUp(PowerUpType.pu_None, 0);
            }
        }
    }

    // setters
    public void SetPowerUp(PowerUpType t, int shots)
    {
        // pu_Red sets inventory slot 1 to 3 and makes the fireball active with 3 shots.
        if (t == PowerUpType.pu_Red)
        {
            projInventory.projectiles[1].count = 3;
            SetProjectile(ProjectileType.pjt_Fireball, 3);
        }
    }

    protected scrPowerUpDisplay[] pupDisplays;
    protected scrPowerUpDisplay m_displayPowerUp;

    protected ProjectileType m_activeProjectile;

    public ProjectileType activeProjectile { get { return m_activeProjectile; } }

    protected int[] m_ammoProjectile;
    public scrProjectileInventory projInventory;

    /// <summary>
    /// Makes t the active projectile. Each display is asked to show t for this team, and any that
    /// accepts becomes m_displayPowerUp, so the last one to accept wins. Zero ammo shows a blank
    /// label. pupDisplays must already be set by Init.
    /// </summary>
    public void SetProjectile(ProjectileType t, int ammo)
    {
        m_activeProjectile = t;
        m_ammo = ammo;

        foreach (scrPowerUpDisplay pupd in pupDisplays)
        {
            if (pupd.SetProjectile(t, teamIndex))
            {
                m_displayPowerUp = pupd;
                if (ammo > 0)
                {
                    m_displayPowerUp.lblAmmo.Text = "" + ammo;
                }
                else
                {
                    m_displayPowerUp.lblAmmo.Text = "";
                }
            }
        }

        if(t == ProjectileType.pjt_Standard)
        {
            standardAmmo = m_ammo;
        }

        // Random.value above 0.8 plays the matching voice line on about one switch in five.
        if (t == ProjectileType.pjt_Fireball && UnityEngine.Random.value > 0.8f)
        {
            voManager.PlayVoiceOver(teamRace, VoiceOverType.vot_PowerUpFire, 1f, false);
        }
        else if (t == ProjectileType.pjt_Iceshard && UnityEngine.Random.value > 0.8f)
        {
            voManager.PlayVoiceOver(teamRace, VoiceOverType.vot_PowerUpIce, 1f, false);
        }
    }

    // player stuffs
    public Color teamColourCharging;
    public Color teamColourActive;
    public Color teamColourStandby;

    public VoiceOverRace teamRace;

    protected scrVoiceOverManager voManager;

    public scrOrbitCameraController orbitCam;
    public scrGameLevelAsyncManager asyncManager;

    private int miscCount;

    // Use this for initialization
    void Awake()
    {
        if (barHealth != null)
        {
            barHealth.SetColor(teamColourActive);
        }
    }

	// Use this for initialization
	void Start ()
    {
        myScore = 0;
        comboMultiplier = 0;
        chainMultiplier = 0;
        lastWeaponType = -1;
        sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
    }

    // Update is called once per frame
    void Update()
    {
        // Ends a streak after killStreakThresh seconds without a scoring hit: with the last hit at
        // 30 and a threshold of 10, the first frame past 40 clears both multipliers and the label.
        if (chainMultiplier > 0 && sTK.f_time > lastHitTime + killStreakThresh)
        {
            comboMultiplier = 0;
            chainMultiplier = 0;
            lastWeaponType = -1;
            if (lblChainMulti != null)
            {
                lblChainMulti.Text = string.Empty;
            }
        }
    }

    public float GetAccuracy()
    {
        float totalShots = 0;
        float totalHits = 0;
        // Inactive catapults are included in the totals.
        scrCatapultBehaviour[] cbs = this.GetComponentsInChildren<scrCatapultBehaviour>(true);
        foreach (scrCatapultBehaviour cb in cbs)
        {
            totalShots += cb.shotsTaken;
            totalHits += cb.shotsHit;
        }

        // On a scrLevelControl_SadViking_General level, accuracy takes only two values: with
        // startAmmo 5, four shots or fewer give 1, and five or more give 0.75.
        scrLevelControl_SadViking_General svLevel = this.GetComponent<scrLevelControl_SadViking_General>();
        if(svLevel != null)
        {
            if(totalShots <= levelData.startAmmo - 1)
            {
                return 1f;
            }
            else
            {
                return 0.75f;
            }
        }

        // Otherwise hits over shots, or 0 when nothing was fired, which avoids a division by zero.
        if (totalShots > 0)
        {
            return totalHits / totalShots;
        }

        return 0;
    }

    public int GetScore()
    {
        return myScore;
    }

    public void SetScore(int s)
    {
        // Applies only while async play is active.
        if (scrGameLevelAsyncManager.IsAsyncActive())
        {
            myScore = s;
            sssScore.SetScore(myScore);
        }
    }

    public int GetAccBonus()
    {
        // Returns -1 without a level control, as do the time bonus and star count getters.
        if (control == null)
            return -1;

        return control.GetAccuracyBonus();
    }

    public int GetTimeBonus()
    {
        if (control == null)
            return -1;

        return control.GetTimeBonus();
    }

    public int GetStarCount()
    {
        if (control == null)
            return -1;

        return control.GetStarCount();
    }

    /// <summary>
    /// Prepares the tower for a level. It looks up labels under inGamePanelName, then picks an
    /// inventory and display set and starts with standard ammo. Next it activates the common
    /// objects and one layout, gathers objectives, spawns modules and resets the score. Starting
    /// the control comes last.
    /// </summary>
    public void Init(GameLevelData gld, int index)
    {
        if (inGamePanelName != string.Empty)
        {
            GameObject menuPanels = GameObject.Find("/Persistent/prefabMainMenu/Menu Panel manager");

            lblChainMulti = menuPanels.transform.Find("InGameMenu/" + inGamePanelName + "/p1-chain multi").gameObject.GetComponent<SpriteText>();
            sssScore = menuPanels.transform.Find("InGameMenu/" + inGamePanelName + "/p1-score").gameObject.GetComponent<scrScoreScroller>();
            lblAmmo = menuPanels.transform.Find("InGameMenu/" + inGamePanelName + "/p1-shots").gameObject.GetComponent<SpriteText>();

            if (scrShopFramework.m_IAPType == scrShopFramework.IAPType.IncrossIAP)
            {
                lblChainMulti.CharacterSpacing = 1.1f;
            }
        }

        scrGameSetup gs = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
        levelData = gld;
        teamIndex = index;
        // Async play uses the single set. Otherwise team 0 in a non-versus level gets the single
        // set, team 0 in versus gets the left set, and any other team gets the right set.
        if(scrGameLevelAsyncManager.IsAsyncActive())
        {
            projInventory = gs.inventorySingle;
            pupDisplays = gs.powerUpDisplaysAsync.GetComponentsInChildren<scrPowerUpDisplay>(true);
        }
        else if (!gld.versus && teamIndex == 0)
        {
            projInventory = gs.inventorySingle;
            pupDisplays = gs.powerUpDisplaysSingle.GetComponentsInChildren<scrPowerUpDisplay>(true);
        }
        else if (teamIndex == 0)
        {
            projInventory = gs.inventoryDoubleLeft;
            pupDisplays = gs.powerUpDisplaysDoubleLeft.GetComponentsInChildren<scrPowerUpDisplay>(true);
        }
        else
        {
            projInventory = gs.inventoryDoubleRight;
            pupDisplays = gs.powerUpDisplaysDoubleRight.GetComponentsInChildren<scrPowerUpDisplay>(true);
        }
        if (projInventory != null)
        {
            projInventory.tower = this;
            // Slot 0 starts at the level's standard ammo; slot 1, the slot SetPowerUp fills with
            // fireballs, starts empty.
            projInventory.projectiles[0].count = gld.startAmmo;
            projInventory.projectiles[1].count = 0;

            SetProjectile(ProjectileType.pjt_Standard, gld.startAmmo);
        }

        units = new List<scrCrumble3>();
        flags = new List<scrCrumble3>();
        targets = new List<scrCrumble3>();

        common.SetActiveRecursively(true);

        if (layouts.Length > 0)
        {
            // The layout is drawn once per team and stored in levelData, so a later Init with the
            // same data reuses it.
            if (levelData.chosenRandomLayouts[teamIndex] == -1)
            {
                // Scaling by count minus 0.01 keeps the index in range even when Random.value
                // returns 1: with 3 layouts, 1 × 2.99 floors to 2.
                levelData.chosenRandomLayouts[teamIndex] = Mathf.FloorToInt(UnityEngine.Random.value * (layouts.Length - 0.01f));
            }

            currLayout = levelData.chosenRandomLayouts[teamIndex];
            layouts[currLayout].SetActiveRecursively(true);
        }

        // Without a layout there are no objectives to gather.
        scrCrumble3[] crumbleTargets = layouts.Length > 0 ? layouts[currLayout].GetComponentsInChildren<scrCrumble3>(true) : new scrCrumble3[0];
        // Units and flags are collected only when the level asks for them; targets must match
        // destroyMiscName and carry the target tag.
        foreach (scrCrumble3 crumb in crumbleTargets)
        {
            if (gld.destroyUnits)
            {
                if (crumb.gameObject.tag == "unit")
                {
                    units.Add(crumb);
                }
            }
            if (gld.destroyFlags)
            {
                if (crumb.gameObject.tag == "flag")
                {
                    flags.Add(crumb);
                }
            }
            if (crumb.gameObject.name == gld.destroyMiscName)
            {
                if (crumb.gameObject.tag == "target")
                {
                    targets.Add(crumb);
                }
            }
        }

        foreach (GameObject g in modules)
        {
            GameObject go = Instantiate(g) as GameObject;
            go.transform.parent = this.gameObject.transform;
            go.SetActiveRecursively(true);
        }

        miscCount = 0;
        lastKilledObjective = null;

        if (inGamePanelName != string.Empty)
        {
            lblChainMulti.Text = string.Empty;
            scoreGoal = gld.scorePoints;
            myScore = 0;

            sssScore.SetScore(myScore);
        }

        orbitCam = FindObjectOfType(typeof(scrOrbitCameraController)) as scrOrbitCameraController;
        voManager = FindObjectOfType(typeof(scrVoiceOverManager)) as scrVoiceOverManager;

        if (control != null)
        {
            control.StartControl();
        }
    }

    public void EndLevel()
    {
        if (control != null)
        {
            control.EndControl();
        }
    }

    /// <summary>
    /// Returns true when every enabled goal is met: an empty health bar if destroyTower is set,
    /// enough targets with no lives, and control reporting finished. With endAmmoOut set, running
    /// out of ammo forces true after about 10 seconds. On finish, the camera focuses on
    /// lastKilledObjective for 10 seconds if one is set.
    /// </summary>
    public bool CheckForFinish()
    {
        bool allClear = true;

        if (levelData.destroyTower)
        {
            if (barHealth != null && barHealth.Value > 0)
            {
                allClear = false;
            }
        }

        if (levelData.destroyMiscCount > 0)
        {
            int mc = 0;
            foreach (scrCrumble3 cc in targets)
            {
                if (cc.lives == 0)
                {
                    mc++;
                }
            }
            // The message goes out when the destroyed count changes, until miscCount equals the
            // goal: with destroyMiscCount 3 and 2 destroyed, it shows prefix, 2/3, then the name.
            if (mc != miscCount)
            {
                if (miscCount != levelData.destroyMiscCount)
                {
                    miscCount = mc;
                    MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag(levelData.destroyPrefixTag) + " " + miscCount + "/" + levelData.destroyMiscCount + " " + I18n.StringFromTag(levelData.destroyMiscNameTag));
                }
            }
            if (mc < levelData.destroyMiscCount)
            {
                allClear = false;
            }
        }

        if (control != null)
        {
            if (!control.isFinished())
            {
                allClear = false;
            }
        }

        // The zero check starts the timer once; starting it at 0.1 keeps it above zero, so the
        // next block keeps accumulating.
        if (endAmmoOut && m_ammo == 0 && endAmmoOutTick == 0f)
        {
            endAmmoOutTick = 0.1f;
        }

        if(endAmmoOutTick > 0f)
        {
            // Grows by Time.deltaTime rather than the time keeper, and only while CheckForFinish
            // keeps being called.
            endAmmoOutTick += Time.deltaTime;

            if (endAmmoOutTick > 10f)
            {
                lastKilledObjective = null;
                allClear = true;
            }
        }

        if (allClear && lastKilledObjective != null)
        {
            orbitCam.FocusOnTempTarget(lastKilledObjective.transform, 10f);
        }

        return allClear;
    }

    public bool endAmmoOut = false;
    private float endAmmoOutTick = 0f;


    public void RegisterWeapon()
    {
        numWeaponsActive++;
    }

    /// <summary>
    /// Adds pts to the score and returns the amount credited. Outside async play, each positive hit
    /// raises chainMultiplier, and from the second hit on adds chainMultiplier ×
    /// chainMultiplierPoints: a third hit of 50 at 100 per step gives 50 + 300 = 350. The score is
    /// floored at 0, but the return value is not.
    /// </summary>
    public int AddPoints(int pts, int weaponType = 0)
    {
        if (pts > 0)
        {
            if (!scrGameLevelAsyncManager.IsAsyncActive())
            {
                lastHitTime = sTK.f_time;
                if (chainMultiplierPoints > 0)
                {
                    chainMultiplier++;
                    if (lastWeaponType != weaponType)
                    {
                        comboMultiplier = 0;
                    }
                    lastWeaponType = weaponType;

                    if (chainMultiplier > 1)
                    {
                        pts += (chainMultiplier * chainMultiplierPoints);
                    }
                }
            }

            if (inGamePanelName != string.Empty)
            {
                // One roll picks at most one line: above 0.99 the easter egg (1%), above 0.95 a
                // hit line (4%), above 0.9 a taunt (5%).
                float voiceRoll = UnityEngine.Random.value;
                if (voiceRoll > 0.99f)
                {
                    voManager.PlayVoiceOver(teamRace, VoiceOverType.vot_EasterEgg, 1f, false);
                }
                else if (voiceRoll > 0.95f)
                {
                    voManager.PlayVoiceOver(teamRace, VoiceOverType.vot_ShotHit, 1f, false);
                }
                else if (voiceRoll > 0.9f)
                {
                    voManager.PlayVoiceOver(teamRace, VoiceOverType.vot_Taunt, 1f, false);
                }
            }
        }
        else if (pts < 0)
        {
            // Negative points, as from hitting the tower's own objects, play a damage line about
            // 30% of the time; zero points play a miss line about 2% of the time.
            if (inGamePanelName != string.Empty && UnityEngine.Random.value > 0.7f)
            {
                voManager.PlayVoiceOver(teamRace, VoiceOverType.vot_MyUnitDamaged, 1f, false);
            }
        }
        else if(inGamePanelName != string.Empty && UnityEngine.Random.value > 0.98f)
        {
            voManager.PlayVoiceOver(teamRace, VoiceOverType.vot_ShotMissed, 0f, false);
        }
        myScore += pts;
        if (myScore < 0)
        {
            myScore = 0;
        }

        if (inGamePanelName != string.Empty)
        {
            // The streak label shows only from two chained hits on, and is rewritten only on a
            // positive hit.
            if (chainMultiplier < 2)
            {
                lblChainMulti.Text = string.Empty;
            }
            else if (pts > 0)
            {
                lblChainMulti.Text = chainMultiplier + "x " + I18n.StringFromTag("KILL_STREAK");
                iTween.PunchScale(lblChainMulti.gameObject, new Vector3(1.25f, 1.25f, 1.25f), 1f);
            }

            sssScore.SetScore(myScore);
        }

        shotsTaken += 1;

        if (scrGameLevelAsyncManager.IsAsyncActive())
        {
            asyncManager.PointsReceived(this, pts);
        }

        return pts;
    }
}
