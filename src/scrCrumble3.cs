/*
 * Gives a destructible piece a life count that drops on qualifying hits, at most once per second,
 * while updating a health bar and playing hit effects and sounds. On the last life it swaps its
 * solid meshes for crumble and debris objects and returns its points. Hits arrive through
 * OnCollisionEnter when anyCollisionThreshold is set, through direct doCollision calls, or through
 * doDelayedCollision, which waits and then scores the result for the hitting tower. Crumble
 * objects are kept inactive and sleeping until death, and the owning tower is the first
 * scrTowerBehaviour up the parent chain.
 */
using UnityEngine;
using System.Collections;

public class scrCrumble3 : MonoBehaviour
{
	public int lodIndex;
	public GameObject lodSolid;
	public GameObject[] lodThis;
	public GameObject[] lodCrumble;
	public GameObject[] lodCrumbleDebris;
	public Material matCrumble;
	
	public scrTowerBehaviour tower;
	public scrGui_BarGraph healthBar;
	
	public SurfaceSoundType surfaceSound= SurfaceSoundType.ss_Rock;
	
	public int livesOffset = 0;
	public float threshCrumble = 1.0f;
	
	public int lives = 1;
	public int points = 100;
	public int pointsPerHit = 0;
	public bool scorePerHit = false;	
	public string message = string.Empty;
	
	public scrParticleEffectManager particleEffectHit;
	public bool locationBasedHit = false;
	
	public scrParticleEffectManager particleEffectDeath;
	public bool locationBasedDeath = false;
		
	public scrAudioMute soundFx;
	public float sfxDelayHit = 1.0f;
	public int[] sfxIndexHit;
	public float sfxChanceHit = 0.0f;
	public float sfxDelayDeath = 1.0f;
	public int[] sfxIndexDeath;
	public float sfxChanceDeath = 0.0f;
	public PowerUpType requiredPowerUp = PowerUpType.pu_None;
	
	protected bool dying = false;
	protected float dieTimer = 0.0f;
	protected float dieDelay = 3.0f;
	/// <summary>
	/// Holds the time of the last counted hit, or of Start; doCollision ignores hits until more
	/// than one second has passed since this time.
	/// </summary>
	protected float startTimer;
	protected int startLives;
	protected scrTimeKeeper sTK;
	bool disableLodsAgain = false;
	
	
	/// <summary>
	/// When false, OnCollisionEnter, DelayedCollision and doCollision each log a warning and count
	/// no hit.
	/// </summary>
	public bool m_CanTakeHits = true;
	/// <summary>
	/// Only OnCollisionEnter checks this flag: it ignores collisions with objects carrying scrBolt,
	/// while direct doCollision calls are still counted.
	/// </summary>
	public bool m_CanTakeHitsFromCrossbow = true;
	
	void Start ()
	{
		this.sTK = GameObject.FindObjectOfType(typeof (scrTimeKeeper)) as scrTimeKeeper;
		
		this.startTimer = Time.time;
		this.startLives = lives;
		if (this.healthBar != null)
		{
			this.healthBar.CurrValue = livesOffset + lives;
		}
		
		GameObject parent = this.gameObject;
		while (parent != null)
		{
			this.tower = parent.GetComponent("scrTowerBehaviour") as scrTowerBehaviour;
			if (this.tower != null)
			{
				break;
			}
			else
			{
				if (parent.transform.parent != null)
				{
					parent = parent.transform.parent.gameObject;	
				}
				else
				{
					break;	
				}
			}
		}
		// Starts with every crumble and debris object inactive, so only the solid meshes show
		// until the piece dies.
		IterateDisableLods ();
	}
		
	/// <summary>
	/// Disables the crumble objects at once and then again on the next Update, through
	/// disableLodsAgain.
	/// </summary>
	void OnEnable()
	{
		IterateDisableLods ();
		this.disableLodsAgain = true;
	}
	void OnCollisionEnter ( Collision other )
	{
		if (this.m_CanTakeHits == false)
		{
			Debug.LogWarning ("Skipping oncollisionenter from gameobject [" + gameObject.name + "] colliding with [" + other.gameObject.name + "] as I cant take hits!", other.gameObject);	
			return;
		}
		if (this.m_CanTakeHitsFromCrossbow == false)
		{
			scrBolt crossbowBolt = other.gameObject.GetComponent<scrBolt> ();
			if (crossbowBolt != null)
			{
				Debug.LogWarning ("Skipping oncollisionenter from gameobject [" + gameObject.name + "] colliding with [" + other.gameObject.name + "] as I cant take hits from crossbows!", other.gameObject);	
				return;
			}
		}
		
		// Physics collisions count only when anyCollisionThreshold is above zero, so the default
		// of 0 ignores them here. The relative speed must exceed both this threshold and
		// threshCrumble inside doCollision. anyCollisionTower must be set, since its floater and
		// AddPoints are used, and unlike DelayedCollision no own-tower halving or doubling is
		// applied.
		if (this.anyCollisionThreshold > 0.0f)
		{
			if (other.relativeVelocity.magnitude > anyCollisionThreshold)
			{
				int result = doCollision(other.relativeVelocity.magnitude, anyCollisionTower, anyCollisionTower.floater, PowerUpType.pu_None);
								
				if (result > 0)
				{
					// AddPoints may change the amount it returns, and a score floater is shown
					// only when that result is positive.
					result = anyCollisionTower.AddPoints(result, 1);
					if (result > 0)
					{
						anyCollisionTower.floater.NewScoreFloater(transform.position, result, anyCollisionTower.orbitCam.gameCamera);
					}
				}
			}
		}
	}
	/// <summary>
	/// These fields configure OnCollisionEnter: the speed threshold, where 0 disables it, and the
	/// tower that is credited with the points.
	/// </summary>
	public float anyCollisionThreshold = 0.0f;
	public scrTowerBehaviour anyCollisionTower;
	
	/// <summary>
	/// Deactivates every crumble and debris object and puts its rigidbody to sleep, skipping null
	/// entries. A crumble object that carries its own scrCrumble3 first disables its own objects,
	/// so nested pieces are hidden all the way down.
	/// </summary>
	void IterateDisableLods ()
	{
		foreach(GameObject lod in this.lodCrumble)
		{
			if (lod != null)
			{
				scrCrumble3 crumble = lod.GetComponent("scrCrumble3") as scrCrumble3;
				if (crumble != null)
				{
					crumble.IterateDisableLods ();
				}
				lod.active = false;
				if (lod.rigidbody != null)
				{
					lod.rigidbody.Sleep ();
				}
			}
		}	
		foreach(GameObject lod in this.lodCrumbleDebris)
		{
			if (lod != null)
			{
				lod.active = false;
				if (lod.rigidbody != null)
				{
					lod.rigidbody.Sleep ();
				}
			}
		}	
	}
	
	void Update()
	{
		if (this.disableLodsAgain == true)
		{
			IterateDisableLods ();
			this.disableLodsAgain = false;
		}
	}
	
	public void doDelayedCollision(float relVelocity, scrTowerBehaviour hitTower, scrSpriteTextFloater floater, float delay)
	{
		StartCoroutine(DelayedCollision(relVelocity, hitTower, floater, PowerUpType.pu_None, delay));
	}
	public void doDelayedCollision(float relVelocity, scrTowerBehaviour hitTower, scrSpriteTextFloater floater, PowerUpType puType, float delay)
	{
		StartCoroutine(DelayedCollision(relVelocity, hitTower, floater, puType, delay));	
	}
	
	/// <summary>
	/// The lives check runs after the wait, so a piece that was killed during the delay scores
	/// nothing. hitTower must be non-null once points are scored, because AddPoints is called on
	/// it.
	/// </summary>
	IEnumerator DelayedCollision(float relVelocity, scrTowerBehaviour hitTower, scrSpriteTextFloater floater, PowerUpType puType, float delay)
	{
		yield return new WaitForSeconds(delay);
		
		if (this.m_CanTakeHits == false)
		{
			Debug.LogWarning ("Skipping delayedCollision from gameobject [" + gameObject.name + "] as I cant take hits!", gameObject);	
		}
		else if (lives > 0)
		{
			int points = doCollision(relVelocity, hitTower, floater, puType);

			//half the points as a penalty when hitting the own tower, double points otherwise
			if (points > 0)
			{
				// Own tower gets minus half the points scored (kill or per-hit); 100 becomes -50.
				// An enemy tower gets double; 100 becomes 200.
				if (hitTower == tower)
				{
					// Integer division truncates toward zero, so 75 points become -37.
					points = -(points/2);
				}
				else
				{
					points = points*2;
				}
				
				points = hitTower.AddPoints(points, 3);					//dont play bonus sound, play normal launch sound
			
				// Own-tower penalties are negative, so they never show a floater.
				if (floater != null && points > 0)
				{
					floater.NewScoreFloater(transform.position, points, hitTower.orbitCam.gameCamera);
				}
			}
		}
	}
	
	public int doCollision(float relVelocity, scrTowerBehaviour hitTower, scrSpriteTextFloater floater, PowerUpType puType)
	{
		return doCollision(relVelocity, transform.position, hitTower, floater, puType);
	}
	/// <summary>
	/// Returns points on the killing hit and pointsPerHit on other counted hits when scorePerHit is
	/// set. It returns 0 in every other case, including hits inside the one-second cooldown, at or
	/// below threshCrumble, at zero lives, or with a mismatched power-up.
	/// </summary>
	public int doCollision(float relVelocity, Vector3 location, scrTowerBehaviour hitTower, scrSpriteTextFloater floater, PowerUpType puType)
	{
		if (this.m_CanTakeHits == false)
		{
			Debug.LogWarning ("Tried to do collision when the crumble cannot take hits. On object [" + gameObject.name + "].", gameObject);	
			return 0;
		}
		
		if (tower == null)
		{
			GameObject parent = gameObject;
			while (parent != null)
			{
				tower = parent.GetComponent("scrTowerBehaviour") as scrTowerBehaviour;
				if (tower != null)
				{
					break;
				}
				else
				{
					if (parent.transform.parent != null)
					{
						parent = parent.transform.parent.gameObject;	
					}
					else
					{
						break;	
					}
				}
			}
		}
		
		//only let this get hit by projectiles once every 1s interval, otherwise it can get hit
		//multiple times by the same projectile because of the faceted walls.
		if (Time.time > this.startTimer + 1.0f && lives > 0 && relVelocity > threshCrumble)
		{
			// When requiredPowerUp is not pu_None, puType must match it; a mismatched hit neither
			// resets the cooldown nor costs a life.
			if (requiredPowerUp == PowerUpType.pu_None ||
				requiredPowerUp == puType)
			{
				this.startTimer = Time.time;
				lives--;
				if (healthBar != null)
				{
					healthBar.CurrValue = livesOffset + lives;
				}
				
				if (particleEffectHit != null)
				{
					// With locationBasedHit the effect sits at the impact location; otherwise it
					// follows this transform.
					scrParticleEffect effect = particleEffectHit.GetFreeEffect();
					effect.gameObject.active = true;
					if (locationBasedHit)
					{
						effect.targetPos = location;
					}
					else
					{
						effect.target = transform;
					}
					
					effect.TriggerEffect(gameObject);
				}
				
				// Lives were above zero before the decrement, so this branch runs once, on the hit
				// that takes lives from 1 to 0.
				if (lives == 0)
				{
					if (tower != null)
					{
						// Both the owning tower and the hitting tower record this piece as their
						// last killed objective.
						tower.lastKilledObjective = this;
					}
					if (hitTower != null)
					{
						hitTower.lastKilledObjective = this;
					}

						scrCrumbleEffectBase crumbler = GetComponent<scrCrumbleEffectBase> ();
						if (crumbler != null)
						{
							crumbler.DoCrumbleEffect(hitTower, floater);
						}
						
						//sound
						if (soundFx != null && sfxIndexDeath.Length > 0 &&
							UnityEngine.Random.value <= sfxChanceDeath)
						{
							// The death sound plays with a chance of sfxChanceDeath; at the
							// default of 0 it plays only if Random.value is exactly 0. A positive
							// sfxDelayDeath starts it after a random delay between 0 and that
							// value.
							if (sfxDelayDeath > 0.0f)
							{
								// Random.value lies in [0,1], and scaling by Length minus 0.001
								// keeps the index below Length even at 1. For example, with 3
								// entries a value of 1.0 gives floor(2.999) = 2.
								soundFx.PlaySFXDelayed(this.sfxIndexDeath[Mathf.FloorToInt(UnityEngine.Random.value * (this.sfxIndexDeath.Length-0.001f))], UnityEngine.Random.value*sfxDelayDeath);
							}
							else
							{
								soundFx.PlaySFX(this.sfxIndexDeath[Mathf.FloorToInt(UnityEngine.Random.value * (this.sfxIndexDeath.Length-0.001f))]);
							}
						}
						
						//particle effect
						if (particleEffectDeath != null)
						{
							scrParticleEffect effect = particleEffectDeath.GetFreeEffect();
							effect.gameObject.active = true;
							if (locationBasedDeath)
							{
								effect.targetPos = location;
							}
							else
							{
								effect.target = transform;
							}
							
							effect.TriggerEffect (gameObject);
						}	
						if (this.lodSolid != null)
						{
							lodSolid.SetActiveRecursively (false);
						}
						foreach (GameObject mesh in lodThis)
						{
							if (mesh != null)
							{
								mesh.active = false;
							}
						}
						foreach (GameObject lod in this.lodCrumble)
						{
							if (lod != null)
							{
								lod.active = true;
							}
						}
						foreach (GameObject lod in this.lodCrumbleDebris)
						{
							if (lod != null)
							{
								lod.active = true;
								// Debris is moved under the owning tower, so tower must be
								// non-null at this point.
								lod.transform.parent = tower.transform;
							}
						}
	
						dying = true;
						return points;
				}
				//miss sound
				else if (soundFx != null && sfxIndexHit.Length > 0 && UnityEngine.Random.value <= sfxChanceHit)
				{
					if (sfxDelayHit > 0.0f)
					{
						soundFx.PlaySFXDelayed(this.sfxIndexHit[Mathf.FloorToInt(UnityEngine.Random.value * (this.sfxIndexHit.Length-0.001f))], UnityEngine.Random.value*sfxDelayHit);
					}
					else
					{
						soundFx.PlaySFX(this.sfxIndexHit[Mathf.FloorToInt(UnityEngine.Random.value * (this.sfxIndexHit.Length-0.001f))]);
					}
				}
						
				// Counted hits that did not kill fall through to here, and return 0 when
				// scorePerHit is false.
				if (scorePerHit == true)
				{
					return pointsPerHit;	
				}
			}
		}
			
		return 0;
	}
}
