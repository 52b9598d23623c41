using UnityEngine;

/// <summary>
/// Item that a unit picks up by walking into it (the crown). It rides with its carrier, drops where the
/// carrier dies, and counts as returned once its carrier reaches the return zone while the zone is active.
/// </summary>
public class scrTriggerCaptureItem : MonoBehaviour
{
	public GameObject returnZone;
	public float captureRadius = 2.0f;
	public float returnRadius = 3.0f;
	public Vector3 carryOffset = new Vector3(0.0f, 2.0f, 0.0f);

	public bool isCaptured;
	public bool isReturned;

	protected Interaction_Patrol carrier;

	void Update()
	{
		if (isReturned)
		{
			return;
		}
		if (isCaptured)
		{
			if (!Standing(carrier))
			{
				if (carrier != null)
				{
					carrier.hasItem = false;
				}
				carrier = null;
				isCaptured = false;
				return;
			}
			transform.position = carrier.transform.position + carryOffset;
			isReturned = returnZone != null && returnZone.active && Near(returnZone.transform, returnRadius);
			return;
		}
		foreach (Interaction_Patrol p in FindObjectsOfType(typeof(Interaction_Patrol)))
		{
			if (Standing(p) && p.isActive() && Near(p.transform, captureRadius))
			{
				carrier = p;
				carrier.hasItem = true;
				isCaptured = true;
				if (returnZone != null)
				{
					carrier.MoveToGameObject(returnZone);
				}
				return;
			}
		}
	}

	static bool Standing(Interaction_Patrol p)
	{
		scrCrumble3 c = p == null ? null : p.GetComponent<scrCrumble3>();
		return p != null && (c == null || c.lives > 0);
	}

	bool Near(Transform t, float radius)
	{
		Vector3 d = t.position - transform.position;
		d.y = 0.0f;
		return d.magnitude <= radius;
	}
}
