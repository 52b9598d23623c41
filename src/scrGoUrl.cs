/*
 * Opens wwwUrl on a button press, in the plugin web view on iPhone or Android unless native is
 * set, and otherwise through Application.OpenURL.
 */
using UnityEngine;

public class scrGoUrl : MonoBehaviour
{
	public string wwwUrl;
	public bool native;
	
	void DoButtonPress()
	{
		if(!native && Application.platform == RuntimePlatform.IPhonePlayer){
			EtceteraBinding.showWebPage(wwwUrl);
		}
		else if(!native && Application.platform == RuntimePlatform.Android)
		{
			EtceteraAndroid.showWebView("Example Games", wwwUrl);	
		}
		else
		{
			Application.OpenURL(wwwUrl);
		}
	}
}
