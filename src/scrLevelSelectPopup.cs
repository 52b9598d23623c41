using UnityEngine;

public class scrLevelSelectPopup : MonoBehaviour
{
	// Use this for initialization
	private void Start ()
	{
		
	}
	
	// Update is called once per frame
	private void Update ()
	{
		
	}
	
	/// <summary>
	/// Opens the detail window for levelToLoad, a zero-based index into the zone's levelData.
	/// </summary>
	public void DoBtnPress()
	{
		lsz.ShowLevelZoneDetail(levelToLoad);
	}
	
	public int levelToLoad;
	public scrLevelSelectZone lsz;
}
