using UnityEngine;

public class scrLoadLevel : MonoBehaviour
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
	/// Loads the scene whose build index is levelToLoad.
	/// </summary>
	private void DoBtnPress()
	{
		Application.LoadLevel(levelToLoad);
	}
	
	public int levelToLoad;
}
