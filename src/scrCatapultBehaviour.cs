/*
 * Runs one tower-mounted siege weapon: it turns a drag from the path receiver into an aim
 * direction and pull strength, previews the arc, and launches projectiles once the drag ends and
 * the cooldown has passed. Update does the per-frame work: reload progress and indicator textures,
 * touch handling, and the preview through UpdateArrowGuide and UpdateTrajectoryGuide. A release
 * only sets doShoot, and FixedUpdate then calls Shoot, which launches up to three projectiles
 * through LaunchProjectile depending on the model upgrade level. Upgrade levels for model, refire
 * and health come from PlayerPrefs in InitMe. SetTarget and DoAsyncShot let other code aim or
 * fire, and in async matches Shoot reports each launch to the async manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class scrCatapultBehaviour : MonoBehaviour
{
    public	scrPathDrawReceiverOld pdr;
    public	Camera mainCamera;
    /// <summary>
    /// Shared clock: f_time, f_deltaTime and the paused and game-over flags drive cooldowns, timers
    /// and the early exits in Update.
    /// </summary>
    protected scrTimeKeeper sTK;
	public	scrAudioMute soundFx;
	/// <summary>
	/// Nearest scrTowerBehaviour on this object or an ancestor, found in OnEnable. It supplies
	/// ammo, team colours and the parent for launched projectiles.
	/// </summary>
	protected	scrTowerBehaviour tower;
    protected scrGameLevelAsyncManager glam;
	public	GKController_UnderSiege gkc;
    public  float smooth = 30;
	public float speed = 4f;
	public float minSpeed = 1;
	public float maxSpeed = 1.5f;
	protected float flySpeed = 2;
	public float levelSplashModifier = 1;
	public float power = 50;
	public Vector3 weaponTarget = Vector3.zero;
	protected float smoothCurr;
	public int colourIndex = 0;
	protected float timerBurning;
	protected float timerBroken;
	protected bool burning;
	protected bool broken;
	protected bool held;
	/// <summary>
	/// Current pull vector in the horizontal plane, pointing from the touch point toward and past
	/// the weapon. Its length sets shot strength, and SetTarget overwrites it.
	/// </summary>
	protected Vector3 ctl;
	private	Transform myTransform;
	public	bool alive = false;
	public	GameObject bullet;
    public  GameObject bolt;
	public	GameObject[] projectiles;
	public	int shootSfxIndex = 0;
	/// <summary>
	/// Clock time of the last accepted shot. Cooldown and reload progress are both measured from
	/// it.
	/// </summary>
	private	float shootDebounce;
	/// <summary>
	/// Set by a release or by DoAsyncShot and consumed by FixedUpdate, so the launch happens on a
	/// physics step.
	/// </summary>
	private bool doShoot = false;
	public WeaponType weaponType;
	public	bool dirty;
	public	bool crossbow = false;
	public	bool didShoot = false;
    public  int playerIndex = 0;
	public	float coolDownTime = 5;
	public  GameObject readyMat;
    public  GameObject arrowMat;
    private GameObject arrowMat2;
    /// <summary>
    /// Copy of the arrow left where the last shot was released, in the charging colour. Each shot
    /// replaces it, and OnDisable destroys it.
    /// </summary>
    private GameObject lastArrow = null;
	public	Animation anim;
	public	GameObject[] godRays;
    protected Vector3 arrowOrigin;
	protected bool reloadWeapon = false;
	protected float reloadProgress = 0;
	protected bool readyWeapon = false;
	protected bool loadAnimPlayed = false;
	public	int shotsTaken = 0;
	public	int shotsHit = 0;
    protected Plane controlPlane;
    public LineRenderer aimGuide = null;
    protected bool aimGuideActive;
    public  float factorCatapultPower;
    public  float minCatapultPower;
  	public	bool  trackShot = true;
    protected scrOrbitCameraController camController;
    public scrCrumble3 weaponHealth;
    
    public GameObject[] upgradeWeaponObjects;
    /// <summary>
    /// Cooldown seconds per refire level: level 0 waits 2.6 s and level 5 waits 0.8 s. The stored
    /// level indexes it directly, so it must be 0 to 5.
    /// </summary>
    private float[] upgradeReloadTable = { 2.6f, 2.2f, 1.8f, 1.4f, 1.1f, 0.8f };
    /// <summary>
    /// Lives per health level, from 2 at level 0 to 9 at level 5, indexed like the reload table.
    /// </summary>
    private int[] upgradeHealthTable = { 2, 3, 4, 5, 7, 9 };
    protected int upgradeWeaponLevel;
    protected GameObject upgradeWeaponObject;
    /// <summary>
    /// Exponent applied to the pull length: a 10-unit pull gives 10^1.04, about 10.96.
    /// </summary>
    private float powPowerFact = 1.04f;
    
    protected GameObject trajectoryBlob;
    protected float asyncStrength = 0f;
    protected ProjectileType asyncProjType;
    protected bool asyncReplayShot = false;
    
	/// <summary>
	/// Per-step gravity for the preview. A step subtracts it times the step index, so the drop
	/// grows with each step.
	/// </summary>
	private float m_gravity = 0.095f;
	/// <summary>
	/// Overwritten per weapon type in UpdateTrajectoryGuide before it is used.
	/// </summary>
	private int m_steps = 20;

    /// <summary>
    /// Counts one hit. It pairs with shotsTaken, which Shoot raises once per accepted shot, however
    /// many projectiles that shot launches.
    /// </summary>
    public void WeaponHit()
    {
        shotsHit++;
    }

    private void OnEnable()
    {
        // Finds the shared clock and, if present, the controller, then registers this weapon in
        // its player's slot as crossbow or catapult by the crossbow flag.
        sTK = (scrTimeKeeper) FindObjectOfType(typeof(scrTimeKeeper));
        gkc = (GKController_UnderSiege)FindObjectOfType(typeof(GKController_UnderSiege));
		if(gkc != null)
		{
			if(crossbow)
        	{
        		gkc.remotes[playerIndex].crossbow = this;
        	}
        	else
        	{
        		gkc.remotes[playerIndex].catapult = this;
        	}
		}
        // The async manager is read from the same object as the time keeper.
        glam = sTK.gameObject.GetComponent<scrGameLevelAsyncManager>();
        myTransform = transform;
		GameObject go = this.gameObject;
        // Walks up from this object until one carries scrTowerBehaviour. If none does, tower stays
        // null and RegisterWeapon fails, so the weapon has to sit under a tower.
        while (go != null && (tower = go.GetComponent("scrTowerBehaviour") as scrTowerBehaviour) == null)
		{
			if(go.transform.parent != null)
			{
				go = go.transform.parent.gameObject;
			}
			else
			{
				break;
			}
		}
        tower.RegisterWeapon();
        // Horizontal plane through the weapon's position at enable time. Update projects the touch
        // onto it to get the pull point.
        controlPlane = new Plane(new Vector3(0f, 1f, 0f), this.transform.position);
        // InitMe has to run first: it picks the model and anim that MakeWeaponReady plays, and it
        // sets arrowOrigin and coolDownTime.
        InitMe();
        MakeWeaponReady();

        camController = (scrOrbitCameraController)FindObjectOfType(typeof(scrOrbitCameraController));
        mainCamera = camController.gameCamera;
        
        // The aim assist defaults to on when the preference is missing, and it is always off while
        // an async match is active.
        aimGuideActive = (PlayerPrefs.GetInt("toggleAimAssist", 1) == 1);
        if (scrGameLevelAsyncManager.IsAsyncActive())
        {
            aimGuideActive = false;
        }
        // The line fades from fully transparent at its start to the standby team colour at its
        // end. UpdateTrajectoryGuide later overwrites these colours with readyMat's.
        Color rayColor1 = tower.teamColourStandby;
        rayColor1.a = 0f;
        Color rayColor2 = rayColor1;
        rayColor2.a = 1f;
        aimGuide.GetComponent<LineRenderer>().SetColors(rayColor1, rayColor2);

        // Sphere that marks where the preview arc hits. It is a trigger, and the preview raycasts
        // skip trigger hits, so the arc never stops on the sphere itself. It starts hidden.
        trajectoryBlob = GameObject.CreatePrimitive( PrimitiveType.Sphere );
        trajectoryBlob.transform.localScale = Vector3.one * 2.0f;
        trajectoryBlob.renderer.material = arrowMat.renderer.material;
        trajectoryBlob.renderer.material.color = tower.teamColourStandby;
  		trajectoryBlob.collider.isTrigger = true;
		trajectoryBlob.tag = "Player";
		trajectoryBlob.SetActiveRecursively(false);
        
        // Second arrow piece under the same parent. UpdateArrowGuide moves and stretches it behind
        // arrowMat.
        arrowMat2 = (GameObject)GameObject.Instantiate(arrowMat, arrowMat.transform.position, arrowMat.transform.rotation);
        arrowMat2.transform.parent = arrowMat.transform.parent;
    }
    
    private void OnDisable()
    {
        // DestroyImmediate removes the leftover arrow copy, the second arrow piece and the preview
        // blob at once, while the weapon is being disabled.
        if (lastArrow != null)
        {
            GameObject.DestroyImmediate(lastArrow);
        }
        GameObject.DestroyImmediate(arrowMat2);
        GameObject.DestroyImmediate(trajectoryBlob);
    }

    /// <summary>
    /// Resets the weapon to an alive, unbroken, unfired state and applies the stored upgrade
    /// levels. OnEnable and DestroyMe both call it.
    /// </summary>
    private void InitMe()
	{
		if(bullet != null)
		{
			bullet.SetActiveRecursively(false);
		}
		if(bolt != null)
		{
			bolt.SetActiveRecursively(false);
		}
		if(arrowMat != null)
		{
			arrowMat.renderer.material.color = tower.teamColourStandby;
            // Rest position of the arrow. UpdateArrowGuide offsets both arrow pieces from it.
            arrowOrigin = arrowMat.transform.localPosition;
            arrowMat.renderer.material.mainTextureOffset = new Vector2(-0.9f, 0f);
		}
		alive = true;
		broken = false;
		burning = false;
		for(int i = 0; i < godRays.Length; i++)
		{
			godRays[i].active = false;
		}
        if (pdr != null)
        {
            pdr.InitVars();
        }
        
        //get upgrade level for each weapon
        lastArrow = null;
        // The enum values become text in the key, for example "weapons.wpn_Catapult.wut_Model"
        // when weaponType is wpn_Catapult. A missing key gives level 0.
        upgradeWeaponLevel = PlayerPrefs.GetInt("weapons." + weaponType.ToString() + "." + WeaponUpgradeType.wut_Model, 0);
		// A stored level beyond the model list leaves every model object, anim and
		// upgradeWeaponObject as they were.
		if(upgradeWeaponLevel < upgradeWeaponObjects.Length)
        {
            for ( int i = 0; i < upgradeWeaponObjects.Length; i++ )
            {
                upgradeWeaponObjects[i].SetActiveRecursively( i == upgradeWeaponLevel );
            }
            
            anim = upgradeWeaponObjects[upgradeWeaponLevel].animation;
            upgradeWeaponObject = upgradeWeaponObjects[upgradeWeaponLevel];
        }
        
        int refireLevel = PlayerPrefs.GetInt("weapons." + weaponType.ToString() + "." + WeaponUpgradeType.wut_Refire, 0);
        coolDownTime = upgradeReloadTable[refireLevel];
        // Stretches the load clip to last exactly one cooldown. For example, a 1.3 s clip at
        // refire level 0 (2.6 s) plays at speed 0.5.
        anim["load"].speed = anim["load"].length / coolDownTime;

        if (weaponHealth != null)
        {
            int healthLevel = PlayerPrefs.GetInt("weapons." + weaponType.ToString() + "." + WeaponUpgradeType.wut_Health, 0);
            // The health bar runs from 0 to the upgraded lives and starts full.
            weaponHealth.lives = upgradeHealthTable[healthLevel];
            if (weaponHealth.healthBar != null)
            {
                weaponHealth.healthBar.rangeMax = upgradeHealthTable[healthLevel];
                weaponHealth.healthBar.rangeMin = 0;
                weaponHealth.healthBar.CurrValue = upgradeHealthTable[healthLevel];
                weaponHealth.healthBar.initValue = upgradeHealthTable[healthLevel];
            }
        }
        
	}

	/// <summary>
	/// Changes only the model and anim, and only when type matches this weapon. Cooldown and health
	/// keep the values InitMe derived from PlayerPrefs.
	/// </summary>
	public void OverrideWeaponModelUpgrade( WeaponType type, int upgradeLevel)
	{
		if ( weaponType == type )
		{
			// Force the model used
			upgradeWeaponLevel = upgradeLevel;
			if(upgradeWeaponLevel < upgradeWeaponObjects.Length)
       		{
            	for ( int i = 0; i < upgradeWeaponObjects.Length; i++ )
            	{
                	upgradeWeaponObjects[i].SetActiveRecursively( i == upgradeWeaponLevel );
            	}
            
            	anim = upgradeWeaponObjects[upgradeWeaponLevel].animation;
            	upgradeWeaponObject = upgradeWeaponObjects[upgradeWeaponLevel];
        	}
		}
	}

    /// <summary>
    /// Runs InitMe before deactivating, so the weapon is already reset, alive flag included, when
    /// it is enabled again. Clearing the line's vertices removes any preview still on screen.
    /// </summary>
    public void DestroyMe()
    {
        InitMe();
        gameObject.SetActiveRecursively(false);
        aimGuide.SetVertexCount(0);
    }

	/// <summary>
	/// Aims from outside code. tgt is used as an offset from the weapon, not a world point, and
	/// becomes ctl, so its length sets strength. With shoot true it fires at once rather than
	/// through FixedUpdate.
	/// </summary>
	public void SetTarget (Vector3 tgt, bool shoot) {
		weaponTarget = tgt;
		ctl = tgt;
		myTransform.LookAt(myTransform.position + ctl);
        if ( shoot )
		    Shoot();
	}

	public void RotateTarget (float rot) {
	}

	public void AdjustPower (float pow) {
	}

    /// <summary>
    /// A shootDebounce of -10 makes the cooldown test pass at once: at f_time 0 with a 2.6 s
    /// cooldown, 0 - (-10) = 10 &gt; 2.6. Jumping the load clip to its end shows the loaded pose
    /// immediately.
    /// </summary>
    public void MakeWeaponReady()
	{
        shootDebounce = -10;
        anim.Play("load");
        var state = anim["load"];
        state.time = state.length;
        reloadWeapon = false;
		readyMat.renderer.material.mainTextureOffset = new Vector2(0.1f, 0f);
        arrowMat.renderer.material.mainTextureOffset = new Vector2(0.1f, 0f);
        arrowMat.renderer.material.color = tower.teamColourStandby;
		readyMat.renderer.material.color = tower.teamColourStandby;
		readyWeapon = true;
        loadAnimPlayed = true;
	}
    
    /// <summary>
    /// Stretches the arrow with the pull. For dist 10, arrowMat sits 7.63 forward at width 0.6, and
    /// arrowMat2 sits 3.33 forward at width 0.6 with depth scale -7.89. For dist 0, both pieces are
    /// 1.2 wide, and arrowMat2 sits at the origin.
    /// </summary>
    private void UpdateArrowGuide(float dist)
    {
        float arrowScale = Mathf.Clamp(1f - ((dist) * 0.05f), 0.5f, 1f) * 1.2f;
		float arrowScale2 = 1f + (dist) * 0.689f;
        float arrowThird = dist * 0.333f;
		arrowMat.transform.localPosition = arrowOrigin + new Vector3(0, 0, 2*arrowThird + .97f);
        arrowMat.transform.localScale = new Vector3(arrowScale, 1, 1);
		arrowMat2.transform.localPosition = arrowOrigin + new Vector3(0, 0, arrowThird);
		arrowMat2.transform.localScale = new Vector3(arrowScale, 1, -arrowScale2);
    }

	/// <summary>
	/// Steps a point along the arc and draws each step as a line vertex, starting from the same
	/// origin Shoot uses for the type. The step velocity is a tenth of the level-0 launch velocity.
	/// Each step subtracts gravity times i, so after n steps the total drop is 0.095*n(n+1)/2,
	/// which is 4.275 after 9 crossbow steps. Each step's segment is raycast: the first hit on a
	/// solid collider ends the line and shows the blob there, and with no hit the blob stays
	/// hidden.
	/// </summary>
	private void UpdateTrajectoryGuide(float strength)
	{
        if (aimGuide == null || !aimGuideActive)
            return;

		// Guide and blob copy readyMat's colour, so they match the charging, standby or active
		// state that Update sets.
		aimGuide.SetColors(readyMat.renderer.material.color,readyMat.renderer.material.color);
		trajectoryBlob.renderer.material.color = readyMat.renderer.material.color;
		
		Vector3 currPos;
		
		RaycastHit hit;
		
		if(weaponType == WeaponType.wpn_Crossbow)
		{
			m_steps = 10;
			aimGuide.SetVertexCount (m_steps);
			Vector3 bulletPosition = myTransform.position + new Vector3(0, 0.75f, 0);
		    aimGuide.SetPosition (0, bulletPosition);
		    Vector3 gravity = new Vector3(0, m_gravity , 0);
			Vector3 shotVel = 0.1f * (myTransform.forward + myTransform.up * 0.08f) * (2000 + minCatapultPower + strength * (90 + factorCatapultPower)) * 0.015f ;
			for (int i = 1; i < m_steps; ++i) 
			{
				currPos = bulletPosition;
				bulletPosition += (shotVel - gravity*i) ;
				aimGuide.SetPosition (i, bulletPosition); 
				trajectoryBlob.SetActiveRecursively(false);
				// The mask has every bit set except bit 20, so the preview ray ignores that one
				// layer. The ray covers the whole step.
				if(Physics.Raycast(currPos,bulletPosition - currPos,out hit, (bulletPosition - currPos).magnitude, -1048577))
				{
					if( hit.collider.isTrigger == false )
					{
						aimGuide.SetPosition(i, hit.point);
						trajectoryBlob.transform.position = hit.point;
						trajectoryBlob.SetActiveRecursively(true);
						// Trims the line to the points up to the hit. The hit point replaces the
						// point at index i, which ends the line.
						aimGuide.SetVertexCount (i + 1);
						break;
					}
				}
			}
		}
		else if(weaponType == WeaponType.wpn_Catapult)
		{
			// Catapult preview: 50 steps with a 45° launch direction, matching the catapult origin
			// and base power of 500 in Shoot.
			m_steps = 50;
			aimGuide.SetVertexCount (m_steps);
			Vector3 bulletPosition = myTransform.position + new Vector3(0, 2.5f, 0) - 2*myTransform.forward;
		    aimGuide.SetPosition (0, bulletPosition);
		    Vector3 shotVel = 0.1f * (myTransform.forward + myTransform.up ) * (500 + minCatapultPower + strength * (50 + factorCatapultPower)) * 0.015f ;
			for (int i = 1; i < m_steps; ++i) 
			{
				currPos = bulletPosition;
				bulletPosition += (shotVel - new Vector3(0, m_gravity * i , 0));
				aimGuide.SetPosition (i, bulletPosition);
				trajectoryBlob.SetActiveRecursively(false);
				if(Physics.Raycast(currPos,bulletPosition - currPos,out hit, (bulletPosition - currPos).magnitude, -1048577))
				{
					if( hit.collider.isTrigger == false )
					{
						aimGuide.SetPosition(i, hit.point);
						trajectoryBlob.transform.position = hit.point;
						trajectoryBlob.SetActiveRecursively(true);
						aimGuide.SetVertexCount (i + 1);
						break;
					}
				}
			}
		}
        else if(weaponType == WeaponType.wpn_Trebuchet)
		{
			// Trebuchet preview: the origin is 12 units up and 1 back, and the base power is 700,
			// as in Shoot.
			m_steps = 50;
			aimGuide.SetVertexCount (m_steps);
			Vector3 bulletPosition = myTransform.position + new Vector3(0, 12, 0) - 1*myTransform.forward;
		    aimGuide.SetPosition (0, bulletPosition);
		    Vector3 shotVel = 0.1f * (myTransform.forward + myTransform.up ) * (700 + minCatapultPower + strength * (50 + factorCatapultPower)) * 0.015f ;
			for (int i = 1; i < m_steps; ++i) 
			{
				currPos = bulletPosition;
				bulletPosition += (shotVel - new Vector3(0, m_gravity * i , 0));
				aimGuide.SetPosition (i, bulletPosition);
				trajectoryBlob.SetActiveRecursively(false);
				if(Physics.Raycast(currPos,bulletPosition - currPos,out hit, (bulletPosition - currPos).magnitude, -1048577))
				{
					if( hit.collider.isTrigger == false )
					{
						aimGuide.SetPosition(i, hit.point);
						trajectoryBlob.transform.position = hit.point;
						trajectoryBlob.SetActiveRecursively(true);
						aimGuide.SetVertexCount (i + 1);
						break;
					}
				}
			}
		}
	}
    
    /// <summary>
    /// Queues a replayed shot. The next Shoot that passes its ammo and cooldown test uses projType,
    /// and, if strength is above 0, that strength instead of the pull. It spends no ammo.
    /// FixedUpdate makes the call.
    /// </summary>
    public void DoAsyncShot(float strength, ProjectileType projType)
    {
        asyncStrength = strength;
        asyncProjType = projType;
        asyncReplayShot = true;
        doShoot = true;
    }

	/// <summary>
	/// Fires only while the tower has ammo for this type and more than coolDownTime has passed
	/// since shootDebounce. Otherwise nothing changes, and queued async values stay set for a later
	/// call.
	/// </summary>
	private void Shoot () {
		if(tower.GetAmmo(weaponType) > 0 && sTK.f_time - shootDebounce > coolDownTime)
		{
			loadAnimPlayed = false;
			readyWeapon = false;
			if(anim != null)
			{
				anim.Play("fire");
			}
			if(tower.GetAmmo(weaponType) > 0)
			{
				// Tells Update to start the load animation once the fire animation has finished.
				reloadWeapon = true;
			}
			
            if (lastArrow != null)
            {
                GameObject.DestroyImmediate(lastArrow);
            }
            // Leaves a copy of the arrow at its released size and position in the charging colour,
            // then UpdateArrowGuide(0) below collapses the live arrow.
            lastArrow = (GameObject)GameObject.Instantiate(arrowMat, arrowMat.transform.position, arrowMat.transform.rotation);
            lastArrow.transform.localScale = arrowMat.transform.lossyScale;
			lastArrow.renderer.material.mainTextureOffset = new Vector2(0.1f, 0f);
			lastArrow.renderer.material.color = tower.teamColourCharging;
			
			if(arrowMat != null)
			{
				arrowMat.renderer.material.mainTextureOffset = new Vector2(-0.9f, 0f);
                UpdateArrowGuide(0);
			}
			
			if(readyMat != null)
			{
				readyMat.renderer.material.mainTextureOffset = new Vector2(-0.9f, 0f);
			}
			didShoot = true;
			soundFx.PlaySFX(0);
			scrProjectile proj = null;
			shootDebounce = sTK.f_time;
            // Same measure as the pull check in Update, minus 2. A 10-unit pull gives about 10.96
            // - 2 = 8.96, so the catapult's base factor is (500 + 448) * 0.015, about 14.2 before
            // minCatapultPower and factorCatapultPower.
            float realStrength = Mathf.Pow(ctl.magnitude, powPowerFact) - 2f;

            if (scrGameLevelAsyncManager.IsAsyncActive() && asyncStrength > 0f)
            {
                realStrength = asyncStrength;
                asyncStrength = 0f;   
            }
            
			// In async play, both strength and facing pass through the manager before any velocity
			// is built from them.
			if (scrGameLevelAsyncManager.IsAsyncActive())
			{
				realStrength = scrGameLevelAsyncManager.PrepareForAsync(realStrength);
				myTransform.forward = scrGameLevelAsyncManager.PrepareForAsync (myTransform.forward);
			}
			
			if(weaponType == WeaponType.wpn_Catapult)
            {                
				GameObject thisBullet;
				// A replayed shot uses the recorded projectile type. Otherwise the tower's active
				// projectile is used.
				if (!asyncReplayShot || !scrGameLevelAsyncManager.IsAsyncActive())
				{
                	thisBullet = tower.projInventory.GetProjectileScript(tower.activeProjectile).gameObject;
				}
				else
				{
					thisBullet = tower.projInventory.GetProjectileScript(asyncProjType).gameObject;
				}
                Vector3 origin = myTransform.position + new Vector3(0, 2.5f, 0) - 2*myTransform.forward;
				// Level 0 launches the inventory's projectile object itself (instantiate false),
				// while the higher levels launch clones of it.
				if(upgradeWeaponLevel == 0)
                {
                    Vector3 velocity = (myTransform.forward + myTransform.up ) * (500 + minCatapultPower + realStrength * (50 + factorCatapultPower)) * 0.015f ;
                    proj = LaunchProjectile(thisBullet, origin, velocity, 0, false);
                }
                else if (upgradeWeaponLevel == 1)
                {
                    // trans is myTransform itself, so the weapon turns +3° about world Y and fires
                    // from the right, turns to -3° and fires from the left, then turns back. Only
                    // the first projectile is kept in proj for camera tracking and async
                    // reporting.
                    Vector3 offset =  myTransform.right * .25f;
                    
                    Transform trans = myTransform;
                    trans.Rotate(0,3,0,Space.World);
                    
                    Vector3 velocity = (trans.forward + trans.up) * (500 + minCatapultPower + realStrength * (50 + factorCatapultPower)) * 0.015f ;
                    
                    proj = LaunchProjectile(thisBullet, origin + offset, velocity, 0);
                    
                    trans.Rotate(0,-6,0,Space.World);
                    
                    velocity = (trans.forward + trans.up) * (500 + minCatapultPower + realStrength * (50 + factorCatapultPower)) * 0.015f ;
                    LaunchProjectile(thisBullet, origin - offset, velocity, 0);

                    trans.Rotate(0,3,0,Space.World);
                }
                else if (upgradeWeaponLevel == 2)
                {
                    // Same fan as level 1 with a wider 0.5 offset, plus a third shot fired after
                    // the weapon turns back, from 0.75 behind on the centre line. That third shot
                    // is the one tracked.
                    Vector3 offset = myTransform.right * .5f;
                    Vector3 offBack = myTransform.forward * (-.75f);

                    Transform trans = myTransform;
                    trans.Rotate(0,3,0,Space.World);
                    
                    Vector3 velocity = (trans.forward + trans.up) * (500 + minCatapultPower + realStrength * (50 + factorCatapultPower)) * 0.015f ;
                    
                    LaunchProjectile(thisBullet, origin + offset, velocity, 0);
                    
                    trans.Rotate(0,-6,0,Space.World);
                    
                    velocity = (trans.forward + trans.up) * (500 + minCatapultPower + realStrength * (50 + factorCatapultPower)) * 0.015f ;
                    LaunchProjectile(thisBullet, origin - offset, velocity, 0);

                    trans.Rotate(0,3,0,Space.World);
                    
                    velocity = (trans.forward + trans.up) * (500 + minCatapultPower + realStrength * (50 + factorCatapultPower)) * 0.015f ;
                    
                    proj = LaunchProjectile(thisBullet, origin + offBack, velocity, 0);
                }
			}
			else if (weaponType  == WeaponType.wpn_Crossbow)
			{			
				Vector3 origin = myTransform.position + new Vector3(0, 0.75f, 0);

				// Crossbow bolts fly almost flat: the up component is only 0.08 of forward, with a
				// base power of 2000.
				if(upgradeWeaponLevel == 0)
                {
                	Vector3 velocity = (myTransform.forward + myTransform.up * 0.08f) * (2000 + minCatapultPower + realStrength * (90 + factorCatapultPower)) * 0.015f ;
                	proj = LaunchProjectile(bolt, origin, velocity, 0f);
                }
                else if (upgradeWeaponLevel == 1)
                {
                    // Two parallel bolts, 0.35 either side of centre, with the same velocity. The
                    // right-hand one is tracked.
                    Vector3 offset = myTransform.right * .35f;

                    Transform trans = myTransform;
                    Vector3 velocity = (trans.forward + trans.up * 0.08f) * (2000 + minCatapultPower + realStrength * (90 + factorCatapultPower)) * 0.015f ;
                    
                    proj = LaunchProjectile(bolt, origin + offset, velocity, 0f);

                    velocity = (trans.forward + trans.up * 0.08f) * (2000 + minCatapultPower + realStrength * (90 + factorCatapultPower)) * 0.015f ;
                    LaunchProjectile(bolt, origin - offset, velocity, 0f);
                }
                else if (upgradeWeaponLevel == 2)
                {
                    // Bolts at +3° and -3° from 0.5 either side, then one from the centre after
                    // the weapon turns back. The centre bolt is tracked.
                    Vector3 offset = myTransform.right * .5f;

                    Transform trans = myTransform;
                    trans.Rotate(0,3,0,Space.World);
                    
                    Vector3 velocity = (trans.forward + trans.up * 0.08f) * (2000 + minCatapultPower + realStrength * (90 + factorCatapultPower)) * 0.015f ;
                    
                    LaunchProjectile(bolt, origin + offset, velocity, 0);
                    
                    trans.Rotate(0,-6,0,Space.World);
                    
                    velocity = (trans.forward + trans.up * 0.08f) * (2000 + minCatapultPower + realStrength * (90 + factorCatapultPower)) * 0.015f ;
                    LaunchProjectile(bolt, origin - offset, velocity, 0);

                    trans.Rotate(0,3,0,Space.World);
                    
                    velocity = (trans.forward + trans.up * 0.08f) * (2000 + minCatapultPower + realStrength * (90 + factorCatapultPower)) * 0.015f ;
                    
                    proj = LaunchProjectile(bolt, origin, velocity, 0);
                }
			}
            else if (weaponType == WeaponType.wpn_Trebuchet)
			{
				Vector3 origin = myTransform.position + new Vector3(0, 12f, 0) - 1f*myTransform.forward;
				
				// Only level 0 launches, with a 0.6 s delay. At other levels no projectile leaves,
				// and proj stays null.
				if(upgradeWeaponLevel == 0)
                {
			    	Vector3 velocity = (myTransform.forward + myTransform.up ) * (700 + minCatapultPower + realStrength * (50 + factorCatapultPower)) * 0.015f ;
                	proj = LaunchProjectile(bolt, origin, velocity, 0.6f);				
				}
			}
			
			// Reports the tracked projectile, the final strength, the weapon transform and the
			// object name to the async manager.
			if ( scrGameLevelAsyncManager.IsAsyncActive() )
			{
				// the player is launching projectiles to match the replay, let the async manager know
				glam.PlayerLaunchedShot(proj, realStrength, myTransform, this.name);
			}
			
			if(trackShot)
			{
				camController.SetProjectileToTrack(proj);
			}
            shotsTaken++;
            // Replayed async shots leave the tower's ammo unchanged. Every other accepted shot
            // costs one.
            if (!asyncReplayShot || !scrGameLevelAsyncManager.IsAsyncActive())
            {
                tower.SetAmmo(tower.GetAmmo(weaponType) - 1, weaponType);
            }
            // Cleared here, so a queued replay affects only the first shot that passes the gate.
            asyncReplayShot = false;
		}
		
	}

	/// <summary>
	/// Places and aims the projectile under the tower, gives it the velocity, links it back to this
	/// weapon, tower and clock, and scales its explosion radius by levelSplashModifier. Objects
	/// with the crossbow flag set get a +90° yaw relative to the weapon. A delay of 0 or less fires
	/// at once. Otherwise the projectile stays hidden until the coroutine fires it.
	/// </summary>
	private scrProjectile LaunchProjectile (GameObject proj, Vector3 origin, Vector3 velocity, float delay, bool instantiate = true) {
		GameObject go;
		scrProjectile projScript;
		float realStrength = Mathf.Pow(ctl.magnitude, powPowerFact) - 2f;
		if (instantiate)
		{
			go = GameObject.Instantiate(proj) as GameObject;
		}
		else
		{
			go=proj;
		}

		go.transform.parent = tower.transform;
		go.transform.position = origin;
		if(crossbow == false)
		{
			go.transform.forward = myTransform.forward;
		}
		else
		{
			go.transform.eulerAngles = myTransform.eulerAngles + new Vector3(0,90,0);
		}
		go.rigidbody.velocity = velocity ;
		
	   	projScript = go.GetComponent<scrProjectile>();
		
		projScript.weapon = this;
		projScript.sTK = this.sTK;
		projScript.tower = this.tower;
		projScript.explosionRadius *= levelSplashModifier;

        if (delay <= 0f)
        {
            projScript.Shoot();
            go.SetActiveRecursively(true);
        }
        else
        {
            go.SetActiveRecursively(false);
            DelayedShot(go, velocity, delay);
        }

		return projScript;
	}

    private void DelayedShot(GameObject proj, Vector3 velocity, float delay)
    {
        StartCoroutine(_DelayedShot(proj, velocity, delay));
    }

    /// <summary>
    /// Waits the delay, reactivates the projectile, applies the velocity again after reactivation
    /// and then calls its Shoot.
    /// </summary>
    IEnumerator _DelayedShot(GameObject proj, Vector3 velocity, float delay)
    {
        yield return new WaitForSeconds(delay);
        proj.SetActiveRecursively(true);
        proj.rigidbody.velocity = velocity;
        scrProjectile p = proj.GetComponent<scrProjectile>();
        p.Shoot();
    }	

	/// <summary>
	/// Frame order: stop if dead, paused or over, then update reload progress and indicators, then
	/// leave early if input is blocked, then handle the touch. The burning and broken timers run
	/// only while no touch is active.
	/// </summary>
	private void Update()
	{
		if(!alive)
		{
			return;
		}
		
		if(sTK.b_paused)
		{
			return;
		}
		
		if(sTK.b_gameOver)
		{
            return;
        }

        // With ammo, progress rises every frame, for example 1.3 s into a 2.6 s cooldown gives
        // 0.5. Without ammo, it is updated only inside the cooldown and then keeps its last value.
        if ( tower.GetAmmo(weaponType) > 0 )
        {
        	reloadProgress = (sTK.f_time - shootDebounce)/coolDownTime;
        }
        else if((sTK.f_time - shootDebounce) < coolDownTime)
        {
        	reloadProgress = (sTK.f_time - shootDebounce)/coolDownTime;
        }
		// Below 1, the weapon is still reloading. The fire animation is allowed to finish before
		// load starts.
		if(reloadProgress < 1 && !readyWeapon)
		{
			//reloading
			if( reloadWeapon && anim != null && !anim.isPlaying )
			{
				anim.Play("load");
				reloadWeapon = false;
				loadAnimPlayed = true;
			}
			if(readyMat != null)
			{
				// The bar offset moves from -0.9 toward 0.1 as progress goes from 0 to 1, for
				// example -0.4 at 0.5.
				readyMat.renderer.material.mainTextureOffset = new Vector2( -0.9f + reloadProgress, 0f);
				readyMat.renderer.material.color = tower.teamColourCharging;
			}
		}
		else
		{
			// The first frame at full progress plays load if Shoot did not trigger it, then sets
			// both indicators to the ready offset and the standby colour.
			if(readyWeapon == false && readyMat != null)
			{
				if(loadAnimPlayed == false)
				{
					anim.Play("load");
					loadAnimPlayed = true;
				}
				readyMat.renderer.material.mainTextureOffset = new Vector2( 0.1f, 0f);
                arrowMat.renderer.material.mainTextureOffset = new Vector2( 0.1f, 0f);
                arrowMat.renderer.material.color = tower.teamColourStandby;
				readyMat.renderer.material.color = tower.teamColourStandby;
				readyWeapon = true;
			}
		}

        // In async play, touches count only when async input is on and this weapon's tower is the
        // player's own. Otherwise the touch phase is reset and nothing is aimed.
        if ( scrGameLevelAsyncManager.IsAsyncActive() && (scrGameLevelAsyncManager.IsAsyncInputInactive() || glam.myTower != tower))
        {
            pdr.avePhase = TouchPhase.Stationary;
            held = false;
            return;
        }

        if (scrProjectileInventory.inventoryActive)
        {
        	pdr.avePhase = TouchPhase.Stationary;
            held = false;
            return;
        }
        
		// Touch start: highlights the weapon only when it is ready, plays the grab sound and marks
		// the touch as held.
		if(pdr.avePhase == TouchPhase.Began)
        {
            if (readyMat != null && readyWeapon)
            {
                arrowMat.renderer.material.color = tower.teamColourActive;
                readyMat.renderer.material.color = tower.teamColourActive;
                foreach (GameObject godRay in godRays)
                {
                    godRay.active = true; 
                }
            }
			dirty = true;
			held = true;
			soundFx.PlaySFX(1);
        }

        // A Began frame also reaches the aiming branch below, so the aim is computed on the first
        // frame of a touch.
        if ( pdr.avePhase != TouchPhase.Stationary )
		{
            if (readyMat != null && readyWeapon)
            {
                arrowMat.renderer.material.color = tower.teamColourActive;
                readyMat.renderer.material.color = tower.teamColourActive;
                foreach (GameObject godRay in godRays)
                {
                    godRay.active = true; 
                }
            }
            if (pdr.avePhase == TouchPhase.Ended && held)
            {
            // the user let go: fire if the pull was long enough
			trajectoryBlob.SetActiveRecursively(false);
            // Uses ctl from the last aiming frame. A release above 1.5 queues a shot, and between
            // 1.5 and 2 the strength in Shoot is negative, for example 1.8 - 2 = -0.2.
            float pullStrength = Mathf.Pow( ctl.magnitude, powPowerFact );

				
			dirty = true;
			held = false;
			pdr.avePhase = TouchPhase.Stationary;
            
            if ( pullStrength > 1.5f )
            {
                doShoot = true;
            }
            else
            {
		        arrowMat.renderer.material.color = tower.teamColourStandby;
                UpdateArrowGuide(0);
                readyMat.renderer.material.color = tower.teamColourStandby;
                aimGuide.SetVertexCount(0);
            }
			for(int i = 0; i < godRays.Length; i++)
			{
				godRays[i].active = false;
			}
			}
			else if(pdr.avePhase == TouchPhase.Canceled)
			{
			trajectoryBlob.SetActiveRecursively(false);
			dirty = true;
			held = false;
			pdr.avePhase = TouchPhase.Stationary;
			arrowMat.renderer.material.mainTextureOffset = new Vector2(0.1f, 0f);
		        arrowMat.renderer.material.color = tower.teamColourStandby;
                readyMat.renderer.material.color = tower.teamColourStandby;
				for(int i = 0; i < godRays.Length; i++)
				{
					godRays[i].active = false;
				}
			}
			else
			{
                // The pull vector points from the touch to the weapon, flattened. A touch 10 units
                // behind the weapon gives ctl = 10 * forward, and LookAt(pt) turns the weapon away
                // from the finger.
                Ray ray = mainCamera.ScreenPointToRay( new Vector3( pdr.avePos.x, pdr.avePos.y, 0 ) );
                float enter;
                controlPlane.Raycast(ray, out enter);
                ctl = ray.origin + ray.direction * enter;

                ctl = myTransform.position - ctl;
                ctl.y = 0;
				Vector3 pt = myTransform.position + ctl;
                
                float mag = Mathf.Pow( ctl.magnitude, powPowerFact );
                
				// Above 2, the weapon turns and the preview uses the pull minus 2. Below 1.5, the
				// preview is hidden. Between the two, the direction is kept and the preview is
				// drawn at zero strength.
				if( mag > 2  )
				{
					dirty = true;
					weaponTarget = ctl;
					myTransform.LookAt(pt);
                    mag -= 2;
				    UpdateArrowGuide (mag);
					UpdateTrajectoryGuide ( mag );
				}
				else if(mag < 1.5f)
                {
		            if ( arrowMat != null )
                    {
			            arrowMat.renderer.material.color = tower.teamColourStandby;
                        UpdateArrowGuide(0);
                    }
                	if( readyMat != null )
                    {
                    	readyMat.renderer.material.color = tower.teamColourStandby;
                    }
                    aimGuide.SetVertexCount(0);
					trajectoryBlob.SetActiveRecursively(false);
                }
                else
                {
                    UpdateArrowGuide( 0 );
					UpdateTrajectoryGuide( 0 );
				}
			}
		}
		else if(!held)
		{
			// When the burning timer runs out, a weapon that is also broken is reset and hidden by
			// DestroyMe. Otherwise only burning clears.
			if(burning)
			{
				timerBurning -= sTK.f_deltaTime;
				if(timerBurning < 0)
				{
					if(!broken)
					{
						burning = false;
						timerBurning = 0;
					}
					else
					{
						DestroyMe();
					}
				}
			}
			else if(broken)
			{
				// The broken state clears on its own once its timer runs out, unless burning is
				// also set.
				timerBroken -= sTK.f_deltaTime;
				if(timerBroken < 0)
				{
					broken = false;
					timerBroken = 0;
				}
			}
		}
    }

    // FixedUpdate is called every physics frame
    private void FixedUpdate()
    {
        // doShoot is cleared even when Shoot refuses because of cooldown or ammo, so a refused
        // release is not retried.
        if (doShoot == true)
        {
            Shoot();
            doShoot = false;
        }
    }
}
