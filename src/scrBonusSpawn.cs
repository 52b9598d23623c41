/*
 * Flies a given object toward this object along a curving path on the time keeper's clock, then
 * destroys it five seconds after launch. A positive startTime marks a flight in progress.
 */
using UnityEngine;

public class scrBonusSpawn : MonoBehaviour
{
	protected GameObject bonus;
	protected float startTime;
	protected float flySpeed = 10.0f;
	protected Vector3 runDir;
	protected float smooth = 50.0f;
	protected float smoothCurr;
	private scrTimeKeeper sTK;
	
	Camera mainCamera;
	
	// Use this for initialization
	void Start ()
	{
		startTime = 0.0f;
		mainCamera = GameObject.Find("Main Camera").camera;
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
	}
	
	public void SpawnBonus(GameObject ps)
	{
		bonus = ps;
		
		startTime = sTK.f_time;
		
		runDir = transform.position - bonus.transform.position;
		runDir.y = 0f;
		runDir.z = 0.0f;
		// Only the x component survives, so the launch heading is purely sideways with length 4.
		runDir = runDir.normalized * 4.0f;
		smoothCurr = 0.0f;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(startTime > 0.0f){
			// Within 0.3 units the object stops moving but still waits out the five seconds. Speed
			// eases toward flySpeed and the turn rate toward smooth, so the heading bends
			// gradually onto the target.
			if((bonus.transform.position - transform.position).magnitude > 0.3f){
				float mag = runDir.magnitude;
				mag = Mathf.Lerp(mag, flySpeed, sTK.f_deltaTime * 2.0f);
				smoothCurr = Mathf.Lerp(smoothCurr, smooth, sTK.f_deltaTime * 2.0f);
				runDir = Vector3.Slerp(runDir, transform.position - bonus.transform.position, sTK.f_deltaTime * smoothCurr);
				runDir = runDir.normalized * mag;
				bonus.transform.Translate(runDir * sTK.f_deltaTime * 4.0f);
			}
			if(sTK.f_time > startTime + 5.0f){
				startTime = 0f;
				Destroy(bonus.gameObject);
			}
		}
	}
}
