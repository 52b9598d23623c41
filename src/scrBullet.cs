/*
 * Handles a tumbling bullet projectile. Shoot spins it and gives it a random facing. Collision and
 * trigger contacts share HandleContact, which scores a direct hit on a crumble and plays a surface
 * sound. Once per bullet, it then spawns explosion effects and an area blast that scores nearby
 * crumbles and pushes rigidbodies. Environmental bullets skip dying and the blast. WeaponHit is
 * credited once when a power-up or crumble is hit.
 */
using System;
using UnityEngine;

public class scrBullet : scrProjectile
{
	protected Vector3 originScale;

	protected bool didDetonate;

	protected float originY;

	public bool environmental;

	public bool destroyBullet;

	private void Start()
	{
		this.originScale = base.transform.localScale;
		this.originY = base.transform.position.y;
		this.MyStart();
	}

	public override void Shoot()
	{
		// The torque axis is taken from the launch orientation before the facing is randomized.
		base.rigidbody.AddTorque(Vector3.Cross(base.transform.forward, base.transform.up) * -20f);
		base.transform.forward = UnityEngine.Random.onUnitSphere;
		this.MyShoot();
	}

	private void Update()
	{
		this.MyUpdate();
	}

	private void OnCollisionEnter(Collision other)
	{
		this.HandleContact(other.gameObject);
	}

	private void OnTriggerEnter(Collider other)
	{
		this.HandleContact(other.gameObject);
	}

	private void HandleContact(GameObject other)
	{
		// didDetonate tracks only this contact; hasHitTarget persists across contacts.
		this.didDetonate = false;
		if (other.tag != "Player")
		{
			if (!this.environmental)
			{
				this.dying = true;
			}
			if (other.GetComponent<scrPowerUp>() != null)
			{
				if (!this.hasHitTarget && this.weapon != null)
				{
					this.weapon.WeaponHit();
				}
				this.hasHitTarget = true;
			}
			scrCrumble3 crumb;
			if ((crumb = (other.GetComponent("scrCrumble3") as scrCrumble3)) != null)
			{
				int score = crumb.doCollision(base.rigidbody.velocity.magnitude, base.collider.bounds.center, this.tower, this.tower.floater, this.puType);
				// Another tower's crumble scores double (5 becomes 10); the shooter's own costs
				// half (5 becomes -5/2 = -2).
				if (score > 0)
				{
					if (this.tower == crumb.tower)
					{
						score = -score / 2;
					}
					else
					{
						score *= 2;
					}
					score = this.tower.AddPoints(score, 1);
					if (score > 0)
					{
						this.tower.floater.NewScoreFloater(base.transform.position, score, this.tower.orbitCam.gameCamera);
					}
					this.didDetonate = true;
					if (crumb.surfaceSound == SurfaceSoundType.ss_Rock)
					{
						this.soundFx.PlaySFX(1);
					}
					else if (crumb.surfaceSound == SurfaceSoundType.ss_Wood)
					{
						this.soundFx.PlaySFX(2);
					}
					else if (crumb.surfaceSound == SurfaceSoundType.ss_Explosive)
					{
						this.soundFx.PlaySFX(3);
					}
				}
			}
			// detonated limits the blast and its sound to the first contact; environmental bullets
			// never blast.
			if (!this.detonated && !this.environmental)
			{
				this.soundFx.PlaySFX(0);
				this.detonated = true;
				if (this.explosionEmitter != null)
				{
					GameObject effect = UnityEngine.Object.Instantiate(this.explosionEmitter.gameObject) as GameObject;
					effect.transform.position = base.transform.position;
					effect.active = true;
					effect.particleEmitter.Emit(50);
				}
				Vector3 position = base.transform.position;
				float effectPowerMod = 1f;
				if (this.hitEffect != null)
				{
					scrParticleEffect freeEffect = this.hitEffect.GetFreeEffect();
					freeEffect.gameObject.active = true;
					freeEffect.targetPos = base.transform.position;
					freeEffect.TriggerEffect(base.gameObject);
				}
				// effectPowerMod is 1, so the blast covers explosionRadius and uses power
				// unchanged.
				Collider[] cols = Physics.OverlapSphere(position, this.explosionRadius * effectPowerMod);
				foreach (Collider collider in cols)
				{
					if (!collider)
					{
						continue;
					}
					if ((crumb = (collider.gameObject.GetComponent("scrCrumble3") as scrCrumble3)) != null)
					{
						int score = crumb.doCollision(this.power * effectPowerMod, this.tower, this.tower.floater, this.puType);
						if (score > 0)
						{
							if (this.tower == crumb.tower)
							{
								score = -score / 2;
							}
							else
							{
								score *= 2;
							}
							score = this.tower.AddPoints(score, 1);
							if (score > 0)
							{
								this.tower.floater.NewScoreFloater(base.transform.position, score, this.tower.orbitCam.gameCamera);
							}
						}
						// Any crumble in range marks a detonation, even when it scored nothing.
						this.didDetonate = true;
					}
					// Every rigidbody in range is pushed, crumble or not.
					if (collider.rigidbody)
					{
						collider.rigidbody.AddExplosionForce(this.power * effectPowerMod, position, this.explosionRadius * effectPowerMod, 3f);
					}
				}
			}
			if (this.destroyBullet)
			{
				// The bullet is hidden at once and destroyed 1 s later.
				base.gameObject.SetActiveRecursively(false);
				UnityEngine.Object.Destroy(base.gameObject, 1f);
			}
		}
		// Credits the weapon once when this contact's direct hit or blast reached a crumble.
		if (this.didDetonate && !this.hasHitTarget && this.weapon != null)
		{
			this.weapon.WeaponHit();
			this.hasHitTarget = true;
		}
	}
}
