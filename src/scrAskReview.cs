/*
 * On iPhone only, asks the Etcetera plugin to prompt for a store review, with the title built from
 * appName and the review page address built from appID.
 */
using UnityEngine;

public class scrAskReview : MonoBehaviour
{
	public string appName;
	public string appID;
	
	// Use this for initialization
	void Start () 
	{
		if(Application.platform == RuntimePlatform.IPhonePlayer){
			EtceteraBinding.askForReview(3, 24, "Rate " + appName, "Giving a high rating increases your highscore! *just kidding, it will just make us feel good*", "https://userpub.itunes.apple.com/WebObjects/MZUserPublishing.woa/wa/addUserReview?id=" + appID + "&type=Purple+Software");
		}
	}
}
