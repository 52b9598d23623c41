using UnityEngine;

/// <summary>
/// Unit AI: walks its patrol points (or to a target, or wanders) through its steering agent, attacks the
/// targets of its chase pool with its unit weapon, and tells its level controller when it dies, reaches
/// its goal or turns into another unit.
/// </summary>
public class Interaction_Patrol : MonoBehaviour
{
	public Transform[] m_patrolPoints;
	public bool m_loopPatrol = false;			// start again after the last point instead of reaching the goal
	public GameObject m_changeInto;				// unit that takes over at the goal
	public string m_goalMessage = "UnitRemoved";	// what the goal tells the level controller

	public scrCrumble3[] m_chaseTargetPool;
	public float m_attackRange = 10.0f;
	public float m_attackInterval = 2.0f;

	public float m_wanderRadius = 10.0f;
	public string m_cheerAnimation = "cheer";
	public string m_danceAnimation = "dance";

	public scrLevelControlBase m_controlBase;
	public bool hasItem;

	protected scrTimeKeeper sTK;
	protected SteeringAgentComponent agent;
	protected scrCrumble3 crumble;
	protected scrUnitWeaponBase weapon;

	protected int patrolIndex;
	protected bool movingTo, wandering;
	protected GameObject moveTarget;
	protected Vector3 movePos, wanderCentre;

	protected bool active = true, paused, finished, dead, cheering;
	protected bool pauseTo;
	protected float pauseTimer, attackTimer, cheerTimer;

	void Awake()
	{
		Init();
	}

	public void Init()
	{
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		agent = GetComponent<SteeringAgentComponent>();
		crumble = GetComponent<scrCrumble3>();
		weapon = GetComponent<scrUnitWeaponBase>();
	}

	void Update()
	{
		float dt = sTK != null ? sTK.f_deltaTime : Time.deltaTime;
		if (crumble != null && crumble.lives <= 0)
		{
			agent.Stop();
			if (!dead)
			{
				dead = true;
				if (m_controlBase != null)
				{
					m_controlBase.UnitDied(this);
				}
			}
			return;
		}
		if (pauseTimer > 0.0f)
		{
			pauseTimer -= dt;
			if (pauseTimer <= 0.0f)
			{
				paused = pauseTo;
			}
		}
		attackTimer -= dt;
		// A negative cheer time lasts until the unit is told otherwise.
		if (cheering && cheerTimer >= 0.0f)
		{
			cheerTimer -= dt;
			cheering = cheerTimer >= 0.0f;
		}
		if (!active || paused || finished || cheering || (sTK != null && sTK.b_paused))
		{
			agent.Stop();
			return;
		}

		scrCrumble3 target = ChaseTarget();
		if (target != null)
		{
			Chase(target);
			return;
		}
		if (movingTo && moveTarget != null)
		{
			movePos = moveTarget.transform.position;
		}
		Vector3 dest;
		if (movingTo || wandering)
		{
			dest = movePos;
		}
		else if (m_patrolPoints != null && m_patrolPoints.Length > 0)
		{
			dest = m_patrolPoints[patrolIndex].position;
		}
		else
		{
			agent.Stop();
			return;
		}

		if (!agent.Arrived(dest))
		{
			agent.SetTarget(dest);
		}
		else if (wandering)
		{
			movePos = wanderCentre + Random.insideUnitSphere * m_wanderRadius;
		}
		else if (movingTo)
		{
			agent.Stop();
		}
		else if (++patrolIndex >= m_patrolPoints.Length)
		{
			patrolIndex = 0;
			if (!m_loopPatrol)
			{
				ReachGoal();
			}
		}
	}

	/// <summary>
	/// The nearest chase target that still has lives.
	/// </summary>
	scrCrumble3 ChaseTarget()
	{
		scrCrumble3 best = null;
		if (m_chaseTargetPool == null)
		{
			return best;
		}
		float bestDist = float.MaxValue;
		foreach (scrCrumble3 c in m_chaseTargetPool)
		{
			if (c != null && c.lives > 0 && (c.transform.position - transform.position).sqrMagnitude < bestDist)
			{
				bestDist = (c.transform.position - transform.position).sqrMagnitude;
				best = c;
			}
		}
		return best;
	}

	void Chase(scrCrumble3 target)
	{
		Vector3 to = target.transform.position - transform.position;
		to.y = 0.0f;
		if (to.magnitude > m_attackRange)
		{
			agent.SetTarget(target.transform.position);
			return;
		}
		agent.Stop();
		if (to != Vector3.zero)
		{
			transform.forward = to;
		}
		if (weapon != null && attackTimer <= 0.0f)
		{
			attackTimer = m_attackInterval;
			weapon.DoAttack(this, crumble != null ? crumble.tower : null, target);
		}
	}

	/// <summary>
	/// The end of the patrol: the unit leaves the level, handing over to the unit it turns into if any.
	/// </summary>
	void ReachGoal()
	{
		finished = true;
		agent.Stop();
		if (m_controlBase == null)
		{
			return;
		}
		if (m_changeInto != null)
		{
			GameObject go = Instantiate(m_changeInto, transform.position, transform.rotation) as GameObject;
			go.transform.parent = transform.parent;
			Interaction_Patrol next = go.GetComponentInChildren<Interaction_Patrol>();
			next.m_controlBase = m_controlBase;
			m_controlBase.SendMessage("UnitChanged", next);
		}
		m_controlBase.SendMessage(m_goalMessage, this);
	}

	public void MoveToPosition(Vector3 pos)
	{
		movingTo = true;
		wandering = false;
		moveTarget = null;
		movePos = pos;
	}

	public void MoveToGameObject(GameObject go)
	{
		MoveToPosition(go.transform.position);
		moveTarget = go;
	}

	public void FreeWander()
	{
		movingTo = false;
		wandering = true;
		wanderCentre = transform.position;
		movePos = wanderCentre;
	}

	public void PausePatrol(bool pause)
	{
		paused = pause;
	}

	public void PausePatrolDelayed(bool pause, float secs)
	{
		pauseTo = pause;
		pauseTimer = secs;
	}

	public void SetAttackDelay(float secs)
	{
		attackTimer = secs;
	}

	public void CancelNavigation()
	{
		finished = true;
		if (agent != null)
		{
			agent.Stop();
		}
	}

	public void SetActive(bool on)
	{
		active = on;
	}

	/// <summary>
	/// False once the unit has left the level or its navigation was cancelled.
	/// </summary>
	public bool isActive()
	{
		return active && !finished;
	}

	public void Cheer(float secs)
	{
		Celebrate(secs, m_cheerAnimation);
	}

	public void Dance(float secs)
	{
		Celebrate(secs, m_danceAnimation);
	}

	void Celebrate(float secs, string anim)
	{
		cheering = true;
		cheerTimer = secs;
		if (animation != null)
		{
			animation.Play(anim);
		}
	}
}
