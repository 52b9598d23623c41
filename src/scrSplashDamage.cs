/*
 * Deals a blast each time the object is enabled. If it has a SphereCollider, every scrCrumble3 on
 * layer 18 inside the collider's radius gets doCollision with power 10000, passing tower.
 */
using UnityEngine;

public class scrSplashDamage : MonoBehaviour {
    public scrTowerBehaviour tower;

	// Use this for initialization
	void Start () {
	
	}

    void OnEnable()
    {
        SphereCollider sc = GetComponent <SphereCollider>();
        if(sc != null)
        {
            ProcessUnits(sc);
        }
    }
	
    void ProcessUnits(SphereCollider splash)
    {
        // The layer mask 1 << 18 restricts the search to layer 18 alone.
        Collider[] hitColliders = Physics.OverlapSphere(splash.transform.position, splash.radius, 1 << 18);
        if (hitColliders.Length == 0)
        {
            return;
        }
        foreach (Collider c in hitColliders)
        {
            scrCrumble3 cc = c.GetComponent < scrCrumble3 >();
            if (cc != null)
            {
                // apply massive damage to all
                Debug.Break();
                cc.doCollision(10000, tower, null, PowerUpType.pu_Red);
            }
        }
    }
}
