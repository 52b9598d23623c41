using UnityEngine;

/// <summary>
/// Knight of the mirage level: wanders, is drawn to a standing mirage pool that it comes near, and is lost
/// to the level when the pool swallows it.
/// </summary>
public class Interaction_MirageWander : MonoBehaviour
{
	protected Interaction_Patrol patrol;
	protected scrLevelControl_Egyptian_Mirage control;
	protected Mirage lure;

	void Start()
	{
		patrol = GetComponent<Interaction_Patrol>();
		control = FindObjectOfType(typeof(scrLevelControl_Egyptian_Mirage)) as scrLevelControl_Egyptian_Mirage;
		// Spawned knights come without a controller; their deaths still count for the level.
		if (patrol.m_controlBase == null)
		{
			patrol.m_controlBase = control;
		}
		patrol.FreeWander();
	}

	void Update()
	{
		if (!patrol.isActive())
		{
			return;
		}
		if (lure != null && lure.Destroyed)
		{
			lure = null;
			patrol.FreeWander();
		}
		foreach (Mirage m in FindObjectsOfType(typeof(Mirage)))
		{
			Vector3 to = m.transform.position - transform.position;
			to.y = 0.0f;
			if (m.Destroyed || to.magnitude > m.lureRadius)
			{
				continue;
			}
			if (to.magnitude <= m.swallowRadius)
			{
				if (control != null)
				{
					control.UnitDiedToMirage(this);
				}
				patrol.m_controlBase = null;
				patrol.CancelNavigation();
				Destroy(gameObject);
				return;
			}
			if (lure == null)
			{
				lure = m;
				patrol.MoveToGameObject(m.gameObject);
			}
		}
	}

	public void Cheer()
	{
		patrol.Cheer(-1.0f);
	}
}
