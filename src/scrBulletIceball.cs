/*
 * Ice projectile that flies nose-first along its velocity with a growing roll. On its first
 * non-player contact it scores the struck scrCrumble3, explodes and pushes nearby rigidbodies. It
 * also freezes patrols within freezeRadius for freezeDuration and places an ice mesh sized to each
 * of them. Both contact callbacks call HandleContact, which deactivates the object after any
 * non-player contact and destroys it one second later.
 */
using UnityEngine;

public class scrBulletIceball : scrProjectile
{
	protected Vector3 originScale;
	protected bool didDetonate = false;
	protected float originY;
	
	public scrParticleEffectManager freezeEffect;
	
	public bool environmental = false;
	
	public GameObject freezeMesh;
	public float freezeRadius;
	public float freezeDuration;

	private float spinRot = 0;

	void Start()
	{
		originScale = transform.localScale;
		originY = transform.position.y;
		MyStart();
	}
	
	override public void Shoot()
	{
		MyShoot();
	}
	
	void Update()
	{
		// Setting forward rebuilds the rotation every frame and discards the previous roll, so the
		// roll applied next equals spinRot itself.
		transform.forward = rigidbody.velocity;
		
		transform.RotateAround(transform.forward,spinRot);

		// Grows by a fixed amount per frame, not per second.
		spinRot += 0.07f;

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
		didDetonate = false;
		
		if (other.tag != "Player")
		{
			// Environmental instances are not marked dying and skip the explosion, but they are
			// still removed below.
			if (!environmental)
				dying = true;
			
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
					// Integer division rounds toward zero: a score of 7 against the shooter's own
					// tower becomes -3, and against any other tower it becomes 14.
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
				soundFx.PlaySFX(0);
				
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
					
					// Uses a copied position, because this object is deactivated at the end of
					// this method.
					p.targetPos = transform.position;
					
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
					
					if (col.rigidbody)
						col.rigidbody.AddExplosionForce(power * effectPowerMod,pos,explosionRadius * effectPowerMod,3);
				}
				
				// Freeze
				
				cols = Physics.OverlapSphere(pos,freezeRadius);
				
				Interaction_Patrol patrol;
				
				foreach (Collider col in cols)
				{
					if (!col) continue;
					
					if (col.rigidbody)
					{
						// Only rigidbodies carrying Interaction_Patrol are frozen; other bodies in
						// freezeRadius are ignored.
						if ((patrol = col.gameObject.GetComponent("Interaction_Patrol") as Interaction_Patrol) != null)
						{
							patrol.PausePatrol(true);
							// The delayed call with false pairs with the immediate pause, so the
							// patrol is switched back after freezeDuration.
							patrol.PausePatrolDelayed(false,freezeDuration);
							
							GameObject ice = Instantiate(freezeMesh,col.transform.position,Quaternion.identity) as GameObject;
							
							ice.transform.Rotate(0,Random.value * 360,0);
							
							// Ice size follows the length of the collider's half-extents: extents
							// of (1,1,1) give a scale of about 1.73.
							float size = col.bounds.extents.magnitude;
							
							ice.transform.localScale = Vector3.one * size;
							
							if (freezeEffect != null)
							{
								scrParticleEffect fp = freezeEffect.GetFreeEffect();
								
								fp.gameObject.active = true;
								
								fp.targetPos = ice.transform.position; 
								
								fp.TriggerEffect(this.gameObject);
							}
						}
					}
				}
			}
			
			// Runs for every non-player contact, environmental or not.
			gameObject.SetActiveRecursively(false);
			Object.Destroy(gameObject,1.0f);
		}
		
		if (didDetonate)
		{
			if (!hasHitTarget && weapon != null)
			{
				weapon.WeaponHit();
				hasHitTarget = true;
			}
		}
	}
}
