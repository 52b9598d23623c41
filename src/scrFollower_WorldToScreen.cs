using UnityEngine;

public class scrFollower_WorldToScreen : MonoBehaviour
{
	public Camera cam;
	public Transform target;
	
	// Update is called once per frame
	void Update () 
	{
		// Screen pixels; the depth component is dropped, leaving z at 0.
		Vector2 result = cam.WorldToScreenPoint(target.position);
		transform.position = new Vector3(result.x, result.y);
	}
}
