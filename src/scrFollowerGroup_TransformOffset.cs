/*
 * Keeps this object at its starting offset from one of several targets, switching targets when the
 * followed one's GameObject goes inactive.
 */
using UnityEngine;

public class scrFollowerGroup_TransformOffset : MonoBehaviour
{
   	public Transform   []targets;
   	protected Vector3 []offsets;
	/// <summary>
	/// Stays -1 when targets is empty, so Update does nothing.
	/// </summary>
	protected int     index = -1;
	
	// Use this for initialization
	void Start ()
	{
		if (targets.Length > 0)
		{
			offsets = new Vector3[targets.Length];
			for (int i = 0; i < targets.Length; ++i)
			{
				offsets[i] = new Vector3();
				offsets[i] = transform.position - targets[i].position;
			}	
			index = 0;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (index >= 0)
		{
			if (targets[index].gameObject.active)
			    transform.position = targets[index].transform.position + offsets[index];
			else
			{
				index = -1;
				for (int i = 0; i < targets.Length; ++i)
				{
					// Later matches overwrite earlier ones, so the last active target is picked;
					// if none is active, index stays -1 and following stops.
					if (targets[i].gameObject.active)
						index = i;	  
				}
			}	    
		}
	}
}
