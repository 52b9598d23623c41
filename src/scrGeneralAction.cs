/*
 * On a button press, triggers each child panel control once. After mdelay seconds it loads a level
 * by name or by index, optionally toggling the iPhone activity spinner.
 */
using UnityEngine;

public class scrGeneralAction : MonoBehaviour
{
	public int levelToLoad;
	public string levelStringToLoad = string.Empty;
	
	public bool showSpinner = false;
	public bool hideSpinner = false;
	
	public float mdelay;
	public scrPanelControl[] children;
	
	protected int levelOffset;
	protected float start;
	
	// Use this for initialization
	void Start () {
		levelOffset = 0;
		if(PlayerPrefs.GetInt("LevelOffsetOverride", 0) == 1)
		{
			levelOffset=0;
		}	
	}
		
	void DoBtnPress()
	{
		// A nonzero start marks the press as handled, so repeated presses do nothing.
		if(start == 0f)
		{
			start = Time.time;
			foreach(scrPanelControl child in children)
			{
				child.DoPanelControl();
			}
		}
	}
	
	void Update()
	{
		if(start != 0f && Time.time > start + mdelay)
		{
			if(Application.platform == RuntimePlatform.IPhonePlayer){
				if(showSpinner) EtceteraBinding.showActivityView();
				if(hideSpinner) EtceteraBinding.hideActivityView();
			}
			
			// An empty level name selects loading by levelOffset plus levelToLoad.
			if(levelStringToLoad == string.Empty) {
				Application.LoadLevel(levelOffset + levelToLoad);
			} else {
				Application.LoadLevel(levelStringToLoad);
			}
		}
	}
}
