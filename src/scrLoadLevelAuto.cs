using UnityEngine;

public class scrLoadLevelAuto : MonoBehaviour
{
	// Use this for initialization
	private void Start ()
	{
		loaded = false;
	}
	
	// Update is called once per frame
	private void Update ()
	{
		// Loads on the first frame only; the flag stops a repeat call while the load is pending.
		if (!loaded) 
		{
			Application.LoadLevel(levelToLoad);
			loaded = true;
		}
	}
	
	private void DoBtnPress()
	{
		Application.LoadLevel(levelToLoad);
	}
	
	public string levelToLoad;
	public string iPadLevelToLoad;
	
	protected bool loaded;
}
