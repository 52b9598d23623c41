/*
 * Base behaviour for fired projectiles; subclasses override Shoot and call MyStart, MyShoot and
 * MyUpdate. MyShoot plays the shoot sound and a pooled shoot effect that follows the projectile.
 * MyUpdate runs the dying sequence once dying is set, and removes any projectile that falls below
 * y = -200.
 */
using UnityEngine;

public class scrProjectile : MonoBehaviour {
	// our parameters				
	public float 										explosionRadius 	= 5.0f;
	public float 										power 				= 10.0f;
	
	public ParticleEmitter								explosionEmitter;
	
	/// <summary>
	/// A negative index means no shoot sound is played.
	/// </summary>
	public int											indexShoot 			= -1;
	
	public scrTimeKeeper								sTK;
	public scrTowerBehaviour							tower;
	public scrCatapultBehaviour							weapon;
	
	public PowerUpType									puType;
	public int											puLevel;
	public scrParticleEffectManager[]					puLevel1HitEffect;
	
	public scrParticleEffectManager 					hitEffect;
	public scrParticleEffectManager						shootEffect;
	
	public scrAudioMute									soundFx;

	protected bool 										detonated 			= false;
	protected int 										sink				= 0;
	
	protected bool 										dead 				= false;
	protected bool										dying				= false;
	protected float 									dieTimer			= 0.0f;
	protected float										dieDelay			= 4.0f;
	protected bool 										notifiedTower		= false;
	
	protected Vector3 									originalScale;
	
	protected bool										hasHitTarget		= false;
	
	public bool HasDetonated() {
		return detonated;
	}
	
	protected void MyShoot() {
		if(soundFx != null && indexShoot >= 0) {
			soundFx.PlaySFX(indexShoot);
		}
		if(shootEffect != null) {
			scrParticleEffect effect 			= shootEffect.GetFreeEffect();
			effect.gameObject.SetActiveRecursively(true);
	    	effect.target 						= transform;
	    	effect.TriggerEffect(gameObject);
		}		
	}
	
	public virtual void Shoot() {}
	
	protected void MyStart() {
		hasHitTarget 							= false;
		// Captured here so the dying shrink scales from the starting size.
		originalScale 							= transform.localScale;
	}
	
	protected void MyUpdate () {
		// handle dying
		if (dying) {
			dieTimer 							+= Time.deltaTime;
			// Dying timeline with dieDelay 4: after 3 s, a projectile that never hit calls
			// tower.AddPoints(0, -1) once. From 4 to 5 s it shrinks linearly, reaching half size
			// at 4.5 s. After 5 s it is deactivated and destroyed a second later.
			if (dieTimer > dieDelay + 1) {
				dying 							= false;
				gameObject.SetActiveRecursively(false);
				Destroy(gameObject, 1);
			} else if (dieTimer > dieDelay) {
				float alpha 					= (1.0f - (dieTimer - dieDelay));
				transform.localScale 			= originalScale * alpha;
			} else if(dieTimer > 3 && !notifiedTower) {
				notifiedTower 					= true;
				if(!hasHitTarget && tower != null) {
					tower.AddPoints(0, -1);
				}
			}
		}
		
		// when hitting the water, just remove projectile
		if(transform.position.y < -200) {
			dying 								= false;
			gameObject.SetActiveRecursively(false);
			Destroy(gameObject, 1);
		}
	}
}
