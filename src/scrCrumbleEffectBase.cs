/*
 * Defines an empty crumble-effect hook and an explosion effect built on it. When called, the
 * explosion pushes every rigidbody within explosionRadius of this object and queues a delayed hit
 * on each scrCrumble3 among them, credited to the hitting tower.
 */
using UnityEngine;
using System.Collections;

public class scrCrumbleEffectBase : MonoBehaviour
{
	public virtual void DoCrumbleEffect (scrTowerBehaviour tower, scrSpriteTextFloater floater)
	{
		
	}
}

public class scrCrumbleEffectExplosion : scrCrumbleEffectBase
{
	public float explosionRadius = 0.0f;
	public float explosionDelay = 0.0f;
	public float powerMult = 1.0f;
	
	protected scrTimeKeeper sTK;
	protected scrSpriteTextFloater m_floater;
	protected scrTowerBehaviour m_tower;
	
	protected float ticker;
	protected bool countdown;
	
	void Awake()
	{
		sTK = GameObject.FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		ticker = -1.0f;
		countdown = false;
	}

	public override void DoCrumbleEffect (scrTowerBehaviour hitTower, scrSpriteTextFloater floater)
	{
		// Keeps the floater so Explode can pass it to the pieces it hits.
		this.m_floater = floater;
		this.m_tower = hitTower;
		Explode(hitTower);
	}
	
	void Explode (scrTowerBehaviour hitTower)
	{
		Vector3 explosionPos = transform.position;
		Collider[] colliders =Physics.OverlapSphere (explosionPos, explosionRadius);
		foreach (Collider hit in colliders) {
	        if(!hit) {
				continue;
			}
			
			if(hit.rigidbody) {
				scrCrumble3 crumb = hit.gameObject.GetComponent("scrCrumble3") as scrCrumble3;
				if (crumb != null)
				{
					// A speed of 100 passes any threshCrumble below 100, and after explosionDelay
					// each hit piece is scored for hitTower. A neighbour that dies and has its own
					// crumble effect runs that effect in turn.
					crumb.doDelayedCollision(100, hitTower, m_floater, explosionDelay);
				}
				// The force is 900 times powerMult, so a multiplier of 2 gives 1800, and the
				// upwards modifier of 3 lifts the push point for the bodies caught in the blast.
				hit.rigidbody.AddExplosionForce (900.0f*powerMult, explosionPos, explosionRadius, 3.0f);
			}
		}
	}
	
	IEnumerator DelayedEffect(float waitTime, scrTowerBehaviour hitTower)
	{
		yield return new WaitForSeconds(waitTime);
		
		if (!sTK.b_gameOver)
		{
			Explode(hitTower);
		}
	}
	
	void Update()
	{
		if (countdown)
		{
			if (ticker > 0.0f)
			{
				ticker -= sTK.f_deltaTime;
			}
			else
			{
				countdown = false;
				ticker = 0.0f;
				Explode(m_tower);
			}
		}
	}
}
