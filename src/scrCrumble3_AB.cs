/*
 * Tracks a destructible piece's lives and counts at most one qualifying hit per second, updating a
 * health bar and playing hit effects. On the last life it hides its solid meshes, shows crumble
 * and debris objects, triggers death sound, particles and any crumble effect, and returns its
 * points. Hits come through doCollision directly or through doDelayedCollision, whose coroutine
 * waits, then credits the hitting tower, doubling the points for an enemy tower and halving and
 * negating them for the owning tower. Crumble objects are disabled and put to sleep in Start, in
 * OnEnable and in the Update after enabling.
 */
using UnityEngine;
using System.Collections;

public class scrCrumble3_AB : MonoBehaviour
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
	/// Holds the time of the last counted hit, or of Start; it gates the one-second cooldown in
	/// doCollision.
	/// </summary>
	protected float startTimer;
	protected int startLives;
	protected scrTimeKeeper sTK;
	bool disableLodsAgain = false;
	
	
	void Start ()
	{
		this.sTK = GameObject.FindObjectOfType(typeof (scrTimeKeeper)) as scrTimeKeeper;
		
		this.startTimer = Time.time;
		this.startLives = lives;
		if (this.healthBar != null)
		{
			this.healthBar.CurrValue = livesOffset + lives;
		}
		
		// Walks up the transform parents until one carries a scrTowerBehaviour; tower stays null
		// if none does.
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
		IterateDisableLods ();
	}
		
	void OnEnable()
	{
		IterateDisableLods ();
		this.disableLodsAgain = true;
	}
	/// <summary>
	/// Deactivates and sleeps each non-null crumble and debris object. A crumble object with its
	/// own scrCrumble3_AB first disables its own objects, so the whole nested tree ends up hidden.
	/// </summary>
	void IterateDisableLods ()
	{
		foreach(GameObject lod in this.lodCrumble)
		{
			if (lod != null)
			{
				scrCrumble3_AB crumble = lod.GetComponent("scrCrumble3_AB") as scrCrumble3_AB;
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
	
	IEnumerator DelayedCollision(float relVelocity, scrTowerBehaviour hitTower, scrSpriteTextFloater floater, PowerUpType puType, float delay)
	{
		yield return new WaitForSeconds(delay);
		
		// Lives are checked after the wait, so a piece that died in the meantime scores nothing.
		// hitTower must be non-null whenever points are scored.
		if (lives > 0)
		{
			int points = doCollision(relVelocity, hitTower, floater, puType);

			//half the points as a penalty when hitting the own tower, double points otherwise
			if (points > 0)
			{
				if (hitTower == tower)
				{
					// Truncating division applies here, so 75 points become -37, and 1 point
					// becomes 0, which AddPoints still receives.
					points = -(points/2);
				}
				else
				{
					points = points*2;
				}
				
				points = hitTower.AddPoints(points, 3);					//dont play bonus sound, play normal launch sound
			
				// Negative own-tower results never produce a floater.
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
	/// Returns points on the killing hit, pointsPerHit on other counted hits when scorePerHit is
	/// set, and 0 otherwise.
	/// </summary>
	public int doCollision(float relVelocity, Vector3 location, scrTowerBehaviour hitTower, scrSpriteTextFloater floater, PowerUpType puType)
	{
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
		
		// All three comparisons are strict or positive. A hit exactly one second after the last, a
		// speed equal to threshCrumble, or a hit at zero lives is ignored without touching the
		// cooldown.
		if (Time.time > this.startTimer + 1.0f && lives > 0 && relVelocity > threshCrumble)
		{
			// A required power-up other than pu_None must equal puType, or the hit is ignored.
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
				
				// Reached only on the hit that takes lives from 1 to 0, because lives above zero
				// was required before the decrement.
				if (lives == 0)
				{
						scrCrumbleEffectBase crumbler = GetComponent<scrCrumbleEffectBase> ();
						if (crumbler != null)
						{
							crumbler.DoCrumbleEffect(hitTower, floater);
						}
						
						//sound
						if (soundFx != null && sfxIndexDeath.Length > 0 &&
							UnityEngine.Random.value <= sfxChanceDeath)
						{
							if (sfxDelayDeath > 0.0f)
							{
								// The index stays within range because Random.value in [0,1] is
								// scaled by Length minus 0.001; with 4 entries a value of 1.0
								// gives floor(3.999) = 3. The delay is random between 0 and
								// sfxDelayDeath.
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
								// Debris is reparented under the owning tower, so tower must have
								// been found by now.
								lod.transform.parent = tower.transform;
							}
						}
	
						dying = true;
						return points;
				}
				//miss sound
				else
				{
					// The hit sound plays with a chance of sfxChanceHit, after a random delay of
					// up to sfxDelayHit when that value is positive.
					if (soundFx != null && sfxIndexHit.Length > 0 && UnityEngine.Random.value <= sfxChanceHit)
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
				}
						
				// Counted hits that did not kill return pointsPerHit only when scorePerHit is set.
				if (scorePerHit == true)
				{
					return pointsPerHit;	
				}
			}
		}
			
		return 0;
	}
}
