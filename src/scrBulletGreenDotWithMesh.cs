/*
 * Projectile that explodes on its first non-player contact, damages scrCrumble3 targets within
 * explosionRadius, and scatters copies of effectMesh on the ground. It then stays alive but
 * invisible to deal numberOfTicks rounds of chance-based area damage. Shoot launches it spinning
 * in a random facing. Both contact callbacks call HandleContact, which sets the inherited
 * detonated flag that Update waits for. Every hit is scored the same way: halved and negated
 * against the shooter's own tower, doubled otherwise, then shown as a floater only if AddPoints
 * returns a positive amount.
 */
using UnityEngine;

public class scrBulletGreenDotWithMesh : scrProjectile
{
	protected Vector3 originScale;
	protected bool didDetonate = false;
	protected float originY;
	
	public bool environmental = false;
	
	public GameObject effectMesh;
	public int numMeshes;
	public float tickLength = 3f;
	public int numberOfTicks = 3;
	public int damagePerTick = 1;
	public float damageRadius = 6f;
	public float damageChance = 0.5f;
	protected bool stationary = false;
	/// <summary>
	/// Start sets this to tickLength, so the first damage round fires on the first Update after
	/// detonation rather than one full tick later.
	/// </summary>
	protected float currTickTime;
	
	void Start()
	{
		originScale = transform.localScale;
		originY = transform.position.y;
		currTickTime = tickLength;
		MyStart();
	}
	
	override public void Shoot()
	{
		rigidbody.AddTorque(Vector3.Cross(transform.forward,transform.up) * -20);
		
		// The torque axis comes from the launch orientation, because the facing is randomised only
		// after the torque is applied.
		transform.forward = Random.onUnitSphere;
		
		MyShoot();
	}
	
	void Update()
	{
		if (detonated)
		{
			currTickTime += sTK.f_deltaTime;
			
			if (currTickTime > tickLength)
			{
				currTickTime = 0;
				
				Collider[] cols = Physics.OverlapSphere(transform.position,damageRadius);
				
				scrCrumble3 crumb;
				
				foreach (Collider col in cols)
				{
					if (!col) continue;
					
					// Only bodies with a rigidbody that pass the damageChance roll and carry both
					// scrCrumble3 and Interaction_Patrol are hurt. With damageChance 0.5, about
					// half of them are struck each tick.
					if (col.rigidbody && Random.value < damageChance)
					{
						// damage target - deal with score
						if ((crumb = col.gameObject.GetComponent("scrCrumble3") as scrCrumble3) != null && col.gameObject.GetComponent("Interaction_Patrol") != null)
						{
							int score = crumb.doCollision(power,tower,tower.floater,puType);
							
							if (score > 0)
							{
								// Example: a score of 10 becomes -5 against the shooter's own
								// tower and 20 against any other.
								if (tower == crumb.tower)
									score = -score/2;
								else
									score *= 2;
							
								score = tower.AddPoints(score);
								
								if (score > 0)
									tower.floater.NewScoreFloater(transform.position,score,tower.orbitCam.gameCamera);
							} 
						}
					}
				}
				
				// Each round uses up one tick. With numberOfTicks 3 and tickLength 3, hits land
				// about 0, 3 and 6 seconds after detonation; the object is then deactivated and
				// destroyed a second later.
				numberOfTicks--;
				
				if (numberOfTicks <= 0)
				{
					gameObject.SetActiveRecursively(false);
					Object.Destroy(gameObject,1.0f);
				}
			}
		}
		
		MyUpdate();
	}
	
	void OnCollisionEnter(Collision other)
	{
		HandleContact(other.gameObject);
	}
	
	void OnTriggerEnter(Collider other)
	{
		HandleContact(other.gameObject);
	}
	
	private void HandleContact(GameObject other)
	{
		// Reset on each contact so that only this contact's hits decide the weapon-hit report at
		// the end.
		didDetonate = false;
		
		if (other.tag != "Player")
		{
			if (other.GetComponent<scrPowerUp>() != null)
			{
				if (!hasHitTarget && weapon != null) weapon.WeaponHit();
				hasHitTarget = true;
			}
			
			scrCrumble3 crumb;
			
			if ((crumb = other.GetComponent("scrCrumble3") as scrCrumble3) != null)
			{
				int score = crumb.doCollision(rigidbody.velocity.magnitude,collider.bounds.center,tower,tower.floater,puType);
				
				if (score > 0) // add 
				{
					if (tower == crumb.tower)
						score = -score/2;
					else
						score *= 2;
				
					score = tower.AddPoints(score);
					
					if (score > 0)
						tower.floater.NewScoreFloater(transform.position,score,tower.orbitCam.gameCamera);
			
					didDetonate = true;
					
					if (crumb.surfaceSound == SurfaceSoundType.ss_Rock)
						soundFx.PlaySFX(1);
					else if (crumb.surfaceSound == SurfaceSoundType.ss_Wood)
						soundFx.PlaySFX(2);
					else if (crumb.surfaceSound == SurfaceSoundType.ss_Explosive)
						soundFx.PlaySFX(3);
				}
			}
			
			if (!detonated && !environmental)
			{
				detonated = true;
				
				GameObject effect = Instantiate(explosionEmitter.gameObject) as GameObject;
				
				effect.transform.position = transform.position;
				effect.active = true;
				effect.particleEmitter.Emit(50);
				
				Vector3 pos = transform.position;
				float effectPowerMod = 1.0f;
				
				if (hitEffect != null)
				{
					scrParticleEffect p = hitEffect.GetFreeEffect();
					
					p.gameObject.active = true;
					
					p.target = transform;
					
					p.TriggerEffect(this.gameObject);
				}
				
				Collider[] cols = Physics.OverlapSphere(pos,explosionRadius * effectPowerMod);
				
				foreach (Collider col in cols)
				{
					if (!col) continue;
					
					// damage target - deal with score
					if ((crumb = col.gameObject.GetComponent("scrCrumble3") as scrCrumble3) != null)
					{
						int score = crumb.doCollision(power * effectPowerMod,tower,tower.floater,puType);
						
						if (score > 0)
						{
							if (tower == crumb.tower)
								score = -score/2;
							else
								score *= 2;
						
							score = tower.AddPoints(score);
							
							if (score > 0)
								tower.floater.NewScoreFloater(transform.position,score,tower.orbitCam.gameCamera);
						}
						
						didDetonate = true;
					}
				}
				
				for (int i = 0; i < numMeshes; i++)
				{
					Vector3 rndPos = Random.insideUnitSphere * damageRadius;
					// The height is replaced before pos is added, so each ray starts 2 units above
					// the blast point and reaches 5 units down, hitting only layers 11 and 17. A
					// miss places no mesh.
					rndPos.y = 2.0f;
					
					rndPos += pos;
					
					RaycastHit hit = new RaycastHit();
					
					if (Physics.Raycast(rndPos,-Vector3.up,out hit,5f,1 << 11 | 1 << 17))
					{
						GameObject go = Instantiate(effectMesh,hit.point,Quaternion.identity) as GameObject;
						
						go.transform.Rotate(0,Random.value * 360,0);
						
						float scale = Random.Range(0.2f,2.0f);
						
						go.transform.localScale = Vector3.one * scale;
					}
				}
			}
			
			// Removing the rigidbody and shrinking to zero scale hides the shell but keeps the
			// object alive, so Update can run its damage ticks.
			Destroy(rigidbody);
			gameObject.transform.localScale = Vector3.zero;
		}
		
		if (didDetonate)
		{
			// hasHitTarget lets WeaponHit fire at most once per projectile, whether it is
			// triggered here or by a power-up contact.
			if (!hasHitTarget && weapon != null)
			{
				weapon.WeaponHit();
				hasHitTarget = true;
			}
		}
	}
}
