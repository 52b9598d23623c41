/*
 * Drives a wake and walk animations for a boat moved by animation rather than physics. Each frame,
 * the squared distance from a recorded position sets an eased 0 to 1 factor, which scales the wake
 * and speeds the wake and walk clips. Enabling starts the target's walk part way in. Once that
 * clip passes a set time, the object switches itself off and reports the boat's death to the level
 * control.
 */
using System;
using UnityEngine;

public class scrBoatWakeFake : MonoBehaviour
{
	public float fullspeed;

	public Animation target;

	public Animation boat;

	public Animation wake;

	public float animspeed;

	public float animspeedWalk;

	public float animspeedTarget;

	public scrLevelControlBase m_controlBase;

	public scrCrumble3 health;

	protected float currspeed;

	protected Vector3 lastPos;

	private scrTimeKeeper sTK;

	private void Start()
	{
		this.wake.transform.localScale = Vector3.zero;
		// Only Start records lastPos, so Update measures against this position.
		this.lastPos = this.boat.transform.position;
		this.currspeed = 0f;
		this.sTK = UnityEngine.Object.FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
	}

	private void Update()
	{
		float targetSpeed = Mathf.Clamp((this.boat.transform.position - this.lastPos).sqrMagnitude / this.fullspeed, 0f, 1f);
		// Eases toward the target by the frame's delta time, so the wake grows and shrinks
		// gradually.
		this.currspeed = Mathf.Lerp(this.currspeed, targetSpeed, this.sTK.f_deltaTime);
		this.wake.transform.localScale = new Vector3(this.currspeed, 1f, this.currspeed);
		this.wake["boatWake"].speed = this.currspeed * this.animspeed;
		this.boat["walk"].speed = this.currspeed * this.animspeedWalk;
		// The target clip starts at 7.5 s (see OnEnable). At speed 1 it reaches this 26.5 s cutoff
		// after 19 s; a larger animspeedTarget shortens that.
		if (this.target["walk"].time > 26.5f)
		{
			base.gameObject.SetActiveRecursively(false);
			this.m_controlBase.BoatDied(this);
		}
	}

	private void OnEnable()
	{
		this.target["walk"].speed = this.animspeedTarget;
		this.target["walk"].time = 7.5f;
		this.target.Play("walk");
		this.boat.Play("walk");
	}

	private void OnDisable()
	{
		// Reports the death only when a control base is linked and the health component has no
		// lives left.
		if (this.m_controlBase != null && this.health.lives == 0)
		{
			this.m_controlBase.BoatDied(this);
		}
	}
}
