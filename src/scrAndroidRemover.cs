using UnityEngine;

public class scrAndroidRemover : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
		// This object is kept only on iOS; every other platform destroys it at start.
		if(Application.platform != RuntimePlatform.IPhonePlayer)
			Destroy(this.gameObject);
	}
}
