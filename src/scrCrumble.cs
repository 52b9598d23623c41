/*
 * Hides the solid model and shows the crumbled one when doCollision gets a relative speed above
 * threshCrumble. Update then runs a timer that fades the crumble material's alpha after dieDelay
 * and destroys the crumbled model a second later.
 */
using UnityEngine;

public class scrCrumble : MonoBehaviour
{
	public GameObject lodSolid;
	public GameObject lodCrumble;
	public Material matCrumble;
	
	public float threshCrumble = 1.0f;
	
	protected bool dying = false;
	protected float dieTimer = 0.0f;
	protected float dieDelay = 3.0f;
	
	void Start()
	{
	}
	
	void Update()
	{
		if (dying)
		{
			dieTimer += Time.deltaTime;
			
			if (dieTimer > dieDelay)
			{
				if (matCrumble != null)
				{
					Color newCol = matCrumble.color;
					// Alpha falls from 1 to 0 over the second after dieDelay; at 3.5 s the alpha
					// is 0.5.
					newCol.a = 1 - (dieTimer - dieDelay);
					matCrumble.color = newCol;
				}
			}
			if (dieTimer > dieDelay + 1)
			{
				Destroy(lodCrumble);
			}
		}
	}
	
	public bool doCollision(float relVelocity)
	{
		// The comparison is strict, so a speed exactly equal to threshCrumble leaves the solid
		// model shown and returns false.
		if (relVelocity > threshCrumble)
		{
			lodSolid.active = false;
			lodCrumble.SetActiveRecursively(true);
			dying = true;
			return true;
		}
		return false;
	}
}
