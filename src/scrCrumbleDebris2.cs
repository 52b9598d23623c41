/*
 * Once this object has moved at least distThresh from its Start position, it waits dieDelay
 * seconds, shrinks its scale linearly to zero over one more second, then destroys itself.
 */
using UnityEngine;

public class scrCrumbleDebris2 : MonoBehaviour
{
	public float dieDelay = 5.0f;
	public float distThresh = 0.5f;
	
	protected bool dying = false;
	protected float dieTimer = 0.0f;
	
	protected Vector3 originPos;
	protected Vector3 originScale;
	
	
	void Start()
	{
		this.originPos = transform.position;
		this.originScale = transform.localScale;
	}
	
	void Update()
	{
		if (dying == false)
		{
			if ((this.originPos - transform.position).magnitude >= this.distThresh)
			{
				dying = true;
			}
		}
		if (dying)
		{
			dieTimer += Time.deltaTime;
			if (dieTimer > dieDelay + 1)
			{
				GameObject.Destroy(this.gameObject);
			}
			else if (dieTimer > dieDelay)
			{
				// For example, 0.25 s past dieDelay gives a scale of 0.75 times the original.
				float scaleFactor = 1-(dieTimer - dieDelay);
				transform.localScale = scaleFactor*this.originScale;
			}
		}
	}
}
