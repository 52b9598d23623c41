using UnityEngine;

public class scrFollower_TransformOffset : MonoBehaviour
{
	public Transform target;
	public Vector3 offset;
	
	// Use this for initialization
	void Start ()
	{
		// A zero offset is replaced by the initial separation from the target.
		if(offset == Vector3.zero) offset = transform.position - target.position;
	}
	
	// Update is called once per frame
	void Update () 
	{
		transform.position = target.transform.position + offset;
	}
}
