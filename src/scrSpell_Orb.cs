/*
 * Homing spell. While its target still has lives, the orb speeds up, turns toward the target,
 * moves forward and explodes on reaching it; once the target has no lives, it coasts on its last
 * frame's displacement. Points from the direct hit and the splash go through the owning tower's
 * AddPoints, and nearby rigidbodies are pushed. Tower, casterTag and target must be set before the
 * first Update, as scrUnitWeapon_Witch does.
 */
using UnityEngine;

public class scrSpell_Orb : scrSpellBase
{
    public float maxSpeed = 5.0f;
    protected float lerpFactor;
    /// <summary>
    /// Holds this frame's displacement, not a per-second speed, and is added each frame once the
    /// target has no lives.
    /// </summary>
    protected Vector3 lastVelocity;

    private bool hasHit;

    public float spellLife = 10.0f;

    // Use this for initialization
    void Start ()
    {
        MyStart();
        hasHit = false;
        lerpFactor = 0f;
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (target.lives > 0)
        {
            // lerpFactor closes a fraction dt of its gap to 1 each frame, so speed and turn rate
            // build up gradually: from 0 with dt 0.02 it becomes 0.02, then about 0.0396.
            lerpFactor = Mathf.Lerp(lerpFactor, 1.0f, sTK.f_deltaTime);
            Vector3 dif = (target.transform.position - transform.position);
            transform.forward = Vector3.Slerp(transform.forward, dif, sTK.f_deltaTime * lerpFactor * 10f);
            lastVelocity = transform.position;
            transform.position += transform.forward * lerpFactor * maxSpeed * sTK.f_deltaTime;
            lastVelocity = transform.position - lastVelocity;

            // dif is measured before this frame's move, so the hit test uses the previous
            // position.
            if (dif.sqrMagnitude < 0.25f)      // ~0.5
            {
                doCollision(target.gameObject);
            }
        }
        else
        {
            transform.position += lastVelocity;
        }

        // Life counts down even while coasting; once below zero the orb is hidden and destroyed a
        // second later.
        spellLife -= sTK.f_deltaTime;
        if (spellLife < 0f)
        {
            this.gameObject.SetActiveRecursively(false);
            Destroy(this.gameObject, 1f);
        }
        MyUpdate();
    }

    public override void Shoot()
    {
        MyShoot();
    }

    private void doCollision(GameObject other)
    {
        // A ground-layer object only hides the orb and schedules its destruction here; the checks
        // below still run.
        if (other.layer == LayerMask.NameToLayer("ground"))
        {
            this.gameObject.SetActiveRecursively(false);
            Destroy(this.gameObject, 1f);
        }

        // Objects that share the caster's tag are ignored.
        if (!dead && other.tag != casterTag)
        {
            scrCrumble3 cc = other.GetComponent("scrCrumble3") as scrCrumble3;
            if (cc != null)
            {
                int pts = cc.doCollision(100, collider.bounds.center, tower, tower.floater, puType);
                if (pts > 0)
                {
                    // Points from the tower's own object are halved and negated with integer
                    // division: 5 becomes -2.
                    if (tower == cc.tower)
                    {
                        pts = -pts / 2;
                    }

                    pts = tower.AddPoints(pts);
                    if (pts > 0)
                    {
                        tower.floater.NewScoreFloater(collider.bounds.center, pts, tower.orbitCam.gameCamera);
                    }
                }
                // hasHit lets the sound, effect and splash run once, even if doCollision is
                // reached again.
                if (!hasHit)
                {
                    if (soundFx != null)
                    {
                        if (indexHit >= 0)
                        {
                            soundFx.PlaySFX(indexHit);
                        }
                    }
                    hasHit = true;
                    Vector3 explosionPos = transform.position;
                    float strengthFactor = 1f;
                    if (hitEffect != null)
                    {
                        scrParticleEffect pe = hitEffect.GetFreeEffect();
                        pe.gameObject.active = true;
                        pe.targetPos = transform.position;
                        pe.TriggerEffect(this.gameObject);
                    }
                    // strengthFactor is fixed at 1, so the radius and force equal explosionRadius
                    // and power.
                    Collider[] colliders = Physics.OverlapSphere(explosionPos, explosionRadius * strengthFactor);
                    foreach (Collider hit in colliders)
                    {
                        if (!hit)
                            continue;

                        if (hit.rigidbody)
                        {
                            cc = hit.gameObject.GetComponent("scrCrumble3") as scrCrumble3;
                            if (cc != null)
                            {
                                int splashPts = cc.doCollision(power * strengthFactor, tower, tower.floater, puType);
                                if (splashPts > 0)
                                {
                                    // Splash on an enemy object doubles, so 15 becomes 30; on the
                                    // tower's own object 15 becomes -7.
                                    if (tower == cc.tower)
                                    {
                                        splashPts = -splashPts / 2;
                                    }
                                    else
                                    {
                                        splashPts = splashPts * 2;
                                    }

                                    splashPts = tower.AddPoints(splashPts);
                                    if (splashPts > 0)
                                    {
                                        tower.floater.NewScoreFloater(transform.position, splashPts, tower.orbitCam.gameCamera);
                                    }
                                }
                                detonated = true;
                            }

                            // Every rigidbody in range is pushed, whether or not it has a
                            // scrCrumble3, with an upward modifier of 3.
                            hit.rigidbody.AddExplosionForce(power * strengthFactor, explosionPos, explosionRadius * strengthFactor, 3.0f);
                        }
                    }
                }
                this.gameObject.SetActiveRecursively(false);
                Destroy(this.gameObject, 1f);
            }
        }
    }
}
