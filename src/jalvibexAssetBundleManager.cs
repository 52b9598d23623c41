using UnityEngine;

// loads the Android expansion assets; this build carries them inside, so loading is done at once
public class jalvibexAssetBundleManager
{
	public static jalvibexAssetBundleManager m_Instance = new jalvibexAssetBundleManager();
	
	public void LoadAndroidAssets(System.Action<bool> onDone)
	{
		onDone(true);
	}
}
