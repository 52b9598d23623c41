/*
 * Scales a boat's wake and sets its animation speed from the boat's physics speed. A 0 to 1 factor
 * eases toward that speed each frame, using the shared time keeper's delta time, and drives both
 * the scale and the animation.
 */
using System;
using UnityEngine;

public class scrBoatWake : MonoBehaviour
{
	public Rigidbody boat;

	public float fullspeed;

	public Animation wake;

	public float animspeed;

	protected float currspeed;

	private scrTimeKeeper sTK;

	private void Start()
	{
		base.transform.localScale = Vector3.zero;
		this.currspeed = 0f;
		this.sTK = UnityEngine.Object.FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
	}

	private void Update()
	{
		// Squared speed over fullspeed, clamped to 0..1. With fullspeed 25, a speed of 5 gives
		// 25/25 = 1, so the wake is at full size.
		float targetSpeed = Mathf.Clamp(this.boat.velocity.sqrMagnitude / this.fullspeed, 0f, 1f);
		this.currspeed = Mathf.Lerp(this.currspeed, targetSpeed, this.sTK.f_deltaTime);
		base.transform.localScale = new Vector3(this.currspeed, 1f, this.currspeed);
		this.wake["boatWake"].speed = this.currspeed * this.animspeed;
	}
}
