/*
 * Hands shared sound, explosion and particle-effect references to projectiles according to their
 * type. The m_ fields are assigned on a scene instance, and its Awake copies them into static
 * fields. The static LoadValues reads only those statics, so it needs no reference to the instance
 * but gives useful results only after that Awake has run. LoadValues sets the common sound and
 * explosion, picks hit and shoot effects through the two switch helpers, and for three types also
 * fills freeze or mesh fields on an extra component found on the projectile.
 */
using UnityEngine;

public class ProjectileLoadHelper : MonoBehaviour
{
    /// <summary>
    /// Static copies of the m_ fields below, shared by every projectile; they stay null until an
    /// instance's Awake has filled them.
    /// </summary>
    public static scrAudioMute ProjectileAudioMute;
    public static ParticleEmitter ExplosionEmitter;
    public static scrParticleEffectManager ParticleEffectBarrelHit;
    public static scrParticleEffectManager ParticleEffectFireballHit;
    public static scrParticleEffectManager ParticleEffectFireballShoot;
    public static scrParticleEffectManager ParticleEffectHalloweenHit;
    public static scrParticleEffectManager ParticleEffectHalloweenShoot;
    public static scrParticleEffectManager ParticleEffectHappyBombHit;
    public static scrParticleEffectManager ParticleEffectIceShardHit;
    public static scrParticleEffectManager ParticleEffectIceShardShoot;
    public static scrParticleEffectManager ParticleEffectThornyBushHit;
    public static scrParticleEffectManager ParticleEffectThorsHammerHit;
    public static scrParticleEffectManager ParticleEffectThorsHammerShoot;
    public static scrParticleEffectManager ParticleEffectTrollHeadHit;
    public static scrParticleEffectManager ParticleEffectTrollHeadShoot;
    public static scrParticleEffectManager ParticleEffectWholeCowHit;

    /// <summary>
    /// Inspector-assigned references, read once in Awake to fill the matching statics and not used
    /// after that.
    /// </summary>
    public scrAudioMute m_ProjectileAudioMute;
    public ParticleEmitter m_ExplosionEmitter;
    public scrParticleEffectManager m_ParticleEffectBarrelHit;
    public scrParticleEffectManager m_ParticleEffectFireballHit;
    public scrParticleEffectManager m_ParticleEffectFireballShoot;
    public scrParticleEffectManager m_ParticleEffectHalloweenHit;
    public scrParticleEffectManager m_ParticleEffectHalloweenShoot;
    public scrParticleEffectManager m_ParticleEffectHappyBombHit;
    public scrParticleEffectManager m_ParticleEffectIceShardHit;
    public scrParticleEffectManager m_ParticleEffectIceShardShoot;
    public scrParticleEffectManager m_ParticleEffectThornyBushHit;
    public scrParticleEffectManager m_ParticleEffectThorsHammerHit;
    public scrParticleEffectManager m_ParticleEffectThorsHammerShoot;
    public scrParticleEffectManager m_ParticleEffectTrollHeadHit;
    public scrParticleEffectManager m_ParticleEffectTrollHeadShoot;
    public scrParticleEffectManager m_ParticleEffectWholeCowHit;
    /// <summary>
    /// Extra references used only by the type-specific branches of LoadValues; each static pairs
    /// with the instance field of the same name prefixed by m_.
    /// </summary>
    public static GameObject ThornyBushEffectMesh;
    public scrParticleEffectManager m_ParticleEffectIceShardFreezeEffect;
    public static scrParticleEffectManager ParticleEffectIceShardFreezeEffect;
    public GameObject m_IceShardFreezeMesh;
    public static GameObject IceShardFreezeMesh;
    public scrParticleEffectManager m_ParticleEffectThorsHammerFreezeEffect;
    public static scrParticleEffectManager ParticleEffectThorsHammerFreezeEffect;
    public GameObject m_ThorsHammerFreezeMesh;
    public static GameObject ThorsHammerFreezeMesh;
    public GameObject m_ThornyBushEffectMesh;


    /// <summary>
    /// Copies every m_ field into its static twin. If more than one instance exists, the one that
    /// wakes last overwrites the values, and a null inspector field makes its static null.
    /// </summary>
    private void Awake()
    {
        ProjectileAudioMute = m_ProjectileAudioMute;
        ExplosionEmitter = m_ExplosionEmitter;
        ParticleEffectBarrelHit = m_ParticleEffectBarrelHit;
        ParticleEffectFireballHit = m_ParticleEffectFireballHit;
        ParticleEffectFireballShoot = m_ParticleEffectFireballShoot;
        ParticleEffectHalloweenHit = m_ParticleEffectHalloweenHit;
        ParticleEffectHalloweenShoot = m_ParticleEffectHalloweenShoot;
        ParticleEffectHappyBombHit = m_ParticleEffectHappyBombHit;
        ParticleEffectIceShardHit = m_ParticleEffectIceShardHit;
        ParticleEffectIceShardShoot = m_ParticleEffectIceShardShoot;
        ParticleEffectThornyBushHit = m_ParticleEffectThornyBushHit;
        ParticleEffectThorsHammerHit = m_ParticleEffectThorsHammerHit;
        ParticleEffectThorsHammerShoot = m_ParticleEffectThorsHammerShoot;
        ParticleEffectTrollHeadHit = m_ParticleEffectTrollHeadHit;
        ParticleEffectTrollHeadShoot = m_ParticleEffectTrollHeadShoot;
        ParticleEffectWholeCowHit = m_ParticleEffectWholeCowHit;
        ThornyBushEffectMesh = m_ThornyBushEffectMesh;
        ParticleEffectIceShardFreezeEffect = m_ParticleEffectIceShardFreezeEffect;
        IceShardFreezeMesh = m_IceShardFreezeMesh;
        ParticleEffectThorsHammerFreezeEffect = m_ParticleEffectThorsHammerFreezeEffect;
        ThorsHammerFreezeMesh = m_ThorsHammerFreezeMesh;
    }

    public static void LoadValues(scrProjectile projectile, ProjectileType type)
    {
        // Logs a warning and returns without changes, so callers can pass a failed lookup without
        // checking it first.
        if (projectile == null)
        {
            Debug.LogWarning("Projectile is null - cant load values...");
            return;
        }

        projectile.soundFx = ProjectileAudioMute;
        projectile.explosionEmitter = ExplosionEmitter;
        // Both effects are always assigned, so a type missing from a switch gets null and loses
        // any effect set on the prefab. For example, pjt_Barrel gets the barrel hit effect and a
        // null shoot effect.
        projectile.hitEffect = GetHitEffect(type);
        projectile.shootEffect = GetShootEffect(type);

        if (type == ProjectileType.pjt_ThorsHammer)
        {
            // The extra component is optional; without it the freeze fields are skipped silently
            // and only the common values above are set.
            scrBulletStunBall stun = projectile.GetComponent<scrBulletStunBall>();
            if (stun != null)
            {
                stun.freezeEffect = ParticleEffectThorsHammerFreezeEffect;
                stun.freezeMesh = ThorsHammerFreezeMesh;
            }
        }
        else if (type == ProjectileType.pjt_Iceshard)
        {
            scrBulletIceball ice = projectile.GetComponent<scrBulletIceball>();
            if (ice != null)
            {
                ice.freezeEffect = ParticleEffectIceShardFreezeEffect;
                ice.freezeMesh = IceShardFreezeMesh;
            }
        }
        else if (type == ProjectileType.pjt_ThornyBush)
        {
            scrBulletGreenDotWithMesh bush = projectile.GetComponent<scrBulletGreenDotWithMesh>();
            if (bush != null)
            {
                bush.effectMesh = ThornyBushEffectMesh;
            }
        }
    }

    /// <summary>
    /// Maps a projectile type to its impact effect; pjt_Cow uses the WholeCow effect, pjt_Ogrehead
    /// the TrollHead one and pjt_PumpkinHead the Halloween one. Any other type returns null.
    /// </summary>
    private static scrParticleEffectManager GetHitEffect(ProjectileType type)
    {
        switch (type)
        {
            case ProjectileType.pjt_Barrel: return ParticleEffectBarrelHit;
            case ProjectileType.pjt_Cow: return ParticleEffectWholeCowHit;
            case ProjectileType.pjt_Fireball: return ParticleEffectFireballHit;
            case ProjectileType.pjt_HappyBomb: return ParticleEffectHappyBombHit;
            case ProjectileType.pjt_Iceshard: return ParticleEffectIceShardHit;
            case ProjectileType.pjt_Ogrehead: return ParticleEffectTrollHeadHit;
            case ProjectileType.pjt_PumpkinHead: return ParticleEffectHalloweenHit;
            case ProjectileType.pjt_ThornyBush: return ParticleEffectThornyBushHit;
            case ProjectileType.pjt_ThorsHammer: return ParticleEffectThorsHammerHit;
            default: return null;
        }
    }

    /// <summary>
    /// Only five types have a launch effect; Barrel, Cow, HappyBomb, ThornyBush and any other type
    /// return null.
    /// </summary>
    private static scrParticleEffectManager GetShootEffect(ProjectileType type)
    {
        switch (type)
        {
            case ProjectileType.pjt_Fireball: return ParticleEffectFireballShoot;
            case ProjectileType.pjt_Iceshard: return ParticleEffectIceShardShoot;
            case ProjectileType.pjt_Ogrehead: return ParticleEffectTrollHeadShoot;
            case ProjectileType.pjt_PumpkinHead: return ParticleEffectHalloweenShoot;
            case ProjectileType.pjt_ThorsHammer: return ParticleEffectThorsHammerShoot;
            default: return null;
        }
    }
}
