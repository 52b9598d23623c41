/*
 * Shared base for spell projectiles. Subclasses call MyStart, MyShoot and MyUpdate from their own
 * Start, Shoot and Update. They also set detonated, which HasDetonated exposes, once an explosion
 * reaches a damageable object.
 */
using UnityEngine;

public class scrSpellBase : MonoBehaviour
{
    public scrTowerBehaviour tower;

    public Interaction_Patrol caster;
    public string casterTag;

    public scrCrumble3 target;

    protected bool detonated;

    public SpellType spellType;

    public PowerUpType puType;
    public int puLevel;

    public float explosionRadius = 5f;
    public float power = 10.0f;
    public scrParticleEffectManager hitEffect;
    public scrParticleEffectManager shootEffect;

    public scrAudioMute soundFx;
    public int indexShoot = -1;
    public int indexHit = -1;

    protected bool dead, dying;
    protected float dieTimer;
    protected float dieDelay = 8f;
    protected bool notifiedTower;

    protected bool hasHitTarget;

    protected scrTimeKeeper sTK;

    public bool HasDetonated()
    {
        return detonated;
    }

    /// <summary>
    /// Plays the shoot sound only when soundFx is set and indexShoot is non-negative. It then takes
    /// a pooled particle effect and makes it follow this spell's transform.
    /// </summary>
    protected void MyShoot()
    {
        if (soundFx != null)
        {
            if (indexShoot >= 0)
            {
                soundFx.PlaySFX(indexShoot);
            }
        }
        if (shootEffect != null)
        {
            scrParticleEffect pe = shootEffect.GetFreeEffect();
            pe.gameObject.SetActiveRecursively(true);
            pe.target = this.transform;
            pe.TriggerEffect(this.gameObject);
        }
    }

    public virtual void Shoot()
    {
    }

	// Use this for initialization
	protected void MyStart ()
    {
        hasHitTarget = false;
        // Cached here so subclasses can read the frame time from it.
        sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
	}
	
	// Update is called once per frame
	protected void MyUpdate ()
    {
	}
}
