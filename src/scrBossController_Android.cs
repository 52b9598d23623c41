/*
 * Runs a boss variant whose shielding arms must be destroyed first. Each frame, it counts arms
 * with lives left and shows that count on a health bar. With none standing, it turns off the arm
 * lightning and strikes the core with a huge red-type hit. Hit reactions, timed special skill 0
 * and a sinking death reported to the patrol's control base work the same way as in
 * scrBossController.
 */
using System;
using System.Collections;
using UnityEngine;

public class scrBossController_Android : MonoBehaviour
{
	public string[] specialSkillAnims;

	public Transform[] specialSkillLocator;

	public scrParticleEffectManager[] specialSkillEffects;

	public scrAudioMute soundFx;

	public int[] specialSkillSounds;

	public float[] specialSkillEffectDelays;

	public scrCrumble3[] armLasers;

	public float[] armRotations;

	public GameObject armLightning;

	protected bool hasArms = true;

	public Collider bodyCollider;

	public scrGui_BarGraph healthBar;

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

	/// <summary>
	/// crMyself must be assigned in the inspector, because Start reads its lives directly.
	/// </summary>
	private void Start()
	{
		this.ipMyself = base.GetComponent<Interaction_Patrol>();
		this.saMyself = base.GetComponent<SteeringAgentComponent>();
		this.alive = true;
		this.dying = false;
		this.currLives = this.crMyself.lives;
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
		// The sound and delay arrays are read at index + 1, so they need at least index + 2
		// entries.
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
			bool armsStanding = false;
			int armsLeft = 0;
			// An arm counts as standing while its lives are above zero. With three arms and one
			// destroyed, the bar shows 2.
			foreach (scrCrumble3 arm in this.armLasers)
			{
				if (arm.lives > 0)
				{
					armsStanding = true;
					armsLeft++;
				}
			}
			this.healthBar.CurrValue = armsLeft;
			// hasArms is never cleared, so this runs on every alive frame with no arms. An empty
			// armLasers array counts as no arms standing from the start.
			if (this.hasArms && !armsStanding)
			{
				this.armLightning.SetActiveRecursively(false);
				// A force of 10000 with the red type is passed to knock out the core. This null
				// argument is the floater, so the hit shows no score floater.
				this.crMyself.doCollision(10000f, this.crMyself.tower, null, PowerUpType.pu_Red);
			}
			// The core's lives are checked after the arm strike, so death can begin on the same
			// frame the last arm falls.
			if (this.crMyself.lives == 0)
			{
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
				// The skill fires 1 to 2 s after a hit; patrol resumes 1 s and attacks 1.5 s after
				// that.
				float skillDelay = 1f + 1f * UnityEngine.Random.value;
				this.ipMyself.PausePatrolDelayed(false, skillDelay + 1f);
				this.ipMyself.SetAttackDelay(skillDelay + 1.5f);
				this.DoSpecialSkillDelayed(0, skillDelay);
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
			// The death timer is 8 s. The boss sinks at 2 units per second during the final 2 s,
			// then reports the death once.
			this.specialTicker -= this.sTK.f_deltaTime;
			if (this.specialTicker < 0f)
			{
				if (this.ipMyself.m_controlBase != null)
				{
					this.ipMyself.m_controlBase.UnitDied(this.ipMyself);
				}
				this.dying = false;
			}
			else if (this.specialTicker < 2f)
			{
				base.transform.position += new Vector3(0f, -2f * this.sTK.f_deltaTime, 0f);
			}
		}
	}
}
