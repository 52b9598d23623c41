using UnityEngine;

public class scrFollower_Transform : MonoBehaviour
{
	public Transform target;
	public bool localOnly;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// With localOnly set nothing is copied. Otherwise world position and rotation match the
		// target every frame.
		if(localOnly){
		}else{
			transform.position = new Vector3(target.transform.position.x, target.transform.position.y, target.transform.position.z);
			transform.rotation = new Quaternion(target.transform.rotation.x, target.transform.rotation.y, target.transform.rotation.z, target.transform.rotation.w);
		}
	}
}
