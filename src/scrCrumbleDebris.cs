/*
 * Starts a countdown once this object has moved more than 0.5 units from its Start position. After
 * dieDelay it fades the renderer's material alpha over one second, then destroys the object.
 */
using UnityEngine;

public class scrCrumbleDebris : MonoBehaviour
{
	protected bool dying = false;
	protected float dieTimer = 0.0f;
	protected float dieDelay = 3.0f;
	
	protected Vector3 originPos;
	
	public float threshCrumble = 1.0f;
	
	void Start()
	{
		this.originPos = transform.position;
	}
	
	void Update()
	{
		if (dying == false)
		{
			if ((this.originPos - transform.position).magnitude > 0.5f)
			{
				dying = true;
			}
		}
		if (dying)
		{
			dieTimer += Time.deltaTime;
			
			if (dieTimer > dieDelay)
			{
				Color newCol = renderer.material.color;
				// Alpha falls by the seconds past dieDelay, so the fade ends at 0 one second later.
				newCol.a = 1 - (dieTimer - dieDelay);
				renderer.material.color = newCol;
			}
			if (dieTimer > dieDelay + 1)
			{
				GameObject.Destroy(this.gameObject);
			}
		}
	}
}
