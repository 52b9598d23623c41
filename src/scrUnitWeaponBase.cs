/*
 * Base for unit attacks: subclasses override the empty DoAttack and fill in the shared fields.
 */
using UnityEngine;

public class scrUnitWeaponBase : MonoBehaviour
{
    protected scrTimeKeeper sTK;
    protected Interaction_Patrol sIP;

    public virtual void DoAttack(Interaction_Patrol me, scrTowerBehaviour tower, scrCrumble3 target)
    {
    }
}
