/*
 * Drops a bomb for a unit. DoAttack clones the bomb prefab at spawnPoint and parents it under the
 * attacking tower. It then hands the bomb the time keeper and tower and fires it.
 */
using UnityEngine;

public class scrUnitWeapon_BombDrop : scrUnitWeaponBase
{
    public scrProjectile bomb;
    public Transform spawnPoint;

	// Use this for initialization
	void Start ()
    {
        sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
        sIP = GetComponent<Interaction_Patrol>();
	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    public override void DoAttack(Interaction_Patrol me, scrTowerBehaviour tower, scrCrumble3 target)
    {
        if (bomb != null)
        {
            GameObject go = Instantiate(bomb.gameObject) as GameObject;
                             
            go.transform.parent = tower.transform;
            go.transform.position = spawnPoint.position;
            go.transform.forward = spawnPoint.forward;

            scrProjectile bm = go.GetComponent<scrProjectile>();
            bm.weapon = null;
            // Passes the time keeper cached in Start, so DoAttack needs Start to have run first.
            bm.sTK = sTK;
            bm.tower = tower;
            bm.Shoot();
        }
    }
}
