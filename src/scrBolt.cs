using System;
using UnityEngine;

/// <summary>
/// Crossbow bolt that sticks into surfaces and can carry a red power-up area blast on its first
/// hit.
/// </summary>
public class scrBolt : scrProjectile
{
	private bool hasHit;

	private void Start()
	{
		this.MyStart();
		this.hasHit = false;
	}

	/// <summary>
	/// Counts frames spent inside a trigger; after more than 50 inside a "Stickable" object the
	/// bolt stops and loses its rigidbody so it stays put.
	/// </summary>
	private void OnTriggerStay(Collider other)
	{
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
		// Once stuck, further triggers are ignored, and the player is never hit.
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
		scrCrumble3 scrCrumble = other.gameObject.GetComponent("scrCrumble3") as scrCrumble3;
		scrCrumble3 scrCrumble2 = scrCrumble;
		// Only targets allowing hits, and crossbow hits in particular, take damage.
		if (scrCrumble != null && scrCrumble2.m_CanTakeHits && scrCrumble2.m_CanTakeHitsFromCrossbow)
		{
			int num = scrCrumble2.doCollision(base.rigidbody.velocity.magnitude, base.collider.bounds.center, this.tower, this.tower.floater, this.puType);
			if (num > 0)
			{
				// Hitting your own tower's object costs half the points instead of earning them,
				// e.g. 10 becomes -5.
				if (this.tower == scrCrumble2.tower)
				{
					num = -num / 2;
				}
				// AddPoints may change the amount, so the floater shows only what it returns when
				// positive.
				num = this.tower.AddPoints(num, 0);
				if (num > 0)
				{
					this.tower.floater.NewScoreFloater(base.collider.bounds.center, num, this.tower.orbitCam.gameCamera);
				}
				if (!this.hasHitTarget)
				{
					this.weapon.WeaponHit();
				}
				this.hasHitTarget = true;
				if (scrCrumble2.surfaceSound == SurfaceSoundType.ss_Rock)
				{
					this.soundFx.PlaySFX(1);
				}
				else if (scrCrumble2.surfaceSound == SurfaceSoundType.ss_Wood)
				{
					this.soundFx.PlaySFX(2);
				}
				else if (scrCrumble2.surfaceSound == SurfaceSoundType.ss_Explosive)
				{
					this.soundFx.PlaySFX(3);
				}
				this.detonated = true;
				GameObject gameObject = UnityEngine.Object.Instantiate(this.explosionEmitter.gameObject) as GameObject;
				gameObject.transform.position = base.collider.bounds.center;
				gameObject.active = true;
				gameObject.particleEmitter.Emit(50);
			}
			// The area blast runs once per bolt even if it passes through several targets.
			if (!this.hasHit)
			{
				this.hasHit = true;
				if (this.puType == PowerUpType.pu_Red)
				{
					Vector3 position = base.transform.position;
					// Red power-up triples both the blast radius and the force.
					float num2 = 3f;
					Collider[] array = Physics.OverlapSphere(position, this.explosionRadius * num2);
					foreach (Collider collider in array)
					{
						if (!collider)
						{
							continue;
						}
						if (collider.rigidbody)
						{
							scrCrumble = (scrCrumble2 = (collider.gameObject.GetComponent("scrCrumble3") as scrCrumble3));
							if (scrCrumble != null)
							{
								int num3 = scrCrumble2.doCollision(this.power * num2, this.tower, this.tower.floater, this.puType);
								if (num3 > 0)
								{
									if (this.tower == scrCrumble2.tower)
									{
										num3 = -num3 / 2;
									}
									else
									{
										// Blast damage on other towers scores double, own tower
										// costs half.
										num3 *= 2;
									}
									num3 = this.tower.AddPoints(num3, 0);
									if (num3 > 0)
									{
										this.tower.floater.NewScoreFloater(base.transform.position, num3, this.tower.orbitCam.gameCamera);
									}
								}
								this.detonated = true;
							}
							collider.rigidbody.AddExplosionForce(this.power * num2, position, this.explosionRadius * num2, 3f);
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
