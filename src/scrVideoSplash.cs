using UnityEngine;

public class scrVideoSplash : MonoBehaviour 
{
	public string movieFile;
	public string levelName;
	// Use this for initialization
	void Start () 
	{
		iPhoneUtils.PlayMovie(movieFile, Color.black, iPhoneMovieControlMode.CancelOnTouch);
	}
	int ticker;
	
	// Update is called once per frame
	void Update () 
	{
		ticker++;
		if ( ticker > 5 )
		{
			Application.LoadLevel(levelName);
			// Set far below 5 so LoadLevel runs once, not on every frame after.
			ticker = -999999;
		}
	}
	
	
}
