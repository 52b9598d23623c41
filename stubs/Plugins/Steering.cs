// Stand-in for the steering / path-finding plug-in: steering agents on the units and the obstacle grid they
// path on. An agent walks straight towards its target on the ground plane at its maximum speed.
using UnityEngine;

public class SteeringAgentComponent : MonoBehaviour
{
	public float m_maxSpeed = 3f;
	public float m_arriveDistance = 0.5f;
	/// <summary>A dead agent never moves again.</summary>
	public bool m_permaDead;

	Vector3 target;
	bool moving;

	/// <summary>Walks towards pos from now on; its height is ignored.</summary>
	public void SetTarget(Vector3 pos)
	{
		target = pos;
		moving = true;
	}

	public void Stop()
	{
		moving = false;
	}

	/// <summary>Whether the agent stands within its arrival distance of pos on the ground plane.</summary>
	public bool Arrived(Vector3 pos)
	{
		Vector3 d = pos - transform.position;
		d.y = 0f;
		return d.magnitude <= m_arriveDistance;
	}

	public void PlayArbitraryAnimation(string name, bool force)
	{
		if (animation != null) animation.Play(name);
	}

	void Update()
	{
		if (!moving || m_permaDead) return;
		Vector3 d = target - transform.position;
		d.y = 0f;
		float step = m_maxSpeed * Time.deltaTime;
		if (d.magnitude <= step)
		{
			transform.position += d;
			moving = false;
			return;
		}
		transform.forward = d;
		transform.position += d.normalized * step;
	}
}

/// <summary>The grid the plug-in paths on. The stand-in agents walk straight, so a new rasterization has
/// nothing to rebuild.</summary>
public class ObstacleGridComponent : MonoBehaviour
{
	public void Rasterize(bool immediate)
	{
	}
}
