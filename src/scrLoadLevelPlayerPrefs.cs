using UnityEngine;

public class scrLoadLevelPlayerPrefs : MonoBehaviour
{
	// Use this for initialization
	private void Start ()
	{
		
	}
	
	// Update is called once per frame
	private void Update ()
	{
		
	}
	
	private void DoBtnPress()
	{
		// Falls back to scene index 2 when "LevelToLoad" was never saved.
		Application.LoadLevel(PlayerPrefs.GetInt("LevelToLoad", 2));
	}
	
	public int levelToLoad;
}
