using UnityEngine;

public class scrFollower_RigidbodyVelocity : MonoBehaviour
{
	public Rigidbody target;
	public Vector3 offset;
	
	// Use this for initialization
	void Start () 
	{
		// A zero offset means the starting distance to the target is captured instead.
		if(offset == Vector3.zero) {
			offset = transform.position - target.transform.position;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		transform.position = target.transform.position + offset;
	}
}
