/*
 * Handles a crossbow bolt projectile. On contact it scores against crumbling objects that accept
 * crossbow hits, plays a surface sound and spawns an explosion. It credits the firing weapon once,
 * and with the red power-up it also applies a one-time splash that scores and pushes nearby
 * rigidbodies. While the bolt lingers inside a Stickable trigger, it counts steps and then freezes
 * in place.
 */
using System;
using UnityEngine;

public class scrBolt : scrProjectile
{
	private bool hasHit;

	private void Start()
	{
		this.MyStart();
		this.hasHit = false;
	}

	private void OnTriggerStay(Collider other)
	{
		// Counts every physics step spent overlapping a trigger. After more than 50 steps inside a
		// Stickable object, the rigidbody is removed, so the bolt stays where it sank.
		this.sink++;
		if (this.sink > 50 && other.gameObject.tag == "Stickable")
		{
			this.dead = true;
			UnityEngine.Object.Destroy(base.rigidbody);
		}
	}

	public override void Shoot()
	{
		this.MyShoot();
	}

	private void OnTriggerEnter(Collider other)
	{
		// Dead bolts and the player never register hits.
		if (this.dead || other.gameObject.tag == "Player")
		{
			return;
		}
		this.dying = true;
		if (other.GetComponent<scrPowerUp>() != null)
		{
			if (!this.hasHitTarget)
			{
				this.weapon.WeaponHit();
			}
			this.hasHitTarget = true;
		}
		scrCrumble3 crumb = other.gameObject.GetComponent("scrCrumble3") as scrCrumble3;
		// Scores only when the crumble accepts hits in general and from the crossbow.
		if (crumb != null && crumb.m_CanTakeHits && crumb.m_CanTakeHitsFromCrossbow)
		{
			int score = crumb.doCollision(base.rigidbody.velocity.magnitude, base.collider.bounds.center, this.tower, this.tower.floater, this.puType);
			if (score > 0)
			{
				if (this.tower == crumb.tower)
				{
					// Hitting a crumble of one's own tower costs half the points, with integer
					// division: 7 becomes -7/2 = -3.
					score = -score / 2;
				}
				score = this.tower.AddPoints(score, 0);
				if (score > 0)
				{
					this.tower.floater.NewScoreFloater(base.collider.bounds.center, score, this.tower.orbitCam.gameCamera);
				}
				// hasHitTarget makes WeaponHit fire once per bolt, whether the hit was a power-up
				// or a crumble.
				if (!this.hasHitTarget)
				{
					this.weapon.WeaponHit();
				}
				this.hasHitTarget = true;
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
				this.detonated = true;
				GameObject effect = UnityEngine.Object.Instantiate(this.explosionEmitter.gameObject) as GameObject;
				effect.transform.position = base.collider.bounds.center;
				effect.active = true;
				effect.particleEmitter.Emit(50);
			}
			// hasHit limits the red splash to the first scoring contact, even if the bolt touches
			// several crumbles.
			if (!this.hasHit)
			{
				this.hasHit = true;
				if (this.puType == PowerUpType.pu_Red)
				{
					Vector3 position = base.transform.position;
					// A red bolt's splash triples both radius and force. With explosionRadius 4 it
					// reaches 12 units.
					float effectPowerMod = 3f;
					Collider[] cols = Physics.OverlapSphere(position, this.explosionRadius * effectPowerMod);
					foreach (Collider collider in cols)
					{
						if (!collider)
						{
							continue;
						}
						if (collider.rigidbody)
						{
							crumb = collider.gameObject.GetComponent("scrCrumble3") as scrCrumble3;
							if (crumb != null)
							{
								int blastScore = crumb.doCollision(this.power * effectPowerMod, this.tower, this.tower.floater, this.puType);
								if (blastScore > 0)
								{
									if (this.tower == crumb.tower)
									{
										blastScore = -blastScore / 2;
									}
									else
									{
										// Unlike the direct hit, splash damage to another tower's
										// crumbles scores double: 5 becomes 10.
										blastScore *= 2;
									}
									blastScore = this.tower.AddPoints(blastScore, 0);
									if (blastScore > 0)
									{
										this.tower.floater.NewScoreFloater(base.transform.position, blastScore, this.tower.orbitCam.gameCamera);
									}
								}
								this.detonated = true;
							}
							collider.rigidbody.AddExplosionForce(this.power * effectPowerMod, position, this.explosionRadius * effectPowerMod, 3f);
						}
					}
				}
			}
		}
		else if (!this.detonated)
		{
			this.detonated = true;
		}
	}

	private void Update()
	{
		this.MyUpdate();
	}
}
