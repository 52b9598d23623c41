using UnityEngine;

// a homing rocket: waits fireDelay, flies along thrustDir, after goalSlerpDelay turns onto targetLock, and is gone on arrival
public class scrRocket : MonoBehaviour
{
	public Transform targetLock;
	public Vector3 thrustDir;
	public float fireDelay;
	public float goalSlerpDelay;
	public float speed = 20.0f;
	public float turnRate = 15.0f;
	public float hitRadius = 1.0f;
	public float lifeTime = 5.0f;
	
	private float age;
	
	void Update()
	{
		age += Time.deltaTime;
		if(age < fireDelay)
		{
			return;
		}
		if(targetLock != null && age >= fireDelay + goalSlerpDelay)
		{
			Vector3 toTarget = targetLock.position - transform.position;
			if(toTarget.magnitude <= hitRadius)
			{
				Destroy(gameObject);
				return;
			}
			thrustDir = Vector3.Slerp(thrustDir, toTarget.normalized, Mathf.Clamp01(turnRate * Time.deltaTime));
		}
		transform.position += thrustDir.normalized * (speed * Time.deltaTime);
		if(age > fireDelay + lifeTime)
		{
			Destroy(gameObject);
		}
	}
}
