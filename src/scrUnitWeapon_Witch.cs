/*
 * Casts a spell for a unit. DoAttack clones the spell prefab at spawnPoint and parents it under
 * the tower. It then fills in the owner, caster, caster tag and target, and calls Shoot.
 */
using UnityEngine;

public class scrUnitWeapon_Witch : scrUnitWeaponBase
{
    public scrSpellBase spellBolt;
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
        if (spellBolt != null)
        {
            GameObject go = Instantiate(spellBolt.gameObject) as GameObject;
                             
            go.transform.parent = tower.transform;
            go.transform.position = spawnPoint.position;
            go.transform.forward = spawnPoint.forward;

            scrSpellBase sb = go.GetComponent<scrSpellBase>();
            sb.tower = tower;
            sb.caster = me;
            // scrSpell_Orb ignores objects carrying this tag.
            sb.casterTag = this.gameObject.tag;
            // Required, because the orb reads the target's lives every frame.
            sb.target = target;
            sb.Shoot();
        }
    }
}
