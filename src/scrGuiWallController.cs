/*
 * On enable, shows one wall placed relative to this object and one title, and hides the listed
 * alternatives; on disable, hides only that wall and title.
 */
using UnityEngine;

public class scrGuiWallController : MonoBehaviour 
{
	public GameObject 		wallOn;
	public GameObject[] 	wallsOff;
	public float 			offset;
	public float			zoffset;
	public GameObject		titleOn;
	public GameObject[] 	titlesOff;
	
	void OnEnable()
	{
		if(wallOn != null)
		{
			wallOn.SetActiveRecursively(true);
			// x is always 0; e.g. local y 2 with offset 1 and local z 4 with zoffset 0.5 gives (0,
			// 3, 4.5).
			wallOn.transform.localPosition = new Vector3(0, transform.localPosition.y + offset, transform.localPosition.z + zoffset);
		}
		foreach(GameObject g in wallsOff)
			g.SetActiveRecursively(false);
		if(titleOn != null)
			titleOn.SetActiveRecursively(true);
		foreach(GameObject g in titlesOff)
			g.SetActiveRecursively(false);
	}
	
	void OnDisable()
	{
		if(wallOn != null)
			wallOn.SetActiveRecursively(false);
		if(titleOn != null)
			titleOn.SetActiveRecursively(false);
	}
}
