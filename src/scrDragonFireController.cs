/*
 * Cycles two particle emitters on one timer. Normal fire runs for normalLength plus a random delay
 * of 0–10 s and then stops; after changeOverDelay, dragon fire runs for dragonLength. After a
 * second changeOverDelay, normal fire restarts, the timer resets and a new random delay is drawn.
 */
using UnityEngine;

public class scrDragonFireController : MonoBehaviour
{
	public ParticleEmitter normalFire;
	public ParticleEmitter dragonFire;
	
	public float normalLength;
	public float changeOverDelay;
	public float dragonLength;
	protected float ticker;
	
	protected float randomDelay;
	
	void Start()
	{
		randomDelay = Random.value*10.0f;
	}
	
	void Update()
	{
		ticker += Time.deltaTime;
		
		if (ticker > normalLength + randomDelay + changeOverDelay + dragonLength + changeOverDelay)
		{
			dragonFire.emit = false;
			normalFire.emit = true;
			ticker = 0.0f;
			randomDelay = Random.value*10.0f;
		}
		else if (ticker > normalLength + randomDelay + changeOverDelay + dragonLength)
		{
			dragonFire.emit = false;
		}
		else if (ticker > normalLength + randomDelay + changeOverDelay)
		{
			dragonFire.emit = true;
		}
		else if (ticker > normalLength + randomDelay)
		{
			normalFire.emit = false;
		}
	}
}
