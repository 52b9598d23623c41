using UnityEngine;

public class GAPageView : MonoBehaviour 
{
	public string pageView;
	// Use this for initialization
	void Start () 
	{
		// This is logged once for each object, on its first enabled frame.
		Google.analytics.logPageView( pageView );
	}
}
