using UnityEngine;

// a creature the player can flick to one of the four corners
public class scrMonsterBehaviour : MonoBehaviour
{
	public Transform[] corners;
	public float flickSpeed = 10.0f;
	
	private Transform goal;
	
	public void FlickToCorner(int corner)
	{
		goal = corners[corner];
	}
	
	void Update()
	{
		if(goal != null)
		{
			transform.position = Vector3.MoveTowards(transform.position, goal.position, flickSpeed * Time.deltaTime);
		}
	}
}
