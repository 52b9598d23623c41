/*
 * Handles a bullet that leaves a damage-over-time zone. Contact works as in scrBullet: a direct
 * hit on a crumble, then a one-time blast that scores crumbles but applies no force. Contact never
 * marks it dying. After detonating, Update deals repeated chance-based hits to patrolling crumble
 * units in a radius until its tick count runs out, then removes itself.
 */
using System;
using UnityEngine;

public class scrBulletGreenDOT : scrProjectile
{
	protected Vector3 originScale;

	protected bool didDetonate;

	protected float originY;

	public bool environmental;

	/// <summary>
	/// stationary is not read or written in this class.
	/// </summary>
	protected bool stationary;

	protected float currTickTime;

	public float tickLength = 3f;

	public int numberOfTicks = 3;

	public int damagePerTick = 1;

	public float damageRadius = 6f;

	public float damageChance = 0.5f;

	private void Start()
	{
		this.originScale = base.transform.localScale;
		this.originY = base.transform.position.y;
		// The tick timer starts full, so the first damage tick lands on the first frame after
		// detonation.
		this.currTickTime = this.tickLength;
		this.MyStart();
	}

	public override void Shoot()
	{
		base.rigidbody.AddTorque(Vector3.Cross(base.transform.forward, base.transform.up) * -20f);
		base.transform.forward = UnityEngine.Random.onUnitSphere;
		this.MyShoot();
	}

	private void Update()
	{
		if (this.detonated)
		{
			this.currTickTime += this.sTK.f_deltaTime;
			// The check is strictly greater, so a tick needs the timer to pass tickLength. The
			// timer then restarts from zero.
			if (this.currTickTime > this.tickLength)
			{
				// With the defaults (3 ticks, 3 s, chance 0.5), ticks land at about 0, 3 and 6 s
				// after detonation. Each unit in range has an even chance of a hit each tick.
				this.currTickTime = 0f;
				Collider[] cols = Physics.OverlapSphere(base.transform.position, this.damageRadius);
				foreach (Collider collider in cols)
				{
					if (!collider)
					{
						continue;
					}
					if (collider.rigidbody && UnityEngine.Random.value < this.damageChance)
					{
						scrCrumble3 crumb;
						// Only objects with both a crumble and an Interaction_Patrol component
						// take tick damage, so plain structures are spared.
						if ((crumb = (collider.gameObject.GetComponent("scrCrumble3") as scrCrumble3)) != null && collider.gameObject.GetComponent("Interaction_Patrol") != null)
						{
							// Tick hits use power with no multiplier.
							int score = crumb.doCollision(this.power, this.tower, this.tower.floater, this.puType);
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
						}
					}
				}
				// numberOfTicks itself counts down, so the configured value is used up and not
				// restored.
				this.numberOfTicks--;
				if (this.numberOfTicks <= 0)
				{
					// After the last tick, the zone is hidden and destroyed 1 s later.
					base.gameObject.SetActiveRecursively(false);
					UnityEngine.Object.Destroy(base.gameObject, 1f);
				}
			}
		}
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
		this.didDetonate = false;
		if (other.tag != "Player")
		{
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
			// Environmental bullets never detonate, so they also never start ticking.
			if (!this.detonated && !this.environmental)
			{
				this.detonated = true;
				// explosionEmitter has no null check here and must be assigned.
				GameObject effect = UnityEngine.Object.Instantiate(this.explosionEmitter.gameObject) as GameObject;
				effect.transform.position = base.transform.position;
				effect.active = true;
				effect.particleEmitter.Emit(50);
				Vector3 position = base.transform.position;
				float effectPowerMod = 1f;
				if (this.hitEffect != null)
				{
					scrParticleEffect freeEffect = this.hitEffect.GetFreeEffect();
					freeEffect.gameObject.active = true;
					// The hit effect is attached to the bullet's transform rather than a fixed
					// position.
					freeEffect.target = base.transform;
					freeEffect.TriggerEffect(base.gameObject);
				}
				// The blast scores crumbles in range but applies no explosion force.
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
						this.didDetonate = true;
					}
				}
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
