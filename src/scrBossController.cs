/*
 * Runs a boss's hit reactions, periodic special attacks and death sequence. Each frame, Update
 * compares the crumble component's lives with a stored count. A drop plays a hit animation and
 * queues special skill 0 after a random delay. No change counts down a timer that triggers the
 * same skill, and zero lives starts a timed death that sinks the boss and then reports it to the
 * patrol's control base.
 */
using System;
using System.Collections;
using UnityEngine;

public class scrBossController : MonoBehaviour
{
	public string[] specialSkillAnims;

	public Transform[] specialSkillLocator;

	public scrParticleEffectManager[] specialSkillEffects;

	public scrAudioMute soundFx;

	public int[] specialSkillSounds;

	public float[] specialSkillEffectDelays;

	protected Interaction_Patrol ipMyself;

	protected SteeringAgentComponent saMyself;

	public scrCrumble3 crMyself;

	protected bool alive;

	protected bool dying;

	protected int currLives;

	protected float specialTicker;

	private scrTimeKeeper sTK;

	private void Awake()
	{
		this.sTK = UnityEngine.Object.FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
	}

	private void Start()
	{
		this.ipMyself = base.GetComponent<Interaction_Patrol>();
		this.saMyself = base.GetComponent<SteeringAgentComponent>();
		if (this.crMyself == null)
		{
			// Falls back to a scrCrumble3 on the same object when none is assigned.
			this.crMyself = (base.GetComponent(typeof(scrCrumble3)) as scrCrumble3);
		}
		this.alive = true;
		this.dying = false;
		this.currLives = this.crMyself.lives;
		// The first idle special attack comes after 3 s.
		this.specialTicker = 3f;
	}

	private void DoSpecialSkillDelayed(int index, float delay)
	{
		base.StartCoroutine(this._DoSpecialSkillDelayed(index, delay));
	}

	private IEnumerator _DoSpecialSkillDelayed(int index, float delay)
	{
		yield return new WaitForSeconds(delay);
		this.DoSpecialSkill(index);
		yield break;
	}

	private void DoSpecialSkill(int index)
	{
		// Only the animation array's length is checked, yet the sound and delay arrays are read at
		// index + 1. They need at least index + 2 entries.
		if (this.alive && index < this.specialSkillAnims.Length)
		{
			this.ipMyself.PausePatrol(true);
			this.ipMyself.PausePatrolDelayed(false, 1f);
			this.ipMyself.SetAttackDelay(1.5f);
			this.ipMyself.PausePatrol(true);
			this.saMyself.PlayArbitraryAnimation(this.specialSkillAnims[index], true);
			scrParticleEffect freeEffect = this.specialSkillEffects[index].GetFreeEffect();
			freeEffect.gameObject.active = true;
			freeEffect.targetPos = this.specialSkillLocator[index].position;
			freeEffect.TriggerEffectDelayed(base.gameObject, this.specialSkillEffectDelays[index]);
			this.soundFx.PlaySFXDelayed(this.specialSkillSounds[index], this.specialSkillEffectDelays[index]);
			this.soundFx.PlaySFXDelayed(this.specialSkillSounds[index + 1], this.specialSkillEffectDelays[index + 1]);
			this.ipMyself.PausePatrolDelayed(false, 1f);
		}
	}

	private void Update()
	{
		if (this.alive)
		{
			if (this.crMyself.lives == 0)
			{
				// Lives at zero ends the alive branch for good and reuses specialTicker as an 8 s
				// death timer.
				this.alive = false;
				this.ipMyself.PausePatrol(true);
				this.saMyself.PlayArbitraryAnimation("death", true);
				this.saMyself.m_permaDead = true;
				this.dying = true;
				this.specialTicker = 8f;
			}
			else if (this.crMyself.lives != this.currLives)
			{
				this.currLives = this.crMyself.lives;
				this.ipMyself.PausePatrol(true);
				this.saMyself.PlayArbitraryAnimation("hits3", true);
				// The skill fires 1 to 2 s later. With Random 0.4, the skill comes at 1.4 s,
				// patrol resumes at 2.4 s and attacks wait 2.9 s.
				float skillDelay = 1f + 1f * UnityEngine.Random.value;
				this.ipMyself.PausePatrolDelayed(false, skillDelay + 1f);
				this.ipMyself.SetAttackDelay(skillDelay + 1.5f);
				this.DoSpecialSkillDelayed(0, skillDelay);
				// A hit resets the idle timer to 6 to 12 s, so an idle attack never follows a
				// hit-triggered one straight away.
				this.specialTicker = 6f + UnityEngine.Random.value * 6f;
			}
			else
			{
				this.specialTicker -= this.sTK.f_deltaTime;
				if (this.specialTicker < 0f)
				{
					this.DoSpecialSkill(0);
					this.specialTicker = 6f + UnityEngine.Random.value * 6f;
				}
			}
		}
		else if (this.dying)
		{
			// The death timer runs 8 s. For the last 2 s the boss sinks at 2 units per second,
			// about 4 units in all.
			this.specialTicker -= this.sTK.f_deltaTime;
			if (this.specialTicker < 0f)
			{
				// Reports the death once, when the timer runs out.
				if (this.ipMyself.m_controlBase != null)
				{
					this.ipMyself.m_controlBase.UnitDied(this.ipMyself);
				}
				this.dying = false;
			}
			else if (this.specialTicker < 2f)
			{
				// Sinking is scaled by the time keeper's delta, so it tracks the game clock.
				base.transform.position += new Vector3(0f, -2f * this.sTK.f_deltaTime, 0f);
			}
		}
	}
}
