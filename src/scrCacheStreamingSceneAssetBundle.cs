/*
 * Waits about ten frames, then either marks the assets as cached at once or downloads a scene
 * asset bundle through Unity's cache while showing progress. Success stores the bundle in the
 * static Levels field and sets areAssetsCached. An error or a stalled download shows a network
 * error and the OK button.
 */
using UnityEngine;
using System.Collections;
 
public class scrCacheStreamingSceneAssetBundle : MonoBehaviour {
 
 	public static AssetBundle Levels;
	
	public GameObject blockingScreen;
	public UISlider slider;
	public SpriteText text;
	public SpriteText text2;
	public SpriteText desc;
	public bool skipCacheing;
	public UIButton okButton;
	private int initialized = 1;
	private int identical = -4;
	public static bool areAssetsCached = false;
  
	// Use this for initialization
	void Start () 
	{
	}

	void Update()
	{
		// initialized starts at 1 and counts up each frame; on the tenth Update it exceeds 10, the
		// work runs, and resetting it to 0 stops the counting.
		if( initialized > 0 )
		{
			initialized++;
			
			if( initialized > 10 )
			{
				iPhoneSettings.screenCanDarken = false;				
				if(skipCacheing)
				{
					areAssetsCached = true;
					blockingScreen.SetActiveRecursively(false);
				}
				else
				{
					StartCoroutine(StreamAssets());
				}
				initialized = 0;
			}
		}
	}
 
	IEnumerator StreamAssets () { 
		Debug.Log("http://www.examplegames.example/assets/siegecraft/package120608/SiegecraftStreamingLevels.unity3d");
        	// The second argument is the cache version: a bundle already cached for this URL and
        	// version is reused instead of downloaded.
        	WWW Loader = WWW.LoadFromCacheOrDownload ("http://www.examplegames.example/assets/siegecraft/package120608/SiegecraftStreamingLevels.unity3d", 6);
				while(!Loader.isDone)
        		{
		        	if (Loader.progress > 0.0f && Loader.progress < 0.04f && blockingScreen != null){
						blockingScreen.SetActiveRecursively(false);

					}
					
		        	// identical counts unchanged half-second polls; it starts at -4 and resets to
		        	// 0 on any change. Above 20 while progress is below 98%, or above 120 at any
		        	// progress, counts as a stall.
		        	if(Loader.error != null || (Loader.progress < 0.98f && identical > 20 || identical > 120)) {
						if(Loader.error != null) {
							Debug.LogError(Loader.error);
						}
						text.Text = I18n.StringFromTag("NETWORK_ERROR");
						text2.SetCharacterSize(0.2f);
						if(Loader.error == null) {
							text2.Text = I18n.StringFromTag("DOWNLOAD_ERROR_GENERIC");
						} else {
							text2.Text = I18n.StringFromTag("DOWNLOAD_ERROR_SPECIFIC") + Loader.error;
						}
						desc.Text = string.Empty;
						okButton.gameObject.SetActiveRecursively(true);
						yield return new WaitForSeconds(3.0f);
					} else {
						//detect non-improvement
						if(slider.Value == Loader.progress) identical++;
						else identical = 0;
	            		text.Text = string.Format(I18n.StringFromTag("DOWNLOADING") + ": {0:0.0}%", Loader.progress * 100.0f);
    					// The size readout simply scales progress by a fixed 45.
    					text2.Text = string.Format("{0:0.0}mb/45mb", Loader.progress * 45.0f);
						slider.Value = Loader.progress;
						yield return new WaitForSeconds (0.5f);
				    }
				}
				if(Loader.error == null) {
					// Only an error-free download publishes the bundle and the cached flag.
					Levels = Loader.assetBundle;
					areAssetsCached = true;
				} else {
					text.Text = I18n.StringFromTag("NETWORK_ERROR");
					text2.SetCharacterSize(0.2f);
					text2.Text = I18n.StringFromTag("DOWNLOAD_INTERNAL_ERROR") + Loader.error;
					desc.Text = string.Empty;
					okButton.gameObject.SetActiveRecursively(true);
					yield return new WaitForSeconds(3.0f);
				}		
    }
	
	private void QuitApplication() {
		Application.Quit();
	}
}
